/*
 * Keeps the status menu's selected party member in step with the cursor. The hero picked from the
 * menu's player list is stored in both SelectProperty.SelectHero and GameContent.Hero. Render
 * objects that show skill text but not party text are sized to that hero's skill count. Cancel
 * clears both hero references.
 */
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine {

    /// <summary>
    /// メニュー状態のうちのステータス状態の処理を行う
    /// </summary>
    internal class LayoutStateStatus : AbstractLayoutState {

        internal LayoutStateStatus(LayoutManager layoutManager)
            : base(layoutManager) {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback() {
            UpdateGameContent();
            ConfigureContentProperty();
        }

        public override bool Select() {
            if (!base.Select())
                return false;

            SetSelectPropertyForCasts();
            return true;
        }

        public override bool Decide() {
            if (!base.Decide()) {
                return false;
            }

            return true;
        }

        public override bool Cancel() {
            if (!base.Cancel())
                return false;

            BackToPrevious();
            GameContent.Hero = null;
            SelectProperty.SelectHero = null;
            Audio.PlaySound(GameMain.se.cancel);
            return true;
        }

        protected override void UpdateGameContentCallBack() {
            int index = this.LayoutDrawer.GetSelectIndex();
            // An out-of-range index, such as -1 or a value equal to PlayerCountInMenu, leaves the
            // previous SelectHero in place rather than clearing it.
            if (index >= 0 && GameMain.data.party.PlayerCountInMenu > index) {
                SelectProperty.SelectHero = this.GameMain.data.party.PlayersInMenu[index];
            }
            GameContent.Hero = SelectProperty.SelectHero;

            // With no hero the skill count is 0, as happens after Cancel has cleared both
            // references.
            var cnt = GameContent.Hero?.skills.Count ?? 0;
            foreach (var renderObj in LayoutDrawer.GetRenderObjects()) {
                if (!(renderObj is MenuContainer) && renderObj.HasSpecialText(SpecialTextRenderer.SpecialTexts.Skill) && !renderObj.HasSpecialText(SpecialTextRenderer.SpecialTexts.Party))
                    renderObj.ConfigureContentProperty(cnt);
            }
        }

        protected override void ConfigureContentPropertyCallBack() {
            var heroCount = GameMain.data.party.PlayerCountInMenu;
            var skillsCount = GameContent.Hero?.skills.Count ?? 0;

            foreach (var renderObj in LayoutDrawer.GetRenderObjects()) {
                // The loop returns at the first MenuContainer. Only the objects before it that are
                // RenderContainers with skill text get the skill count in this pass; later objects
                // are not visited.
                if (renderObj is MenuContainer) {
                    renderObj.ConfigureContentProperty(heroCount);
                    return;
                }

                if (renderObj is RenderContainer && renderObj.HasSpecialText(SpecialTextRenderer.SpecialTexts.Skill) && !renderObj.HasSpecialText(SpecialTextRenderer.SpecialTexts.Party))
                    renderObj.ConfigureContentProperty(skillsCount);
            }
        }
    }
}

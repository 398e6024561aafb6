/*
 * Shows the skill dictionary, a read-only browse list of skills. The skill filter list starts
 * empty and is replaced on initialize by the parsed SkillFilteringTag. UpdateGameContent then
 * rebuilds the list through CreateSkillDictionaryListImpl, and each menu container is sized to
 * FilteredSkills.Count. Moving the cursor fills the selection through
 * SetSelectPropertyForSkillDictionary, and Decide adds nothing beyond the base. Cancel and
 * Terminate clear the selected skill.
 */
using System;
using System.Collections.Generic;
using Mellero.Common;
using static Mellero.Common.GameData.Party;
using Mellero.Common.Rom;

namespace Mellero.Engine {
    internal class LayoutStateSkillDictionary : AbstractLayoutState {
        internal LayoutStateSkillDictionary(LayoutManager layoutManager) : base(layoutManager) {
            this.layoutManager = layoutManager;
            items.SkillFilterTagProperties = new List<ItemFilter.FilterTagProperty>();
        }

        protected override void InitializeCallback() {
            // The filter must be set before UpdateGameContent, because its callback rebuilds the
            // list from it.
            items.SkillFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.SkillFilteringTag);
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        public override void Terminate() {
            SelectProperty.SelectSkill = null;

            GameContent.Skill = SelectProperty.SelectSkill;
            GameContent.FilterTagProperties = null;
        }

        public override bool Select() {
            if (!base.Select()) return false;

            SetSelectPropertyForSkillDictionary();

            return true;
        }

        /// <summary>
        /// No action on decide; the dictionary is view-only here.
        /// </summary>
        public override bool Decide() {
            if (!base.Decide()) return false;

            return true;
        }

        public override bool Cancel() {
            if (!base.Cancel()) return false;

            BackToPrevious();
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);

            SelectProperty.SelectSkill = null;
            GameContent.Skill = null;
            return true;
        }

        /// <summary>
        /// Filter tags are visible to GameContent only during the update; the end callback clears
        /// them.
        /// </summary>
        protected override void UpdateGameContentCallBack() {
            CreateItems();
            GameContent.FilterTagProperties = items.SkillFilterTagProperties;
        }

        protected override void UpdateGameContentEndCallBack() {
            GameContent.FilterTagProperties = null;
        }

        protected override void ConfigureContentPropertyCallBack() {
            for (int i = 0; i < LayoutDrawer.RenderObjectsCount; i++) {
                if (LayoutDrawer.ContainLayoutType(Common.Rom.MenuSettings.MenuItem.LayoutType.MenuContainer, i)) {
                    LayoutDrawer.ConfigureContentProperty(items.FilteredSkills.Count, i);
                }
            }

            // The party special text is sized to the current player count.
            LayoutDrawer.ConfigureContentProperty(GameMain.data.party.PlayerCount, true, SpecialTextRenderer.SpecialTexts.Party);
        }

        protected override void CreateItems() {
            items.CreateSkillDictionaryListImpl();
        }
    }
}

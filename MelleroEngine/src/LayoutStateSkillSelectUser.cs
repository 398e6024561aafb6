/*
 * Lists the party heroes as possible skill users and shows the hovered hero's skills next to them.
 * Moving the cursor updates SelectProperty.SelectHero and GameContent.Hero, and the content is
 * rebuilt only when the hero changes. Decide stores the chosen row in SelectSkillUserIndex. The
 * skill target layout uses that index to decide which slots in SelectableSkillStates to enable.
 */
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Engine.Layout;

namespace Mellero.Engine
{
    internal class LayoutStateSkillSelectUser : AbstractLayoutState
    {
        internal LayoutStateSkillSelectUser(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback()
        {
            items.CastFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.CastFilteringTag);
            items.SkillFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.SkillFilteringTag);
            UpdateGameContent();
            ConfigureContentProperty();
        }


        public override bool Select()
        {
            if (!base.Select())
            {
                return false;
            }
            int index = this.LayoutDrawer.GetSelectIndex();

            // An out-of-range index keeps the previously selected hero.
            if (0 <= index && this.items.FilteredHeros.Count > index)
            {
                this.SelectProperty.SelectHero = this.items.FilteredHeros[index];
            }
            
            Hero oldGameContet = this.GameContent.Hero;
            this.GameContent.Hero = SelectProperty.SelectHero;
            // Rebuilding only on a change avoids recreating both lists on every cursor move over
            // the same hero.
            if(oldGameContet != this.GameContent.Hero)
            {
                this.UpdateGameContent();
            }
            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide())
            {
                return false;
            }
            int index = this.LayoutDrawer.GetSelectIndex();


            // Rows marked in ChangeRenderStatusCallBack, meaning heroes barred from the skill
            // command, are refused just like a missing hero.
            if (this.SelectProperty.SelectHero == null || this.RenderStatus.indices.Contains(index))
            {
                Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                return true;
            }
            // Saved for the target layout, which uses it as an index into SelectableSkillStates.
            SelectProperty.SelectSkillUserIndex = index;
            OpenSelectLayout();
            return true;
        }

        public override bool Cancel()
        {
            if (!base.Cancel())
            {
                return false;
            }

            BackToPrevious();
            Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
            return true;
        }

        public override void AutoSort(MenuItem.SortTypes sortType)
        {
            this.SortSkill(sortType);
        }

        protected override void UpdateGameContentCallBack()
        {
            int index = this.LayoutDrawer.GetSelectIndex();
            this.SelectProperty.SelectHero = null;
            // Reads the cursor before CreateItems rebuilds the list, so the hero comes from the
            // previous build. A negative index leaves the hero null.
            if(0 <= index && this.items.FilteredHeros?.Count > index)
            {
                this.SelectProperty.SelectHero = this.items.FilteredHeros[index];
            }
            this.GameContent.Hero = this.SelectProperty.SelectHero;

            this.CreateItems();
        }

        protected override void CreateItems()
        {
            this.items.SelectProperty = SelectProperty;
            // The skill list is built before the hero list; it depends on the hero chosen in
            // UpdateGameContentCallBack.
            this.items.CreateSkillListImpl();
            this.items.CreateHeroListImpl();
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            this.LayoutDrawer.ConfigureContentProperty(this.items.FilteredHeros.Count);
        }

        protected override void ChangeRenderStatusCallBack()
        {
            int index = 0;
            this.RenderStatus.indices.Clear();

            foreach (Hero hero in this.items.FilteredHeros)
            {
                // A null hero row is always marked. A hero is also marked if any of its disabled
                // command tags matches the Skill command type.
                bool isRender = hero != null;
                if (isRender)
                {
                    var disabledTags = hero.GetBattleCommandDisabledTargetTagList();
                    foreach(var disableTag in disabledTags)
                    {
                        if(ItemFilter.FilterCommandType(BattleCommand.CommandType.Skill, ItemFilter.CreateFilteringTagFromText(disableTag)))
                        {
                            isRender = false;
                        }
                    }
                }

                if (!isRender)
                {
                    this.RenderStatus.indices.Add(index);
                }
                index++;
            }

            this.LayoutDrawer.ChangeSubMenuContainerRenderStatus(this.RenderStatus, false);
        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // Adds OpenSelectLayout, which Decide uses to move on to target selection.
            return GetAvailableLayoutActions(true, true).Concat(new List<MenuItem.ActionType> { MenuItem.ActionType.OpenSelectLayout });
        }
    }
}

/*
 * Shows the selected hero's skills in a field menu and uses or passes on the chosen one.
 * ChangeRenderStatusCallBack marks each skill that CanUseSkillOnField rejects, and Decide repeats
 * that check before acting. Instant skills are applied here straight away to the first party
 * member in the menu. All other skills go on through OpenSelectLayout to the next layout, such as
 * a target picker.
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
    //スキル選択
    internal class LayoutStateSkillSelect : AbstractLayoutState
    {
        internal LayoutStateSkillSelect(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback()
        {
            items.SkillFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.SkillFilteringTag);
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        public override bool Select()
        {
            if (!base.Select())
            {
                return false;
            }
            
            // Stores the skill under the cursor in SelectProperty so Decide and the next layout
            // can read it.
            SetSelectPropertyForSkill();

            return true;
        }
        
        public override bool Decide()
        {
            if (!base.Decide())
            {
                return false;
            }
            NSkill selectSkill = this.SelectProperty.SelectSkill;
            Hero selectHero = this.SelectProperty.SelectHero;
            // Rejected skills only play the cancel sound, and the layout stays open.
            if (!CanUseSkillOnField(selectSkill, selectHero))
            {
                Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                return true;
            }

            System.Guid openLayoutGuid = this.LayoutDrawer.GetSelectOpenLayoutGuid();
            MenuItem.ActionType action = this.LayoutDrawer.GetSelectAction();
            NSkill skill = SelectProperty.SelectSkill;
            // A skill is treated as instant when the catalog says so, or when the item's action is
            // UseSkillOnDirect and it names no layout to open.
            bool isInstantSkill = ActionEffecter.IsInstantSkill(this.GameMain.catalog, skill) || 
                                    (action == MenuItem.ActionType.UseSkillOnDirect && openLayoutGuid == System.Guid.Empty);
            
            if (selectHero != null && skill != null && isInstantSkill)
            {
                if (!this.IsInParty(selectHero))
                {
                    Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                    return true;
                }

                // Hit points must be strictly greater than the cost, so a skill costing 10 HP
                // needs 11 or more. Magic points only need to be equal to the cost.
                if (selectHero.hitpoint > skill.option.consumptionHitpoint && selectHero.magicpoint >= skill.option.consumptionMagicpoint &&
                     this.GameMain.data.party.isOKToConsumptionItem(skill.option.consumptionItem, skill.option.consumptionItemAmount))
                {
                    // Clears the target flags before UseSkill reads them.
                    SelectProperty.ResetSelectableSkillStates();
                    ActionEffecter.UseSkill(
                                    this.GameMain,
                                    selectHero,
                                    this.GameMain.data.party.GetPlayerInMenu(0),
                                    skill, 
                                    SelectProperty.SelectableSkillStates,
                                    SelectProperty.IsAllTargets);

                    // Rebuilds the skill list so costs and usability reflect the spent resources.
                    this.UpdateGameContent();

                    // If after-effect processing or a running common event takes over, the method
                    // returns before opening the next layout.
                    if (ProcessAfterSkillEffect())
                    {
                        return true;
                    }
                    if (IsKeepLayoutCommonEventRunning)
                    {
                        return true;
                    }
                }
                else
                {
                    Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                }
            }

            // Non-instant skills, instant skills that failed the cost check, and instant skills
            // with no follow-up all end up here.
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
            CreateItems();
        }

        protected override void CreateItems()
        {
            items.SelectProperty = SelectProperty;
            items.CreateSkillListImpl();
        }
    
        protected override void UpdateGameContentEndCallBack()
        {
           
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            this.LayoutDrawer.ConfigureContentProperty(this.items.FilteredSkills.Count);
        }

        protected override void ChangeRenderStatusCallBack()
        {
            // Collects the list positions of skills that cannot be used on the field and passes
            // them to the drawer. With no hero selected, the previous indices stay as they were.
            Hero selectHero = this.SelectProperty.SelectHero;
            if (selectHero != null)
            {
                int index = 0;
                this.RenderStatus.indices.Clear();
                
                foreach (NSkill skill in this.items.FilteredSkills)
                {
                    if (!CanUseSkillOnField(skill, selectHero))
                    {
                        this.RenderStatus.indices.Add(index);
                    }
                    index++;
                }
            }

            this.LayoutDrawer.ChangeSubMenuContainerRenderStatus(this.RenderStatus, false);
        }

        /// <summary>
        /// フィールドでスキルが使えるかどうかを判定する
        /// </summary>
        /// <param name="skill"></param>
        /// <param name="hero"></param>
        /// <returns>フィールドでスキルが使えるならtrue</returns>
        private bool CanUseSkillOnField(NSkill skill, Hero hero)
        {
            bool result = false;
            // A TargetOnlyMe skill is refused when the party has only one member. Dead heroes and
            // heroes whose actions are disabled can use nothing.
            if(skill == null || hero == null || hero.IsDeadCondition() || hero.IsActionDisabledCondition() ||
                    (skill.option.target == TargetType.TargetOnlyMe && this.GameMain.data.party.Members.Count == 1))
            {
                return result;
            }

            // The skill must be allowed on the field and have a friend effect, and both the cost
            // status and the item cost must be met.
            if(skill.option.availableInField && skill.friendEffect!= null && 
                BattleSequenceManagerBase.IsQualifiedSkillCostStatus(hero.consumptionStatusValue, skill) &&
                this.GameMain.data.party.isOKToConsumptionItem(skill.option.consumptionItem, skill.option.consumptionItemAmount))
            {
                result = true;
            }

            return result;
        }


        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // Adds UseSkillOnDirect, which Decide treats as an instant use when no layout is
            // linked.
            return GetAvailableLayoutActions(true, true).Concat(new List<MenuItem.ActionType> { MenuItem.ActionType.UseSkillOnDirect });
        }
    }
}

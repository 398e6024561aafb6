/*
 * Lets the player pick targets for a skill chosen outside battle and applies it.
 * InitializeCallback works out from the skill's target type whether the skill hits all targets at
 * once. It also fills SelectableSkillStates, using the user's index from the user-select layout.
 * CreateItems builds and trims the hero list, and ChangeRenderStatusCallBack marks heroes the
 * skill cannot affect. Decide checks the user, the target and the costs, then calls
 * ActionEffecter.UseSkill and refreshes all three views. Cancel goes back and resets the state
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Engine;
using Mellero.Engine.Layout;

namespace Mellero.Engine
{
    //スキルターゲット選択
    class LayoutStateSkillTarget : AbstractLayoutState
    {
        /// <summary>
        /// Makes the TargetOnlyMe cursor nudge in CreateItems happen only on the first build, so
        /// later refreshes leave the cursor where the player put it.
        /// </summary>
        private bool first = true;

        internal LayoutStateSkillTarget(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback()
        {
            items.CastFilterTagProperties = ItemFilter.CreateFilteringTagFromText(this.layoutManager.LayoutNode.CastFilteringTag);
            if(SelectProperty.SelectSkill != null)
            {
                // For these target types the skill is applied to all targets at once. Select then
                // enables select-all and Decide skips the single-target check.
                SelectProperty.IsAllTargets = SelectProperty.SelectSkill.option.target == TargetType.TargetAll
                                           || SelectProperty.SelectSkill.option.target == TargetType.TargetSelected7
                                           || SelectProperty.SelectSkill.option.target == TargetType.TargetSelected5
                                           || SelectProperty.SelectSkill.option.target == TargetType.TargetSelected6
                                           || SelectProperty.SelectSkill.option.target == TargetType.TargetSelected1
                                           || SelectProperty.SelectSkill.option.target == TargetType.TargetSelected4
                                           || SelectProperty.SelectSkill.option.target == TargetType.TargetSelected2
                                           || SelectProperty.SelectSkill.option.target == TargetType.TargetMyself
                                           || SelectProperty.SelectSkill.option.target == TargetType.TargetSelected0
                                           || SelectProperty.SelectSkill.option.target == TargetType.TargetSelected3;
            }
            // Flags are set only when the stored user index fits the array. Otherwise they are
            // left as they are.
            if (SelectProperty.SelectSkillUserIndex >= 0 && this.SelectProperty.SelectableSkillStates.Length > this.SelectProperty.SelectSkillUserIndex)
            {
                if (this.SelectProperty.SelectSkill != null)
                {
                    int userIndex = this.SelectProperty.SelectSkillUserIndex;
                    // Self-type targets enable only the user's slot. For example, with 4 slots and
                    // user index 1, the flags become [false, true, false, false].
                    if (this.SelectProperty.SelectSkill.option.target == TargetType.TargetMyself || 
                        this.SelectProperty.SelectSkill.option.target == TargetType.TargetSelected0 ||
                        this.SelectProperty.SelectSkill.option.target == TargetType.TargetSelected3
                        )
                    {
                        for (int state_index = 0; state_index < this.SelectProperty.SelectableSkillStates.Length; state_index++)
                        {
                            this.SelectProperty.SelectableSkillStates[state_index] = false;
                        }

                        this.SelectProperty.SelectableSkillStates[userIndex] = true;
                    }
                    else if(this.SelectProperty.SelectSkill.option.target == TargetType.TargetSelected1 ||
                            this.SelectProperty.SelectSkill.option.target == TargetType.TargetSelected4 ||
                            this.SelectProperty.SelectSkill.option.target == TargetType.TargetSelected2
                        )
                    {
                        for (int state_index = 0; state_index < this.SelectProperty.SelectableSkillStates.Length; state_index++)
                        {
                            this.SelectProperty.SelectableSkillStates[state_index] = true;
                        }
                        this.SelectProperty.SelectableSkillStates[userIndex] = false;
                    }
                    else
                    {
                        // Any other target type enables every slot.
                        for (int state_index = 0; state_index < this.SelectProperty.SelectableSkillStates.Length; state_index++)
                        {
                            this.SelectProperty.SelectableSkillStates[state_index] = true;
                        }
                    }
                }
            }   
            this.UpdateGameContent();
            this.ConfigureContentProperty();
            this.ChangeRenderStatus();
        }

        public override bool Select()
        {
            if (!base.Select())
            {
                return false;
            }
            if (SelectProperty.IsAllTargets) { this.LayoutDrawer.EnableSelectAll(true); }
            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide())
            {
                return false;
            }

            MenuItem.ActionType action = this.LayoutDrawer.GetSelectAction();
            // A menu item whose action is OpenPreviousLayout works as a back button inside the
            // list.
            if(action == MenuItem.ActionType.OpenPreviousLayout)
            {
                BackToPrevious();
                Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                return true;
            }

            int index = this.LayoutDrawer.GetSelectIndex();
            Hero user = SelectProperty.SelectHero;
            NSkill skill = SelectProperty.SelectSkill;

            // CreateItems leaves a single null entry when no target remains, so a null first entry
            // means there is nothing to target.
            if (user != null && skill != null && this.items.FilteredHeros[0] != null)
            {
                // An out-of-range cursor gives a null target. That is allowed only for all-target
                // skills, which pass null together with the all-targets flag.
                Hero target = (index >= 0 && this.items.FilteredHeros.Count > index) ? this.items.FilteredHeros[index] : null;
                if (!this.IsInParty(user))
                {
                    Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                    this.BackToPrevious();
                    return true;
                }

                if (!this.SelectProperty.IsAllTargets)
                {
                    // An invalid single target refreshes the list and status without using the
                    // skill, so a member who left the party disappears from the list.
                    if (target == null || !IsInParty(target))
                    {
                        Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                        this.UpdateGameContent();
                        this.ConfigureContentProperty();
                        this.ChangeRenderStatus();
                        return true;
                    }
                }
                
                if (BattleSequenceManagerBase.IsQualifiedSkillCostStatus(user.consumptionStatusValue, skill) && 
                    this.GameMain.data.party.isOKToConsumptionItem(skill.option.consumptionItem, skill.option.consumptionItemAmount))
                {
                    ActionEffecter.UseSkill(
                                    this.GameMain, 
                                    user, 
                                    target,
                                    skill, 
                                    SelectProperty.SelectableSkillStates,
                                    SelectProperty.IsAllTargets);
                    
                    // Refreshes the list, the container size and the disabled marks after the
                    // skill changes the party's state.
                    this.UpdateGameContent();
                    this.ConfigureContentProperty();
                    this.ChangeRenderStatus();

                    if (ProcessAfterSkillEffect())
                    {
                        return true;
                    }
                    if (IsKeepLayoutCommonEventRunning)
                    {
                        return true;
                    }

                    // Unless the item asks to go back after the effect, the layout stays open for
                    // another use.
                    if (action == MenuItem.ActionType.OpenPreviousLayoutAfterSkillEffect)
                    {
                        BackToPrevious();
                    }
                }
                else
                {
                    Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
                }
            }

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
            // Resets the flags after going back, so the user-based flags set in InitializeCallback
            // do not carry over to the next skill.
            SelectProperty.ResetSelectableSkillStates();
            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
            CreateItems();
        }

        protected override void CreateItems()
        {
            items.CreateHeroListImpl();
            // A null first entry means the hero list is already a placeholder, so it is left
            // unfiltered.
            if (this.items.FilteredHeros[0] == null)
            {
                return;
            }

            Hero user = SelectProperty.SelectHero;

            if (user != null && SelectProperty.SelectSkill != null)
            {
                TargetType target_type = SelectProperty.SelectSkill.option.target;
                bool isOnlyUser = false;

                switch (target_type)
                {
                    // 自分のみ選択
                    case TargetType.TargetMyself:
                    // 自分以外を選択
                    case TargetType.TargetSelected1:

                        isOnlyUser = target_type == TargetType.TargetMyself;
                        // Walks backwards so that RemoveAt does not shift entries that have not
                        // been checked yet. Myself keeps only the user, and Selected1 drops only
                        // the user.
                        for (int i = items.FilteredHeros.Count - 1; i >= 0; i--)
                        {
                            if ((isOnlyUser && items.FilteredHeros[i] != user) || (!isOnlyUser && items.FilteredHeros[i] == user))
                            {
                                items.FilteredHeros.RemoveAt(i);
                            }
                        }
                        break;

                    case TargetType.TargetOnlyMe:

                        if (first)
                        {
                            //現在のインデックスが自分を示していることを認識する
                            int user_index = items.FilteredHeros.IndexOf(user);
                            int current_index = LayoutDrawer.GetSelectIndex();

                            //もし現在のインデックスが自分を示していれば、次の仲間（最後尾なら先頭）を選択する
                            if (user_index == current_index)
                            {
                                // Moves the cursor off the user to the next hero, wrapping at the
                                // end. With 3 heroes and the user at index 2 on the cursor, the
                                // cursor goes to 0.
                                LayoutDrawer.SetSelectIndex(items.FilteredHeros.Count - 1 == user_index ? 0 : user_index + 1);
                            }

                            first = false;
                        }
                        break;
                }
            }
            if(items.FilteredHeros.Count == 0)
            {
                // Keeps one null row so the container still has a slot. Decide and
                // ChangeRenderStatusCallBack treat that row as empty.
                items.FilteredHeros.Add(null);
            }
        }
        protected override void ConfigureContentPropertyCallBack()
        {
            this.LayoutDrawer.ConfigureContentProperty(items.FilteredHeros.Count);
        }

        protected override void ChangeRenderStatusCallBack()
        {
            // Preview drawing has no real user or skill, so the base marking is used instead.
            if (layoutManager.LayoutDrawer.IsPreview)
            {
                base.ChangeRenderStatusCallBack();
                return;
            }
            RenderStatus.indices.Clear();
            Hero user = SelectProperty.SelectHero;
            NSkill skill = SelectProperty.SelectSkill;

            for (int i = 0; i < this.items.FilteredHeros.Count; i++)
            {
                Hero target = this.items.FilteredHeros[i];
                // A row is marked when the user, the skill or the target is missing, or when the
                // skill's effect cannot apply to that target. The null placeholder row is
                // therefore always marked.
                if (!(
                    user != null && skill != null && target != null &&
                    ActionEffecter.CanUseSkillEffect(this.GameMain, user, target, skill)
                    ))
                {
                    RenderStatus.indices.Add(i);
                }
            }

            this.LayoutDrawer.ChangeSubMenuContainerRenderStatus(this.RenderStatus, false);
        }


        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // Adds the two back actions that Decide checks: one returns at once, the other returns
            // after a successful skill use.
            return GetAvailableLayoutActions(false, true).Concat(new List<MenuItem.ActionType> { MenuItem.ActionType.OpenPreviousLayoutAfterSkillEffect, MenuItem.ActionType.OpenPreviousLayout });
        }
    }
}

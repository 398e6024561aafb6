/*
 * Three menu states on AbstractLayoutState drive the in-menu skill flow and general list menus:
 * one picks which hero will use a skill, one lists that hero's skills and can use them at once,
 * and one shows whatever list its layout's special text asks for. Each state handles Select,
 * Decide and Cancel, rebuilds its filtered lists in `items` through UpdateGameContentCallBack and
 * CreateItems, sizes the drawer in ConfigureContentPropertyCallBack, and greys out rows by filling
 * RenderStatus.indices. SelectProperty carries the chosen hero and skill from one state to the
 * next, and GameContent.Hero follows the chosen hero. Initialization sets filter tags before
 * UpdateGameContent and sizes content afterwards, because list building reads the tags and sizing
 * reads the built lists.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows.Forms;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.GameState;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Mellero.Engine;
using static Mellero.Common.Rom.BattleCommand;
using static Mellero.Common.Rom.MenuSettings.MenuItem;
using static Mellero.Engine.BattleSequenceManagerBase;

namespace Mellero.Engine
{
    /// <summary>
    /// Lets the player pick which hero in the filtered party list will use a skill, and greys out
    /// heroes for whom skills are disabled.
    /// </summary>
    class LayoutStateSkillSelectUser: AbstractLayoutState
    {
        internal LayoutStateSkillSelectUser(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback()
        {
            // The tags must be set before UpdateGameContent, because CreateItems builds both lists
            // through these filters.
            items.CastFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.CastFilteringTag);
            items.SkillFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.SkillFilteringTag);
            UpdateGameContent();
            ConfigureContentProperty();
        }

        public override bool Select()
        {
            if(!base.Select())
            {
                return false;
            }
            // An out-of-range cursor leaves the previous SelectHero as it was, unlike
            // UpdateGameContentCallBack, which clears it.
            int selectIndex = LayoutDrawer.GetSelectIndex();
            if(selectIndex >= 0 && items.FilteredHeros.Count > selectIndex)
            {
                SelectProperty.SelectHero = items.FilteredHeros[selectIndex];
            }
            Hero lastSelectHero = GameContent.Hero;
            GameContent.Hero = SelectProperty.SelectHero;
            // The lists are rebuilt only when the hero reference actually changes. Moving from
            // hero 0 to hero 1 rebuilds the skill list for hero 1, while reselecting the same hero
            // skips the rebuild.
            if(!object.ReferenceEquals(lastSelectHero, GameContent.Hero))
            {
                UpdateGameContent();
            }
            return true;
        }

        public override bool Decide()
        {
            if(!base.Decide())
            {
                return false;
            }
            int selectIndex = LayoutDrawer.GetSelectIndex();
            // A greyed row (its index is in RenderStatus.indices) or no hero plays the cancel
            // sound. The method still returns true, so the input counts as handled and the layout
            // stays open.
            if(SelectProperty.SelectHero == null || RenderStatus.indices.Contains(selectIndex))
            {
                Engine.Audio.PlaySound(GameMain.se.cancel);
                return true;
            }
            // The cursor index is stored so that the layout opened next knows which hero was
            // chosen.
            SelectProperty.SelectSkillUserIndex = selectIndex;
            OpenSelectLayout();
            return true;
        }

        public override bool Cancel()
        {
            if(!base.Cancel())
            {
                return false;
            }
            BackToPrevious();
            Engine.Audio.PlaySound(GameMain.se.cancel);
            return true;
        }

        public override void AutoSort(MenuSettings.MenuItem.SortTypes sortType)
        {
            SortSkill(sortType);
        }

        protected override void UpdateGameContentCallBack()
        {
            int index = LayoutDrawer.GetSelectIndex();
            // The hero is cleared first so an out-of-range index leaves no hero at all. The
            // null-conditional makes the check false while FilteredHeros has not been built yet.
            SelectProperty.SelectHero = null;
            if(index >= 0 && items.FilteredHeros?.Count > index)
            {
                SelectProperty.SelectHero = items.FilteredHeros[index];
            }
            GameContent.Hero = SelectProperty.SelectHero;
            CreateItems();
        }

        protected override void CreateItems()
        {
            // SelectProperty is passed in before building, so the skill list is built for the hero
            // just chosen; the skill list is built before the hero list.
            items.SelectProperty = SelectProperty;
            items.CreateSkillListImpl();
            items.CreateHeroListImpl();
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            LayoutDrawer.ConfigureContentProperty(items.FilteredHeros.Count);
        }

        protected override void ChangeRenderStatusCallBack()
        {
            // `i` tracks the row position, so greyed indices line up with FilteredHeros.
            int i = 0;
            RenderStatus.indices.Clear();
            foreach(var hero in items.FilteredHeros)
            {
                // A null slot is always greyed. A hero is greyed if any of its disabled-command
                // tags matches the Skill command type. For example, with heroes [A, null, B] where
                // one of B's tags matches Skill, indices becomes {1, 2}.
                bool isAvailable = hero != null;
                if(isAvailable)
                {
                    foreach(string disableCommandTag in hero.GetBattleCommandDisabledTargetTagList())
                    {
                        if(ItemFilter.FilterCommandType(CommandType.Skill, ItemFilter.CreateFilteringTagFromText(disableCommandTag)))
                        {
                            isAvailable = false;
                        }
                    }
                }
                if(!isAvailable)
                {
                    RenderStatus.indices.Add(i);
                }
                ++i;
            }
            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus);
        }

        /// <summary>
        /// Extends the base action set with SelectUser.
        /// </summary>
        public override IEnumerable<MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions()
        {
            return
                    GetAvailableLayoutActions(true, true)
                .Concat(
                    new List<MenuSettings.MenuItem.ActionType>
                    {
                        MenuSettings.MenuItem.ActionType.SelectUser,
                    }
                )
            ;
        }

    }

    /// <summary>
    /// Lists the skills of SelectProperty.SelectHero, greys out skills that cannot be used in the
    /// field, and uses a skill at once or opens the next layout on Decide.
    /// </summary>
    class LayoutStateSkillSelect: AbstractLayoutState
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
            // ChangeRenderStatus is called after sizing so greying is applied to rows that already
            // exist.
            ChangeRenderStatus();
        }

        public override bool Select()
        {
            if(!base.Select())
            {
                return false;
            }
            SetSelectPropertyForSkill();
            return true;
        }

        public override bool Decide()
        {
            if(!base.Decide())
            {
                return false;
            }
            NSkill skill = SelectProperty.SelectSkill;
            Hero hero = SelectProperty.SelectHero;
            // The same check that greys rows rejects Decide, so a greyed skill only plays the
            // cancel sound.
            if(!CanUseSkillOnField(skill, hero))
            {
                Engine.Audio.PlaySound(GameMain.se.cancel);
                return true;
            }

            Guid openUILayoutGuid = LayoutDrawer.GetSelectOpenLayoutGuid();
            MenuSettings.MenuItem.ActionType selectAction = LayoutDrawer.GetSelectAction();
            NSkill skill2 = SelectProperty.SelectSkill;
            bool isInstantSkill = ActionEffecter.IsInstantSkill(GameMain.catalog, skill2);
            // `&&` binds tighter than `||`, so this reads as (SelectSkill with no layout to open)
            // or DefaultAction. Either way the skill is used here rather than in another layout.
            bool isSkillUseInstant = selectAction == MenuSettings.MenuItem.ActionType.SelectSkill && openUILayoutGuid == Guid.Empty || selectAction == MenuSettings.MenuItem.ActionType.DefaultAction;
            // A skill that is not instant and whose action names a layout to open falls through to
            // OpenSelectLayout, where the target is chosen.
            if(hero != null && skill2 != null && (isInstantSkill || isSkillUseInstant))
            {
                if(!this.IsInParty(hero))
                {
                    Engine.Audio.PlaySound(GameMain.se.cancel);
                    return true;
                }
                // HP must be strictly greater than its cost while MP only needs to equal its cost.
                // With hitpoint 10 and cost 10 the check fails, but with magicpoint 5 and cost 5
                // it passes.
                if(hero.hitpoint > skill2.option.consumptionHitpoint
                    && hero.magicpoint >= skill2.option.consumptionMagicpoint
                    && GameMain.data.party.isOKToConsumptionItem(skill2.option.consumptionItem
                    , skill2.option.consumptionItemAmount))
                {
                    bool isAllTargetsSkill = ActionEffecter.IsAllTargetsSkill(skill2);
                    // Both branches ask for menu player 0. Skills that target All pass the user
                    // hero as the second argument, and other skills pass null.
                    Hero target = skill2.option.target == TargetType.All ?
                        GameMain.data.party.GetPlayerInMenu(0, hero) :
                        GameMain.data.party.GetPlayerInMenu(0, null);
                    ActionEffecter.UseSkill(GameMain, hero, target, skill2, isAllTargetsSkill);
                    // The list is rebuilt after use so that the item counts and costs just spent
                    // show up.
                    UpdateGameContent();
                    // When post-effect processing or a layout-keeping common event has taken over,
                    // Decide stops here and no further layout is opened.
                    if(ProcessAfterSkillEffect())
                    {
                        return true;
                    }
                    if(IsKeepLayoutCommonEventRunning)
                    {
                        return true;
                    }
                }
                else
                {
                    // After this sound, control still goes on to the action check below.
                    Engine.Audio.PlaySound(GameMain.se.cancel);
                }
            }
            // DefaultAction never opens another layout, whether or not the skill was used.
            if(selectAction == MenuSettings.MenuItem.ActionType.DefaultAction)
            {
                return true;
            }
            OpenSelectLayout();
            return true;
        }

        public override bool Cancel()
        {
            if(!base.Cancel())
            {
                return false;
            }
            BackToPrevious();
            Engine.Audio.PlaySound(GameMain.se.cancel);
            return true;
        }

        public override void AutoSort(MenuSettings.MenuItem.SortTypes sortType)
        {
            SortSkill(sortType);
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
            LayoutDrawer.ConfigureContentProperty(items.FilteredSkills.Count);
        }

        protected override void ChangeRenderStatusCallBack()
        {
            Hero hero = SelectProperty.SelectHero;
            // With no hero the indices are left unchanged and the previous greying is sent to the
            // drawer again.
            if(hero != null)
            {
                int i = 0;
                RenderStatus.indices.Clear();
                foreach(NSkill nSkill in items.FilteredSkills)
                {
                    // Rows failing CanUseSkillOnField are greyed. For example, with skills [heal,
                    // fire, cure] where only fire lacks a friendEffect, indices becomes {1}.
                    if(!CanUseSkillOnField(nSkill, hero))
                    {
                        RenderStatus.indices.Add(i);
                    }
                    ++i;
                }
            }
            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus);
        }

        /// <summary>
        /// Decides whether a skill can be used outside battle. Null inputs, a dead or
        /// action-disabled hero, or a skill aimed at others in a one-member party all give false.
        /// </summary>
        private bool CanUseSkillOnField(NSkill skill, Hero hero)
        {
            bool canUse = false;
            if(skill == null || hero == null || hero.IsDeadCondition() || hero.IsActionDisabledCondition() ||
                (IsOthersTargetSkill(skill) && GameMain.data.party.Members.Count == 1) )
            {
                return canUse;
            }
            // All four must hold: the skill is allowed in the field, it has a friendly effect, the
            // hero's consumption status meets its costs, and the party holds the required items.
            if(skill.option.availableInField
                && skill.friendEffect != null
                && IsQualifiedSkillCostStatus(hero.consumptionStatusValue, skill)
                && GameMain.data.party.isOKToConsumptionItem(skill.option.consumptionItem, skill.option.consumptionItemAmount) )
            {
                canUse = true;
            }
            return canUse;
        }

        /// <summary>
        /// These four target types count as reaching beyond the user, which is why a solo party
        /// cannot use them.
        /// </summary>
        static private bool IsOthersTargetSkill(NSkill skill)
        {
            TargetType tgt = skill.option.target;
            return ( (tgt == TargetType.Own2Foe1) ||
                (tgt == TargetType.Own1Foe2) ||
                (tgt == TargetType.OwnAll) ||
                (tgt == TargetType.All) );
        }

        /// <summary>
        /// Extends the base action set with SelectSkill and DefaultAction.
        /// </summary>
        public override IEnumerable<MenuSettings.MenuItem.ActionType> GetAvailableLayoutActions()
        {
            return
                    GetAvailableLayoutActions(true, true)
                .Concat(
                    new List<MenuSettings.MenuItem.ActionType>
                    {
                        MenuSettings.MenuItem.ActionType.SelectSkill,
                        MenuSettings.MenuItem.ActionType.DefaultAction,
                    }
                )
            ;
        }

    }

    /// <summary>
    /// A general list menu whose content kind (items, party, skills, save slots and so on) comes
    /// from the layout's special-text render objects rather than being fixed by the class.
    /// </summary>
    class LayoutStateMenu: AbstractLayoutState
    {
        /// <summary>
        /// Stays None until ConfigureContentPropertyCallBack reads the drawer. For None,
        /// GetMaximumContentOfType returns -1, so Select leaves the selection alone.
        /// </summary>
        private SpecialTextRenderer.SpecialTexts menuContent = SpecialTextRenderer.SpecialTexts.None;

        internal LayoutStateMenu(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback()
        {
            GameContent.ItemType = ItemType.Normal;
            items.CastFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.CastFilteringTag);
            items.ItemFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.FilteringTag);
            items.SkillFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.SkillFilteringTag);
            // The first selection is set up before the lists are built, so UpdateGameContent
            // builds them for that selection.
            layoutManager.SetFirstSelectProperty();
            UpdateGameContent();
            ConfigureContentProperty();
        }

        public override bool Select()
        {
            if(!base.Select())
            {
                return false;
            }
            // An empty or unknown content kind still counts as handled but changes no selection.
            if(GetMaximumContentOfType(menuContent) <= 0)
            {
                return true;
            }
            switch(menuContent)
            {
                case SpecialTextRenderer.SpecialTexts.Item:
                    SetSelectPropertyForItem();
                    break;
                case SpecialTextRenderer.SpecialTexts.ItemDictionary:
                    SetSelectPropertyForItemDictionary();
                    break;
                case SpecialTextRenderer.SpecialTexts.Party:
                    SetSelectPropertyForCasts();
                    break;
                case SpecialTextRenderer.SpecialTexts.CastDictionary:
                    SetSelectPropertyForCastDictionary();
                    break;
                case SpecialTextRenderer.SpecialTexts.Reserve:
                    SetSelectPropertyForReserves();
                    break;
                case SpecialTextRenderer.SpecialTexts.Skill:
                    SetSelectPropertyForSkill();
                    break;
                case SpecialTextRenderer.SpecialTexts.SkillDictionary:
                    SetSelectPropertyForSkillDictionary();
                    break;
                case SpecialTextRenderer.SpecialTexts.Save:
                    SetSelectPropertyForSaveData();
                    break;
            }
            return true;
        }

        public override bool Decide()
        {
            if(!base.Decide())
            {
                return false;
            }
            OpenSelectLayout();
            return true;
        }

        public override bool Cancel()
        {
            if(!base.Cancel())
            {
                return false;
            }
            // A Compatible layout that cannot be hidden with cancel swallows the cancel silently
            // and stays open.
            if(layoutManager.LayoutNode.Usage == LayoutNode.UsageTypes.Compatible && !layoutManager.CanHideWithCancel)
            {
                return true;
            }

            BackToPrevious();
            // With no previous layout the cancel closes the menu entirely, so it plays the close
            // sound instead of the cancel sound.
            if(layoutManager.PreviousLayoutManager == null)
            {
                Engine.Audio.PlaySound(GameMain.se.menuClose);
            }
            else
            {
                Engine.Audio.PlaySound(GameMain.se.cancel);
            }
            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
            // The item filter is copied into GameContent before the rebuild so both use the same
            // tags.
            GameContent.FilterTagProperties = items.ItemFilterTagProperties;
            CreateItems();
        }

        protected override void UpdateGameContentEndCallBack()
        {
        }

        protected override void CreateItems()
        {
            items.SelectProperty = SelectProperty;
            items.ClearList();
            // The return value is unused. The call is made because GetMaximumContentOfType builds
            // the list for the current content kind when that list is null.
            GetMaximumContentOfType(menuContent);
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            // Every SpecialText render object is checked, so menuContent ends up as the content of
            // the last one. If objects 0 and 2 both hold special text, object 2's kind wins, but
            // each object is sized with the count for its own content.
            for(int i = 0 ; i < LayoutDrawer.RenderObjectsCount; i++)
            {
                if(LayoutDrawer.ContainLayoutType(LayoutType.SpecialText, i))
                {
                    menuContent = LayoutDrawer.GetMostMajorContent(i);
                    if(LayoutDrawer.setContainerNumber)
                    {
                        int max = GetMaximumContentOfType(menuContent);
                        LayoutDrawer.ConfigureContentProperty(max, i);
                    }
                }
            }
        }

        public override double GetSelectedVariableValue()
        {
            return GetVariableValueFromIndex(LayoutDrawer.GetSelectIndex());
        }

        public override double GetHoveringVariableValue()
        {
            return GetVariableValueFromIndex(LayoutDrawer.GetHoveringIndex());
        }

        /// <summary>
        /// Turns a row index into an index in the unfiltered list. With filtered stacks [potion,
        /// ether] and party items [sword, potion, ether], row 1 gives 2, and a row out of range
        /// gives -1. Other content kinds, empty lists, or drawers without container numbering
        /// return the row index itself.
        /// </summary>
        private double GetVariableValueFromIndex(int index)
        {
            if(GetMaximumContentOfType(menuContent) <= 0 || !LayoutDrawer.setContainerNumber)
            {
                return index;
            }
            switch(menuContent)
            {
                case SpecialTextRenderer.SpecialTexts.Item:
                    if(index >= 0 && items.FilteredItemStacks.Count > index)
                    {
                        return GameMain.data.party.Items.IndexOf(items.FilteredItemStacks[index]);
                    }
                    return -1;
                case SpecialTextRenderer.SpecialTexts.Skill:
                    if(index >= 0 && items.FilteredSkills.Count > index)
                    {
                        return SelectProperty.SelectHero.skills.IndexOf(items.FilteredSkills[index]);
                    }
                    return -1;
            }
            return index;
        }

        /// <summary>
        /// Returns the row count for a content kind, building the matching filtered list on first
        /// use. Skill and SkillDictionary share FilteredSkills, so whichever is built first is
        /// reused. Reserve and Save counts come straight from party and settings, and any other
        /// kind gives -1.
        /// </summary>
        private int GetMaximumContentOfType(SpecialTextRenderer.SpecialTexts content)
        {
            switch(content)
            {
                case SpecialTextRenderer.SpecialTexts.Item:
                    if(items.FilteredItemStacks == null)
                    {
                        // The battle or field variant of the item list is picked from
                        // layoutManager.IsBattle when the list is built.
                        if(!layoutManager.IsBattle)
                        {
                            items.CreateItemStackListImpl();
                        }
                        else
                        {
                            items.CreateBattleItemStackListImpl();
                        }
                    }
                    return items.FilteredItemStacks.Count;
                case SpecialTextRenderer.SpecialTexts.ItemDictionary:
                    if(items.FilteredItems == null)
                    {
                        items.CreateItemDictionaryListImpl();
                    }
                    return items.FilteredItems.Count;
                case SpecialTextRenderer.SpecialTexts.Party:
                    if(items.FilteredHeros == null)
                    {
                        items.CreateHeroListImpl();
                    }
                    return items.FilteredHeros.Count;
                case SpecialTextRenderer.SpecialTexts.CastDictionary:
                    if(items.FilteredCasts == null)
                    {
                        items.CreateCastDictionaryListImpl();
                    }
                    return items.FilteredCasts.Count;
                case SpecialTextRenderer.SpecialTexts.Reserve:
                    return GameMain.data.party.ReserveCount;
                case SpecialTextRenderer.SpecialTexts.Skill:
                    if(items.FilteredSkills == null)
                    {
                        items.CreateSkillListImpl();
                    }
                    return items.FilteredSkills.Count;
                case SpecialTextRenderer.SpecialTexts.SkillDictionary:
                    if(items.FilteredSkills == null)
                    {
                        items.CreateSkillDictionaryListImpl();
                    }
                    return items.FilteredSkills.Count;
                case SpecialTextRenderer.SpecialTexts.Save:
                    return GameMain.catalog.getGameSettings(true).saveSlotNum;
                default:
                    break;
            }
            return -1;
        }

        /// <summary>
        /// Does nothing if the item list's battle flag already matches. Otherwise it drops the item
        /// stacks and sizes the content again, which makes GetMaximumContentOfType rebuild them.
        /// </summary>
        public override void SetBattleDisplay(bool isBattle)
        {
            if(items.IsBattleItem == isBattle)
            {
                return;
            }
            items.FilteredItemStacks = null;
            ConfigureContentPropertyCallBack();
        }
    }
}

/*
 * Runs the main menu screen, where one layout can show items, item or skill dictionaries, party
 * members, reserves, skills, casts or save slots. ConfigureContentPropertyCallBack scans the
 * render containers to decide which content type this menu shows and stores it in menuContent.
 * From then on, GetMaximumContentOfType builds the list for that type the first time it is needed
 * and returns its size. Select, CreateItems and index-to-value mapping all work through that one
 * method. Decide opens the next layout, and Cancel goes back, playing a close sound only at the
 * root layout.
 */
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using System.Linq;

namespace Mellero.Engine
{
	//メニュー画面
    internal class LayoutStateMenu : AbstractLayoutState
    {
        /// <summary>
        /// Content type picked by ConfigureContentPropertyCallBack. While it is None,
        /// GetMaximumContentOfType returns -1, so Select skips its per-type step and
        /// GetVariableValueFromIndex returns the raw cursor index.
        /// </summary>
        private SpecialTextRenderer.SpecialTexts menuContent = SpecialTextRenderer.SpecialTexts.None;

		internal LayoutStateMenu(LayoutManager layoutManager) : base(layoutManager)
		{
			this.layoutManager = layoutManager;
		}

		protected override void InitializeCallback()
		{
			// Parses the three filter texts from the layout node before building content.
			// UpdateGameContent runs before ConfigureContentProperty so the lists exist when the
			// containers are sized.
			this.GameContent.ItemType = ItemType.Skill;
			this.items.CastFilterTagProperties	= ItemFilter.CreateFilteringTagFromText(this.layoutManager.LayoutNode.CastFilteringTag);
			this.items.ItemFilterTagProperties	= ItemFilter.CreateFilteringTagFromText(this.layoutManager.LayoutNode.FilteringTag);
			this.items.SkillFilterTagProperties	= ItemFilter.CreateFilteringTagFromText(this.layoutManager.LayoutNode.SkillFilteringTag);
			this.layoutManager.SetFirstSelectProperty();
			UpdateGameContent();
			ConfigureContentProperty();
		}

		public override bool Select()
		{
			if (!base.Select())
            {
				return false;
            }
            // An empty list gives 0 and an unknown type gives -1. In both cases the selection is
            // accepted but no per-type select property is set.
            if(GetMaximumContentOfType(this.menuContent) <= 0)
            {
                return true;
            }
			switch (this.menuContent)
			{
				case SpecialTextRenderer.SpecialTexts.Item:			this.SetSelectPropertyForItem();			break;
				case SpecialTextRenderer.SpecialTexts.ItemDictionary:		this.SetSelectPropertyForItemDictionary();	break;
				case SpecialTextRenderer.SpecialTexts.Party:	this.SetSelectPropertyForCasts();		break;
				case SpecialTextRenderer.SpecialTexts.CastDictionary:			this.SetSelectPropertyForCastDictionary();	break;
				case SpecialTextRenderer.SpecialTexts.Reserve:	this.SetSelectPropertyForReserves();		break;
				case SpecialTextRenderer.SpecialTexts.Skill:			this.SetSelectPropertyForSkill();			break;
				case SpecialTextRenderer.SpecialTexts.SkillDictionary:		this.SetSelectPropertyForSkillDictionary();	break;
                case SpecialTextRenderer.SpecialTexts.Save:			this.SetSelectPropertyForSaveData();		break;
			}
			return true;
        }

		public override bool Decide()
		{
			if (!base.Decide())
            {
                return false;
            }

            OpenSelectLayout();
            return true;
        }

		public override bool Cancel()
		{
			if (!base.Cancel())
            {
                return false;
            }
            // When the node's usage is -1 and this layout may not be hidden by cancel, the cancel
            // is consumed but the layout stays open.
            if ((int)this.layoutManager.LayoutNode.Usage == -1 &&
                !this.layoutManager.CanHideWithCancel)
            {
                return true;
            }

            BackToPrevious();

			// With no previous layout manager this is the outermost menu, so the close sound plays
			// instead of the plain cancel sound.
			if (layoutManager.PreviousLayoutManager == null)
			{
                Audio.PlaySound(this.GameMain.se.menuClose, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
			}
			else
			{
                Audio.PlaySound(this.GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
			}
            return true;
        }

		protected override void UpdateGameContentCallBack()
		{
			// Applies the item filter before CreateItems so the rebuilt lists use it.
			this.GameContent.FilterTagProperties = this.items.ItemFilterTagProperties;
			this.CreateItems();
		}

        protected override void UpdateGameContentEndCallBack()
        {

        }

		protected override void CreateItems()
		{
			this.items.SelectProperty = SelectProperty;
			this.items.ClearList();
			// Called for its side effect: when the list field for the current type is null, this
			// call rebuilds it. The returned count is not needed here.
			GetMaximumContentOfType(this.menuContent);
		}

		protected override void ConfigureContentPropertyCallBack()
		{
			// When several containers report content, the last one that is not None sets
			// menuContent. Each container gets the count for its own content when
			// setContainerNumber is on.
			for (int i = 0; i < this.LayoutDrawer.RenderObjectsCount; i++)
			{
				if (this.LayoutDrawer.ContainLayoutType(Mellero.Common.Rom.MenuSettings.MenuItem.LayoutType.RenderContainer, i))
				{
					var content = this.LayoutDrawer.GetMostMajorContent(i);
					if (content != SpecialTextRenderer.SpecialTexts.None)
					{
						this.menuContent = content;
					}
					if (this.LayoutDrawer.setContainerNumber)
					{
						this.LayoutDrawer.ConfigureContentProperty(this.GetMaximumContentOfType(content), i);
					}
				}
			}
		}

		public override double GetSelectedVariableValue()
		{
			var index = this.LayoutDrawer.GetSelectIndex();
			return GetVariableValueFromIndex(index);
		}

		public override double GetHoveringVariableValue()
		{
			var index = this.LayoutDrawer.GetHoveringIndex();
			return GetVariableValueFromIndex(index);
		}

		/// <summary>
		/// Turns a cursor position in the filtered list into the entry's position in the full list.
		/// For example, with filtered stacks [potion, ether] and party items [sword, potion,
		/// ether], index 1 maps to 2. An out-of-range index gives -1 for items and skills; other
		/// types return the index unchanged.
		/// </summary>
		private double GetVariableValueFromIndex(int index)
		{
			if (GetMaximumContentOfType(this.menuContent) <= 0 || !this.LayoutDrawer.setContainerNumber)
			{
				return index;
			}
			switch (this.menuContent)
			{
				case SpecialTextRenderer.SpecialTexts.Item:
					if(0 <= index && items.FilteredItemStacks.Count > index)
                    {
						return GameMain.data.party.Items.IndexOf(items.FilteredItemStacks[index]);
					}
					return -1;
				case SpecialTextRenderer.SpecialTexts.Skill:
					if(0 <= index && items.FilteredSkills.Count > index)
                    {
						return SelectProperty.SelectHero.skills.IndexOf(items.FilteredSkills[index]);
					}
					return -1;
				default:
					return index;
			}
		}

        /// <summary>
        /// Builds each list lazily, only when its field is null, and returns its count, or -1 for
        /// None or an unlisted type. Skill and SkillDictionary share FilteredSkills, so whichever
        /// list was built first is the one reused. Reserve and Save return counts without building
        /// a list.
        /// </summary>
        private int GetMaximumContentOfType(SpecialTextRenderer.SpecialTexts content)
        {
            switch (content)
            {
                case SpecialTextRenderer.SpecialTexts.Item:
                    if(this.items.FilteredItemStacks == null)
                    {
                        // Battle and field item stacks are built by different methods.
                        // SetBattleDisplay clears the field so the right variant is built on the
                        // next call.
                        if (!layoutManager.IsBattle)
                        {
                            items.CreateItemStackListImpl();
                        }
                        else
                        {
                            items.CreateBattleItemStackListImpl();
                        }
                    }
                    return this.items.FilteredItemStacks.Count;

                case SpecialTextRenderer.SpecialTexts.ItemDictionary:
					if(this.items.FilteredItems == null)
                    {
						this.items.CreateItemDictionaryListImpl();
                    }
                    return this.items.FilteredItems.Count;

                case SpecialTextRenderer.SpecialTexts.Party:
                    if(this.items.FilteredHeros == null)
                    {
                        this.items.CreateHeroListImpl();
                    }

                    return this.items.FilteredHeros.Count;

                case SpecialTextRenderer.SpecialTexts.CastDictionary:
                    if (this.items.FilteredCasts == null)
                    {
                        this.items.CreateCastDictionaryListImpl();
                    }

                    return this.items.FilteredCasts.Count;

                case SpecialTextRenderer.SpecialTexts.Reserve:
                    return this.GameMain.data.party.ReserveCount;

                case SpecialTextRenderer.SpecialTexts.Skill:
                    if(this.items.FilteredSkills == null)
                    {
                        this.items.CreateSkillListImpl();
                    }
                    return this.items.FilteredSkills.Count;

                case SpecialTextRenderer.SpecialTexts.SkillDictionary:
                    if (this.items.FilteredSkills == null)
                    {
                        this.items.CreateSkillDictionaryListImpl();
                    }

                    return this.items.FilteredSkills.Count;

                case SpecialTextRenderer.SpecialTexts.Save:
                    return this.GameMain.catalog.getGameSettings().saveSlotNum;

                default:
                    return -1;
            }
        }

        public override void SetBattleDisplay(bool isBattle)
        {
            //別のウィンドウで切り替え済みの場合は何もせず抜ける
            if (this.items.IsBattleItem == isBattle)
            {
                return;
            }

            // Dropping the stacks makes the recount in ConfigureContentPropertyCallBack rebuild
            // them through GetMaximumContentOfType for the new mode.
            this.items.FilteredItemStacks = null;

            this.ConfigureContentPropertyCallBack();
        }
    }
}

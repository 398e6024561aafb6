/*
 * Shows the item dictionary, a read-only browse list of items. On initialize the item type is set
 * to NORMAL and the layout node's filtering tag is parsed into the shared items filter.
 * UpdateGameContent then rebuilds the list, and each menu container is sized to
 * FilteredItems.Count. Moving the cursor fills the selection through
 * SetSelectPropertyForItemDictionary, and Decide adds nothing beyond the base. Cancel and
 * Terminate both clear the selected item from SelectProperty and GameContent.
 */
using System;
using Mellero.Common;
using static Mellero.Common.GameData.Party;
using Mellero.Common.Rom;

namespace Mellero.Engine {
    internal class LayoutStateItemDictionary : AbstractLayoutState {
        internal LayoutStateItemDictionary(LayoutManager layoutManager) : base(layoutManager) {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback() {
            SelectProperty.SelectItemType = ItemType.NORMAL;
            GameContent.ItemType = SelectProperty.SelectItemType;

            // The filter must be set before UpdateGameContent, because its callback rebuilds the
            // list from it.
            items.ItemFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.FilteringTag);
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        /// <summary>
        /// The selection is cleared so no item detail carries over to the next layout.
        /// </summary>
        public override void Terminate() {
            SelectProperty.SelectItem = null;

            GameContent.ItemStack = SelectProperty.SelectItem;
            GameContent.FilterTagProperties = null;
        }

        public override bool Select() {
            if (!base.Select()) return false;

            SetSelectPropertyForItemDictionary();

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

            SelectProperty.SelectItem = null;
            GameContent.ItemStack = null;
            return true;
        }

        /// <summary>
        /// Filter tags are exposed to GameContent only while the update runs; the end callback
        /// below clears them again.
        /// </summary>
        protected override void UpdateGameContentCallBack() {
            CreateItems();
            GameContent.FilterTagProperties = items.ItemFilterTagProperties;
        }

        protected override void UpdateGameContentEndCallBack() {
            GameContent.FilterTagProperties = null;
        }

        protected override void ConfigureContentPropertyCallBack() {
            // Only render objects containing a MenuContainer are sized, each to the filtered item
            // count.
            for (int i = 0; i < LayoutDrawer.RenderObjectsCount; i++) {
                if (LayoutDrawer.ContainLayoutType(Common.Rom.MenuSettings.MenuItem.LayoutType.MenuContainer, i)) {
                    LayoutDrawer.ConfigureContentProperty(items.FilteredItems.Count, i);
                }
            }

            // The party special text is sized to the current player count.
            LayoutDrawer.ConfigureContentProperty(GameMain.data.party.PlayerCount, true, SpecialTextRenderer.SpecialTexts.Party);
        }

        protected override void CreateItems() {
            items.CreateItemDictionaryListImpl();
        }
    }
}

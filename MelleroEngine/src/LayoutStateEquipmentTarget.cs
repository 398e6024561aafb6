/*
 * Runs the menu step that picks which hero's equipment will be changed. The hero list comes from
 * items.CreateHeroListImpl, filtered by the layout node's cast filtering tag. The cursor index is
 * read as a position in items.FilteredHeros, and the hero found there is written to
 * SelectProperty.SelectHero and GameContent.Hero. Decide opens the next layout, and Cancel returns
 * to the previous one with a cancel sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using MenuItem = Mellero.Common.Rom.MenuSettings.MenuItem;

namespace Mellero.Engine
{
    class LayoutStateEquipmentTarget : AbstractLayoutState
    {
        internal LayoutStateEquipmentTarget(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback()
        {
            // The cast filter is parsed before the first update, so the hero list is built with
            // it.
            items.CastFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.CastFilteringTag);

            // update
            UpdateGameContent();
            // The update runs before configuration here, because configuration needs the filtered
            // hero count.
            ConfigureContentProperty();
        }

        public override bool Select()
        {
            if (!base.Select()) return false;

            // 選択キャラ取得
            int index = LayoutDrawer.GetSelectIndex();
            // An off-list cursor keeps the previously selected hero.
            if (index >= 0 && items.FilteredHeros.Count > index)
            {
                SelectProperty.SelectHero = items.FilteredHeros[index];
            }

            //選択しているキャラをGameContentに反映させる
            var hero = GameContent.Hero;
            GameContent.Hero = SelectProperty.SelectHero;
            // The list is rebuilt only when the hero reference actually changes.
            if(hero != GameContent.Hero)
            {
                UpdateGameContent();
            }

            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide()) { return false; }

            //対象選択に移行
            OpenSelectLayout();

            return true;
        }

        public override bool Cancel()
        {
            if (!base.Cancel()) return false;

            BackToPrevious();

            Audio.PlaySound(GameMain.se.cancel);

            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
            CreateItems();

            // Defaults to the first hero, and the cursor then overrides it when valid. With 2
            // heroes and the cursor at 3, hero 0 is chosen. With an empty list, SelectHero keeps
            // its old value.
            if (items.FilteredHeros.Count > 0) { SelectProperty.SelectHero = items.FilteredHeros[0]; }

            var index = LayoutDrawer.GetSelectIndex();
            if (index >= 0 && items.FilteredHeros.Count > index) { SelectProperty.SelectHero = items.FilteredHeros[index]; }

            GameContent.Hero = SelectProperty.SelectHero;
        }

        protected override void CreateItems()
        {
            items.CreateHeroListImpl();
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            // Each render object that is a MenuContainer gets the filtered hero count as its row
            // count.
            for (int index = 0; index < LayoutDrawer.RenderObjectsCount; index++)
            {
                if (LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.MenuContainer, index))
                {
                    LayoutDrawer.ConfigureContentProperty(items.FilteredHeros.Count, index);
                }
            }
        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // The base action list, with CharaSelect added.
            return GetAvailableLayoutActions(true).Concat(new MenuItem.ActionType[] { MenuItem.ActionType.CharaSelect });
        }

    }
}

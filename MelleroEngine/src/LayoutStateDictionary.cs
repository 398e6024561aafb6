/*
 * Shows a list of picture-book casts, narrowed by the layout node's filtering tag. On
 * initialization the tag text is parsed into filter properties, then game content is updated and
 * the drawer is sized to the list. Selecting maps the drawer's index onto the filtered list and
 * rebuilds content only when the chosen cast changes. Cancelling returns to the previous state and
 * clears the selection. The list of representative casts is gathered from the catalog on the first
 * build and reused, so each later refresh only refilters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mellero.Common.Rom;

namespace Mellero.Engine
{
	class LayoutStateDictionary : AbstractLayoutState
	{
        List<Cast> casts;
        /// <summary>
        /// Stays null until the first CreateItems call, which fills it once; later calls reuse it.
        /// </summary>
        List<Cast> allPictureBookCasts;

        List<ItemFilter.FilterTagProperty> filterTagProperties;

        internal LayoutStateDictionary(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;

            casts = new List<Cast>();
            allPictureBookCasts = null;
            filterTagProperties = new List<ItemFilter.FilterTagProperty>();
        }

        protected override void InitializeCallback()
        {
            // Parsed before UpdateGameContent, because CreateItems filters with these properties.
            filterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.FilteringTag);

            UpdateGameContent();
            ConfigureContentProperty();
        }

        public override bool Select()
        {
            if (base.Select() == false)
            {
                return false;
            }

            // An out-of-range or negative index leaves the previous SelectCast in place.
            if (casts.Count > LayoutDrawer.GetSelectIndex() && LayoutDrawer.GetSelectIndex() >= 0)
            {
                SelectProperty.SelectCast = casts[LayoutDrawer.GetSelectIndex()];
            }

            Cast oldCast = GameContent.Cast;
            GameContent.Cast = SelectProperty.SelectCast;
			// Content is rebuilt only on a real change, so selecting the same row again does not
			// refilter.
			if (oldCast != GameContent.Cast)
			{
				UpdateGameContent();
			}

			return true;
        }

        public override bool Decide()
        {
            if (base.Decide() == false)
            {
                return false;
            }

            return true;
        }

        public override bool Cancel()
        {
            if (base.Cancel() == false)
            {
                return false;
            }

            BackToPrevious();
            // Clearing both the selection and the content cast means the next entry starts with
            // nothing chosen.
            SelectProperty.SelectCast = null;
            GameContent.Cast = null;
            Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);

            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
            CreateItems();
            // The properties are exposed only while content updates, because
            // UpdateGameContentEndCallBack sets them back to null.
            GameContent.FilterTagProperties = filterTagProperties;
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            // Uses the filtered count, so the drawer gets as many slots as CreateItems produced.
            LayoutDrawer.ConfigureContentProperty(casts.Count);
        }

        protected override void UpdateGameContentEndCallBack()
        {
            GameContent.FilterTagProperties = null;
        }

        protected override void CreateItems()
        {
            casts.Clear();

            // 初回のみ pictBook に登録されている すべての図鑑連動の Cast を取得
            if (allPictureBookCasts == null)
            {
                allPictureBookCasts = new List<Cast>();

                // List 化した時点で order が切れてしまうので、index とセットにして必要な要素を抽出できるようにしている。
                foreach (var c in GameMain.catalog.getIndexedItemList<Cast>().OrderBy(x => x.Item2).Select(x => x.Item1).ToList())
                {
                    if (c != null && c.UsePictBook == true)
                    {
                        // 図鑑の代表者の Cast を登録
                        if (c.PictBookCast == Guid.Empty)
                        {
                            // Contains is needed because a member listed earlier may already have
                            // added this representative.
                            if (allPictureBookCasts.Contains(c) == false)
                            {
                                allPictureBookCasts.Add(c);
                            }
                        }
                        // 図鑑の代表者ではない Cast のものを登録。
                        else
                        {
                            // A member is replaced by the cast its guid names, which is kept only
                            // if it also uses the picture book. For example, with members A and B
                            // pointing at R, where R comes later in catalog order, R is added at
                            // A's position, and B and R itself are skipped as duplicates.
                            Cast representCast = GameMain.catalog.getItemFromGuid<Cast>(c.PictBookCast);
                            if (representCast != null && representCast.UsePictBook == true && allPictureBookCasts.Contains(representCast) == false)
                            {
                                allPictureBookCasts.Add(representCast);
                            }
                        }
                    }
                }
            }

            // filterTag で絞り込み開始
            casts = ItemFilter.FilterCasts(GameMain, allPictureBookCasts, filterTagProperties, casts);
        }
    }
}

/*
 * Resolves game-wide content entries to display text: game name and subtitle, map name, play time,
 * money and its name, save page numbers, step count and a status parameter name. Three entry types
 * instead attach a map, mini map or texture-based mini map renderer to the result record and
 * return empty text. In preview mode the map name and page numbers come back as fixed placeholder
 * text rather than live data. Types not handled here yield empty text.
 */
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

namespace Mellero.Engine.GameContentGetter
{
    class GameContentGetter : AbstractContentGetter
    {
        internal GameContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {

        }

        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
        {
            switch (content.type)
            {
                case GameContentParser.ContentType.GAME_NAME:
                    {
                        return gameMain.catalog.getGameSettings().name;
                    }

                case GameContentParser.ContentType.GAME_SUBTITLE:
                    {
                        return gameMain.catalog.getGameSettings().meta.subTitle;
                    }

                case GameContentParser.ContentType.MAP_NAME:
                    {
                        // Outside preview, a missing link anywhere from game to scene to map falls
                        // back to the placeholder name.
                        return isPreview ? "Map Name" : gameMain?.mapScene?.map?.name ?? "Map Name";
                    }

                case GameContentParser.ContentType.PLAYTIME:
                    {
                        // With no game instance this returns null, not empty text; the same holds
                        // for money below.
                        return gameMain?.data.system.GetPlayTime();
                    }

                case GameContentParser.ContentType.MONEY:
                    {
                        return gameMain?.data.party.GetMoney().ToString();
                    }

                case GameContentParser.ContentType.MONEYNAME:
                    {
                        return gameMain.catalog.getGameSettings().glossary.moneyName;
                    }

                case GameContentParser.ContentType.SAVEPAGE:
                    {
                        // Pages are counted from zero, so page 0 shows as "1".
                        return isPreview ? "1" : (owner.ContentPage + 1).ToString();
                    }

                case GameContentParser.ContentType.SAVEMAXPAGEANDPAGESIZE:
                    {
                        // Shows the owner's page size plus one; the preview shows a fixed "99".
                        return isPreview ? "99" : (owner.ContentPageSize + 1).ToString();
                    }

                case GameContentParser.ContentType.MAP_RENDERER:
                    {
                        AbstractRenderObject.RenderProperty renderProperty = owner.Render.CreateRenderProperty();
                        // The renderer is built from the owner's render object and a fresh render
                        // property, anchored top-left, and its usability follows the result's
                        // CanUse flag; the mini map cases below do the same.
                        result.MapRenderer = new MapRenderer(gameMain, catalog, owner.Render, -1, null, renderProperty, MenuSettings.MenuItem.Origin.TopLeft, isPreview, false);
                        result.MapRenderer.EnableCanUse(result.CanUse);
                    }
                    return "";

                case GameContentParser.ContentType.MINIMAP_RENDERER:
                    {
                        AbstractRenderObject.RenderProperty renderProperty = owner.Render.CreateRenderProperty();
                        result.MapRenderer = new MiniMapRenderer(gameMain, catalog, owner.Render, -1, null, renderProperty, MenuSettings.MenuItem.Origin.TopLeft, isPreview, false);
                        result.MapRenderer.EnableCanUse(result.CanUse);
                    }
                    return "";

                case GameContentParser.ContentType.MINIMAP:
                    {
                        result.UseMiniMap = true;
                        // The mini map drawn from a texture of the whole map, clipped as the text is.
                        var miniMap = new MiniMapRenderer2(gameMain, catalog, owner.Render, -1, null, owner.Render.CreateRenderProperty(), MenuSettings.MenuItem.Origin.TopLeft, isPreview, false);
                        // Clipping follows the menu item's setting and stays off when the render
                        // object has no menu item.
                        miniMap.SetClip(owner.Render.MenuItem?.useClipping ?? false);
                        result.MapRenderer = miniMap;
                        result.MapRenderer.EnableCanUse(result.CanUse);
                    }
                    return "";

                case GameContentParser.ContentType.STEPEFFECTPARAMNAME:
                    {
                        // The first attribute selects the status; with no attributes or an unknown
                        // status the text is empty.
                        if (content.attrs.Count > 0)
                        {
                            bool isConsumption;
                            StatusParamInfo statusParamInfo = Engine.Utilities.CatalogUtility.getGameSettings().GetCastStatusParamInfo(content.attrs[0], out isConsumption);

                            if (statusParamInfo != null)
                            {
                                // Consumption statuses are shown by their consumption name, all
                                // others by their regular name.
                                if (!isConsumption)
                                {
                                    return statusParamInfo.Name;
                                }
                                else
                                {
                                    return statusParamInfo.ConsumptionName;
                                }
                            }
                        }
                    }
                    return "";

                case GameContentParser.ContentType.STEPS:
                    {
                        // Unlike play time and money, a missing game instance gives empty text
                        // here.
                        return gameMain?.data.party.Steps.ToString() ?? "";
                    }
            }

            return "";
        }
    }
}

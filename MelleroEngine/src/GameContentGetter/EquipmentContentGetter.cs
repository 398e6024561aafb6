/*
 * Resolves one equipment-related content element of a layout into either a display string or icon
 * data written into this.result, choosing the source by the element's content type. Each type has
 * a preview path and an in-game path. Preview uses sample icon columns or the first Cast in the
 * catalog, and returns a placeholder name such as "EquipName" when a lookup fails. In-game reads
 * the equipment array of gameContent.Hero and the equip slot list from the game settings. The slot
 * comes from content.attrs[0] for most types and from this.index for the select and "Equipping"
 * types, while item images, attribute icons and status text are handed to owner helpers.
 */
using System;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Content getter specialised for equipment elements; the base class supplies catalog, content,
    /// result, index, owner, gameContent and isPreview, and calls GetContent.
    /// </summary>
    class EquipmentContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Number of icon columns the common equip-icon texture is cut into horizontally; icon x
        /// values index into these columns.
        /// </summary>
        const int EQUIP_ICON_AMOUNT = 6;
        /// <summary>
        /// Forwards all dependencies and the preview and thumbnail flags to the base class
        /// unchanged; no equipment-specific state is kept here.
        /// </summary>
        internal EquipmentContentGetter(GameMain gameMain, Mellero.Common.Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail) : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// Icon and image types write into this.result and return an empty string, while text types
        /// return the text itself. refStatusUpDown is passed through by reference only to the
        /// status helpers, so they can report a rise or fall to the caller.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref Mellero.Common.Rom.GameContentParser.StatusUpDown refStatusUpDown)
        {
            // Fetched once up front because the slot list (EquipParamInfoList) and the glossary
            // entry for an empty slot are both read from it by several branches below.
            var gameMainSettings = this.catalog.getGameSettings(true);

            // Types not matched by any case fall out of the switch and get the empty string
            // returned at the end.
            switch (this.content.type)
            {
                // 装備中の装備アイコン
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipIcon:
                    // Preview and in-game build the icon the same way, from the column number in
                    // attrs[0]. Only the in-game side also clears DrawText afterwards.
                    if (this.isPreview)
                    {
                        // サンプルデータ
                        this.result.EquipmentIcon = new Mellero.Common.Resource.Icon.Ref();
                        // The column is taken from the content's first attribute and narrowed to a
                        // byte; row is fixed at 0 because the sheet has a single row when cut
                        // below.
                        this.result.EquipmentIcon.x = (byte)this.content.attrs[0];
                        this.result.EquipmentIcon.y = 0;
                        // Resolves the sprite chosen in game settings. The "as" cast leaves the
                        // image null if the item found is not a Texture, and the null checks below
                        // then skip slicing and loading.
                        this.result.EquipmentIconImageId = this.catalog.getItemFromGuid(this.catalog.getGameSettings(true).GraphicEquipIconsSprite, false) as Mellero.Common.Resource.Texture;
                        // Slicing is forced only when the settings still point at the engine's
                        // common equip-icon texture. A custom sprite keeps whatever slice settings
                        // it already carries.
                        if (this.result.EquipmentIconImageId != null && this.catalog.getGameSettings(true).GraphicEquipIconsSprite == Mellero.Common.Resource.Texture.GetCommonTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.EquipIcons))
                        {
                            // Cut mode with 6 horizontal by 1 vertical cells, so an icon x of 3
                            // selects the fourth cell of the strip.
                            this.result.EquipmentIconImageId.slice = Mellero.Common.Resource.Texture.Slice.Cut;
                            this.result.EquipmentIconImageId.hsliceParam = EQUIP_ICON_AMOUNT;
                            this.result.EquipmentIconImageId.vsliceParam = 1;
                        }
                        if (this.result.EquipmentIconImageId != null)
                        {
                            // Loading happens after the slice fields are set, so the loaded image
                            // sees the cut layout. The wrap mode is then set on the texture that
                            // the load produced.
                            Mellero.Engine.Graphics.LoadImage(this.result.EquipmentIconImageId);
                            this.result.EquipmentIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.REPEAT);
                        }
                    }
                    else
                    {
                        // ゲーム中のデータ
                        this.result.EquipmentIcon = new Mellero.Common.Resource.Icon.Ref();
                        this.result.EquipmentIcon.x = (byte)this.content.attrs[0];
                        this.result.EquipmentIcon.y = 0;
                        this.result.EquipmentIconImageId = this.catalog.getItemFromGuid(this.catalog.getGameSettings(true).GraphicEquipIconsSprite, false) as Mellero.Common.Resource.Texture;
                        if (this.result.EquipmentIconImageId != null && this.catalog.getGameSettings(true).GraphicEquipIconsSprite == Mellero.Common.Resource.Texture.GetCommonTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.EquipIcons))
                        {
                            this.result.EquipmentIconImageId.slice = Mellero.Common.Resource.Texture.Slice.Cut;
                            this.result.EquipmentIconImageId.hsliceParam = EQUIP_ICON_AMOUNT;
                            this.result.EquipmentIconImageId.vsliceParam = 1;
                        }
                        if (this.result.EquipmentIconImageId != null)
                        {
                            Mellero.Engine.Graphics.LoadImage(this.result.EquipmentIconImageId);
                            this.result.EquipmentIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.REPEAT);
                        }

                        // In game only: when the result does not report included content, its
                        // DrawText is emptied.
                        if (this.result.IsContentIncluded() == false)
                        {
                            this.result.DrawText = "";
                        }
                    }
                    break;

                // 装備候補中の装備アイコン
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipSelectIcon:
                    // Unlike EquipIcon, the icon column here is chosen from this.index through a
                    // fixed table rather than from attrs[0]. The table and the code that follows
                    // are the same in preview and in game.
                    if (this.isPreview)
                    {
                        // サンプルの場合、インデックスに応じてアイコンを決定する
                        int[] sampleIconIndex = new int[] { 4, 3, 2, 5, 0, 0 };
                        // The table has six entries, so only index 0 to 5 gets an icon. For
                        // example, index 1 maps to column 3, and index 6 leaves the result's icon
                        // untouched.
                        if (0 <= this.index && this.index < sampleIconIndex.Length)
                        {
                            this.result.EquipmentIcon = new Mellero.Common.Resource.Icon.Ref();
                            this.result.EquipmentIcon.x = (byte)sampleIconIndex[this.index];
                            this.result.EquipmentIcon.y = 0;
                            this.result.EquipmentIconImageId = this.catalog.getItemFromGuid(this.catalog.getGameSettings(true).GraphicEquipIconsSprite, false) as Mellero.Common.Resource.Texture;
                            if (this.result.EquipmentIconImageId != null && this.catalog.getGameSettings(true).GraphicEquipIconsSprite == Mellero.Common.Resource.Texture.GetCommonTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.EquipIcons))
                            {
                                this.result.EquipmentIconImageId.slice = Mellero.Common.Resource.Texture.Slice.Cut;
                                this.result.EquipmentIconImageId.hsliceParam = EQUIP_ICON_AMOUNT;
                                this.result.EquipmentIconImageId.vsliceParam = 1;
                            }
                            if (this.result.EquipmentIconImageId != null)
                            {
                                Mellero.Engine.Graphics.LoadImage(this.result.EquipmentIconImageId);
                                this.result.EquipmentIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.REPEAT);
                            }
                        }
                        else
                        {
                            // In preview an index outside the table shows the placeholder text
                            // "EquipIcon" instead of an icon.
                            return "EquipIcon";
                        }
                    }
                    else
                    {
                        // ゲーム中はインデックスでアイコン取得
                        int[] sampleIconIndex = new int[] { 4, 3, 2, 5, 0, 0 };
                        // The in-game side has no placeholder: an out-of-range index leaves the
                        // icon unset and falls through to the DrawText check.
                        if (0 <= this.index && this.index < sampleIconIndex.Length)
                        {
                            this.result.EquipmentIcon = new Mellero.Common.Resource.Icon.Ref();
                            this.result.EquipmentIcon.x = (byte)sampleIconIndex[this.index];
                            this.result.EquipmentIcon.y = 0;
                            this.result.EquipmentIconImageId = this.catalog.getItemFromGuid(this.catalog.getGameSettings(true).GraphicEquipIconsSprite, false) as Mellero.Common.Resource.Texture;
                            if (this.result.EquipmentIconImageId != null && this.catalog.getGameSettings(true).GraphicEquipIconsSprite == Mellero.Common.Resource.Texture.GetCommonTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.EquipIcons))
                            {
                                this.result.EquipmentIconImageId.slice = Mellero.Common.Resource.Texture.Slice.Cut;
                                this.result.EquipmentIconImageId.hsliceParam = EQUIP_ICON_AMOUNT;
                                this.result.EquipmentIconImageId.vsliceParam = 1;
                            }
                            if (this.result.EquipmentIconImageId != null)
                            {
                                Mellero.Engine.Graphics.LoadImage(this.result.EquipmentIconImageId);
                                this.result.EquipmentIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.REPEAT);
                            }
                        }

                        // Runs whether or not the index was in range, so an in-game element with
                        // no icon and no included content ends up drawing nothing.
                        if (this.result.IsContentIncluded() == false)
                        {
                            this.result.DrawText = "";
                        }
                    }
                    break;

                // 装備候補中の装備部位アイコン
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipPosIcon:
                    {
                        // Slot icons come from the slot definitions in game settings rather than
                        // from the shared sprite, so no slicing is applied here.
                        var equipPosList = gameMainSettings.EquipParamInfoList;
                        // The slot is picked by the element's first attribute. A negative or
                        // too-large value leaves the result untouched, in preview as well as in
                        // game.
                        int equipIndex = this.content.attrs[0];
                        if (0 <= equipIndex && equipIndex < equipPosList.Count)
                        {
                            // The slot's Icon reference is assigned as is, with its own x, y and
                            // guId. The texture is then looked up from that guId.
                            this.result.EquipmentIcon = gameMainSettings.EquipParamInfoList[equipIndex].Icon;
                            this.result.EquipmentIconImageId = catalog.getItemFromGuid(result.EquipmentIcon.guId, false) as Mellero.Common.Resource.Texture;
                            if (this.result.EquipmentIconImageId != null)
                            {
                                Mellero.Engine.Graphics.LoadImage(this.result.EquipmentIconImageId);
                                this.result.EquipmentIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.REPEAT);
                            }

                            // The DrawText clearing is limited to in-game and only happens when
                            // the slot index was valid.
                            if (!this.isPreview && this.result.IsContentIncluded() == false)
                            {
                                this.result.DrawText = "";
                            }
                        }
                    }
                    break;

                // 装備候補中の装備部位アイコン
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipPosIconEquipping:
                    {
                        var equipPosList = gameMainSettings.EquipParamInfoList;
                        // This variant follows this.index instead of attrs[0], so a list of slots
                        // can show one icon per row.
                        if (0 <= this.index && this.index < equipPosList.Count)
                        {
                            // 装備部位に応じて装備アイコンを表示する
                            this.result.EquipmentIcon = equipPosList[this.index].Icon;
                            this.result.EquipmentIconImageId = catalog.getItemFromGuid(result.EquipmentIcon.guId, false) as Mellero.Common.Resource.Texture;
                            if (this.result.EquipmentIconImageId != null)
                            {
                                Mellero.Engine.Graphics.LoadImage(this.result.EquipmentIconImageId);
                                this.result.EquipmentIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.REPEAT);
                            }
                        }
                        else
                        {
                            // An out-of-range index gives the placeholder "EquipPosIcon" in
                            // preview. In game it clears DrawText when no content is included, and
                            // the method returns an empty string.
                            if (this.isPreview)
                            {
                                return "EquipPosIcon";
                            }
                            else if (this.result.IsContentIncluded() == false)
                            {
                                this.result.DrawText = "";
                            }
                        }
                    }
                    break;

                // 装備候補中の装備部位名
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipPosName:
                    {
                        var equipPosList = gameMainSettings.EquipParamInfoList;
                        // Slot name by the element's first attribute. A valid index returns the
                        // configured name in both modes.
                        int equipIndex = this.content.attrs[0];
                        if (0 <= equipIndex && equipIndex < equipPosList.Count)
                        {
                            // 装備部位名を表示する
                            return equipPosList[equipIndex].Name;
                        }
                        else
                        {
                            // Outside the slot list, preview shows the placeholder "EquipPosName"
                            // while in-game falls through to an empty string.
                            if (this.isPreview)
                            {
                                return "EquipPosName";
                            }
                        }
                    }
                    // Reached only by the in-game out-of-range case.
                    return "";

                // 装備部位名
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipPosNameEquipping:
                    {
                        var equipPosList = gameMainSettings.EquipParamInfoList;
                        // Same lookup as EquipPosName but keyed by this.index, for per-row slot
                        // names.
                        if (0 <= this.index && this.index < equipPosList.Count)
                        {
                            // 装備部位名を表示する
                            return equipPosList[this.index].Name;
                        }
                        else
                        {
                            if (this.isPreview)
                            {
                                return "EquipPosName";
                            }
                        }
                    }
                    // Reached only by the in-game out-of-range case.
                    return "";

                // 装備している装備名
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipName:
                    {
                        // Name of the item worn in the slot given by attrs[0]. Preview reads the
                        // first Cast's configured equipment, while in-game reads the hero's actual
                        // equipment.
                        var equipPosList = gameMainSettings.EquipParamInfoList;
                        if (this.isPreview)
                        {
                            // サンプルは装備中のIDを見てテキストを決定する
                            string resultString = "EquipNameX";
                            // Preview has no live party, so the first Cast in the catalog's
                            // filtered list stands in for the wearer. An empty list keeps the
                            // placeholder "EquipNameX".
                            var catList = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), this.isPreview);
                            if (catList.Count > 0)
                            {
                                // まず最初の職業を使用するものとして決定する
                                int equipIndex = this.content.attrs[0];
                                // The clamp keeps the index between 0 and Count, and the check
                                // below then rejects Count itself. For example, with 4 slots and
                                // attrs[0] = 7, the index becomes 4, 4 > 4 is false, and
                                // "EquipNameX" is returned.
                                equipIndex = Math.Min(equipIndex, equipPosList.Count);
                                equipIndex = Math.Max(0, equipIndex);
                                if (equipPosList.Count > equipIndex)
                                {
                                    // 装備部位のGUIDを取得する
                                    var equipPartsGuId = equipPosList[equipIndex].guId;
                                    // The slot's guId selects the Cast's parameter for that slot,
                                    // and its ItemId names the configured item. This chain assumes
                                    // the first list entry is a Cast and that GetParam returns an
                                    // entry.
                                    Guid castEquipmentsGuid = ((catList[0] as Mellero.Common.Rom.Cast).EquipParam.GetParam(equipPartsGuId)).ItemId;
                                    // If the id does not resolve to an NItem, the cast gives null
                                    // and the glossary's word for an empty slot is shown instead
                                    // of a name.
                                    var item = catalog.getItemFromGuid(castEquipmentsGuid, false) as Mellero.Common.Rom.NItem;
                                    if (item != null)
                                    {
                                        return item.name;
                                    }
                                    else
                                    {
                                        // 装備部位に装備がされていなければ「なし」を返す
                                        return gameMainSettings.glossary.nothing;
                                    }
                                }
                            }
                            // Reached when there are no Casts or the clamped index equals the slot
                            // count.
                            return resultString;
                        }
                        else
                        {
                            // ゲーム中は実際に装備してるキャラクターから取得する
                            var castData = this.gameContent?.Hero;
                            if (castData != null)
                            {
                                // 装備品
                                var equipList = castData.equipments;
                                // テキストのインデックスを装備位置として名前を表示する
                                int equipIndex = this.content.attrs[0];
                                // Here attrs[0] indexes the hero's equipment array directly,
                                // without clamping. An out-of-range value yields an empty string,
                                // not a placeholder.
                                if (0 <= equipIndex && equipIndex < equipList.Length)
                                {
                                    var item = equipList[equipIndex];
                                    // A null entry marks an empty slot and is shown with the
                                    // glossary's word for an empty slot.
                                    if (item != null)
                                    {
                                        return item.name;
                                    }
                                    else
                                    {
                                        // 装備部位に装備がされていなければ「なし」を返す
                                        return gameMainSettings.glossary.nothing;
                                    }
                                }
                            }
                        }
                    }
                    // Covers in-game cases with no hero or an index outside the equipment array.
                    return "";
                // 現在装備部位に装備されている装備名
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipNameEquipping:
                    {
                        var equipPosList = gameMainSettings.EquipParamInfoList;
                        if (this.isPreview)
                        {
                            // サンプルは装備中のIDを見てテキストを決定する
                            string resultString = "EquipName";
                            var catList = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), this.isPreview);
                            if (catList.Count > 0)
                            {
                                // まず最初の職業を使用するものとして決定する
                                int equipIndex = this.index;
                                equipIndex = Math.Min(equipIndex, equipPosList.Count);
                                equipIndex = Math.Max(0, equipIndex);
                                if (equipPosList.Count > equipIndex)
                                {
                                    // 装備部位のGUIDを取得する
                                    var equipPartsGuId = equipPosList[equipIndex].guId;
                                    // The first Cast's configured item for the slot; a missing
                                    // NItem becomes the glossary's empty-slot word through the
                                    // null check below.
                                    Guid castEquipmentsGuid = ((catList[0] as Mellero.Common.Rom.Cast).EquipParam.GetParam(equipPartsGuId)).ItemId;
                                    var item = catalog.getItemFromGuid(castEquipmentsGuid, false) as Mellero.Common.Rom.NItem;
                                    if (item != null)
                                    {
                                        resultString = item.name;
                                    }
                                    else
                                    {
                                        // 装備部位に装備がされていなければ「なし」を返す
                                        resultString = gameMainSettings.glossary.nothing;
                                    }
                                }
                            }
                            // The result holds either "EquipName" (no Casts, or the index clamped
                            // onto the slot count), the item name, or the empty-slot word.
                            return resultString;
                        }
                        else
                        {
                            // Unlike EquipName, the in-game path also defaults to the text
                            // "EquipName", so a missing hero or bad index shows that text instead
                            // of an empty string.
                            string resultString = "EquipName";

                            // ゲーム中は実際に装備してるキャラクターから取得する
                            var castData = this.gameContent?.Hero;
                            if (castData != null)
                            {
                                // 装備品
                                var equipList = castData.equipments;

                                // テキストのインデックスを装備位置として装備名を表示する
                                if (0 <= this.index && this.index < equipList.Length)
                                {
                                    // this.index is used as the position in the hero's equipment
                                    // array; a null entry becomes the glossary's empty-slot word.
                                    var item = equipList[this.index];
                                    if (item != null)
                                    {
                                        resultString = item.name;
                                    }
                                    else
                                    {
                                        // 装備部位に装備がされていなければ「なし」を返す
                                        resultString = gameMainSettings.glossary.nothing;
                                    }
                                }
                            }
                            // Every path of this case returns, so control never reaches the next
                            // case label.
                            return resultString;
                        }
                    }

                // 装備している装備画像
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipImage:
                    {
                        var equipPosList = gameMainSettings.EquipParamInfoList;
                        // Item image for the slot in attrs[0]. owner.SetEquipmentItemIconThumbnail
                        // fills the result, and the method itself returns an empty string.
                        if (isPreview)
                        {
                            // サンプルは装備中のIDを見て画像を決定する
                            var catList = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), this.isPreview);
                            // With no Casts in the catalog, preview shows the text "EquipImageX"
                            // instead of an image.
                            if (catList.Count > 0)
                            {
                                // まず最初の職業を使用するものとして決定する
                                int equipIndex = this.content.attrs[0];
                                // Same clamp as EquipName: an attrs[0] equal to or above the slot
                                // count becomes Count, fails the check below, and yields
                                // "EquipImageX".
                                equipIndex = Math.Min(equipIndex, equipPosList.Count);
                                equipIndex = Math.Max(0, equipIndex);
                                if (equipPosList.Count > equipIndex)
                                {
                                    // 装備部位のGUIDを取得する
                                    var equipPartsGuId = equipPosList[equipIndex].guId;
                                    Guid castEquipmentsGuid = ((catList[0] as Mellero.Common.Rom.Cast).EquipParam.GetParam(equipPartsGuId)).ItemId;
                                    // The lookup result is cast to NItem, so a missing or non-item
                                    // id passes null to the owner helper.
                                    this.owner.SetEquipmentItemIconThumbnail(result, catalog.getItemFromGuid(castEquipmentsGuid, false) as Mellero.Common.Rom.NItem);
                                    return "";
                                }
                            }
                            return "EquipImageX";
                        }
                        else
                        {
                            // ゲーム中は実際に装備してるキャラクターから取得する
                            var castData = this.gameContent?.Hero;
                            if (castData != null)
                            {
                                // 装備品
                                var equipList = castData.equipments;
                                int equipIndex = this.content.attrs[0];
                                if (0 <= equipIndex && equipIndex < equipList.Length)
                                {
                                    // The equipment entry is passed as is, including null for an
                                    // empty slot.
                                    this.owner.SetEquipmentItemIconThumbnail(result, equipList[equipIndex]);
                                }
                            }

                            // This check runs even when the owner already set an image, so
                            // DrawText is cleared whenever the result reports no included content.
                            if (!this.result.IsContentIncluded())
                            {
                                this.result.DrawText = "";
                            }

                            return "";
                        }
                    }
                // Image variant keyed by this.index rather than attrs[0], for per-row item images.
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipImageEquipping:
                    {
                        if (isPreview)
                        {
                            // サンプルは装備中のIDを見て画像を決定する
                            var catList = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), this.isPreview);
                            if (catList.Count > 0)
                            {
                                // 装備部位
                                var equipPosList = gameMainSettings.EquipParamInfoList;
                                // まず最初の職業を使用するものとして決定する
                                this.index = Math.Min(this.index, equipPosList.Count);
                                // The clamped value is written back to the this.index field
                                // itself, not to a local, so it stays clamped for any later use of
                                // index on this getter.
                                this.index = Math.Max(0, this.index);
                                // An index clamped onto the slot count fails here, and preview
                                // then shows the text "EquipImage".
                                if (equipPosList.Count > this.index)
                                {
                                    // 装備部位のGUIDを取得する
                                    var equipPartsGuId = equipPosList[this.index].guId;
                                    Guid castEquipmentsGuid = ((catList[0] as Mellero.Common.Rom.Cast).EquipParam.GetParam(equipPartsGuId)).ItemId;
                                    this.owner.SetEquipmentItemIconThumbnail(result, catalog.getItemFromGuid(castEquipmentsGuid, false) as Mellero.Common.Rom.NItem);
                                    return "";
                                }
                            }
                            return "EquipImage";
                        }
                        else
                        {
                            // ゲーム中は実際に装備してるキャラクターから取得する
                            var castData = this.gameContent?.Hero;
                            if (castData != null)
                            {
                                // 装備品
                                var equipList = castData.equipments;
                                if (0 <= this.index && this.index < equipList.Length)
                                {
                                    // Uses the field index directly, the same value that was
                                    // checked just above.
                                    this.owner.SetEquipmentItemIconThumbnail(result, equipList[index]);
                                }
                            }

                            if (this.result.IsContentIncluded() == false)
                            {
                                this.result.DrawText = "";
                            }
                        }
                    }
                    // After the in-game image path the method ends in the final return of an empty
                    // string.
                    break;

                // 装備のステータス
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipStatus:
                    // Text for one stat of the equipment candidate. In preview the Cast list is
                    // indexed by this.index, treated as a character row rather than a slot.
                    if (this.isPreview)
                    {
                        // サンプルは選択候補のキャラクターから取得する
                        var castDataList = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), this.isPreview);
                        // Here the clamp goes to Count - 1, so every index maps onto an existing
                        // Cast. With an empty list it becomes -1, then 0 after the Max, and the
                        // check below fails, so "EquipStatusX" is returned.
                        this.index = Math.Min(this.index, castDataList.Count - 1);
                        this.index = Math.Max(0, this.index);
                        if (castDataList.Count > this.index)
                        {
                            // The preview helper is asked for the stat named by attrs[0], with
                            // false requesting plain status rather than a difference. A null reply
                            // falls back to the placeholder.
                            string previewText = this.GetPreviewChangeParamText(castDataList[this.index] as Mellero.Common.Rom.Cast, this.content.attrs[0], ref refStatusUpDown, false);
                            if (previewText != null)
                            {
                                return previewText;
                            }
                        }
                        return "EquipStatusX";
                    }
                    else
                    {
                        // Status is computed unless AddEmpty is false and the selected stack holds
                        // no item. With AddEmpty true, the owner is asked even when the item is
                        // null.
                        bool isEquip = true;
                        if (this.gameContent.AddEmpty == false)
                        {
                            if (gameContent.ItemStack?.item == null)
                            {
                                isEquip = false;
                            }
                        }
                        if (isEquip)
                        {
                            // Receives the hero, the candidate item, the selected category, the
                            // stat from attrs[0] and the growth factor. Any rise or fall is passed
                            // back through refStatusUpDown.
                            return this.owner.GetEquipmentStatus(gameContent.Hero, this.gameContent.ItemStack?.item, gameContent.SelectEquipmentCategoryIndex, this.content.attrs[0], ref refStatusUpDown, this.content.growthFactor, this.gameContent);
                        }
                        else
                        {
                            return "";
                        }
                    }
                    // 装備のステータスの差分
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipDiffStatus:
                    {
                        // Same preview logic as EquipStatus, with the final true asking the helper
                        // for difference text; it falls back to "EquipDiffStatusX".
                        if (this.isPreview)
                        {
                            // サンプルは選択候補のキャラクターから取得する
                            var castDataList = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), this.isPreview);
                            // Clamped to the last Cast as in EquipStatus. An empty Cast list ends
                            // with the placeholder.
                            this.index = Math.Min(this.index, castDataList.Count - 1);
                            this.index = Math.Max(0, this.index);
                            if (castDataList.Count > this.index)
                            {
                                string previewText = this.GetPreviewChangeParamText(castDataList[this.index] as Mellero.Common.Rom.Cast, this.content.attrs[0], ref refStatusUpDown, true);
                                if (previewText != null)
                                {
                                    return previewText;
                                }
                            }
                            return "EquipDiffStatusX";
                        }
                        else
                        {
                            // The difference is hidden while a layout menu is open but not in
                            // equipment use. If the menu window is not a LayoutMenuController, the
                            // cast gives null and the check is skipped.
                            var uiLayout = this.gameMain.mapScene.menuWindow as LayoutMenuController;
                            if (uiLayout != null && !uiLayout.isUsingEquipment())
                            {
                                return "";
                            }
                            bool isEquip = true;
                            // Same rule as EquipStatus: without AddEmpty, a selection with no item
                            // produces no difference text.
                            if (this.gameContent.AddEmpty == false && gameContent.ItemStack?.item == null)
                            {
                                isEquip = false;
                            }
                            if (isEquip)
                            {
                                // Same arguments as GetEquipmentStatus, but this call asks the
                                // owner for the difference text.
                                return this.owner.GetEquipmentDiffStatus(gameContent.Hero, this.gameContent.ItemStack?.item, gameContent.SelectEquipmentCategoryIndex, this.content.attrs[0], ref refStatusUpDown, this.content.growthFactor, this.gameContent);
                            }
                            else
                            {
                                return "";
                            }
                        }
                    }
                // 装備候補中の属性アイコン
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipAttrIcon:
                    {
                        // Attribute icon of the item in a slot. Preview takes the slot from
                        // this.index, while in-game takes it from attrs[0].
                        var equipPosList = gameMainSettings.EquipParamInfoList;
                        if (this.isPreview)
                        {
                            // サンプルは装備中のIDを見てアイコンを決定する
                            var catList = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), this.isPreview);
                            if (catList.Count > 0)
                            {
                                // まず最初の職業を使用するものとして決定する
                                this.index = Math.Min(this.index, equipPosList.Count);
                                // The clamped index is stored back into this.index. With 3 slots
                                // an index of 5 becomes 3, fails the check below, and shows
                                // "EquipAttrIconX".
                                this.index = Math.Max(0, this.index);
                                if (equipPosList.Count > this.index)
                                {
                                    // 装備部位のGUIDを取得する
                                    var equipPartsGuId = equipPosList[this.index].guId;
                                    Guid castEquipmentsGuid = ((catList[0] as Mellero.Common.Rom.Cast).EquipParam.GetParam(equipPartsGuId)).ItemId;
                                    var item = catalog.getItemFromGuid(castEquipmentsGuid, false) as Mellero.Common.Rom.NItem;
                                    // The final 0 is passed through to the owner helper, and the
                                    // item may be null when the slot's id does not resolve to an
                                    // NItem.
                                    this.owner.SetItemAttributeIconThumbnail(result, item, 0);
                                    return "";
                                }
                            }
                            return "EquipAttrIconX";
                        }
                        else
                        {
                            // ゲーム中は実際に装備してるキャラクターから取得する
                            var castData = this.gameContent?.Hero;
                            if (castData != null)
                            {
                                // 装備品
                                var equipList = castData.equipments;
                                // テキストのインデックスを装備位置としてアイコンを表示する
                                int equipIndex = this.content.attrs[0];
                                // attrs[0] indexes the hero's equipment array. A null entry is
                                // still handed to the owner helper.
                                if (0 <= equipIndex && equipIndex < equipList.Length)
                                {
                                    var item = equipList[equipIndex];
                                    this.owner.SetItemAttributeIconThumbnail(result, item, 0);
                                    return "";
                                }
                                else
                                {
                                    // In game an out-of-range attrs[0] shows the text
                                    // "EquipAttrIcon" rather than nothing.
                                    return "EquipAttrIcon";
                                }
                            }
                            else
                            {
                                // Only when no hero is available is DrawText cleared, and only if
                                // the result reports no included content.
                                if (this.result.IsContentIncluded() == false)
                                {
                                    this.result.DrawText = "";
                                }
                            }

                            return "";
                        }
                    }
                // 現在装備対象箇所に装備されている属性アイコン
                case Mellero.Common.Rom.GameContentParser.ContentType.EquipAttrIconEquipping:
                    {
                        // Attribute-icon variant keyed by this.index in both preview and game, for
                        // the slot currently being equipped.
                        if (this.isPreview)
                        {
                            // サンプルは装備中のIDを見てアイコンを決定する
                            var catList = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), this.isPreview);
                            if (catList.Count > 0)
                            {
                                // 装備部位
                                var equipPosList = gameMainSettings.EquipParamInfoList;
                                // まず最初の職業を使用するものとして決定する
                                this.index = Math.Min(this.index, equipPosList.Count);
                                // Clamping writes into this.index. An index equal to the slot
                                // count after the Min fails the check and shows "EquipAttrIcon".
                                this.index = Math.Max(0, this.index);
                                if (equipPosList.Count > this.index)
                                {
                                    // 装備部位のGUIDを取得する
                                    var equipPartsGuId = equipPosList[this.index].guId;
                                    Guid castEquipmentsGuid = ((catList[0] as Mellero.Common.Rom.Cast).EquipParam.GetParam(equipPartsGuId)).ItemId;
                                    var item = catalog.getItemFromGuid(castEquipmentsGuid, false) as Mellero.Common.Rom.NItem;
                                    // Same owner call as EquipAttrIcon, with the first Cast's
                                    // configured item for the slot, which may be null.
                                    this.owner.SetItemAttributeIconThumbnail(result, item, 0);
                                    return "";
                                }
                            }
                            // Reached when the catalog has no Casts or the index was clamped onto
                            // the slot count.
                            return "EquipAttrIcon";
                        }
                        else
                        {
                            // ゲーム中は実際に装備してるキャラクターから取得する
                            var castData = this.gameContent?.Hero;
                            if (castData != null)
                            {
                                // 装備品
                                var equipList = castData.equipments;
                                // テキストのインデックスを装備位置としてアイコンを表示する
                                if (0 <= this.index && this.index < equipList.Length)
                                {
                                    // Uses the index already range-checked above; an empty slot
                                    // passes null to the owner helper.
                                    var item = equipList[index];
                                    this.owner.SetItemAttributeIconThumbnail(result, item, 0);
                                }
                            }

                            // Runs after any icon assignment, so an in-game result without
                            // included content always loses its DrawText here.
                            if (this.result.IsContentIncluded() == false)
                            {
                                this.result.DrawText = "";
                            }
                        }
                    }
                    // Leaves the switch so the method returns an empty string, since all the
                    // output for this type sits in result.
                    break;
            }
            // Shared exit for the icon types that break out of the switch and for any content type
            // not handled here.
            return "";
        }
    }
}

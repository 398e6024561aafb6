/*
 * Builds the display data for the engine's special text contents. Create and CreateUpdateItem
 * parse a renderer's text once into a cached result and resolve each parsed content through the
 * battle getter and the general content getter. They then join the resolved pieces into a
 * RenderContent that holds coloured text and any images. The getters call back into the many
 * Set*Thumbnail, Get*Status and resistance helpers here, which write textures, Thumbnails or
 * strings into that same RenderContent. Textures pass through CacheImage and Graphics.LoadImage.
 * Every texture or Thumbnail a RenderContent holds is freed in its Release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Color = Microsoft.Xna.Framework.Color;

namespace Mellero.Engine
{
    /// <summary>
    /// GAMECONTENTに対応するデータを生成するクラス
    /// </summary>
    public class GameContentCreator
    {
        /// <summary>
        /// Passed on to both content getters on every Create call. While it is set,
        /// CreateUpdateItem returns null, so preview content is never rebuilt in place.
        /// </summary>
        private bool isPreview = false;            //EXEでの表示内容生成か
        /// <summary>
        /// Passed only to GameContentGetter.Get, in both Create and CreateUpdateItem. The battle
        /// getter call in Create does not receive it.
        /// </summary>
        private bool isThumbnail = false;           //サムネイル用の内容生成か

        /// <summary>
        /// コンテントリストの選択位置
        /// </summary>
        public int ContentIndex { get; set; } = 0;
        /// <summary>
        /// コンテントのページ
        /// </summary>
        public int ContentPage { get; set; } = 0;
        /// <summary>
        /// コンテントのページサイズ
        /// </summary>
        public int ContentPageSize { get; set; } = 0;
        /// <summary>
        /// コンテントが１ページに表示する数
        /// </summary>
        public int OnePageContenAmount { get; set; } = 0;
        /// <summary>
        /// ゲームメインへの参照
        /// </summary>
        private GameMain gameMain = null;
        /// <summary>
        /// カタログ
        /// </summary>
        internal Common.Catalog catalog = null;
        /// <summary>
        /// スペシャルテキスト用のレンダラー
        /// </summary>
        private SpecialTextRenderer specialTextRenderer = null;
        /// <summary>
        /// Read-only access to the renderer given at construction. Create resizes that same stored
        /// renderer's parent container, not the source renderer passed to Create.
        /// </summary>
        internal SpecialTextRenderer Render
        {
            get { return specialTextRenderer; }
        }
        /// <summary>
        /// 情報更新時に使用できるタグのタイプ一覧
        /// </summary>
        private static readonly Common.Rom.GameContentParser.ContentType[] updateValidTypes =
        {
            Common.Rom.GameContentParser.ContentType.DefaultType,
            Common.Rom.GameContentParser.ContentType.If,
            Common.Rom.GameContentParser.ContentType.Else,
            Common.Rom.GameContentParser.ContentType.IfEnd,
            Common.Rom.GameContentParser.ContentType.SpecialFormat,
            Common.Rom.GameContentParser.ContentType.FixedConvert
        };

        /// <summary>
        /// ステータスの比較
        /// </summary>
        public static Common.Rom.GameContentParser.StatusUpDown
            CompareStatus(int inBefore, int inAfter)
        {
            // Plain strict comparison: (5, 8) gives Up, (8, 5) gives Down and (7, 7) gives
            // NoChange. Only the order of the two values matters, not how far apart they are.
            if (inBefore < inAfter) {
                return Common.Rom.GameContentParser.StatusUpDown.Up;
            } else if (inBefore > inAfter) {
                return Common.Rom.GameContentParser.StatusUpDown.Down;
            } else {
                return Common.Rom.GameContentParser.StatusUpDown.NoChange;
            }
        }


        /// <summary>
        /// 値の大小の差分文字列を取得
        /// </summary>
        public static string
            GetStatusDiffText(
                int inBefore,
                int inAfter,
                out Common.Rom.GameContentParser.StatusUpDown
                    outStatusUpDown)
        {
            // The out value is set before any text is built, so callers such as
            // GetEquipmentDiffStatus always get a direction. That holds even when they later throw
            // the text away.
            outStatusUpDown = CompareStatus(inBefore, inAfter);

            // The sign is dropped here because the direction is carried by the resource prefix
            // instead. For before 10 and after 7, diffValue is "3" and the Down prefix is used. If
            // the subtraction lands on int.MinValue, Math.Abs throws OverflowException.
            string diffValue = Math.Abs(inBefore - inAfter).ToString();

            // The default branch covers NoChange, so equal inputs return the no-change prefix
            // followed by "0".
            switch(outStatusUpDown) {
                case Common.Rom.GameContentParser.StatusUpDown.Up:
                    return Properties.Resources.str_statusUp + diffValue;
                case Common.Rom.GameContentParser.StatusUpDown.Down:
                    return Properties.Resources.str_statusDown + diffValue;
                default:
                    return Properties.Resources.str_statusNoChange + diffValue;
            }
        }

        /// <summary>
        /// コンストラクタ(使用しない)
        /// </summary>
        private GameContentCreator()
        {
            // Reachable only through the ": this()" chain of the public constructor, which resets
            // every field before the real values are assigned.
            gameMain = null;
            catalog = null;
            this.ContentIndex = 0;
            this.ContentPage = 0;
            this.specialTextRenderer = null;
            this.isPreview = false;
            this.isThumbnail = false;
        }
        /// <summary>
        /// コンストラクタ(引数付き)
        /// </summary>
        internal GameContentCreator(
            GameMain gameMain, Common.Catalog catalog,
            int contentIndex, int page,
            SpecialTextRenderer specialTextRenderer, bool isPreview, bool isThumbnail)
        : this()
        {
            // The ": this()" call has already cleared all fields, so only the values below are set
            // here. ContentPageSize and OnePageContenAmount keep their initial 0 until a caller
            // sets them.
            this.gameMain = gameMain;
            this.catalog = catalog;

            this.ContentIndex = contentIndex;
            this.ContentPage = page;
            this.specialTextRenderer = specialTextRenderer;
            this.isPreview = isPreview;
            this.isThumbnail = isThumbnail;
        }

        internal bool SetPartyThumbnail(
            RenderContent inResult, Common.GameDataManager savedata)
        {
            // Delegates to SetPartyImageThumbnail with index 0. So this overload fills
            // PartyImageId when a face image exists, and fills PartyThumbnail only as the
            // fallback.
            return SetPartyImageThumbnail(inResult, savedata, 0);
        }

        internal bool SetPartyThumbnail(
            RenderContent inResult, Common.GameDataManager savedata, int index)
        {
            // The live party and the menu's current party characters are saved because
            // RefreshPartyChr rebuilds the shared menu resource for whatever party it is given.
            // They are put back further down.
            var oldparty = gameMain.data.party;
            var oldChars = gameMain.mapScene?.menuWindow?.Res?.partyChars;

            // Builds image instances for the saved game's party, reusing the current character
            // set. If the map scene or menu window is missing, the null-conditional chain yields
            // null and the method returns false.
            var partyImageInstances
                = gameMain.mapScene?.menuWindow?.RefreshPartyChr(
                    savedata.party,
                    gameMain.mapScene?.menuWindow?.Res.partyChars);

            if (partyImageInstances == null) {
                return false;
            }

            // Index must address an existing instance. With three instances, index 2 is the last
            // one accepted and index 3 returns false.
            if (index > partyImageInstances.Length - 1) {
                return false;
            }

            // Rebuilds the menu characters from the saved live party, so the menu shows the
            // current game again. The instances built for savedata stay only in the local
            // variable.
            gameMain.mapScene.menuWindow.Res.partyChars
                = gameMain.mapScene?.menuWindow?.RefreshPartyChr(
                    oldparty,
                    oldChars);

            // The branch depends on the live party's Trainer, not on the saved party's. When a
            // trainer exists, the saved party's member 0 graphic is used and the index is not
            // consulted.
            if (gameMain.data.party.Trainer == null) {
                inResult.PartyThumbnail
                    = Thumbnail.create(
                        partyImageInstances[index].graphic, false);
            }
            else {
                inResult.PartyThumbnail
                    = Thumbnail.create(
                        gameMain.catalog.getItemFromGuid<
                            Common.Resource.GfxResourceBase>(
                                savedata.party.getMemberGraphic(0)), false);
            }

            // Thumbnail.create returns null for a null graphic, so false here means no graphic
            // could be resolved for the chosen member.
            return inResult.PartyThumbnail != null;
        }

        /// <summary>
        /// Same save-party rebuild and restore as SetPartyThumbnail above, but it prefers a face
        /// texture in PartyImageId. It falls back to a PartyThumbnail only when no texture is
        /// found.
        /// </summary>
        internal bool SetPartyImageThumbnail(
            RenderContent inResult, Common.GameDataManager savedata, int index)
        {
            var oldparty = gameMain.data.party;
            var oldChars = gameMain.mapScene?.menuWindow?.Res?.partyChars;
            var partyImageInstances
                = gameMain.mapScene?.menuWindow?.RefreshPartyChr(
                    savedata.party,
                    gameMain.mapScene?.menuWindow?.Res.partyChars);

            if (partyImageInstances == null) {
                return false;
            }

            if (index > partyImageInstances.Length - 1) {
                return false;
            }

            gameMain.mapScene.menuWindow.Res.partyChars
                = gameMain.mapScene?.menuWindow?.RefreshPartyChr(
                    oldparty,
                    oldChars);

            // As in SetPartyThumbnail, the live party's Trainer decides whether the image comes
            // from the rebuilt instance at index or from the saved party's member 0.
            var hero = gameMain.data.party.Trainer;

            if (hero == null) {
                // The instance's image may be null, so the wrap setting is applied through a
                // null-conditional call. The null case is handled by the fallback below.
                inResult.PartyImageId
                    = partyImageInstances[index].image;
                inResult.PartyImageId?.getTexture().setWrap(
                    SharpBrimeTix.WRAPTYPE.WIDTH);
            }
            else {
                // With a trainer, the face resource of saved member 0 is used and index is
                // ignored.
                inResult.PartyImageId
                    = savedata.party.getMemberFaceResource(0);
            }
            // No face texture: the method builds a graphic thumbnail from the same source the
            // branch above chose, and reports success by whether the graphic resolved.
            if (inResult.PartyImageId == null) {
                if (hero == null) {
                    inResult.PartyThumbnail
                        = Thumbnail.create(
                            partyImageInstances[index].graphic, false);
                }
                else {
                    inResult.PartyThumbnail
                        = Thumbnail.create(
                            gameMain.catalog.getItemFromGuid<
                                Common.Resource.GfxResourceBase>(
                                    savedata.party.getMemberGraphic(0)),
                            false);
                }
                return inResult.PartyThumbnail != null;
            }
            // The texture is registered in the shared cache and loaded before getTexture is used
            // to set horizontal wrapping. The same three-step sequence appears in every texture
            // path of this class.
            CacheImage(inResult.PartyImageId);
            Graphics.LoadImage(inResult.PartyImageId);
            inResult.PartyImageId.getTexture().setWrap(
                SharpBrimeTix.WRAPTYPE.WIDTH);
            return true;
        }

        public bool SetPartyThumbnail(
            RenderContent inResult, int inImageInstanceIndex)
        {
            // Uses the menu's already built in-menu party characters directly. Unlike the savedata
            // overloads, nothing is rebuilt or restored.
            var partyImageInstances
                = gameMain.mapScene?.menuWindow?.Res?.partyCharsInMenu;

            // Both ends are checked, so for a four-entry array only indices 0 to 3 produce a
            // thumbnail. A negative or larger index returns false without touching inResult.
            if (partyImageInstances != null &&
                0 <= inImageInstanceIndex &&
                inImageInstanceIndex < partyImageInstances.Length)
            {
                inResult.PartyThumbnail
                    = Thumbnail.create(
                        partyImageInstances[inImageInstanceIndex].graphic, false);

                return inResult.PartyThumbnail != null;
            }
            return false;
        }

        public bool SetPartyImageThumbnail(
            RenderContent inResult, int inImageInstanceIndex)
        {
            var partyImageInstances
                = gameMain.mapScene?.menuWindow?.Res?.partyCharsInMenu;

            if (partyImageInstances != null &&
                0 <= inImageInstanceIndex &&
                inImageInstanceIndex < partyImageInstances.Length)
            {
                // The instance's image texture is preferred. Its graphic is used only when the
                // image is null.
                inResult.PartyImageId
                    = partyImageInstances[inImageInstanceIndex].image;
                if (inResult.PartyImageId == null) {
                    inResult.PartyThumbnail
                        = Thumbnail.create(
                            partyImageInstances[inImageInstanceIndex].graphic,
                            false);
                    return inResult.PartyThumbnail != null;
                }
                CacheImage(inResult.PartyImageId);
                Graphics.LoadImage(inResult.PartyImageId);
                inResult.PartyImageId.getTexture().setWrap(
                    SharpBrimeTix.WRAPTYPE.WIDTH);
                return true;
            }
            return false;
        }

        public bool SetPartyImageThumbnail(
            RenderContent inResult, Common.Rom.Cast inCast)
        {
            // A null cast returns false before inResult is touched, leaving any earlier values in
            // place.
            if (inCast == null) {
                return false;
            }
            // The face resource is resolved through this creator's catalog. When it is null, the
            // cast's Graphic guid becomes a thumbnail instead.
            inResult.PartyImageId = inCast.getFaceResource(catalog);
            if (inResult.PartyImageId == null) {
                inResult.PartyThumbnail
                    = Thumbnail.create(
                        catalog.getItemFromGuid<
                            Common.Resource.GfxResourceBase>(inCast.Graphic),
                        false);
                return inResult.PartyThumbnail != null;
            }
            CacheImage(inResult.PartyImageId);
            Graphics.LoadImage(inResult.PartyImageId);
            inResult.PartyImageId.getTexture().setWrap(
                SharpBrimeTix.WRAPTYPE.WIDTH);

            return true;
        }

        public bool SetPartyThumbnail(
            RenderContent inResult, Common.Rom.Cast inCast)
        {
            if (inCast == null) {
                return false;
            }

            // Unlike SetPartyImageThumbnail, only the cast's graphic is used. No face texture is
            // tried.
            inResult.PartyThumbnail
                = Thumbnail.create(
                    catalog.getItemFromGuid<
                        Common.Resource.GfxResourceBase>(inCast.Graphic),
                    false);

            return inResult.PartyThumbnail != null;
        }

        public bool SetPartyIconThumbnail(
            RenderContent inResult, Common.Rom.Cast inCast)
        {
            if (inCast == null) {
                return false;
            }

            // The icon reference is stored even when its guid does not resolve. The "as" cast
            // gives null when the catalog item is missing or is not a Texture, which selects the
            // fallback below.
            inResult.PartyImageIcon = inCast.icon;
            inResult.PartyIconImageId
                = catalog.getItemFromGuid(
                        inResult.PartyImageIcon.guId, false)
                    as Common.Resource.Texture;

            // Fallback: a thumbnail of the cast's graphic goes into PartyIconThumbnail, and
            // PartyIconImageId stays null.
            if (inResult.PartyIconImageId == null) {
                inResult.PartyIconThumbnail
                    = Thumbnail.create(
                        catalog.getItemFromGuid<
                            Common.Resource.GfxResourceBase>(inCast.Graphic),
                        false);

                return inResult.PartyIconThumbnail != null;
            }
            CacheImage(inResult.PartyIconImageId);
            Graphics.LoadImage(inResult.PartyIconImageId);
            inResult.PartyIconImageId.getTexture().setWrap(
                SharpBrimeTix.WRAPTYPE.WIDTH);
            return true;
        }

        public bool SetPartyIconThumbnail(
            RenderContent inResult, Common.GameDataManager savedata, int index)
        {
            // The index is bounded by the saved party's in-menu player count. With two players,
            // index 2 returns false.
            if (savedata.party.PlayersInMenu.Count <= index) {
                return false;
            }

            // The icon and the fallback graphic both come from the saved party at the same index,
            // so they describe the same member.
            inResult.PartyImageIcon = savedata.party.getMemberIcon(index);

            inResult.PartyIconImageId
                = catalog.getItemFromGuid(
                        inResult.PartyImageIcon.guId, false)
                    as Common.Resource.Texture;

            if (inResult.PartyIconImageId == null) {
                inResult.PartyIconThumbnail
                    = Thumbnail.create(
                        catalog.getItemFromGuid<
                            Common.Resource.GfxResourceBase>(
                                savedata.party.getMemberGraphic(index)),
                        false);

                return inResult.PartyIconThumbnail != null;
            }
            CacheImage(inResult.PartyIconImageId);
            Graphics.LoadImage(inResult.PartyIconImageId);
            inResult.PartyIconImageId.getTexture().setWrap(
                SharpBrimeTix.WRAPTYPE.WIDTH);

            return true;
        }


        internal bool SetItemIconThumbnail(
            RenderContent inResult, Common.Rom.NItem inItem)
        {
            // A null item leaves inResult unchanged and returns false.
            if (inItem == null) {
                return false;
            }
            // For items the icon texture is tried first and the model thumbnail is the fallback.
            // Condition and attribute icons below try the model first instead.
            inResult.ItemIcon = inItem.Icon;
            inResult.ItemIconImageId
                = catalog.getItemFromGuid(
                    inResult.ItemIcon.guId, false)
                        as Common.Resource.Texture;

            // Success through the icon path returns true and leaves ItemIconThumbnail unset.
            if (inResult.ItemIconImageId != null) {
                CacheImage(inResult.ItemIconImageId);
                Graphics.LoadImage(inResult.ItemIconImageId);
                inResult.ItemIconImageId.getTexture().setWrap(
                    SharpBrimeTix.WRAPTYPE.WIDTH);
                return true;
            }

            // Reached only when the icon guid did not resolve to a Texture. The item's model
            // graphic becomes the thumbnail, and the result shows whether that graphic exists.
            inResult.ItemIconThumbnail
                = Thumbnail.create(
                    catalog.getItemFromGuid<
                        Common.Resource.GfxResourceBase>(inItem.model),
                    false);

            return inResult.ItemIconThumbnail != null;
        }

        /// <summary>
        /// Same icon-then-model order as SetItemIconThumbnail, but it writes to the EquipmentItem
        /// fields so an item and an equipment icon can coexist in one RenderContent.
        /// </summary>
        internal bool SetEquipmentItemIconThumbnail(
            RenderContent inResult, Common.Rom.NItem inEquipment)
        {
            if (inEquipment == null) {
                return false;
            }
            inResult.EquipmentItemIcon = inEquipment.Icon;
            inResult.EquipmentItemIconImageId
                = catalog.getItemFromGuid(
                    inResult.EquipmentItemIcon.guId, false)
                        as Common.Resource.Texture;

            if (inResult.EquipmentItemIconImageId != null) {
                CacheImage(inResult.EquipmentItemIconImageId);
                Graphics.LoadImage(
                    inResult.EquipmentItemIconImageId);
                inResult.EquipmentItemIconImageId.getTexture().setWrap(
                    SharpBrimeTix.WRAPTYPE.WIDTH);
                return true;
            }

            inResult.EquipmentItemIconThumbnail
                = Thumbnail.create(
                    catalog.getItemFromGuid<
                        Common.Resource.GfxResourceBase>(inEquipment.model),
                    false);

            return inResult.EquipmentItemIconThumbnail != null;
        }

        /// <summary>
        /// Works out the value a hero's status would take with item placed in equipmentIndex. It
        /// does this by swapping the item in, refreshing the hero's cached effects, reading the
        /// value and then restoring the original equipment. It returns the glossary arrow plus the
        /// new value, or "" when nothing would change.
        /// </summary>
        internal string GetEquipmentStatus(
            Common.GameData.Hero hero, Common.Rom.NItem item,
            int equipmentIndex, int statusIndex,
            ref Common.Rom.GameContentParser.StatusUpDown refStatusUpDown,
            bool growthFactor)
        {
            // A null hero or negative slot returns "" and leaves refStatusUpDown untouched.
            if (hero != null && 0 <= equipmentIndex)
            {
                // アイテムの装備部位と装備スロットが不一致は処理しない
                if (item == null || (!item.IsArmor && !item.IsWeapon)) {
                    // This check runs before the slot is modified, so nothing needs restoring on
                    // this path.
                    return "";
                }

                int before;
                int after;
                int diffXXX;

                // 更新前の装備状態を保持
                var backupItem = hero.equipments[equipmentIndex];


                // 表示用に装備状態を一時的に更新
                hero.equipments[equipmentIndex] = item;

                // Both branches below read statuses while the new item already sits in the slot.
                // Each read before refreshEquipmentEffect still sees the old equipment's cached
                // effects, and that is how "before" differs from "after".
                var gameSettings = catalog.getGameSettings(true);

                if (growthFactor) {
                    bool isConsumption;

                    // isConsumption picks which status store holds the parameter. A null param
                    // means statusIndex names no configured parameter.
                    var param
                        = gameSettings.GetCastStatusParamInfo(
                            statusIndex,
                            out isConsumption);

                    // The slot is restored before this early return. refreshEquipmentEffect has
                    // not run yet, so the hero's cache was never changed.
                    if (param == null) {
                        hero.equipments[equipmentIndex] = backupItem;
                        return "";
                    }

                    // The chosen store is read both before and after the refresh below.
                    var currentStatus
                        = isConsumption
                            ? hero.consumptionStatusValue
                            : hero.statusValue;

                    // Read before the refresh, so it reflects the old equipment even though the
                    // slot already holds the new item.
                    before
                        = currentStatus.GetStatus(
                            param.guId);

                    // For the "atk" and "def" keys the hero's attack or defense base is added, so
                    // the shown figure includes it. The same addition is applied to "after" below.
                    switch(param.Key) {
                        case "atk":
                            before += hero.attackBase;
                            break;
                        case "def":
                            before += hero.defenseBase;
                            break;
                    }

                    // Recomputes the hero's equipment effects with the candidate item in the slot.
                    hero.refreshEquipmentEffect(false, true);

                    after
                        = currentStatus.GetStatus(param.guId);

                    // diffXXX is the item's own configured change for this parameter, or 0. It
                    // lets a change be shown even when before and after are equal.
                    var prmInfo
                        = item?
                            .EffectParamSettings?
                                .GetStatusChangeEffectParam(param.guId);

                    diffXXX = prmInfo?.ChangeParam ?? 0;

                    // Mirrors the base addition made to "before", so the two values compare like
                    // with like.
                    switch(param.Key) {
                        case "atk":
                            after += hero.attackBase;
                            break;
                        case "def":
                            after += hero.defenseBase;
                            break;
                    }
                } else {
                    // 表示している合成ステータス値の更新前の項目値
                    var status = new int[] {
                            hero.level,
                            hero.maxHitpoint,
                            hero.hitpoint,
                            hero.maxMagicpoint,
                            hero.magicpoint,
                            hero.power,
                            hero.vitality,
                            hero.magic,
                            hero.speed,
                            hero.exp,
                            // XXX 全体計算が走るのでキャッシュしたものを設定
                            Common.Misc.GetExpInfo(hero)
                                ?.currentLevelRemainingExp ?? 0,
                            hero.power + hero.attackBase,
                            hero.elementAttack,
                            hero.vitality + hero.defenseBase,
                            Math.Min(100, hero.dexterityBase),
                            Math.Min(100, hero.evasionBase),
                            Math.Min(100, hero.critical),
                            hero.rom.money,
                            hero.maxLevel,
                            hero.CurrentExp,
                        };

                    // Indices past the 20-entry table return "" after restoring the slot. No
                    // refresh is needed because none has happened yet.
                    if (statusIndex >= status.Length) {
                        hero.equipments[equipmentIndex] = backupItem;
                        return "";
                    }

                    // Taken from the table built before the refresh, so it is the value with the
                    // old equipment.
                    before = status[statusIndex];


                    // 武器
                    var atk = 0;
                    // Only weapons carry an attribute attack value, which goes into entry 12 of
                    // the table below.
                    if (item != null && item.IsWeapon) {
                        atk = item.weapon.attrAttack;
                    }

                    // The effect table lines up with the status table: entry 7 is magic, 8 speed,
                    // 11 attack, 12 weapon attribute attack, 13 defense, 15 evasion and 16
                    // critical, and all others are 0. Its 20 entries match the status table.
                    var itemEffect = new int[20];
                    if (item != null) {
                        itemEffect = new int[]
                        {
                            0, 0, 0, 0, 0, 0, 0, item.Magic, item.Speed,
                            0, 0, item.Attack, atk, item.Defense, 0,
                            item.Evasion, item.Critical, 0, 0, 0
                        };
                    }

                    // 表示用に装備状態を一時的に更新
                    hero.refreshEquipmentEffect(false, true);

                    // 表示している合成ステータス値の適用後の項目値
                    status = new int[] {
                            hero.level,
                            hero.maxHitpoint,
                            hero.hitpoint,
                            hero.maxMagicpoint,
                            hero.magicpoint,
                            hero.power,
                            hero.vitality,
                            hero.magic,
                            hero.speed,
                            hero.exp,
                            // XXX ステータス計算が走るのでキャッシュしたものを設定
                            hero.rom.levelUpExpList[hero.level - 1] - hero.exp,
                            hero.power + hero.attackBase,
                            hero.elementAttack,
                            hero.vitality + hero.defenseBase,
                            Math.Min(100, hero.dexterityBase),
                            Math.Min(100, hero.evasionBase),
                            Math.Min(100, hero.critical),
                            hero.rom.money,
                            hero.maxLevel,
                            hero.CurrentExp,
                        };

                    // Entry 10 of this second table is taken from the level-up list at hero.level
                    // - 1 minus exp rather than from GetExpInfo. This relies on hero.level being
                    // at least 1 and within the list.
                    after = status[statusIndex];

                    // 武器、防具のステータス増減値
                    diffXXX = itemEffect[statusIndex];
                }


                // 装備状態を復元
                hero.equipments[equipmentIndex] = backupItem;
                // ステータスキャッシュを更新
                hero.refreshEquipmentEffect(false, true);


                // The slot has been restored and refreshed above, so the hero's cache matches its
                // real equipment again. The arrow comes from GameMain.instance's catalog, not this
                // creator's catalog.
                var arrow
                    = GameMain.instance.catalog.getGameSettings(
                        true).glossary.Arrow;

                // Before 12 and after 15 set Up and return arrow + "15". With before 12, after 12
                // and an item change of 3, the method sets NoChange and still returns arrow +
                // "12". With no difference and no item change it returns "" without touching
                // refStatusUpDown.
                if (before == after && diffXXX == 0) {
                    return "";
                } else if (before < after) {
                    refStatusUpDown
                        = Common.Rom.GameContentParser.StatusUpDown.Up;
                } else if (before > after) {
                    refStatusUpDown
                        = Common.Rom.GameContentParser.StatusUpDown.Down;
                } else {
                    refStatusUpDown
                        = Common.Rom.GameContentParser.StatusUpDown.NoChange;
                }
                // The text shows only the new value. The direction travels through
                // refStatusUpDown.
                return arrow + after.ToString();
            }
            // Reached when hero is null or equipmentIndex is negative.
            return "";
        }

        /// <summary>
        /// 適用前後の変化を含めた差し引き値のステータス取得
        /// </summary>
        internal string GetEquipmentStatus(
            Common.GameData.Hero hero, Common.Rom.NItem item,
            int equipmentIndex, int statusIndex,
            ref Common.Rom.GameContentParser.StatusUpDown refStatusUpDown,
            bool growthFactor, AbstractRenderObject.GameContent gameContent)
        {
            // Unlike the first overload, a null item passes this check and goes on to
            // GetEquippedStatus. Only a non-null item that is neither armor nor weapon is rejected
            // here.
            if (item != null && !item.IsArmor && !item.IsWeapon) {
                return "";
            }

            // The tuple holds (valid, before, after, item change). Item1 false means the current
            // equipment has no value for this status.
            var rt = GetEquippedStatus(
                             hero, item, equipmentIndex, statusIndex,
                             ref refStatusUpDown, growthFactor, gameContent);
            // An invalid tuple returns "" with refStatusUpDown unchanged.
            if (!rt.Item1) {
                return "";
            }

            var arrow
                = GameMain.instance.catalog.getGameSettings(
                    true).glossary.Arrow;

            // Same decision as the first overload. Equal values with no item change give "".
            // Otherwise the direction is set, and the text is the arrow plus the "after" value
            // from the tuple.
            if (rt.Item2 == rt.Item3 && rt.Item4 == 0) {
                return "";
            } else if (rt.Item2 < rt.Item3) {
                refStatusUpDown
                    = Common.Rom.GameContentParser.StatusUpDown.Up;
            } else if (rt.Item2 > rt.Item3) {
                refStatusUpDown
                    = Common.Rom.GameContentParser.StatusUpDown.Down;
            } else {
                refStatusUpDown
                    = Common.Rom.GameContentParser.StatusUpDown.NoChange;
            }
            return arrow + rt.Item3.ToString();
        }

        /// <summary>
        /// 適用前後の変化を含めた差し引き値のステータス比較結果文字列取得
        /// </summary>
        internal string GetEquipmentDiffStatus(
            Common.GameData.Hero hero, Common.Rom.NItem item,
            int equipmentIndex, int statusIndex,
            ref Common.Rom.GameContentParser.StatusUpDown refStatusUpDown,
            bool growthFactor, AbstractRenderObject.GameContent gameContent)
        {
            // Same item filter as GetEquipmentStatus above, so a null item is allowed through.
            if (item != null && !item.IsArmor && !item.IsWeapon) {
                return "";
            }

            // Shares GetEquippedStatus with GetEquipmentStatus, so both show the same before and
            // after values and differ only in how they format them.
            var rt = GetEquippedStatus(
                             hero, item, equipmentIndex, statusIndex,
                             ref refStatusUpDown, growthFactor, gameContent);
            if (!rt.Item1) {
                return "";
            }

            // GetStatusDiffText overwrites refStatusUpDown even when "" is returned below. For
            // before 10 and after 7 the result is the Down prefix followed by "3".
            string diffStr
                = GetStatusDiffText(rt.Item2, rt.Item3, out refStatusUpDown);

            // NoChange with a zero item change gives "". NoChange with a nonzero item change still
            // returns the no-change text with "0".
            if (refStatusUpDown == Common.Rom.GameContentParser.StatusUpDown.NoChange
                    && rt.Item4 == 0)
            {
                return "";
            }

            return diffStr;
        }

        /// <summary>
        /// Computes before, after and the item's own change without swapping equipment. It compares
        /// the hero's current ItemEffect with the one the content's ItemEffect returns for the
        /// candidate item. It never writes refStatusUpDown.
        /// </summary>
        private ValueTuple<bool, int, int, int> GetEquippedStatus(
            Common.GameData.Hero hero, Common.Rom.NItem item,
            int equipmentIndex, int statusIndex,
            ref Common.Rom.GameContentParser.StatusUpDown refStatusUpDown,
            bool growthFactor, AbstractRenderObject.GameContent gameContent)
        {
            // Default result with Item1 false, returned for a null hero, a negative slot or a
            // status the current effect lacks.
            var ret = new ValueTuple<bool, int, int, int>(false, 0, 0, 0);

            if (hero != null && 0 <= equipmentIndex)
            {
                int diff = 0;

                var gameSettings = catalog.getGameSettings(true);

                // Describes the hero's current equipment in this slot and serves as both the
                // "before" source and the fallback for "after".
                var curItemEffect = new AbstractRenderObject.ItemEffect(
                                                        hero, equipmentIndex,
                                                        growthFactor,
                                                        gameSettings);

                // If the current effect is invalid, or has no value for this status, the status is
                // treated as not applicable and the caller shows "".
                if (!curItemEffect.IsValid(growthFactor)
                        || !curItemEffect.HasValue(
                                statusIndex, growthFactor))
                {
                    return ret;
                }

                // マウスカーソル移動先データでの装備効果を取得
                // XXX インジケータのウインドウ上にマウスカーソルが
                //     移動した時は 必ず呼び出されるのでこまめに
                //     再計算している
                var itemEffect
                    = gameContent.ItemEffect.GetItemEffect(
                                                hero, item, equipmentIndex,
                                                growthFactor,
                                                gameSettings, curItemEffect);

                // An invalid candidate effect is replaced by the current one. Then before equals
                // after, and only the item change can make the caller show anything.
                if (!itemEffect.IsValid(growthFactor)) {
                    itemEffect = curItemEffect;
                }


                // Always read from the current equipment's effect.
                int before
                    = curItemEffect.GetValue(
                        statusIndex, growthFactor);

                // If the candidate has no value for this status, after equals before.
                int after
                    = itemEffect.HasValue(statusIndex, growthFactor)
                        ? itemEffect.GetValue(
                            statusIndex, growthFactor)
                        : before;

                // In growth mode the item change is the ChangeParam of the item's status-change
                // effect for the parameter at statusIndex, or 0 when the item or its settings have
                // none.
                if (growthFactor) {
                    var param
                        = gameSettings.GetCastStatusParamInfo(statusIndex);

                    var prmInfo
                        = item?
                            .EffectParamSettings?
                                .GetStatusChangeEffectParam(param.guId);

                    diff = prmInfo?.ChangeParam ?? 0;
                } else {
                    // 攻撃属性の補正値
                    var atk = 0;
                    // Only a weapon contributes the attribute attack value used at table entry 12.
                    if (item != null && item.IsWeapon) {
                        atk = item.weapon.attrAttack;
                    }

                    if (item != null) {
                        // Same 20-entry layout as the effect table in the first GetEquipmentStatus
                        // overload. With a null item, diff stays 0.
                        var changeValue = new int[]
                        {
                            0, 0, 0, 0, 0, 0, 0, item.Magic, item.Speed,
                            0, 0, item.Attack, atk, item.Defense, 0,
                            item.Evasion, item.Critical, 0, 0, 0
                        };
                        diff = changeValue[statusIndex];
                    }
                }

                // Item1 true tells the callers that before and after are meaningful for this
                // status.
                return new ValueTuple<bool, int, int, int>(
                               true, before, after, diff);
            }
            return ret;
        }

        public string SetConditionName(
            Dictionary<Guid, Common.GameData.Hero.ConditionInfo> conditionInfoDic, int getIndex = -1)
        {
            // An empty dictionary returns an empty string at once. Otherwise the walk follows ROM
            // list order, not dictionary order.
            if (conditionInfoDic.Count > 0) {
                int index = 0;
                // Only conditions present in the dictionary are counted. With getIndex -1 the
                // first present condition wins. For conditions A, B and C in ROM order with A and
                // C present, getIndex 1 returns C's name.
                foreach (Common.Rom.Condition makeupItem in Engine.GameContentCreatorSub.GameContentGetter.GetRomList<Common.Rom.Condition>()) {
                    if (conditionInfoDic.ContainsKey(makeupItem.guId)) {
                        if (getIndex == -1) {
                            return makeupItem.Name;
                        } else if (index == getIndex) {
                            return makeupItem.Name;
                        }
                        // The counter grows only for present conditions, so getIndex is a position
                        // among the hero's active conditions.
                        index++;
                    }
                }
            }

            return string.Empty;
        }

        public bool SetConditionIconThumbnail(RenderContent inResult,
            Dictionary<Guid, Common.GameData.Hero.ConditionInfo> conditionInfoDic, int getIndex = -1)
        {
            // Walks conditions in ROM order like SetConditionName, but it also has to deal with
            // conditions that have no icon.
            if (conditionInfoDic.Count > 0)
            {
                int index = 0;
                foreach (Common.Rom.Condition makeupItem in Engine.GameContentCreatorSub.GameContentGetter.GetRomList<Common.Rom.Condition>())
                {
                    if (conditionInfoDic.ContainsKey(makeupItem.guId)) {
                        // A present condition with an empty icon guid is skipped when getIndex is
                        // -1. When it is exactly the requested position, the method returns false
                        // rather than moving on to a later condition.
                        if (makeupItem.Icon.guId == Guid.Empty) {
                            if (getIndex == -1) {
                                continue;
                            } else {
                                if (index == getIndex) {
                                    return false;
                                } else {
                                    index++;
                                    continue;
                                }
                            }
                        }
                        // With getIndex -1 the walk continues past conditions whose thumbnail
                        // setup fails and stops at the first success.
                        if (getIndex == -1) {
                            if (SetConditionIconThumbnail(inResult, makeupItem)) {
                                return true;
                            }
                        } else {
                            if (index == getIndex) {
                                if (SetConditionIconThumbnail(inResult, makeupItem)) {
                                    return true;
                                }
                            }
                        }
                        // Counted only for present conditions with an icon guid that were not
                        // returned, so positions stay aligned with the hero's active conditions.
                        index++;
                    }
                }
            }
            return false;
        }


        internal bool SetConditionIconThumbnail(
            RenderContent inResult, Common.Rom.Condition inCondition)
        {
            // A null condition, including one from SetItemAttributeIconThumbnail's failed lookup,
            // returns false.
            if (inCondition == null) {
                return false;
            }

            // Unlike item icons, the model thumbnail is tried first here.
            inResult.ConditionIconThumbnail
                = Thumbnail.create(
                    catalog.getItemFromGuid<
                        Common.Resource.GfxResourceBase>(inCondition.model),
                    false);

            // The icon texture is tried only when no model thumbnail could be built. When a
            // thumbnail is built, the method still reaches the final return false while
            // ConditionIconThumbnail stays set.
            if (inResult.ConditionIconThumbnail == null) {
                inResult.ConditionIcon = inCondition.icon;
                inResult.ConditionIconImageId
                    = catalog.getItemFromGuid(
                        inResult.ConditionIcon.guId, false)
                            as Common.Resource.Texture;

                if (inResult.ConditionIconImageId != null) {
                    CacheImage(inResult.ConditionIconImageId);
                    Graphics.LoadImage(
                        inResult.ConditionIconImageId);
                    inResult.ConditionIconImageId.getTexture().setWrap(
                        SharpBrimeTix.WRAPTYPE.WIDTH);
                    return true;
                }
            }
            // True is returned only from the icon-texture path above.
            return false;
        }

        internal bool SetItemAttributeIconThumbnail(
            RenderContent inResult, Common.Rom.NItem item, int attributeIndex)
        {
            // The attributeIndex argument plays no part in the lookup. The weapon's
            // AttackAttribute guid alone decides the icon.
            if (item == null) {
                return false;
            }

            Common.Rom.Attribute attr = null;
            // For non-weapons attr stays null, so the condition branch is taken with a null
            // condition and returns false.
            if (item.IsWeapon) {
                attr = catalog.getItemFromGuid(
                            item.AttackAttribute, false)
                       as Common.Rom.Attribute;
            }

            // The same guid is first resolved as an Attribute. If it is not one, it is resolved
            // again as a Condition, so a weapon can point to either kind.
            if (attr != null) {
                return SetAttributeIconThumbnail(inResult, attr);
            } else {
                // 属性情報が取れなかった時は状態異常情報を試す
                Common.Rom.Condition condition = null;
                if (item.IsWeapon) {
                    condition = catalog.getItemFromGuid(
                                item.AttackAttribute, false)
                                as Common.Rom.Condition;
                }
                return SetConditionIconThumbnail(inResult, condition);
            }
        }

        /// <summary>
        /// The hero is only checked for null. The icon comes from the position in the catalog's
        /// filtered attribute list, so the same index gives the same icon for every hero.
        /// </summary>
        public bool SetHeroResistanceIconThumbnail(
            RenderContent inResult, Common.GameData.Hero hero,
            int attributeIndex)
        {
            if (hero == null) {
                return false;
            }

            // Index 0 is the first attribute of the filtered list. An index at or past its count
            // returns false.
            var attrs = catalog.getFilteredItemList(
                            typeof(Common.Rom.Attribute), true);
            if (attrs.Count <= attributeIndex) {
                return false;
            }

            return SetAttributeIconThumbnail(
                       inResult, attrs[attributeIndex] as Common.Rom.Attribute);
        }

        /// <summary>
        /// Same as the hero overload: cast is checked for null and the icon depends only on
        /// attributeIndex.
        /// </summary>
        public bool SetCastResistanceIconThumbnail(
            RenderContent inResult, Common.Rom.Cast cast, int attributeIndex)
        {
            if (cast == null) {
                return false;
            }

            var attrs = catalog.getFilteredItemList(
                            typeof(Common.Rom.Attribute), true);
            if (attrs.Count <= attributeIndex) {
                return false;
            }

            return SetAttributeIconThumbnail(
                       inResult, attrs[attributeIndex] as Common.Rom.Attribute);
        }

        /// <summary>
        /// Same attribute-list lookup as the two overloads above, with no hero or cast needed.
        /// </summary>
        public bool SetResistanceIconThumbnail(
            RenderContent inResult, int attributeIndex)
        {
            var attrs = catalog.getFilteredItemList(
                            typeof(Common.Rom.Attribute), true);
            if (attrs.Count <= attributeIndex) {
                return false;
            }

            return SetAttributeIconThumbnail(
                       inResult, attrs[attributeIndex] as Common.Rom.Attribute);
        }

        /// <summary>
        /// Uses the defense attribute stored on the hero's ROM cast. A guid that does not resolve
        /// to an Attribute gives null, and the call below returns false.
        /// </summary>
        public bool SetHeroAttributeIconThumbnail(
            RenderContent inResult, Common.GameData.Hero hero)
        {
            if (hero == null) {
                return false;
            }

            var attr = catalog.getItemFromGuid(
                            hero.rom.AttrDefense, false)
                            as Common.Rom.Attribute;

            return SetAttributeIconThumbnail(inResult, attr);
        }

        /// <summary>
        /// Same as the hero overload but reads AttrDefense from the cast itself.
        /// </summary>
        public bool SetCastAttributeIconThumbnail(
            RenderContent inResult, Common.Rom.Cast cast)
        {
            if (cast == null) {
                return false;
            }

            var attr = catalog.getItemFromGuid(
                            cast.AttrDefense, false)
                            as Common.Rom.Attribute;

            return SetAttributeIconThumbnail(inResult, attr);
        }

        /// <summary>
        /// Resolves the attribute guid held in an AttributeInfo entry, then shares the icon logic
        /// below.
        /// </summary>
        internal bool SetAttributeIconThumbnail(
            RenderContent inResult, Common.Rom.AttributeInfo inAttribute)
        {
            if (inAttribute == null) {
                return false;
            }

            var attr = catalog.getItemFromGuid(
                            inAttribute.attribute, false)
                            as Common.Rom.Attribute;
            if (attr == null) {
                return false;
            }

            return SetAttributeIconThumbnail(inResult, attr);
        }

        /// <summary>
        /// Shares the model-first, icon-second order of SetConditionIconThumbnail.
        /// </summary>
        internal bool SetAttributeIconThumbnail(
            RenderContent inResult, Common.Rom.Attribute attribute)
        {
            if (attribute == null) {
                return false;
            }

            inResult.AttributeIconThumbnail
                = Thumbnail.create(
                    catalog.getItemFromGuid<
                        Common.Resource.GfxResourceBase>(attribute.model),
                    false);

            // The icon texture is tried only when the model graphic did not resolve. When a model
            // thumbnail is built, AttributeIconThumbnail is set but the method returns false.
            if (inResult.AttributeIconThumbnail == null) {
                inResult.AttributeIcon = attribute.icon;
                inResult.AttributeIconImageId
                    = catalog.getItemFromGuid(
                        inResult.AttributeIcon.guId, false)
                            as Common.Resource.Texture;

                if (inResult.AttributeIconImageId != null) {
                    CacheImage(inResult.AttributeIconImageId);
                    Graphics.LoadImage(
                        inResult.AttributeIconImageId);
                    inResult.AttributeIconImageId.getTexture().setWrap(
                        SharpBrimeTix.WRAPTYPE.WIDTH);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// isSubClass selects SideJob over Job. A missing or non-Job catalog entry gives "".
        /// </summary>
        public string GetCastJobName(Common.Rom.Cast cast, bool isSubClass)
        {
            if (cast == null) {
                return "";
            }

            var job
                = isSubClass
                    ? catalog.getItemFromGuid(
                        cast.SideJob, false)
                      as Common.Rom.Job
                    : catalog.getItemFromGuid(
                        cast.Job, false)
                      as Common.Rom.Job;

            if (job == null) {
                return "";
            }

            return job.name;
        }

        /// <summary>
        /// Same lookup as GetCastJobName, but returns the Job's level as text.
        /// </summary>
        public string GetCastJobLevel(Common.Rom.Cast cast, bool isSubClass)
        {
            if (cast == null) {
                return "";
            }

            var job
                = isSubClass
                    ? catalog.getItemFromGuid(
                        cast.SideJob, false)
                      as Common.Rom.Job
                    : catalog.getItemFromGuid(
                        cast.Job, false)
                      as Common.Rom.Job;

            if (job == null) {
                return "";
            }

            return job.level.ToString();
        }

        /// <summary>
        /// Reads the hero's live job cast objects, not the ROM guids, and passes the cast's rom to
        /// SetJobIcon.
        /// </summary>
        public bool SetHeroJobIcon(
            RenderContent inResult, Common.GameData.Hero hero, bool isSubClass)
        {
            if (hero == null) {
                return false;
            }

            var cast
                = isSubClass
                    ? hero.sideJobCast
                    : hero.jobCast;

            if (cast == null) {
                return false;
            }

            return SetJobIcon(inResult, cast.rom);
        }

        /// <summary>
        /// Resolves the job from the cast's ROM guids, then defers to SetJobIcon.
        /// </summary>
        public bool SetCastJobIcon(
            RenderContent inResult, Common.Rom.Cast cast, bool isSubClass)
        {
            if (cast == null) {
                return false;
            }

            var job
                = isSubClass
                    ? catalog.getItemFromGuid(
                        cast.SideJob, false)
                      as Common.Rom.Job
                    : catalog.getItemFromGuid(
                        cast.Job, false)
                      as Common.Rom.Job;

            if (job == null) {
                return false;
            }

            return SetJobIcon(inResult, job);
        }


        /// <summary>
        /// Unlike the other icon setters, there is no thumbnail fallback. A job whose icon guid is
        /// not a Texture returns false.
        /// </summary>
        internal bool SetJobIcon(RenderContent inResult, Common.Rom.Job job)
        {
            if (job == null) {
                return false;
            }

            inResult.JobIcon = job.icon;
            inResult.JobIconImageId
                = catalog.getItemFromGuid(
                    inResult.JobIcon.guId, false)
                        as Common.Resource.Texture;

            if (inResult.JobIconImageId != null) {
                CacheImage(inResult.JobIconImageId);
                Graphics.LoadImage(
                    inResult.JobIconImageId);
                inResult.JobIconImageId.getTexture().setWrap(
                    SharpBrimeTix.WRAPTYPE.WIDTH);

                return true;
            }
            return false;
        }

        /// <summary>
        /// A null hero gives "". Otherwise the lookup runs against the hero's ROM cast.
        /// </summary>
        public string GetHeroExtraParameter(
            Common.GameData.Hero hero, string ParameterName)
        {
            if (hero == null) {
                return ""; //!!i18n!!
            }

            return GetCastExtraParameter(hero.rom, ParameterName);
        }

        public string GetCastExtraParameter(
            Common.Rom.Cast cast, string ParameterName)
        {
            if (cast == null) {
                return ""; //!!i18n!!
            }

            // A missing extension tag gives "". A found tag's data is turned into text and passed
            // through ReplaceVariableString.
            var tag = cast.ext.get(ParameterName);
            if (tag == null) {
                return ""; //!!i18n!!
            }

            return ReplaceVariableString(tag.data.ToString());
        }

        public string ReplaceVariableString(string variableString)
        {
            // Replaces the two-character sequence backslash then n with CR LF. Text holding "A\nB"
            // written with a literal backslash becomes two lines. Null becomes "".
            return variableString?.Replace("\\n", "\r\n") ?? "";
        }

        /// <summary>
        /// Marks a texture in the dictionary shared with BattleContentGetterBase and loads it only
        /// the first time. Every caller here then calls Graphics.LoadImage itself, so a texture
        /// seen for the first time passes through LoadImage twice.
        /// </summary>
        void CacheImage(Common.Resource.Texture imageId)
        {
            if (!Engine.GameContentCreatorSub.BattleContentGetterBase.CachedImageDic.ContainsKey(imageId))
            {
                Graphics.LoadImage(imageId);
                Engine.GameContentCreatorSub.BattleContentGetterBase.CachedImageDic[imageId] = true;
            }
        }

        /// <summary>
        /// 予備メンバー画像サムネイルを設定
        /// </summary>
        internal bool SetReserveThumbnail(RenderContent inResult, int inImageInstanceIndex)
        {
            // Reads the menu's reserve characters, which are indexed like the party's reserve
            // members. A negative or out-of-range index returns false.
            var partyImageInstances = gameMain.mapScene?.menuWindow?.Res?.reserveChars;

            if (partyImageInstances != null && 0 <= inImageInstanceIndex && inImageInstanceIndex < partyImageInstances.Length)
            {
                inResult.ReserveThumbnail = Thumbnail.create(partyImageInstances[inImageInstanceIndex].graphic, false);

                return inResult.ReserveThumbnail != null;
            }
            return false;
        }

        /// <summary>
        /// メンバー画像サムネイルを設定
        /// </summary>
        public bool SetMemberThumbnail(RenderContent inResult, Common.GameData.Hero hero)
        {
            // Finds the hero by reference among active players, then among reserves. The matching
            // character array is chosen, so a hero at Reserves[2] uses reserveChars[2].
            var partyImageInstances = gameMain.mapScene?.menuWindow?.Res?.partyChars;

            var heroIndex = -1;
            for (var idx = 0; idx < gameMain.data.party.Players.Count; idx++)
            {
                if (hero == gameMain.data.party.Players[idx])
                {
                    heroIndex = idx;
                    break;
                }
            }
            // The array is switched to reserve characters only when the hero is not an active
            // player. If the hero is in neither list, heroIndex stays -1 and the method returns
            // false.
            if (heroIndex == -1)
            {
                partyImageInstances = gameMain.mapScene?.menuWindow?.Res?.reserveChars;
                for (var idx = 0; idx < gameMain.data.party.Reserves.Count; idx++)
                {
                    if (hero == gameMain.data.party.Reserves[idx])
                    {
                        heroIndex = idx;
                        break;
                    }
                }
            }

            // Works whether the hero index came from Players or Reserves, as long as the chosen
            // array is long enough.
            if (partyImageInstances != null && 0 <= heroIndex && heroIndex < partyImageInstances.Length)
            {
                inResult.PartyThumbnail = Thumbnail.create(partyImageInstances[heroIndex].graphic, false);

                return inResult.PartyThumbnail != null;
            }
            return false;
        }

        /// <summary>
        /// 予備メンバー画像サムネイルを設定
        /// </summary>
        internal bool SetReserveThumbnail(RenderContent inResult, Common.Rom.Cast inCast)
        {
            if (inCast == null) {
                return false;
            }

            inResult.ReserveThumbnail
                = Thumbnail.create(
                    catalog.getItemFromGuid<
                        Common.Resource.GfxResourceBase>(inCast.Graphic),
                    false);

            return inResult.ReserveThumbnail != null;
        }

        /// <summary>
        /// 予備メンバー画像画像を設定
        /// </summary>
        internal bool SetReserveImageThumbnail(RenderContent inResult, int inImageInstanceIndex)
        {
            // Like SetReserveThumbnail, but prefers the character's image texture over its
            // graphic.
            var partyImageInstances = gameMain.mapScene?.menuWindow?.Res?.reserveChars;

            if (partyImageInstances != null
                && 0 <= inImageInstanceIndex
                && inImageInstanceIndex < partyImageInstances.Length)
            {
                inResult.ReserveImageId = partyImageInstances[inImageInstanceIndex].image;
                if (inResult.ReserveImageId == null)
                {
                    inResult.ReserveThumbnail = Thumbnail.create(partyImageInstances[inImageInstanceIndex].graphic, false);
                    return inResult.ReserveThumbnail != null;
                }
                CacheImage(inResult.ReserveImageId);
                Graphics.LoadImage(inResult.ReserveImageId);
                inResult.ReserveImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.WIDTH);
                return true;
            }
            return false;
        }

        /// <summary>
        /// メンバー画像を設定
        /// </summary>
        internal bool SetMemberImageThumbnail(RenderContent inResult, Common.GameData.Hero hero)
        {
            // Uses the same Players-then-Reserves search as SetMemberThumbnail. Both active and
            // reserve heroes write into the Reserve fields of inResult.
            var partyImageInstances = gameMain.mapScene?.menuWindow?.Res?.partyChars;

            var heroIndex = -1;
            for (var idx = 0; idx < gameMain.data.party.Players.Count; idx++)
            {
                if (hero == gameMain.data.party.Players[idx])
                {
                    heroIndex = idx;
                    break;
                }
            }
            if (heroIndex == -1)
            {
                partyImageInstances = gameMain.mapScene?.menuWindow?.Res?.reserveChars;
                for (var idx = 0; idx < gameMain.data.party.Reserves.Count; idx++)
                {
                    if (hero == gameMain.data.party.Reserves[idx])
                    {
                        heroIndex = idx;
                        break;
                    }
                }
            }

            if (partyImageInstances != null && 0 <= heroIndex && heroIndex < partyImageInstances.Length)
            {
                // The image texture is preferred. A null image falls back to a graphic thumbnail
                // in ReserveThumbnail.
                inResult.ReserveImageId = partyImageInstances[heroIndex].image;
                if (inResult.ReserveImageId == null)
                {
                    inResult.ReserveThumbnail = Thumbnail.create(partyImageInstances[heroIndex].graphic, false);
                    return inResult.ReserveThumbnail != null;
                }
                CacheImage(inResult.ReserveImageId);
                Graphics.LoadImage(inResult.ReserveImageId);
                inResult.ReserveImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.WIDTH);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 予備メンバー画像を設定
        /// </summary>
        internal bool SetReserveImageThumbnail(RenderContent inResult, Common.Rom.Cast inCast)
        {
            if (inCast == null) {
                return false;
            }

            // Same face-then-graphic logic as SetPartyImageThumbnail(cast), writing to the Reserve
            // fields.
            inResult.ReserveImageId = inCast.getFaceResource(catalog);
            if (inResult.ReserveImageId == null) {
                inResult.ReserveThumbnail
                    = Thumbnail.create(
                        catalog.getItemFromGuid<
                            Common.Resource.GfxResourceBase>(inCast.Graphic),
                        false);
                return inResult.ReserveThumbnail != null;
            }
            CacheImage(inResult.ReserveImageId);
            Graphics.LoadImage(inResult.ReserveImageId);
            inResult.ReserveImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.WIDTH);
            return true;
        }

        /// <summary>
        /// 予備メンバーのアイコンを設定
        /// </summary>
        internal bool SetReserveIconThumbnail(RenderContent inResult, Common.Rom.Cast inCast)
        {
            if (inCast == null) {
                return false;
            }
            // Same icon-then-graphic logic as SetPartyIconThumbnail(cast), writing to the Reserve
            // fields.
            inResult.ReserveImageIcon = inCast.icon;
            inResult.ReserveIconImageId
                = catalog.getItemFromGuid(
                        inResult.ReserveImageIcon.guId, false)
                    as Common.Resource.Texture;

            if (inResult.ReserveIconImageId == null) {
                inResult.ReserveIconThumbnail
                    = Thumbnail.create(
                        catalog.getItemFromGuid<
                            Common.Resource.GfxResourceBase>(inCast.Graphic),
                        false);
                return inResult.ReserveIconThumbnail != null;
            }
            CacheImage(inResult.ReserveIconImageId);
            Graphics.LoadImage(inResult.ReserveIconImageId);
            inResult.ReserveIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.WIDTH);
            return true;
        }

        /// <summary>
        /// メンバーのアイコンを設定
        /// </summary>
        internal bool SetMemberIconThumbnail(RenderContent inResult, Common.GameDataManager savedata, Common.GameData.Hero hero)
        {
            // Icon and fallback graphic are looked up on the saved party by hero, not by position.
            if (hero == null)
            {
                return false;
            }
            // The icon reference is stored before it is resolved. Its guid then decides between a
            // texture and a graphic thumbnail.
            var heroIcon = savedata.party.getHeroIcon(hero);

            inResult.ReserveImageIcon = heroIcon;

            inResult.ReserveIconImageId = catalog.getItemFromGuid(inResult.ReserveImageIcon.guId, false) as Common.Resource.Texture;

            if (inResult.ReserveIconImageId == null)
            {
                inResult.ReserveIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<Common.Resource.GfxResourceBase>(savedata.party.getHeroGraphic(hero)), false);
                return inResult.ReserveIconThumbnail != null;
            }
            CacheImage(inResult.ReserveIconImageId);
            Graphics.LoadImage(inResult.ReserveIconImageId);
            inResult.ReserveIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.WIDTH);

            return true;
        }

        /// <summary>
        /// 予備メンバーのアイコンを設定
        /// </summary>
        internal bool SetReserveIconThumbnail(RenderContent inResult, Common.GameDataManager savedata, int index)
        {
            // Bounded by the saved party's reserve count. getOtherIcon and getOtherGraphic both
            // take the same index.
            if (savedata.party.ReserveCount <= index)
            {
                return false;
            }
            var heroIcon = savedata.party.getOtherIcon(index);

            inResult.ReserveImageIcon = heroIcon;

            inResult.ReserveIconImageId = catalog.getItemFromGuid(inResult.ReserveImageIcon.guId, false) as Common.Resource.Texture;

            if (inResult.ReserveIconImageId == null)
            {
                inResult.ReserveIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<Common.Resource.GfxResourceBase>(savedata.party.getOtherGraphic(index)), false);
                return inResult.ReserveIconThumbnail != null;
            }
            CacheImage(inResult.ReserveIconImageId);
            Graphics.LoadImage(inResult.ReserveIconImageId);
            inResult.ReserveIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.WIDTH);

            return true;
        }

        /// <summary>
        /// 仲間候補のステータスを取得
        /// </summary>
        internal string GetCastStatus(int castIndex, int statusIndex, bool growthFactor)
        {
            // castIndex is a position in the catalog's filtered cast list. A position at or past
            // the count returns "".
            var casts = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
            if (casts.Count > castIndex) {
                var cast = casts[castIndex] as Common.Rom.Cast;

                // The growth-factor path reads the cast's parameter curve at the cast's ROM level.
                if (growthFactor) {
                    var param
                        = catalog.getGameSettings(true)
                            .GetCastStatusParamInfo(statusIndex);
                    if (param == null) {
                        return "";
                    }
                    return cast.StatusParam
                            .GetParam(param.guId, cast.level).ToString();
                } else {
                    // Preview values come straight from ROM data. Current HP and MP are shown one
                    // below their maximums, entry 10 is half the EXP, entries 11 to 13 add 10,
                    // entries 14 to 16 are fixed at 100 and entry 19 is 0.
                    var status = new int[] {
                                        cast.Level,
                                        cast.HP,
                                        cast.HP - 1,
                                        cast.MP,
                                        cast.MP - 1,
                                        cast.Power,
                                        cast.Vitality,
                                        cast.Magic,
                                        cast.Speed,
                                        cast.EXP,
                                        cast.EXP / 2,
                                        cast.Power + 10,
                                        cast.Magic + 10,
                                        cast.Vitality + 10,
                                        100,
                                        100,
                                        100,
                                        cast.money,
                                        cast.maxLevel,
                                        0,
                                    };

                    if (status.Length > statusIndex) {
                        return status[statusIndex].ToString();
                    }
                }
            }
            return "";
        }

        internal string GetCastStatus(
            Common.Rom.Cast cast, int statusIndex, bool growthFactor,
            bool forDictionary = false)
        {
            if (cast == null) {
                return "";
            }

            // Builds a hero from the ROM cast against the live party, so the figures include the
            // cast's starting equipment through equipmentEffect.
            var hero
                = Common.GameData.Party.createHeroFromRom(
                    catalog, gameMain.data.party, cast);

            Common.GameData.Hero.StatusEffect effect = hero.equipmentEffect;

            if (growthFactor) {
                var param
                    = catalog.getGameSettings(true)
                        .GetCastStatusParamInfo(statusIndex);
                if (param == null) {
                    return "";
                }

                // Growth values add the hero's base value and its equipment's value for the same
                // parameter guid.
                return (hero.statusValue.GetStatus(param.guId)
                        + effect.statusValue.GetStatus(param.guId))
                        .ToString();
            } else {
                // At or above maxLevel, entry 10 (experience still needed) is forced to 0 instead
                // of asking GetExpInfo.
                var isMaxLevel = hero.maxLevel <= hero.level;

                // When battle rewards depend on level, EXP and money rewards scale with the hero's
                // level. A level-5 cast worth 20 EXP then shows 100, and with the setting off it
                // shows 20.
                var exLvl
                    = Common.Catalog.sInstance.getGameSettings(true).useLevelDependenceOfBattleRewards
                        ? hero.level
                        : 1;

                // Caps the level passed to GetExpInfo at the game's configured maximum.
                var maxLevel
                    = Math.Min(hero.level,
                               catalog.getGameSettings(true).MaxLevel);

                // Unlike the hero tables, none of 14 to 16 is capped at 100.
                var status = new int[]{
                                        hero.level,
                                        hero.maxHitpoint,
                                        hero.hitpoint,
                                        hero.maxMagicpoint,
                                        hero.magicpoint,
                                        hero.power,
                                        hero.vitality,
                                        hero.magic + effect.magic,
                                        hero.speed + effect.speed,
                                        !forDictionary
                                        || hero.rom.casttype == Common.Rom.CastType.friend
                                            ? hero.exp
                                            : hero.rom.exp * exLvl,
                                        !isMaxLevel
                                            ? Common.Misc.GetExpInfo(
                                                hero, maxLevel)
                                                ?.currentLevelRemainingExp ?? 0
                                            : 0,
                                        hero.power + effect.attack,
                                        hero.elementAttack,
                                        hero.vitality + effect.defense,
                                        hero.dexterityBase,
                                        hero.evasionBase,
                                        hero.critical,
                                        cast.money * exLvl,
                                        hero.maxLevel,
                                        hero.CurrentExp,
                                    };

                if (status.Length > statusIndex) {
                    return status[statusIndex].ToString();
                }
            }

            return "";
        }

        /// <summary>
        /// Returns 0 when statusIndex has no configured parameter. Otherwise it reads the
        /// consumption or normal store that isConsumption selects, with no attack or defense base
        /// added.
        /// </summary>
        public int GetGrowthFactor(
            Common.GameData.Hero inHero, int inStatusIndex)
        {
            bool isConsumption;
            var param
                = catalog.getGameSettings(true)
                    .GetCastStatusParamInfo(inStatusIndex, out isConsumption);
            if (param == null) {
                return 0;
            }

            return (isConsumption
                        ? inHero.consumptionStatusValue
                        : inHero.statusValue)
                    .GetStatus(param.guId);
        }

        /// <summary>
        /// Used for battle characters and returns text rather than a number.
        /// </summary>
        public string GetGrowthFactor(
            BattleCharacterBase inHero, int inStatusIndex)
        {
            bool isConsumption;
            var gameSetting = catalog.getGameSettings(true);
            var param
                = gameSetting
                    .GetCastStatusParamInfo(inStatusIndex, out isConsumption);
            if (param == null) {
                return "";
            }

            int retVal = 0;

            // The consumption store is used only when the parameter itself and the lookup both
            // mark it as consumption. Everything else goes through GetStatus by key.
            if (param.Consumption && isConsumption)
            {
                retVal = inHero.battleStatusData.consumptionStatusValue.GetStatus(param.guId);
            }
            else
            {
                // For "atk" and "def" the character's attack or defense base is added, as in the
                // hero paths.
                retVal = inHero.GetStatus(gameSetting, param.Key);
                switch(param.Key) {
                    case "atk":
                        retVal += inHero.AttackBase;
                        break;
                    case "def":
                        retVal += inHero.DefenseBase;
                        break;
                }
            }

            return retVal.ToString();
        }

        /// <summary>
        /// heroIndex is a position in the live in-menu players. Positions at or past the count give
        /// "".
        /// </summary>
        internal string GetPlayerStatus(
            GameMain gameMain, int heroIndex, int statusIndex, bool growthFactor)
        {
            var heroes = gameMain.data.party.PlayersInMenu;
            if (heroes.Count > heroIndex) {
                var hero = heroes[heroIndex];

                if (growthFactor) {
                    var param
                        = catalog.getGameSettings(true)
                            .GetCastStatusParamInfo(statusIndex);
                    if (param == null) {
                        return "";
                    }

                    // GetGrowthFactor has no base bonus, so it is added here for "atk" and "def".
                    var retVal = GetGrowthFactor(hero, statusIndex);

                    switch (param.Key)
                    {
                        case "atk":
                            retVal += hero.attackBase;
                            break;
                        case "def":
                            retVal += hero.defenseBase;
                            break;
                    }

                    return retVal.ToString();
                } else {
                    // Caps the level handed to GetExpInfo at the configured maximum, as in
                    // GetCastStatus.
                    var maxLevel
                            = Math.Min(
                                hero.level,
                                catalog.getGameSettings(true).MaxLevel);

                    var status = new int[] {
                                        hero.level,
                                        hero.maxHitpoint,
                                        hero.hitpoint,
                                        hero.maxMagicpoint,
                                        hero.magicpoint,
                                        hero.power,
                                        hero.vitality,
                                        hero.magic,
                                        hero.speed,
                                        hero.exp,
                                        Common.Misc.GetExpInfo(
                                            hero, maxLevel)
                                            ?.currentLevelRemainingExp ?? 0,
                                        hero.power + hero.attackBase,
                                        hero.elementAttack,
                                        hero.vitality + hero.defenseBase,
                                        Math.Min(100, hero.dexterityBase),
                                        Math.Min(100, hero.evasionBase),
                                        Math.Min(100, hero.critical),
                                        hero.rom.money,
                                        hero.maxLevel,
                                        hero.CurrentExp,
                                      };
                    // At max level, entry 10 (experience to next level) shows "-" instead of a
                    // number.
                    if (statusIndex == 10
                            && hero.IsMaxLevel)
                    {
                        return "-";
                    }
                    else if (status.Length > statusIndex) {
                        return status[statusIndex].ToString();
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Same tables as GetPlayerStatus, but for a hero object passed in directly.
        /// </summary>
        internal string GetHeroStatus(
            Common.GameData.Hero hero, int statusIndex, bool growthFactor)
        {
            if (hero == null) {
                return "";
            }

            if (growthFactor) {
                int retVal = 0;
                var param
                    = catalog.getGameSettings(true)
                        .GetCastStatusParamInfo(statusIndex);
                if (param == null) {
                    return "";
                }

                // When the parameter's own Index equals statusIndex, the value comes from the
                // normal store plus any atk or def base. Otherwise it comes from the consumption
                // store with no base added.
                if (param.Index == statusIndex)
                {
                    retVal = hero.statusValue.GetStatus(param.guId);
                    switch (param.Key)
                    {
                        case "atk":
                            retVal += hero.attackBase;
                            break;
                        case "def":
                            retVal += hero.defenseBase;
                            break;
                    }
                }
                else
                {
                    retVal = hero.consumptionStatusValue.GetStatus(param.guId);
                }

                return retVal.ToString();
            } else {
                var maxLevel
                        = Math.Min(hero.level,
                                   catalog.getGameSettings(true).MaxLevel);

                var status = new int[] {
                                        hero.level,
                                        hero.maxHitpoint,
                                        hero.hitpoint,
                                        hero.maxMagicpoint,
                                        hero.magicpoint,
                                        hero.power,
                                        hero.vitality,
                                        hero.magic,
                                        hero.speed,
                                        hero.exp,
                                        Common.Misc.GetExpInfo(
                                            hero, maxLevel)
                                            ?.currentLevelRemainingExp ?? 0,
                                        hero.power + hero.attackBase,
                                        hero.elementAttack,
                                        hero.vitality + hero.defenseBase,
                                        Math.Min(100, hero.dexterityBase),
                                        Math.Min(100, hero.evasionBase),
                                        Math.Min(100, hero.critical),
                                        hero.rom.money,
                                        hero.maxLevel,
                                        hero.CurrentExp,
                                      };
                if (statusIndex == 10
                        && hero.IsMaxLevel)
                {
                    return "-";
                }
                else if (status.Length > statusIndex) {
                    return status[statusIndex].ToString();
                }
            }

            return "";
        }

        /// <summary>
        /// The table has 19 entries. Entry 14 is recovery and 15 is dexterity, unlike the hero
        /// tables. HP, MP and combat fields are 0, and there is no entry 19.
        /// </summary>
        public static int[] GetJobStatus(
            Common.GameData.CastJob castJob)
        {
            if (castJob == null) {
                return null;
            }

            // A job without ROM data counts as maxed, so its remaining experience shows 0.
            var isMaxLevel = castJob.rom == null ||  castJob.maxLevel <= castJob.level;

            var maxLevel = Math.Min(castJob.level,
                       Common.Catalog.sInstance.getGameSettings(true).MaxLevel);

            var status = new int[]{
                                    castJob.level,
                                    castJob.maxHitpoint,
                                    0,
                                    castJob.maxMagicpoint,
                                    0,
                                    castJob.power,
                                    castJob.vitality,
                                    castJob.magic,
                                    castJob.speed,
                                    castJob.exp,
                                    !isMaxLevel
                                        ? Common.Misc.GetExpInfo(
                                            castJob, maxLevel)
                                            ?.currentLevelRemainingExp ?? 0
                                        : 0,
                                    0,
                                    0,
                                    0,
                                    castJob.recovery,
                                    castJob.dexterity,
                                    0,
                                    0,
                                    castJob.maxLevel,
                                };

            return status;
        }

        public string GetJobStatus(
            Common.GameData.CastJob castJob, int statusIndex,
            BattleEnum.LevelUpData levelUpData)
        {
             // GetJobStatus builds a new array on each call, so overwriting entries below does not
             // affect other callers.
             var status = GetJobStatus(castJob);
            if (status == null) {
                return "";
            }

            if (status.Length > statusIndex) {
                // A positive CurrentLevel replaces the level, EXP and next-level need with the
                // level-up data, so the shown values follow that data rather than the job's stored
                // ones.
                if (levelUpData.CurrentLevel > 0)
                {
                    status[0] = levelUpData.CurrentLevel;
                    status[9] = levelUpData.CurrentExp;
                    status[10] = levelUpData.CurrentNextLevelNeedExp;
                }
                return status[statusIndex].ToString();
            }

            return "";
        }

        internal string GetJobStatus(
            Common.GameData.CastJob castJob, int statusIndex)
        {
            // Passes level-up data after setEmptyParam, so the override above applies only if that
            // leaves CurrentLevel above zero.
            BattleEnum.LevelUpData levelupdata = new BattleEnum.LevelUpData();
            levelupdata.setEmptyParam();
            return GetJobStatus(castJob, statusIndex, levelupdata);
        }

        public string GetHeroResistance(
            Common.GameData.Hero hero, int resistanceIndex)
        {
            if (hero == null) {
                return "";
            }

            // resistanceIndex is a position in the filtered attribute list. A hero with no entry
            // for that attribute shows "0".
            var attrs = catalog.getFilteredItemList(
                            typeof(Common.Rom.Attribute), true);
            if (attrs.Count > resistanceIndex) {
                var attr = attrs[resistanceIndex] as Common.Rom.Attribute;

                if (!hero.ElementDefense.ContainsKey(attr.guId)) {
                    return "0";
                }
                return hero.ElementDefense[attr.guId].ToString();
            }

            return "";
        }

        internal string GetCastResistance(
            Common.Rom.Cast cast, int resistanceIndex)
        {
            if (cast == null) {
                return "";
            }

            // Indexes the cast's own defense list directly, not the catalog's attribute list, so
            // the same index can name a different attribute than in GetHeroResistance.
            if (cast.AttrDefenceList.Count > resistanceIndex) {
                return cast.AttrDefenceList[resistanceIndex].value.ToString();
            }

            return "";
        }


        /// <summary>
        /// コンテントを元に生成したものを作成
        /// </summary>
        internal RenderContent Create(SpecialTextRenderer source, AbstractRenderObject.GameContent gameContent, bool skipBattleReplace)
        {
            // CanUse is copied from the source before any content is resolved.
            RenderContent result = new RenderContent();
            result.CanUse = source.CanUse;
            var contents = source.Text;
            bool needChangeSize = false;

            // Parsing happens once per renderer, and later calls reuse the cached result.
            // Variables are refreshed from the live game data on every call.
            if (source.Cache == null)
            {
                Common.Rom.GameContentParser.CachedResult cache = Common.Rom.GameContentParser.Parse(source.Text);
                source.Cache = cache;
            }
            source.Cache?.UpdateVariable(gameMain.data);

            // Resolves one parsed content. A non-null battle result wins and never counts as a
            // property fetch. Otherwise GameContentGetter supplies the text and may report
            // isGetProperty.
            var funcGetIfContent = new Func<int, Tuple<string, bool, Common.Rom.GameContentParser.StatusUpDown>>((attrIndex) =>
            {
                var statusUpDown = Common.Rom.GameContentParser.StatusUpDown.NoChange;

                // With skipBattleReplace set, the battle getter is never asked.
                if (!skipBattleReplace)
                {
                    string retValue = Engine.GameContentCreatorSub.BattleContentGetterBase.Get()?.GetContent(source.Cache.contents[attrIndex], gameContent, ref needChangeSize, gameMain, catalog, isPreview, this, result, ref statusUpDown);
                    if (retValue != null)
                    {
                        return new Tuple<string, bool, Common.Rom.GameContentParser.StatusUpDown>(retValue, false, statusUpDown);
                    }
                }
                bool isGetProperty = false;

                return new Tuple<string, bool, Common.Rom.GameContentParser.StatusUpDown>(
                    Engine.GameContentCreatorSub.GameContentGetter.Get(source.Cache.contents[attrIndex], gameContent, ref needChangeSize, ref isGetProperty, gameMain, catalog, isPreview, isThumbnail, this, result, ref statusUpDown),
                    isGetProperty,
                    statusUpDown);
            });

            // Collects the text and direction for every parsed content in order, as input to the
            // cached formatter.
            Tuple< string, Common.Rom.GameContentParser.StatusUpDown>[] contentAttrs = new Tuple<string, Common.Rom.GameContentParser.StatusUpDown>[source.Cache.contents.Count];
            bool canGetAttr = false;
            for (int i = 0; i < contentAttrs.Length; i++)
            {
                var result2 = funcGetIfContent(i);
                contentAttrs[i] = new Tuple<string, Common.Rom.GameContentParser.StatusUpDown>(result2.Item1, result2.Item3);
                // One property fetch anywhere makes the whole result a single empty segment below.
                if (result2.Item2)
                {
                    canGetAttr = true;
                }
            }

            var format = new List<Tuple<string, Color>>();
            contents = "";
            // A property fetch or a text with no pieces gives one empty segment in the menu item's
            // text colour, and contents stays "".
            if (canGetAttr
                || source.Cache.TextCount == 0)
            {
                format.Add(new Tuple<string, Color>("", source.MenuItem.GetTextColor()));
            }
            else
            {
                // The formatter merges the resolved pieces with the literal text into coloured
                // segments. Their joined text becomes contents.
                format.AddRange(source.Cache.Format(contentAttrs, source.MenuItem));
                foreach (var c in format)
                {
                    contents += c.Item1;
                }
            }

            // Only the first segment is compared with the raw source text. A match leaves DrawText
            // null, so the caller sees no text change.
            if (format[0].Item1 != source.Text)
            {
                result.DrawText = contents;
                result.DrawTextParams = format;
                // Getters can ask for a resize. An input layout window set on the result decides
                // the height; otherwise the container is sized to the composed text plus
                // AutoSizeMargin.
                if(needChangeSize)
                {
                    if (result.inputStringRenderer != null)
                    {
                        float height = result.inputStringRenderer.GetInputWindowHeight();
                        specialTextRenderer?.ChangeParentContainerHeight(height);
                    }
                    else
                    {
                        specialTextRenderer?.ChangeParentContainerSize(contents, result.AutoSizeMargin);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 更新時に更新するべき内容を生成したものを作成
        /// </summary>
        internal RenderContent CreateUpdateItem(SpecialTextRenderer source, AbstractRenderObject.GameContent gameContent)
        {
            // Preview content and sources without text are never updated in place.
            if (source?.Text == null || isPreview)
            {
                return null;
            }

            var contents = source.Text;
            bool needChangeSize = false;

            if (source.Cache == null)
            {
                Common.Rom.GameContentParser.CachedResult cache = Common.Rom.GameContentParser.Parse(source.Text);
                source.Cache = cache;
            }
            // Only contents whose first parsed element has a type in updateValidTypes are rebuilt.
            // Anything else returns null, and the battle getter is never used here.
            source.Cache?.UpdateVariable(gameMain.data);

            //バトル上書き情報取得、ファイル読み込みなどはスキップ
            if (source.Cache == null
                || source.Cache.contents.Count == 0
                || !updateValidTypes.Contains(source.Cache.contents[0].type))
            {
                return null;
            }

            RenderContent result = new RenderContent();

            var format = new List<Tuple<string, Color>>();
            Tuple<string, Common.Rom.GameContentParser.StatusUpDown>[] contentAttrs = new Tuple<string, Common.Rom.GameContentParser.StatusUpDown>[source.Cache.contents.Count];
            // Each content is resolved through GameContentGetter alone. Property-fetch flags and
            // resize requests are collected but not acted on.
            for (int i = 0; i < contentAttrs.Length; i++)
            {
                bool isGetProperty = false;
                var statusUpDown = Common.Rom.GameContentParser.StatusUpDown.NoChange;

                var contentAttr = Engine.GameContentCreatorSub.GameContentGetter.Get(source.Cache.contents[i], gameContent, ref needChangeSize, ref isGetProperty, gameMain, catalog, isPreview, isThumbnail, this, result, ref statusUpDown);
                contentAttrs[i] = new Tuple<string, Common.Rom.GameContentParser.StatusUpDown>(contentAttr, statusUpDown);
            }

            contents = "";
            format.AddRange(source.Cache.Format(contentAttrs, source.MenuItem));
            foreach (var c in format)
            {
                contents += c.Item1;
            }

            // When the composed text equals the source text, the returned RenderContent carries no
            // text, so callers must check its contents rather than null.
            if (contents != source.Text)
            {
                result.DrawText = contents;
                result.DrawTextParams = format;                
            }

            return result;
        }

        /// <summary>
        /// 経験値の必要量テーブルから、現在の経験値がまだ到達していない最初のレベルのインデックスを求める
        /// </summary>
        /// <param name="expTable">必要経験値テーブル</param>
        /// <param name="exp">現在の経験値</param>
        /// <returns>該当するインデックス(見つからなければ-1)</returns>
        public static int GetExpLevelIndex(List<int> expTable, int exp)
        {
            // Returns the first level whose threshold exp has not reached. For table [10, 30, 60],
            // exp 25 gives 1 and exp 70 gives -1. A null table also gives -1.
            if (expTable != null) {
                for (int i = 0; i < expTable.Count; i++) {
                    if (exp < expTable[i]) {
                        return i;
                    }
                }
            }
            return -1;
        }



        /// <summary>
        /// 経験値の必要量テーブルから、次のレベルまでに必要な経験値を計算する
        /// </summary>
        /// <param name="expTable">必要経験値テーブル</param>
        /// <param name="exp">現在の経験値</param>
        /// <returns>次のレベルまでに必要な経験値</returns>
        public static int GetNextLevelExp(List<int> expTable, int exp)
        {
            // For table [10, 30, 60] and exp 25, the next threshold is 30, so 5 is returned. Past
            // the last threshold, -1 is returned.
            int expNext = -1;
            if (expTable != null) {
                int levelIndex = GetExpLevelIndex(expTable, exp);
                if (levelIndex >= 0) {
                    expNext = expTable[levelIndex] - exp;
                }
            }
            return expNext;
        }



        /// <summary>
        /// 経験値の必要量テーブルから、今のレベルに到達してから獲得した経験値を計算する
        /// </summary>
        /// <param name="expTable">必要経験値テーブル</param>
        /// <param name="exp">現在の経験値</param>
        /// <returns>今のレベルに到達してから獲得した経験値</returns>
        public static int GetCurrentLevelExp(List<int> expTable, int exp)
        {
            // For table [10, 30, 60]: exp 25 gives 25 - 10 = 15, exp 5 gives 5 because it is still
            // below the first threshold, and exp 70 gives -1.
            int expPrev = -1;
            if (expTable != null) {
                int levelIndex = GetExpLevelIndex(expTable, exp);
                if (levelIndex == 0) {
                    // レベル1なら、取得経験値がそのまま現在の経験値になる
                    return exp;
                } else if (levelIndex >= 1) {
                    expPrev = exp - expTable[levelIndex - 1];
                }
            }
            return expPrev;
        }



        /// <summary>
        /// ジョブごとの経験値ステータスを取得して文字列で返す
        /// </summary>
        /// <param name="castJob"></param>
        /// <param name="index"></param>
        public static string GetJobExpStatus(Common.GameData.CastJob castJob, int index)
        {
            // Index 0 is level, 1 EXP, 2 EXP to the next level, 3 max level and 4 EXP since the
            // current level. A job without ROM data or any other index gives "".
            int exp = -1;
            if (castJob != null && castJob.rom != null) {
                switch (index) {
                case 0:
                    // レベル
                    exp = castJob.level;
                    break;
                case 1:
                    // 獲得している経験値そのもの
                    exp = castJob.exp;
                    break;
                case 2:
                    // 次のレベルに必要な残りの経験値
                    exp = GetNextLevelExp(castJob.rom.levelUpExpList, castJob.exp);
                    break;
                case 3:
                    exp = castJob.maxLevel;
                    break;
                case 4:
                    // 獲得している経験値がレベルアップに到達する経験値からどれだけ離れているかの差分
                    exp = GetCurrentLevelExp(castJob.rom.levelUpExpList, castJob.exp);
                    break;
                }
            }
            // Because -1 marks "no value", a computed -1 (beyond the last threshold) also shows as
            // "".
            return exp != -1 ? exp.ToString() : "";
        }



        /// <summary>
        /// ジョブごとの経験値ステータスを取得して文字列で返す
        /// </summary>
        /// <param name="job"></param>
        /// <param name="index"></param>
        public static string GetJobExpStatus(Common.Rom.Job job, int index)
        {
            // Same index meanings as the CastJob overload, reading the ROM job's own level, EXP
            // and tables.
            int exp = -1;
            if (job != null) {
                switch (index) {
                case 0:
                    // レベル
                    exp = job.level;
                    break;
                case 1:
                    // 獲得している経験値そのもの
                    exp = job.exp;
                    break;
                case 2:
                    // 次のレベルに必要な残りの経験値
                    exp = GetNextLevelExp(job.levelUpExpList, job.exp);
                    break;
                case 3:
                    exp = job.maxLevel;
                    break;
                case 4:
                    // 獲得している経験値がレベルアップに到達する経験値からどれだけ離れているかの差分
                    exp = GetCurrentLevelExp(job.levelUpExpList, job.exp);
                    break;
                }
            }
            return exp != -1 ? exp.ToString() : "";
        }



        /// <summary>
        /// 画像変化クラス
        /// 画像取得クラスが変化した時点のデータを保持し、表示状態を更新するか判定する
        /// </summary>
        public class Thumbnail
        {
            /// <summary>
            /// Holds the source graphic and the per-size thumbnails requested from
            /// ThumbnailManager.
            /// </summary>
            Common.Resource.GfxResourceBase graphic;
            bool isAnimation;
            /// <summary>
            /// Keyed by requested size. It exists only when a graphic was given, which create
            /// guarantees.
            /// </summary>
            Dictionary<Microsoft.Xna.Framework.Vector2, Engine.common.ThumbnailManager.ThumbnailInfo> thumbnailInfoDic;
            /// <summary>
            /// サイズに合わせて、生成済みのテクスチャを取り出す　なければ生成依頼、
            /// 生成中・生成済みであればTextureが戻り値、依頼していない場合nullが戻り値
            /// </summary>
            internal Common.Resource.Texture GetTexture(Microsoft.Xna.Framework.Vector2 inSize)
            {
                // A new size starts creation and returns null. Known sizes return null until their
                // info reports IsCreated, so callers must ask again on later frames.
                if (this.thumbnailInfoDic != null) {
                    if (this.thumbnailInfoDic.ContainsKey(inSize)) {
                        Engine.common.ThumbnailManager.ThumbnailInfo info = this.thumbnailInfoDic[inSize];
                        if (!info.IsCreated) {
                            return null;
                        }
                        return info.GetTexture();
                    } else {
                        // The request uses the graphic's guid and the animation flag, truncating
                        // the size to whole pixels.
                        this.thumbnailInfoDic.Add(inSize, Engine.common.ThumbnailManager.CreateThumbnail(
                            (int)inSize.X,
                            (int)inSize.Y,
                            graphic.guId,
                            isAnimation));
                    }
                }
                return null;
            }

            /// <summary>
            /// Integer sizes become a float Vector2 key, so (64, 64) here and Vector2(64, 64)
            /// elsewhere share one entry.
            /// </summary>
            internal Common.Resource.Texture GetTexture(int inWidth, int inHeight)
            {
                return GetTexture(new Microsoft.Xna.Framework.Vector2(inWidth, inHeight));
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            private Thumbnail(Common.Resource.GfxResourceBase inGraphic, bool inIsAnimation)
            {
                // The private constructor is reached only through create, which never passes null.
                this.graphic = inGraphic;
                this.isAnimation = inIsAnimation;
                if (this.graphic != null) {
                    this.thumbnailInfoDic = new Dictionary<Microsoft.Xna.Framework.Vector2, Engine.common.ThumbnailManager.ThumbnailInfo>();
                }
            }

            /// <summary>
            /// 解放
            /// </summary>
            public void Release()
            {
                // Hands every requested size back to ThumbnailManager. The dictionary itself is
                // not cleared.
                foreach(var thumbnail in this.thumbnailInfoDic) {
                    Engine.common.ThumbnailManager.ReleaseThumbnail(thumbnail.Value);
                }
            }

            /// <summary>
            /// リソースguidを取得
            /// </summary>
            public Guid GetGraphicGuid()
            {
                // Returns Guid.Empty when no graphic is held.
                var guid = Guid.Empty;

                if (graphic != null)
                {
                    guid = graphic.guId;
                }
                return guid;
            }

            /// <summary>
            /// 生成
            /// </summary>
            public static Thumbnail create(Common.Resource.GfxResourceBase inGraphic, bool inIsAnimation)
            {
                // A null graphic gives null instead of an empty Thumbnail, which is why every
                // setter tests its thumbnail field for null to report success.
                if (inGraphic != null) {
                    return new Thumbnail(inGraphic, inIsAnimation);
                }
                return null;
            }
        }

        /// <summary>
        /// コンテンツの描画に必要な試行を分割してあるため
        /// それらを保持しておく
        /// </summary>
        public class RenderContent
        {
            /// <summary>
            /// テキスト内容
            /// </summary>
            public String DrawText = null;
            /// <summary>
            /// テキストでaddressGuidに対応しているものの色
            /// </summary>
            internal List<Tuple<String, Color>> DrawTextParams = null;
            /// <summary>
            /// キャラ画像情報
            /// </summary>
            internal Common.Resource.Texture PartyImageId = null;
            /// <summary>
            /// キャラ画像サムネイル情報
            /// </summary>
            internal Thumbnail PartyThumbnail = null;
            /// <summary>
            /// キャラ画像アイコン情報
            /// </summary>
            internal Common.Resource.Icon.Ref PartyImageIcon = null;
            /// <summary>
            /// キャラ画像アイコン情報
            /// </summary>
            internal Common.Resource.Texture PartyIconImageId = null;
            /// <summary>
            /// キャラ画像アイコンサムネイル情報
            /// </summary>
            internal Thumbnail PartyIconThumbnail = null;
            /// <summary>
            /// キャラのスキルアイコン情報
            /// </summary>
            internal Common.Resource.Icon.Ref PartySkillIcon = null;
            /// <summary>
            /// キャラのスキルアイコン画像情報
            /// </summary>
            internal Common.Resource.Texture PartySkillIconImageId = null;
            /// <summary>
            /// アイテム画像情報
            /// </summary>
            public Common.Resource.Icon.Ref ItemIcon = null;
            /// <summary>
            /// アイテム画像情報
            /// </summary>
            public Common.Resource.Texture ItemIconImageId = null;
            /// <summary>
            /// アイテム画像サムネイル情報
            /// </summary>
            public Thumbnail ItemIconThumbnail = null;
            /// <summary>
            /// スキル情報
            /// </summary>
            internal Common.Resource.Icon.Ref SkillIcon = null;
            /// <summary>
            /// スキル情報
            /// </summary>
            internal Common.Resource.Texture SkillIconImageId = null;
            /// <summary>
            /// 装備情報
            /// </summary>
            internal Common.Resource.Icon.Ref EquipmentIcon = null;
            /// <summary>
            /// 装備情報
            /// </summary>
            internal Common.Resource.Texture EquipmentIconImageId = null;
            /// <summary>
            /// 装備アイコン情報
            /// </summary>
            internal Common.Resource.Icon.Ref EquipmentItemIcon = null;
            /// <summary>
            /// 装備アイコン情報
            /// </summary>
            internal Common.Resource.Texture EquipmentItemIconImageId = null;
            /// <summary>
            /// 装備アイコンサムネイル情報
            /// </summary>
            internal Thumbnail EquipmentItemIconThumbnail = null;
            /// <summary>
            /// 状態異常アイコン情報
            /// </summary>
            internal Common.Resource.Icon.Ref ConditionIcon = null;
            /// <summary>
            /// 状態異常アイコン情報
            /// </summary>
            internal Common.Resource.Texture ConditionIconImageId = null;
            /// <summary>
            /// 状態異常アイコンサムネイル情報
            /// </summary>
            internal Thumbnail ConditionIconThumbnail = null;
            /// <summary>
            /// 属性アイコン情報
            /// </summary>
            internal Common.Resource.Icon.Ref AttributeIcon = null;
            /// <summary>
            /// 属性アイコン情報
            /// </summary>
            internal Common.Resource.Texture AttributeIconImageId = null;
            /// <summary>
            /// 属性アイコンサムネイル情報
            /// </summary>
            internal Thumbnail AttributeIconThumbnail = null;
            /// <summary>
            /// ジョブアイコン情報
            /// </summary>
            internal Common.Resource.Icon.Ref JobIcon = null;
            /// <summary>
            /// ジョブアイコン情報
            /// </summary>
            internal Common.Resource.Texture JobIconImageId = null;
            /// <summary>
            /// 地図リソースを使用する機能の描画を行うクラス
            /// </summary>
            internal AbstractRenderObject MapRenderer = null;
            /// <summary>
            /// 予備メンバーの画像情報
            /// </summary>
            public Common.Resource.Texture ReserveImageId = null;
            /// <summary>
            /// 予備メンバー画像サムネイル情報
            /// </summary>
            internal Thumbnail ReserveThumbnail = null;
            /// <summary>
            /// 予備メンバーのアイコン情報
            /// </summary>
            public Common.Resource.Icon.Ref ReserveImageIcon = null;
            /// <summary>
            /// 予備メンバーのアイコン情報
            /// </summary>
            public Common.Resource.Texture ReserveIconImageId = null;
            /// <summary>
            /// 予備メンバーアイコンサムネイル情報
            /// </summary>
            internal Thumbnail ReserveIconThumbnail = null;
            /// <summary>
            /// 予備メンバーのスキルアイコン情報
            /// </summary>
            internal Common.Resource.Icon.Ref ReserveSkillIcon = null;
            /// <summary>
            /// 予備メンバーのスキルアイコン画像情報
            /// </summary>
            internal Common.Resource.Texture ReserveSkillIconImageId = null;
            /// <summary>
            /// テロップの画像情報
            /// </summary>
            internal Common.Resource.Texture TelopImageId = null;
            /// <summary>
            /// メッセージ
            /// </summary>
            internal MessageReader.MessageEntry MessageEntry = null;
            /// <summary>
            /// ワードラップが必要か
            /// </summary>
            internal bool NeedWordWrap = false;
            /// <summary>
            /// テキストレイアウト用クラス
            /// </summary>
            internal InputStringLayoutWindow outputStringRenderer = null;
            /// <summary>
            /// テキストレイアウト用クラス
            /// </summary>
            internal InputStringLayoutWindow inputStringRenderer = null;
            /// <summary>
            /// 名前プレートが必要か
            /// </summary>
            internal bool HasNamePlate = false;

            /// <summary>
            /// Starts true and is not reset by the constructor or by Release.
            /// </summary>
            internal bool NeedSetFontToMessageEntry = true;

            /// <summary>
            /// 特殊テキストならば
            /// 何のテキストか
            /// </summary>
            public SpecialTextRenderer.SpecialTexts ElementType = SpecialTextRenderer.SpecialTexts.None;
            /// <summary>
            /// ElementType holds one kind at a time. Setting this true replaces Party or Item, and
            /// setting it false changes nothing. The two properties below behave the same way.
            /// </summary>
            public bool HasLevelUpElement {
                get
                {
                    return ElementType == SpecialTextRenderer.SpecialTexts.LevelUp;
                }
                set
                {
                    if (value)
                    {
                        ElementType = SpecialTextRenderer.SpecialTexts.LevelUp;
                    }
                }
            }

            public bool HasPartyElement {
                get
                {
                    return ElementType == SpecialTextRenderer.SpecialTexts.Party;
                }
                set
                {
                    if (value)
                    {
                        ElementType = SpecialTextRenderer.SpecialTexts.Party;
                    }
                }
            }

            public bool HasItemElement {
                get
                {
                    return ElementType == SpecialTextRenderer.SpecialTexts.Item;
                }
                set
                {
                    if (value)
                    {
                        ElementType = SpecialTextRenderer.SpecialTexts.Item;
                    }
                }
            }

            /// <summary>
            /// マップを使用する機能を扱うか
            /// </summary>
            internal bool UseMiniMap = false;
            /// <summary>
            /// このメッセージはaddressGuidの変更が描画後の一度のみか
            /// </summary>
            internal bool IsMessageEntryDesc = false;
            /// <summary>
            /// テキストぼくしにキャラ画像はあるか(右)
            /// </summary>
            public bool HasRightDialogueCharacter = false;
            /// <summary>
            /// テキストぼくしにキャラ画像はあるか(左)
            /// </summary>
            public bool HasLeftDialogueCharacter = false;
            /// <summary>
            /// 描画
            /// </summary>
            internal Microsoft.Xna.Framework.Vector2 AutoSizeMargin = Microsoft.Xna.Framework.Vector2.Zero;
            /// <summary>
            /// 初期化時に入力値を持ったコンテントがあるか
            /// </summary>
            internal bool HasVariable = false;
            /// <summary>
            /// 全ての情報が入力されていて使用できるか 
            /// </summary>
            internal bool CanUse = false;
            /// <summary>
            /// アイテム獲得画面に表示する新規取得アイテムの画像情報
            /// </summary>
            public Common.Resource.Icon.Ref NewItemImageIcon = null;
            /// <summary>
            /// アイテム獲得画面に表示する新規取得アイテムの画像情報
            /// </summary>
            internal Common.Resource.Texture NewItemImageId = null;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            internal RenderContent()
            {
                // Resets most fields, but the Thumbnail fields rely on their initializers and
                // NeedWordWrap and NeedSetFontToMessageEntry are not touched.
                DrawText = null;
                DrawTextParams = null;
                PartyImageId = null;
                PartyImageIcon = null;
                PartyIconImageId = null;
                PartySkillIcon = null;
                PartySkillIconImageId = null;
                ItemIcon = null;
                ItemIconImageId = null;
                SkillIcon = null;
                SkillIconImageId = null;
                EquipmentIcon = null;
                EquipmentIconImageId = null;
                EquipmentItemIcon = null;
                EquipmentItemIconImageId = null;
                ConditionIcon = null;
                ConditionIconImageId = null;
                AttributeIcon = null;
                AttributeIconImageId = null;
                JobIcon = null;
                JobIconImageId = null;
                MapRenderer = null;
                ReserveImageId = null;
                ReserveImageIcon = null;
                ReserveIconImageId = null;
                ReserveSkillIcon = null;
                ReserveSkillIconImageId = null;
                TelopImageId = null;
                MessageEntry = null;
                outputStringRenderer = null;
                inputStringRenderer = null;
                HasNamePlate = false;
                ElementType = SpecialTextRenderer.SpecialTexts.None;
                AutoSizeMargin = Microsoft.Xna.Framework.Vector2.Zero;
                HasVariable = false;
                CanUse = false;

                NewItemImageIcon = null;
                NewItemImageId = null;

                UseMiniMap = false;
                IsMessageEntryDesc = false;
            }

            /// <summary>
            /// 解放処理
            /// </summary>
            internal void Release()
            {
                // Detaches the map renderer from its parent before its own Release runs further
                // down.
                RemoveFromParent();

                DrawText = null;
                DrawTextParams = null;
                if (PartyImageId != null)
                {
                    Graphics.UnloadImage(PartyImageId);
                }
                PartyImageId = null;
                PartyImageIcon = null;
                if (PartyIconImageId != null)
                {
                    Graphics.UnloadImage(PartyIconImageId);
                }
                PartyIconImageId = null;
                PartySkillIcon = null;
                if (PartySkillIconImageId != null)
                {
                    Graphics.UnloadImage(PartySkillIconImageId);
                }
                PartySkillIconImageId = null;
                ItemIcon = null;
                if (ItemIconImageId != null)
                {
                    Graphics.UnloadImage(ItemIconImageId);
                }
                ItemIconImageId = null;
                SkillIcon = null;
                if (SkillIconImageId != null)
                {
                    Graphics.UnloadImage(SkillIconImageId);
                }
                SkillIconImageId = null;
                EquipmentIcon = null;
                if (EquipmentIconImageId != null)
                {
                    Graphics.UnloadImage(EquipmentIconImageId);
                }
                EquipmentIconImageId = null;
                EquipmentItemIcon = null;
                if (EquipmentItemIconImageId != null)
                {
                    Graphics.UnloadImage(EquipmentItemIconImageId);
                }
                EquipmentItemIconImageId = null;
                ConditionIcon = null;
                if (ConditionIconImageId != null)
                {
                    Graphics.UnloadImage(ConditionIconImageId);
                }
                ConditionIconImageId = null;
                AttributeIcon = null;
                if (AttributeIconImageId != null)
                {
                    Graphics.UnloadImage(AttributeIconImageId);
                }
                AttributeIconImageId = null;
                if (JobIconImageId != null)
                {
                    Graphics.UnloadImage(JobIconImageId);
                }
                JobIconImageId = null;
                if (ReserveImageId != null)
                {
                    Graphics.UnloadImage(ReserveImageId);
                }
                ReserveImageId = null;
                ReserveImageIcon = null;
                if (ReserveIconImageId != null)
                {
                    Graphics.UnloadImage(ReserveIconImageId);
                }
                ReserveIconImageId = null;
                ReserveSkillIcon = null;
                if (ReserveSkillIconImageId != null)
                {
                    Graphics.UnloadImage(ReserveSkillIconImageId);
                }
                ReserveSkillIconImageId = null;
                if (TelopImageId != null)
                {
                    Graphics.UnloadImage(TelopImageId);
                }
                TelopImageId = null;

                // Each Thumbnail returns its per-size textures to ThumbnailManager before the
                // reference is dropped.
                PartyThumbnail?.Release();
                PartyThumbnail = null;
                PartyIconThumbnail?.Release();
                PartyIconThumbnail = null;
                ItemIconThumbnail?.Release();
                ItemIconThumbnail = null;
                EquipmentItemIconThumbnail?.Release();
                EquipmentItemIconThumbnail = null;
                ConditionIconThumbnail?.Release();
                ConditionIconThumbnail = null;
                AttributeIconThumbnail?.Release();
                AttributeIconThumbnail = null;
                ReserveThumbnail?.Release();
                ReserveThumbnail = null;
                ReserveIconThumbnail?.Release();
                ReserveIconThumbnail = null;

                MapRenderer?.Release();
                MapRenderer = null;
                MessageEntry = null;

                NewItemImageIcon = null;
                if (NewItemImageId != null)
                {
                    Graphics.UnloadImage(NewItemImageId);
                }
                NewItemImageId = null;
            }

            /// <summary>
            /// 描画される情報を含んでいるか
            /// </summary>
            public bool IsContentIncluded()
            {
                // True when any text, message, layout window or graphic field is set. An otherwise
                // empty result from CreateUpdateItem returns false.
                bool ret = false;
                if (DrawText != null)
                {
                    ret = true;
                }
                if (DrawTextParams != null)
                {
                    ret = true;
                }
                if (MessageEntry != null)
                {
                    ret = true;
                }
                if (outputStringRenderer != null)
                {
                    ret = true;
                }
                if (inputStringRenderer != null)
                {
                    ret = true;
                }
                if (IsGraphicContentIncluded())
                {
                    ret = true;
                }
                return ret;
            }

            /// <summary>
            /// Counts textures, thumbnails, the map renderer and the UseMiniMap flag. Icon
            /// references without a resolved texture do not count.
            /// </summary>
            public bool IsGraphicContentIncluded()
            {
                bool ret = false;
                if (PartyImageId != null)
                {
                    ret = true;
                }
                if (PartyThumbnail != null)
                {
                    ret = true;
                }
                if (PartyIconImageId != null)
                {
                    ret = true;
                }
                if (PartySkillIconImageId != null)
                {
                    ret = true;
                }
                if (PartyIconThumbnail != null)
                {
                    ret = true;
                }
                if (ItemIconImageId != null)
                {
                    ret = true;
                }
                if (ItemIconThumbnail != null)
                {
                    ret = true;
                }
                if (SkillIconImageId != null)
                {
                    ret = true;
                }
                if (EquipmentIconImageId != null)
                {
                    ret = true;
                }
                if (EquipmentItemIconImageId != null)
                {
                    ret = true;
                }
                if (EquipmentItemIconThumbnail != null)
                {
                    ret = true;
                }
                if (ConditionIconImageId != null)
                {
                    ret = true;
                }
                if (ConditionIconThumbnail != null)
                {
                    ret = true;
                }
                if (AttributeIconImageId != null)
                {
                    ret = true;
                }
                if (AttributeIconThumbnail != null)
                {
                    ret = true;
                }
                if (JobIconImageId != null)
                {
                    ret = true;
                }
                if (MapRenderer != null)
                {
                    ret = true;
                }
                if (ReserveImageId != null)
                {
                    ret = true;
                }
                if (ReserveThumbnail != null)
                {
                    ret = true;
                }
                if (ReserveIconImageId != null)
                {
                    ret = true;
                }
                if (ReserveSkillIconImageId != null)
                {
                    ret = true;
                }
                if (ReserveIconThumbnail != null)
                {
                    ret = true;
                }
                if (TelopImageId != null)
                {
                    ret = true;
                }
                if (NewItemImageId != null)
                {
                    ret = true;
                }
                if (UseMiniMap)
                {
                    ret = true;
                }
                return ret;
            }

            /// <summary>
            /// 描画される情報を含んでいるか
            /// </summary>
            internal bool IsIncludedThumbnail()
            {
                // Checks only the eight Thumbnail fields, not the textures.
                bool ret = false;
                if (PartyThumbnail != null)
                {
                    ret = true;
                }
                if (PartyIconThumbnail != null)
                {
                    ret = true;
                }
                if (ItemIconThumbnail != null)
                {
                    ret = true;
                }
                if (EquipmentItemIconThumbnail != null)
                {
                    ret = true;
                }
                if (ConditionIconThumbnail != null)
                {
                    ret = true;
                }
                if (AttributeIconThumbnail != null)
                {
                    ret = true;
                }
                if (ReserveThumbnail != null)
                {
                    ret = true;
                }
                if (ReserveIconThumbnail != null)
                {
                    ret = true;
                }
                return ret;
            }
            /// <summary>
            /// 描画される情報のオブジェクトguidを返す
            /// </summary>
            internal Guid GetThumbnailGuid()
            {
                // The last non-null thumbnail in this order wins. With both PartyThumbnail and
                // ReserveIconThumbnail set, the reserve icon's guid is returned, and with none set
                // it is Guid.Empty.
                Guid retValue = Guid.Empty;
                if (PartyThumbnail != null)
                {
                    retValue = PartyThumbnail.GetGraphicGuid();
                }
                if (PartyIconThumbnail != null)
                {
                    retValue = PartyIconThumbnail.GetGraphicGuid();
                }
                if (ItemIconThumbnail != null)
                {
                    retValue = ItemIconThumbnail.GetGraphicGuid();
                }
                if (EquipmentItemIconThumbnail != null)
                {
                    retValue = EquipmentItemIconThumbnail.GetGraphicGuid();
                }
                if (ConditionIconThumbnail != null)
                {
                    retValue = ConditionIconThumbnail.GetGraphicGuid();
                }
                if (AttributeIconThumbnail != null)
                {
                    retValue = AttributeIconThumbnail.GetGraphicGuid();
                }
                if (ReserveThumbnail != null)
                {
                    retValue = ReserveThumbnail.GetGraphicGuid();
                }
                if (ReserveIconThumbnail != null)
                {
                    retValue = ReserveIconThumbnail.GetGraphicGuid();
                }
                return retValue;
            }

            /// <summary>
            /// 親から離す
            /// </summary>
            internal void RemoveFromParent()
            {
                // Only a map renderer that still has a parent is removed, so calling this twice is
                // harmless.
                if(MapRenderer?.Parent != null) {
                    MapRenderer.Parent.RemoveChild(MapRenderer);
                }
            }
        }
    }
}

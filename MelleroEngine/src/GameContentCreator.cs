/*
 * Builds the display data for special text entries in menus and windows: formatted strings plus
 * textures and thumbnails for party members, reserves, items, equipment, conditions, attributes
 * and jobs. Create and CreateUpdateItem parse a SpecialTextRenderer's text once into its Cache,
 * refresh variables from the game data, and resolve each parsed content through the content
 * getters, passing them this creator and the RenderContent being filled. They then format the
 * results, merging separate desc message entries when the rules in NeedMergeDesc ask for it. The
 * icon helpers prefer a Texture found in the catalog, loaded once through a shared static cache
 * and set to clamp wrapping, and otherwise fall back to a Thumbnail built from a graphic resource.
 * Status helpers return text picked by statusIndex from fixed-order value arrays or, when
 * growthFactor is set, from status parameters configured in the game settings.
 */
using SharpZalvabexMath;
using SharpBrimeTix;

using Vector2 = Microsoft.Xna.Framework.Vector2;
using Texture = Mellero.Common.Resource.Texture;
using Attribute = Mellero.Common.Rom.Attribute;

using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine
{
    /// <summary>
    /// GameContent コントローラー
    /// </summary>
    public class GameContentCreator
    {
        /// <summary>
        /// content of index to start displaying
        /// </summary>
        public int ContentIndex { get; set; }
        /// <summary>
        /// page number to be displayed
        /// </summary>
        public int ContentPage { get; set; }

        /// <summary>
        /// Size of the page to be displayed
        /// </summary>
        public int ContentPageSize { get; set; }

        /// <summary>
        /// Set the amount that one page contains. When not set, it will be treated same as PageSize.
        /// </summary>
        public int OnePageContenAmount { get; set; }

        /// <summary>
        /// Passed to both content getters; when true, CreateUpdateItem returns null without
        /// building anything.
        /// </summary>
        private bool isPreview;
        /// <summary>
        /// Passed only to GameContentGetter.Get, not to the battle content getter.
        /// </summary>
        private bool isThumbnail;

        // 保持
        GameMain gameMain;
        /// <summary>
        /// Every GUID lookup in this class goes through this catalog, so it must be set before any
        /// Set* or Get* helper runs; only the internal constructor assigns it.
        /// </summary>
        internal Catalog catalog;

        /// <summary>
        /// Used by Create to resize the parent container when a content reports that its size must
        /// change; may be null, in which case no resize happens.
        /// </summary>
        SpecialTextRenderer specialTextRenderer;
        internal SpecialTextRenderer Render {
            get { return specialTextRenderer; }
        }

        /// <summary>
        /// Content types CreateUpdateItem is willing to rebuild. The first parsed content must be
        /// one of these, or, when a merged desc exists, at least one content anywhere in the entry.
        /// </summary>
        private static readonly ContentType[] updateValidTypes = {
            ContentType.PartyMemberName, ContentType.PartyMemberLevel,
            ContentType.PartyMemberHP, ContentType.PartyMemberMaxHP,
            ContentType.PartyMemberMP, ContentType.PartyMemberMaxMP,
            ContentType.HeroName, ContentType.HeroLevel, ContentType.ItemName, ContentType.ItemDescription, ContentType.JobName,
            ContentType.NewItemName, ContentType.JobLuckName, ContentType.JobGuardName
        };

        /// <summary>
        /// Three-way comparison used for the up/down marker: (10, 12) gives up, (12, 10) gives
        /// down, (12, 12) gives noChange.
        /// </summary>
        public static StatusUpDown CompareStatus(int inBefore, int inAfter)
        {
            if (inBefore < inAfter) {
                return StatusUpDown.up;
            }
            else if (inBefore > inAfter) {
                return StatusUpDown.down;
            }
            else {
                return StatusUpDown.noChange;
            }
        }

        /// <summary>
        /// The number is always the absolute difference, so the direction is carried only by the
        /// resource prefix; for example 15 before and 12 after gives str_statusDown + "3", and 7 to
        /// 7 gives str_statusNoChange + "0". The direction is also returned through the out
        /// parameter.
        /// </summary>
        public static string GetStatusDiffText(int inBefore, int inAfter, out StatusUpDown outStatusUpDown)
        {
            outStatusUpDown = CompareStatus(inBefore, inAfter);
            string diffText = Math.Abs(inBefore - inAfter).ToString();
            string statusDiffText;
            switch (outStatusUpDown) {
            case StatusUpDown.up:
                statusDiffText = Mellero.Engine.Properties.Resources.str_statusUp + diffText;
                break;
            case StatusUpDown.down:
                statusDiffText = Mellero.Engine.Properties.Resources.str_statusDown + diffText;
                break;
            default:
                statusDiffText = Mellero.Engine.Properties.Resources.str_statusNoChange + diffText;
                break;
            }
            return statusDiffText;
        }

        /// <summary>
        /// Resets every field to an empty default; ContentPageSize and OnePageContenAmount are not
        /// assigned here or in the other constructor, so they stay 0 until a caller sets them.
        /// </summary>
        private GameContentCreator()
        {
            this.gameMain = null;
            this.catalog = null;
            this.ContentIndex = 0;
            this.ContentPage = 0;
            this.specialTextRenderer = null;
            this.isPreview = false;
            this.isThumbnail = false;
        }

        /// <summary>
        /// Chains to the private constructor first, then overwrites every field it reset with the
        /// supplied values.
        /// </summary>
        internal GameContentCreator(GameMain gameMain, Catalog catalog, int contentIndex, int page, SpecialTextRenderer specialTextRenderer, bool isPreview, bool isThumbnail)
            : this()
        {
            this.gameMain = gameMain;
            this.catalog = catalog;
            this.ContentIndex = contentIndex;
            this.ContentPage = page;
            this.specialTextRenderer = specialTextRenderer;
            this.isPreview = isPreview;
            this.isThumbnail = isThumbnail;
        }

        /// <summary>
        /// Delegates to SetPartyImageThumbnail for index 0, so it can fill PartyImageId with a face
        /// texture rather than PartyThumbnail, and returns whichever succeeded.
        /// </summary>
        internal bool SetPartyThumbnail(RenderContent inResult, GameDataManager savedata)
        {
            return SetPartyImageThumbnail(inResult, savedata, 0);
        }

        /// <summary>
        /// Index must lie in 0..PlayerCount-1 of the saved party, and a null savedata or party
        /// returns false.
        /// </summary>
        internal bool SetPartyThumbnail(RenderContent inResult, GameDataManager savedata, int index)
        {
            var party = savedata?.party;
            if (party == null || index < 0 || index >= party.PlayerCount)
                return false;

            // The Trainer check reads gameMain's live party, not savedata's; when a trainer exists
            // the first member's graphic is used whatever index was given.
            var graphicId = gameMain.data.party.Trainer == null
                ? party.getPlayerGraphic(index)
                : party.getMemberGraphic(0);

            // Thumbnail.create yields null when the catalog has no graphic for the id, so the
            // return value reports whether a graphic was found.
            inResult.PartyThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(graphicId), false);

            return inResult.PartyThumbnail != null;
        }

        /// <summary>
        /// Same bounds rules and trainer choice as SetPartyThumbnail, but tries a face texture
        /// first and only falls back to a graphic thumbnail when the face resource is null.
        /// </summary>
        internal bool SetPartyImageThumbnail(RenderContent inResult, GameDataManager savedata, int index)
        {
            var party = savedata?.party;
            if (party == null || index < 0 || index >= party.PlayerCount)
                return false;

            var trainer = gameMain.data.party.Trainer;
            inResult.PartyImageId = trainer == null
                ? party.getPlayerFaceResource(index)
                : party.getMemberFaceResource(0);

            if (inResult.PartyImageId == null)
            {
                var graphicId = trainer == null ? party.getPlayerGraphic(index) : party.getMemberGraphic(0);
                inResult.PartyThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(graphicId), false);
                return inResult.PartyThumbnail != null;
            }

            // CacheImage loads the texture only the first time it is seen by any creator; the
            // LoadImage after it runs on every call, and RenderContent.Release later calls
            // UnloadImage on this field. Clamp wrapping is then set on the loaded texture.
            CacheImage(inResult.PartyImageId);
            Graphics.LoadImage(inResult.PartyImageId);
            inResult.PartyImageId.getTexture().setWrap(WRAPTYPE.CLAMP);

            return true;
        }

        /// <summary>
        /// MenuWindow から現在の表示パーティを元にパーティ情報を取得する
        /// 1ページ目しか設定できない
        /// </summary>
        public bool SetPartyThumbnail(RenderContent inResult, int inImageInstanceIndex)
        {
            // Reads the menu window's current party images; any missing link in the mapScene →
            // menuWindow → Res chain gives null and a false result, as does an index outside the
            // array.
            MenuControllerBase.ImageInstance[] instances = this.gameMain.mapScene?.menuWindow?.Res?.partyCharsInMenu;
            if (instances != null && 0 <= inImageInstanceIndex && inImageInstanceIndex < instances.Length) {
                inResult.PartyThumbnail = Thumbnail.create(instances[inImageInstanceIndex].graphic, false);
                return inResult.PartyThumbnail != null;
            }
            return false;
        }

        /// <summary>
        /// MenuWindow から現在の表示パーティを元にパーティ情報を取得する
        /// 1ページ目しか設定できない
        /// </summary>
        public bool SetPartyImageThumbnail(RenderContent inResult, int inImageInstanceIndex)
        {
            // Same lookup as the overload above, but takes the instance's image first and falls
            // back to its graphic thumbnail only when the image is null.
            MenuControllerBase.ImageInstance[] instances = this.gameMain.mapScene?.menuWindow?.Res?.partyCharsInMenu;
            if (instances != null && 0 <= inImageInstanceIndex && inImageInstanceIndex < instances.Length) {
                inResult.PartyImageId = instances[inImageInstanceIndex].image;
                if (inResult.PartyImageId == null) {
                    inResult.PartyThumbnail = Thumbnail.create(instances[inImageInstanceIndex].graphic, false);
                    return inResult.PartyThumbnail != null;
                }
                CacheImage(inResult.PartyImageId);
                Graphics.LoadImage(inResult.PartyImageId);
                inResult.PartyImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the cast's face resource from the catalog; when it has none, the cast's Graphic
        /// guid is turned into a thumbnail instead.
        /// </summary>
        public bool SetPartyImageThumbnail(RenderContent inResult, Cast inCast)
        {
            if (inCast == null) {
                return false;
            }
            inResult.PartyImageId = inCast.getFaceResource(catalog);
            if (inResult.PartyImageId == null) {
                inResult.PartyThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(inCast.Graphic), false);
                return inResult.PartyThumbnail != null;
            }
            CacheImage(inResult.PartyImageId);
            Graphics.LoadImage(inResult.PartyImageId);
            inResult.PartyImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
            return true;
        }

        /// <summary>
        /// Graphic-only variant for a cast: no face texture is tried, and the result is whether a
        /// graphic exists for inCast.Graphic.
        /// </summary>
        public bool SetPartyThumbnail(RenderContent inResult, Cast inCast)
        {
            if (inCast == null) {
                return false;
            }
            inResult.PartyThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(inCast.Graphic), false);
            return inResult.PartyThumbnail != null;
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        public bool SetPartyIconThumbnail(RenderContent inResult, Cast inCast)
        {
            // The icon's guid must resolve to a Texture in the catalog; anything else, including a
            // non-texture item, falls back to a thumbnail of the cast's graphic stored in
            // PartyIconThumbnail.
            if (inCast == null) {
                return false;
            }
            inResult.PartyImageIcon = inCast.icon;
            inResult.PartyIconImageId = catalog.getItemFromGuid(inResult.PartyImageIcon.guId, false) as Texture;
            if (inResult.PartyIconImageId == null) {
                inResult.PartyIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(inCast.Graphic), false);
                return inResult.PartyIconThumbnail != null;
            }
            CacheImage(inResult.PartyIconImageId);
            Graphics.LoadImage(inResult.PartyIconImageId);
            inResult.PartyIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
            return true;
        }

        /// <summary>
        /// Only the upper bound against PlayersInMenu.Count is checked here, and savedata and its
        /// party are used without a null check.
        /// </summary>
        public bool SetPartyIconThumbnail(RenderContent inResult, GameDataManager savedata, int index)
        {
            if (savedata.party.PlayersInMenu.Count <= index) {
                return false;
            }

            inResult.PartyImageIcon = savedata.party.getMemberIcon(index);
            inResult.PartyIconImageId = catalog.getItemFromGuid(inResult.PartyImageIcon.guId, false) as Texture;
            if (inResult.PartyIconImageId == null) {
                inResult.PartyIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(savedata.party.getMemberGraphic(index)), false);
                return inResult.PartyIconThumbnail != null;
            }
            CacheImage(inResult.PartyIconImageId);
            Graphics.LoadImage(inResult.PartyIconImageId);
            inResult.PartyIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
            return true;
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        internal bool SetItemIconThumbnail(RenderContent inResult, NItem inItem)
        {
            // Item icons prefer the icon texture; the item's model is used for a thumbnail only
            // when the icon guid does not resolve to a Texture.
            if (inItem == null) {
                return false;
            }
            inResult.ItemIcon = inItem.Icon;
            inResult.ItemIconImageId = catalog.getItemFromGuid(inResult.ItemIcon.guId, false) as Texture;
            if (inResult.ItemIconImageId != null) {
                CacheImage(inResult.ItemIconImageId);
                Graphics.LoadImage(inResult.ItemIconImageId);
                inResult.ItemIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                return true;
            }
            inResult.ItemIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(inItem.model), false);
            return inResult.ItemIconThumbnail != null;
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        internal bool SetEquipmentItemIconThumbnail(RenderContent inResult, NItem inEquipment)
        {
            // Same order as SetItemIconThumbnail, but writes to the separate EquipmentItem* fields
            // so an item and an equipment icon can coexist in one result.
            if (inEquipment == null) {
                return false;
            }
            inResult.EquipmentItemIcon = inEquipment.Icon;
            inResult.EquipmentItemIconImageId = catalog.getItemFromGuid(inResult.EquipmentItemIcon.guId, false) as Texture;
            if (inResult.EquipmentItemIconImageId != null) {
                CacheImage(inResult.EquipmentItemIconImageId);
                Graphics.LoadImage(inResult.EquipmentItemIconImageId);
                inResult.EquipmentItemIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                return true;
            }
            inResult.EquipmentItemIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(inEquipment.model), false);
            return inResult.EquipmentItemIconThumbnail != null;
        }

        /// <summary>
        /// Computes the value a status would have if item were equipped in equipmentIndex by
        /// temporarily placing it on the hero, recalculating, and restoring the previous equipment.
        /// Returns the glossary arrow plus the new value, or "" when nothing changes, the item is
        /// neither weapon nor armor, or the status is unknown. The direction is written to
        /// refStatusUpDown only when text is returned.
        /// </summary>
        internal string GetEquipmentStatus(Hero hero, NItem item, int equipmentIndex, int statusIndex, ref StatusUpDown refStatusUpDown, bool growthFactor)
        {
            if (hero != null && 0 <= equipmentIndex) {
                if (item == null || (item.IsArmor == false && item.IsWeapon == false)) {
                    return "";
                }

                int equipmentStatus; // 装備前の武器装備ステータス
                int nextEquipmentStatus; // 装備後の武器装備ステータス
                int habituationIncrease = 0; // 武器装備による熟練度の増加分

                // 装備アイテムを変更する
                NItem backupEquipment = hero.equipments[equipmentIndex];
                // From here on, each return path puts backupEquipment back into the slot so the
                // hero is left as it was found.
                hero.equipments[equipmentIndex] = item;

                // Growth-factor mode compares the status parameter configured in the game settings
                // for statusIndex instead of the fixed status table.
                if (growthFactor) {
                    bool isConsumption;
                    var statusParamInfo = catalog.getGameSettings(true).GetCastStatusParamInfo(statusIndex, out isConsumption);

                    if (statusParamInfo == null) {
                        hero.equipments[equipmentIndex] = backupEquipment;
                        return "";
                    }

                    // 装備前と装備後で比較
                    var statusValue = isConsumption ? hero.consumptionStatusValue : hero.statusValue;
                    /* テストプレイを通じての共通認識として、成長率は装備前のものと比較して変化があるかどうかを示すべき
                     * 成長率は算出時点で変化しているため、反映前と反映後で比較する必要がある。 */
                    // 装備前
                    equipmentStatus = statusValue.GetStatus(statusParamInfo.guId);
                    // For the "atk" and "def" keys the hero's attackBase or defenseBase is added,
                    // so the compared number includes the equipment base; other keys compare the
                    // raw status value.
                    switch (statusParamInfo.Key) {
                    case "atk":
                        equipmentStatus += hero.attackBase;
                        break;
                    case "def":
                        equipmentStatus += hero.defenseBase;
                        break;
                    }

                    // Recalculates equipment effects with the new item already in the slot,
                    // producing the "after" values read next.
                    hero.refreshEquipmentEffect(false, true);

                    // 装備後
                    nextEquipmentStatus = statusValue.GetStatus(statusParamInfo.guId);
                    // The item's own change for this status; a non-zero value keeps the arrow text
                    // even when before and after totals are equal.
                    habituationIncrease = item?.EffectParamSettings?.GetStatusChangeEffectParam(statusParamInfo.guId)?.ChangeParam ?? 0;
                    switch (statusParamInfo.Key) {
                    case "atk":
                        nextEquipmentStatus += hero.attackBase;
                        break;
                    case "def":
                        nextEquipmentStatus += hero.defenseBase;
                        break;
                    default:
                        break;
                    }
                }
                else {
                    // Fixed 20-entry layout shared with the other status helpers: 0 level, 1–4
                    // max/current HP and MP, 5–8 power, vitality, magic, speed, 9 exp, 10 exp
                    // remaining in the level, 11 attack, 12 element attack, 13 defense, 14–16
                    // dexterity, evasion and critical capped at 100, 17 money, 18 max level, 19
                    // current exp.
                    int[] heroStatus =
                    {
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
                        Misc.GetExpInfo(hero)?.currentLevelRemainingExp ?? 0,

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
                    // An index past the table restores the equipment and returns "" before any
                    // recalculation happens.
                    if (statusIndex < heroStatus.Length) {
                        equipmentStatus = heroStatus[statusIndex];
                    }
                    else {
                        hero.equipments[equipmentIndex] = backupEquipment;
                        return "";
                    }

                    int attrAttack = 0;
                    if (item != null && item.IsWeapon) {
                        attrAttack = item.weapon.attrAttack;
                    }

                    // Stays all zeros when item is null; otherwise it holds the item's own
                    // contribution aligned with the status layout (7 magic, 8 speed, 11 attack, 12
                    // weapon attrAttack, 13 defense, 15 evasion, 16 critical).
                    int[] equipmentEffectStatus = new int[20];
                    if (item != null) {
                        equipmentEffectStatus = new int[] {
                            0, 0, 0, 0, 0,
                            0,
                            0,
                            item.Magic,
                            item.Speed,
                            0,
                            0,

                            // statusIndex = 11
                            item.Attack,

                            // statusIndex = 12 没有攻撃属性(エレメント攻撃力)
                            attrAttack,

                            item.Defense,
                            0,
                            item.Evasion,
                            item.Critical,
                            0, 0,
                            0,
                        };
                    }

                    // 装備後
                    hero.refreshEquipmentEffect(false, true);
                    // Same layout rebuilt after the recalculation, except that index 10 is taken
                    // from the level-up list entry for the current level minus exp rather than
                    // from Misc.GetExpInfo.
                    heroStatus = new int[] {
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
                    // statusIndex was already checked against the 20-entry table above, so both
                    // lookups stay in range.
                    nextEquipmentStatus = heroStatus[statusIndex];
                    habituationIncrease = equipmentEffectStatus[statusIndex];
                }

                // Restores the original item and recalculates again so the hero's derived stats
                // match its real equipment before returning.
                hero.equipments[equipmentIndex] = backupEquipment;
                hero.refreshEquipmentEffect(false, true);

                string arrow = GameMain.instance.catalog.getGameSettings(true).glossary.Arrow;
                // Example: attack 30 before and 30 after with item Attack 0 gives ""; 30 before
                // and 35 after gives arrow + "35" with refStatusUpDown set to up.
                if (equipmentStatus == nextEquipmentStatus && habituationIncrease == 0) {
                    return "";
                }
                refStatusUpDown = CompareStatus(equipmentStatus, nextEquipmentStatus);
                return arrow + nextEquipmentStatus.ToString();
            }

            return "";
        }

        /// <summary>
        /// Non-mutating variant: a null item passes the type check, so unequipping can be
        /// previewed; the before and after values come from GetEquippedStatus, which reads item
        /// effect objects instead of swapping the hero's equipment.
        /// </summary>
        internal string GetEquipmentStatus(Hero hero, NItem item, int equipmentIndex, int statusIndex, ref StatusUpDown refStatusUpDown, bool growthFactor, AbstractRenderObject.GameContent gameContent)
        {
            if ((item != null) && ((item.IsArmor == false) && (item.IsWeapon == false))) {
                return "";
            }

            ( bool success, int equipmentStatus, int nextEquipmentStatus, int habituationIncrease )
                = GetEquippedStatus(hero, item, equipmentIndex, statusIndex, ref refStatusUpDown, growthFactor, gameContent);

            //equipmentの情報が不正等、取得失敗の場合
            if (success == false) {
                return "";
            }

            // Same output rule as the older overload: "" when values match and the item
            // contributes nothing, otherwise arrow plus the new value.
            string arrow = GameMain.instance.catalog.getGameSettings(true).glossary.Arrow;
            if ((equipmentStatus == nextEquipmentStatus) && (habituationIncrease == 0)) {
                return "";
            }
            refStatusUpDown = CompareStatus(equipmentStatus, nextEquipmentStatus);
            return arrow + nextEquipmentStatus.ToString();
        }

        /// <summary>
        /// Returns the difference text from GetStatusDiffText instead of the new value; for example
        /// 30 before and 35 after gives str_statusUp + "5".
        /// </summary>
        internal string GetEquipmentDiffStatus(Hero hero, NItem item, int equipmentIndex, int statusIndex, ref StatusUpDown refStatusUpDown, bool growthFactor, AbstractRenderObject.GameContent gameContent)
        {
            if ((item != null) && ((item.IsArmor == false) && (item.IsWeapon == false))) {
                return "";
            }

            (bool success, int equipmentStatus, int nextEquipmentStatus, int habituationIncrease)
                = GetEquippedStatus(hero, item, equipmentIndex, statusIndex, ref refStatusUpDown, growthFactor, gameContent);

            //equipmentの情報が不正等、取得失敗の場合
            if (success == false) {
                return "";
            }

            // GetStatusDiffText overwrites refStatusUpDown, so the direction is set here even when
            // the method then returns "".
            string statusDiffText = GetStatusDiffText(equipmentStatus, nextEquipmentStatus, out refStatusUpDown);
            if ((refStatusUpDown == StatusUpDown.noChange) && (habituationIncrease == 0)) {
                return "";
            }
            return statusDiffText;
        }

        /// <summary>
        /// 入力した item を equipmentIndex 指定箇所で装備した際の、現在の装備との差分を取る
        /// </summary>
        /// <param name="hero">装着者情報</param>
        /// <param name="item">新規装着予定アイテム情報</param>
        /// <param name="equipmentIndex">装着しようとしている部分</param>
        private (bool success, int equipmentStatus, int nextEquipmentStatus, int habituationIncrease)
            GetEquippedStatus(Hero hero, NItem item, int equipmentIndex, int statusIndex,
                    ref StatusUpDown refStatusUpDown, bool growthFactor, AbstractRenderObject.GameContent gameContent)
        {
            (bool success, int equipmentStatus, int nextEquipmentStatus, int habituationIncrease)
                = (false, 0, 0, 0);

            // A null hero or negative slot yields the all-zero failure tuple; success is true only
            // when the current effect is valid and holds a value for statusIndex.
            if ((hero != null) && (0 <= equipmentIndex)) {
                int equipmentEffectStat = 0; // 熟練度増加分

                var gameSettings = catalog.getGameSettings(true);
                // 現在状態
                var equipmentEffect = new AbstractRenderObject.ItemEffect(hero, equipmentIndex, growthFactor, gameSettings);
                if (!equipmentEffect.IsValid(growthFactor) || !equipmentEffect.HasValue(statusIndex, growthFactor)) {
                    return (success, equipmentStatus, nextEquipmentStatus, habituationIncrease);
                }

                // 装備先更新状態
                var nextEquipmentEffect = gameContent.ItemEffect.GetItemEffect(hero, item, equipmentIndex, growthFactor, gameSettings, equipmentEffect);
                if (!nextEquipmentEffect.IsValid(growthFactor)) {
                    nextEquipmentEffect = equipmentEffect;
                }

                // 現在、装備先更新の判定
                equipmentStatus = equipmentEffect.GetValue(statusIndex, growthFactor);
                // If the new effect lacks this status, the current value is reused, so the pair
                // compares equal and only the item's contribution can make text appear.
                nextEquipmentStatus = nextEquipmentEffect.HasValue(statusIndex, growthFactor)
                    ? nextEquipmentEffect.GetValue(statusIndex, growthFactor)
                    : equipmentStatus;

                //熟練度の増加判定
                if (growthFactor) {
                    // Growth-factor mode reads the item's change parameter for the configured
                    // status, or 0 when the item or its settings do not define one.
                    var statusParamInfo = gameSettings.GetCastStatusParamInfo(statusIndex);
                    equipmentEffectStat = item?.EffectParamSettings?.GetStatusChangeEffectParam(statusParamInfo.guId)?.ChangeParam ?? 0;
                }
                else {
                    // 現在
                    int attrAttack = 0;
                    if (item != null && item.IsWeapon) {
                        attrAttack = item.weapon.attrAttack;
                    }

                    if (item != null) {
                        // Inline table with the same per-index layout as in the older
                        // GetEquipmentStatus; only magic, speed, attack, element attack, defense,
                        // evasion and critical have item contributions.
                        equipmentEffectStat = new int[] {
                            0, 0, 0, 0, 0,
                            0,
                            0,
                            item.Magic,
                            item.Speed,
                            0,
                            0,

                            // statusIndex = 11
                            item.Attack,

                            // statusIndex = 12 没有攻撃属性(エレメント攻撃力)
                            attrAttack,

                            item.Defense,
                            0,
                            item.Evasion,
                            item.Critical,
                            0, 0,
                            0,
                        }[statusIndex];
                    }
                }

                return (true, equipmentStatus, nextEquipmentStatus, equipmentEffectStat);
            }

            return (success, equipmentStatus, nextEquipmentStatus, habituationIncrease);
        }

        /// <summary>
        /// Walks conditions in the ROM list order, not the dictionary's order. getIndex -1 returns
        /// the first held condition; otherwise the getIndex-th held one, counting from 0. Example:
        /// held conditions at list positions 2 and 5 with getIndex 1 give the name at position 5.
        /// Returns an empty string when the dictionary is empty or the index is not reached.
        /// </summary>
        public string SetConditionName(Dictionary<Guid, Hero.ConditionInfo> conditionInfoDic, int getIndex = -1)
        {
            if (conditionInfoDic.Count > 0) {
                var condition = GameContentCreatorSub.GameContentGetter.GetRomList<Condition>().ToList();
                int conditionIndex = 0;
                for (int num = 0; num < condition.Count; num++) {
                    if (conditionInfoDic.ContainsKey(condition[num].guId)) {
                        // 該当状態名をそのまま格納
                        if (getIndex == -1) {
                            return condition[num].Name;
                        }

                        if (conditionIndex == getIndex) {
                            return condition[num].Name;
                        }
                        conditionIndex++;
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Mirrors SetConditionName for icons; the result is true only when
        /// SetConditionIconThumbnail reports success.
        /// </summary>
        public bool SetConditionIconThumbnail(RenderContent inResult, Dictionary<Guid, Hero.ConditionInfo> conditionInfoDic, int getIndex = -1)
        {
            if (conditionInfoDic.Count > 0) {
                var condition = GameContentCreatorSub.GameContentGetter.GetRomList<Condition>().ToList();
                int conditionIndex = 0;
                for (int num = 0; num < condition.Count; num++) {
                    if (conditionInfoDic.ContainsKey(condition[num].guId)) {
                        // Conditions without an icon still take a slot when a specific index is
                        // requested; if the requested slot is one of them, the method stops with
                        // false so no icon is shown for it.
                        if (condition[num].Icon.guId == Guid.Empty) {
                            if (getIndex != -1) {
                                // 画像が無い状態は indexを加算しない.ただし getIndex 付き場合のみ
                                // getIndex 指定時で indexが一致の場合,画像は出さない
                                if (conditionIndex == getIndex) {
                                    return false;
                                }
                                conditionIndex++;
                            }
                        }
                        else {
                            // With getIndex -1 each held condition is tried in order until one
                            // succeeds; with a specific index only the matching condition is
                            // tried, and a failure there lets the loop continue past it.
                            if (getIndex == -1) {
                                if (SetConditionIconThumbnail(inResult, condition[num]))
                                    return true;
                            }
                            else if (conditionIndex == getIndex) {
                                if (SetConditionIconThumbnail(inResult, condition[num]))
                                    return true;
                            }
                            conditionIndex++;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        internal bool SetConditionIconThumbnail(RenderContent inResult, Condition inCondition)
        {
            // Tries the model thumbnail first. When that thumbnail is created, it is kept on
            // inResult but the method returns false; true comes only from the icon texture path
            // taken when no model thumbnail exists.
            if (inCondition == null) {
                return false;
            }
            inResult.ConditionIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(inCondition.model), false);
            if (inResult.ConditionIconThumbnail == null) {
                inResult.ConditionIcon = inCondition.icon;
                inResult.ConditionIconImageId = catalog.getItemFromGuid(inResult.ConditionIcon.guId, false) as Texture;
                if (inResult.ConditionIconImageId != null) {
                    CacheImage(inResult.ConditionIconImageId);
                    Graphics.LoadImage(inResult.ConditionIconImageId);
                    inResult.ConditionIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        internal bool SetItemAttributeIconThumbnail(RenderContent inResult, NItem item, int attributeIndex)
        {
            // attributeIndex is not read. Only weapons are checked: their AttackAttribute guid is
            // looked up first as an Attribute, then as a Condition; a non-weapon reaches the
            // condition helper with null and returns false.
            if (item == null) {
                return false;
            }
            Attribute attribute = null;
            if (item.IsWeapon) { // 武器の場合
                attribute = (catalog.getItemFromGuid(item.AttackAttribute, false) as Attribute);
            }
            //属性アイコンを置き換え可能に変更 対象:武器
            if (attribute != null) {
                return SetAttributeIconThumbnail(inResult, attribute);
            }

            // 状態
            Condition condition = null;
            if (item.IsWeapon) { // 武器の場合
                condition = (catalog.getItemFromGuid(item.AttackAttribute, false) as Condition);
            }
            return SetConditionIconThumbnail(inResult, condition);
        }



        /// <summary>
        /// RenderContent
        /// </summary>
        public bool SetHeroResistanceIconThumbnail(RenderContent inResult, Hero hero, int attributeIndex)
        {
            // The hero is only checked for null; the icon shown is the attributeIndex-th entry of
            // the catalog's attribute list, and an index at or past the list's end returns false.
            if (hero == null) {
                return false;
            }
            var temp = catalog.getFilteredItemList(typeof(Attribute), true);
            return (temp.Count > attributeIndex)
                && SetAttributeIconThumbnail(inResult, temp[attributeIndex] as Attribute);
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        public bool SetCastResistanceIconThumbnail(RenderContent inResult, Cast cast, int attributeIndex)
        {
            // Same as the hero variant: the cast is only null-checked and the icon comes from the
            // catalog's attribute list at attributeIndex.
            if (cast == null) {
                return false;
            }
            var temp = catalog.getFilteredItemList(typeof(Attribute), true);
            return (temp.Count > attributeIndex)
                && SetAttributeIconThumbnail(inResult, temp[attributeIndex] as Attribute);
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        public bool SetResistanceIconThumbnail(RenderContent inResult, int attributeIndex)
        {
            // Index-only variant reading the catalog's attribute list; the && short-circuit skips
            // the icon lookup when the index is at or past the end of the list.
            var temp = catalog.getFilteredItemList(typeof(Attribute), true);
            return (temp.Count > attributeIndex)
                && SetAttributeIconThumbnail(inResult, temp[attributeIndex] as Attribute);
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        public bool SetHeroAttributeIconThumbnail(RenderContent inResult, Hero hero)
        {
            if (hero == null) {
                return false;
            }
            // Uses the defensive attribute from the hero's ROM data; a guid that does not resolve
            // to an Attribute gives false through the null check in the next helper.
            Attribute attribute = catalog.getItemFromGuid(hero.rom.AttrDefense, false) as Attribute;
            return SetAttributeIconThumbnail(inResult, attribute);
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        public bool SetCastAttributeIconThumbnail(RenderContent inResult, Cast cast)
        {
            if (cast == null) {
                return false;
            }
            // Cast counterpart of SetHeroAttributeIconThumbnail, reading the cast's own
            // AttrDefense guid.
            Attribute attribute = catalog.getItemFromGuid(cast.AttrDefense, false) as Attribute;
            return SetAttributeIconThumbnail(inResult, attribute);
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        internal bool SetAttributeIconThumbnail(RenderContent inResult, AttributeInfo inAttribute)
        {
            // Resolves the attribute guid held by the AttributeInfo, then defers to the Attribute
            // overload; either lookup failing returns false.
            if (inAttribute == null) {
                return false;
            }
            Attribute attribute = catalog.getItemFromGuid(inAttribute.attribute, false) as Attribute;
            if (attribute == null) {
                return false;
            }
            return SetAttributeIconThumbnail(inResult, attribute);
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        internal bool SetAttributeIconThumbnail(RenderContent inResult, Attribute attribute)
        {
            // Same order and return rule as SetConditionIconThumbnail: a created model thumbnail
            // is kept but returns false, and true only means the icon texture was loaded.
            if (attribute == null) {
                return false;
            }
            inResult.AttributeIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(attribute.model), false);
            if (inResult.AttributeIconThumbnail == null) {
                inResult.AttributeIcon = attribute.icon;
                inResult.AttributeIconImageId = catalog.getItemFromGuid(inResult.AttributeIcon.guId, false) as Texture;
                if (inResult.AttributeIconImageId != null) {
                    CacheImage(inResult.AttributeIconImageId);
                    Graphics.LoadImage(inResult.AttributeIconImageId);
                    inResult.AttributeIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// isSubClass picks the SideJob guid instead of Job; an empty string is returned when the
        /// cast is null or the guid does not resolve to a Job.
        /// </summary>
        public string GetCastJobName(Cast cast, bool isSubClass)
        {
            if (cast == null) {
                return "";
            }
            Job job = isSubClass ? (catalog.getItemFromGuid(cast.SideJob, false) as Job) : (catalog.getItemFromGuid(cast.Job, false) as Job);
            if (job == null) {
                return "";
            }
            return job.name;
        }

        /// <summary>
        /// Same lookup as GetCastJobName but returns the job's level as text.
        /// </summary>
        public string GetCastJobLevel(Cast cast, bool isSubClass)
        {
            if (cast == null) {
                return "";
            }
            Job job = isSubClass ? (catalog.getItemFromGuid(cast.SideJob, false) as Job) : (catalog.getItemFromGuid(cast.Job, false) as Job);
            if (job == null) {
                return "";
            }
            return job.level.ToString();
        }

        /// <summary>
        /// Reads the hero's live CastJob (sideJobCast or jobCast) and shows the icon of its ROM
        /// job.
        /// </summary>
        public bool SetHeroJobIcon(RenderContent inResult, Hero hero, bool isSubClass)
        {
            if (hero == null) {
                return false;
            }
            CastJob travelJob = isSubClass ? hero.sideJobCast : hero.jobCast;
            if (travelJob == null) {
                return false;
            }
            return SetJobIcon(inResult, travelJob.rom);
        }

        public bool SetCastJobIcon(RenderContent inResult, Cast cast, bool isSubClass)
        {
            if (cast == null) {
                return false;
            }
            // Looks the job up by guid from the cast's ROM data rather than from a hero's live job
            // state.
            Job job = isSubClass ? (catalog.getItemFromGuid(cast.SideJob, false) as Job) : (catalog.getItemFromGuid(cast.Job, false) as Job);
            if (job == null) {
                return false;
            }
            return SetJobIcon(inResult, job);
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        internal bool SetJobIcon(RenderContent inResult, Job job)
        {
            // Icon-texture only: unlike the other icon helpers there is no thumbnail fallback, so
            // a job whose icon guid does not resolve to a Texture yields false.
            if (job == null) {
                return false;
            }
            inResult.JobIcon = job.icon;
            inResult.JobIconImageId = catalog.getItemFromGuid(inResult.JobIcon.guId, false) as Texture;
            if (inResult.JobIconImageId != null) {
                CacheImage(inResult.JobIconImageId);
                Graphics.LoadImage(inResult.JobIconImageId);
                inResult.JobIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                return true;
            }
            return false;
        }


        //////////////////////////////////////////////////////////
        /// 拡張パラメータ情報取得
        //////////////////////////////////////////////////////////
        #region 拡張パラメータ情報取得

        /// <summary>
        /// 拡張パラメータ情報取得
        /// </summary>
        public string GetHeroExtraParameter(Hero hero, string ParameterName)
        {
            // Heroes read extra parameters from their ROM cast, so the result matches
            // GetCastExtraParameter for that cast.
            if (hero == null) {
                return "";
            }

            return GetCastExtraParameter(hero.rom, ParameterName);
        }

        /// <summary>
        /// 拡張パラメータ情報取得
        /// </summary>
        public string GetCastExtraParameter(Cast cast, string ParameterName)
        {
            if (cast == null) {
                return "";
            }

            // Looks up the named extra parameter; a missing name gives "", otherwise its data is
            // turned into text and passed through ReplaceVariableString.
            var e = cast.ext.get(ParameterName);

            if (e == null) {
                return "";
            }

            return ReplaceVariableString(e.data.ToString());
        }
        #endregion 拡張パラメータ情報取得

        //////////////////////////////////////////////////////////
        /// 文字列の変換を行います
        //////////////////////////////////////////////////////////
        #region ReplaceVariableString

        /// <summary>
        /// 文字列の変換を行います
        /// </summary>
        public string ReplaceVariableString(string variableString)
        {
            // Turns the two-character sequence backslash + n into a CRLF line break; for example
            // the text A\nB (four characters) becomes A, CRLF, B. Null gives an empty string.
            if (variableString == null) {
                return "";
            }

            variableString = variableString.Replace("\\n", "\r\n");

            return variableString;
        }
        #endregion ReplaceVariableString

        /// <summary>
        /// Keyed by texture in a static dictionary shared with the battle content getter, so each
        /// texture is loaded here at most once per dictionary lifetime; entries are added here and
        /// not removed by this method.
        /// </summary>
        private void CacheImage(Texture imageId)
        {
            if (!GameContentCreatorSub.BattleContentGetterBase.CachedImageDic.ContainsKey(imageId)) {
                Graphics.LoadImage(imageId);
                GameContentCreatorSub.BattleContentGetterBase.CachedImageDic[imageId] = true;
            }
        }

        /// <summary>
        /// 
        /// RenderContent
        /// </summary>
        internal bool SetReserveThumbnail(RenderContent inResult, int inImageInstanceIndex)
        {
            // Reserve counterpart of the menu-based SetPartyThumbnail, reading reserveChars with
            // the same null-chain and bounds checks.
            MenuControllerBase.ImageInstance[] instances = this.gameMain.mapScene?.menuWindow?.Res?.reserveChars;
            if (instances != null && 0 <= inImageInstanceIndex && inImageInstanceIndex < instances.Length) {
                inResult.ReserveThumbnail = Thumbnail.create(instances[inImageInstanceIndex].graphic, false);
                return inResult.ReserveThumbnail != null;
            }
            return false;
        }

        /// <summary>
        /// Finds the hero by reference among the party's Players and uses that position in
        /// partyChars; if absent, searches Reserves and switches to reserveChars. A hero found in
        /// neither list leaves characterIndex at -1 and returns false.
        /// </summary>
        public bool SetMemberThumbnail(RenderContent inResult, Hero hero)
        {
            MenuControllerBase.ImageInstance[] instances = this.gameMain.mapScene?.menuWindow?.Res?.partyChars;
            int characterIndex = -1;
            for (int i = 0; i < gameMain.data.party.Players.Count; i++) {
                if (hero == gameMain.data.party.Players[i]) {
                    characterIndex = i;
                    break;
                }
            }

            if (characterIndex == -1) {
                instances = this.gameMain.mapScene?.menuWindow?.Res?.reserveChars;
                for (int i = 0; i < gameMain.data.party.Reserves.Count; i++) {
                    if (hero == gameMain.data.party.Reserves[i]) {
                        characterIndex = i;
                        break;
                    }
                }
            }

            if (instances != null && 0 <= characterIndex && characterIndex < instances.Length) {
                inResult.PartyThumbnail = Thumbnail.create(instances[characterIndex].graphic, false);
                return inResult.PartyThumbnail != null;
            }
            return false;
        }

        /// <summary>
        /// 
        /// RenderContent
        /// </summary>
        internal bool SetReserveThumbnail(RenderContent inResult, Cast inCast)
        {
            if (inCast == null) {
                return false;
            }
            // Graphic-only thumbnail for a reserve cast, stored in ReserveThumbnail so it does not
            // overwrite party fields.
            inResult.ReserveThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(inCast.Graphic), false);
            return inResult.ReserveThumbnail != null;
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        internal bool SetReserveImageThumbnail(RenderContent inResult, int inImageInstanceIndex)
        {
            // Image-first variant for reserves: the instance image is used when present, else its
            // graphic thumbnail.
            MenuControllerBase.ImageInstance[] instances = this.gameMain.mapScene?.menuWindow?.Res?.reserveChars;
            if (instances != null && 0 <= inImageInstanceIndex && inImageInstanceIndex < instances.Length) {
                inResult.ReserveImageId = instances[inImageInstanceIndex].image;
                if (inResult.ReserveImageId == null) {
                    inResult.ReserveThumbnail = Thumbnail.create(instances[inImageInstanceIndex].graphic, false);
                    return inResult.ReserveThumbnail != null;
                }
                CacheImage(inResult.ReserveImageId);
                Graphics.LoadImage(inResult.ReserveImageId);
                inResult.ReserveImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same two-list search as SetMemberThumbnail, but the result goes into the Reserve* fields
        /// even when the hero was found among the party players.
        /// </summary>
        internal bool SetMemberImageThumbnail(RenderContent inResult, Hero hero)
        {
            MenuControllerBase.ImageInstance[] instances = this.gameMain.mapScene?.menuWindow?.Res?.partyChars;
            int characterIndex = -1;
            for (int i = 0; i < gameMain.data.party.Players.Count; i++) {
                if (hero == gameMain.data.party.Players[i]) {
                    characterIndex = i;
                    break;
                }
            }

            if (characterIndex == -1) {
                instances = this.gameMain.mapScene?.menuWindow?.Res?.reserveChars;
                for (int i = 0; i < gameMain.data.party.Reserves.Count; i++) {
                    if (hero == gameMain.data.party.Reserves[i]) {
                        characterIndex = i;
                        break;
                    }
                }
            }

            if (instances != null && 0 <= characterIndex && characterIndex < instances.Length) {
                inResult.ReserveImageId = instances[characterIndex].image;
                if (inResult.ReserveImageId == null) {
                    inResult.ReserveThumbnail = Thumbnail.create(instances[characterIndex].graphic, false);
                    return inResult.ReserveThumbnail != null;
                }
                CacheImage(inResult.ReserveImageId);
                Graphics.LoadImage(inResult.ReserveImageId);
                inResult.ReserveImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                return true;
            }
            return false;
        }

        internal bool SetReserveImageThumbnail(RenderContent inResult, Cast inCast)
        {
            if (inCast == null) {
                return false;
            }
            // Face texture first, cast graphic thumbnail second, both stored in the Reserve*
            // fields.
            inResult.ReserveImageId = inCast.getFaceResource(catalog);
            if (inResult.ReserveImageId == null) {
                inResult.ReserveThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(inCast.Graphic), false);
                return inResult.ReserveThumbnail != null;
            }
            CacheImage(inResult.ReserveImageId);
            Graphics.LoadImage(inResult.ReserveImageId);
            inResult.ReserveImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
            return true;
        }

        /// <summary>
        /// RenderContent
        /// </summary>
        internal bool SetReserveIconThumbnail(RenderContent inResult, Cast inCast)
        {
            if (inCast == null) {
                return false;
            }
            // Icon texture first, cast graphic thumbnail second, stored in the ReserveIcon*
            // fields.
            inResult.ReserveImageIcon = inCast.icon;
            inResult.ReserveIconImageId = catalog.getItemFromGuid(inResult.ReserveImageIcon.guId, false) as Texture;
            if (inResult.ReserveIconImageId == null) {
                inResult.ReserveIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(inCast.Graphic), false);
                return inResult.ReserveIconThumbnail != null;
            }
            CacheImage(inResult.ReserveIconImageId);
            Graphics.LoadImage(inResult.ReserveIconImageId);
            inResult.ReserveIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
            return true;
        }

        internal bool SetMemberIconThumbnail(RenderContent inResult, GameDataManager savedata, Hero hero)
        {
            // Resolves the hero's icon and graphic through the saved party and writes them into
            // the ReserveIcon* fields; savedata itself is not null-checked.
            if (hero == null) {
                return false;
            }
            inResult.ReserveImageIcon = savedata.party.getHeroIcon(hero);
            inResult.ReserveIconImageId = catalog.getItemFromGuid(inResult.ReserveImageIcon.guId, false) as Texture;
            if (inResult.ReserveIconImageId == null) {
                inResult.ReserveIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(savedata.party.getHeroGraphic(hero)), false);
                return inResult.ReserveIconThumbnail != null;
            }

            CacheImage(inResult.ReserveIconImageId);
            Graphics.LoadImage(inResult.ReserveIconImageId);
            inResult.ReserveIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
            return true;
        }

        internal bool SetReserveIconThumbnail(RenderContent inResult, GameDataManager savedata, int index)
        {
            // Only the upper bound against ReserveCount is checked before reading the index-th
            // reserve icon and graphic.
            if (savedata.party.ReserveCount <= index) {
                return false;
            }

            inResult.ReserveImageIcon = savedata.party.getOtherIcon(index);
            inResult.ReserveIconImageId = catalog.getItemFromGuid(inResult.ReserveImageIcon.guId, false) as Texture;
            if (inResult.ReserveIconImageId == null) {
                inResult.ReserveIconThumbnail = Thumbnail.create(catalog.getItemFromGuid<GfxResourceBase>(savedata.party.getOtherGraphic(index)), false);
                return inResult.ReserveIconThumbnail != null;
            }
            CacheImage(inResult.ReserveIconImageId);
            Graphics.LoadImage(inResult.ReserveIconImageId);
            inResult.ReserveIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
            return true;
        }


        internal string GetCastStatus(int castIndex, int statusIndex, bool growthFactor)
        {
            // Picks the castIndex-th entry of the catalog's cast list. Growth-factor mode reads
            // the configured parameter at the cast's level; otherwise the fixed table below is
            // used, whose values come straight from the ROM cast rather than a live hero.
            var casts = catalog.getFilteredItemList(typeof(Cast), true);
            if (casts.Count > castIndex) {
                Cast cast = casts[castIndex] as Cast;

                if (growthFactor) {
                    var statusParamInfo = catalog.getGameSettings(true).GetCastStatusParamInfo(statusIndex);

                    if (statusParamInfo == null) {
                        return "";
                    }

                    return cast.StatusParam.GetParam(statusParamInfo.guId, cast.level).ToString();
                }
                else {
                    int[] castStatus = {
                        cast.Level,
                        cast.HP,
                        cast.HP -1,
                        cast.MP,
                        cast.MP -1,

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
                        0
                    };

                    if (castStatus.Length > statusIndex) {
                        return castStatus[statusIndex].ToString();
                    }
                }
            }
            return "";
        }

        internal string GetCastStatus(Cast cast, int statusIndex, bool growthFactor, bool forDictionary = false)
        {
            if (cast == null) {
                return "";
            }
            // Creates a hero from the ROM cast against the current party so its stats include
            // equipment effects; the equipment bonuses are then added explicitly from
            // equipmentEffect.
            Hero hero = Party.createHeroFromRom(catalog, gameMain.data.party, cast);
            Hero.StatusEffect statusEffect = hero.equipmentEffect;

            if (growthFactor) {
                var statusParamInfo = catalog.getGameSettings(true).GetCastStatusParamInfo(statusIndex);

                if (statusParamInfo == null) {
                    return "";
                }

                // Growth-factor value is the hero's own status plus the equipment effect's status
                // for the same parameter guid.
                return (hero.statusValue.GetStatus(statusParamInfo.guId) + statusEffect.statusValue.GetStatus(statusParamInfo.guId)).ToString();
            }
            else {
                // At or above max level, entry 10 (exp remaining) is reported as 0.
                bool isTheLevelIsMax = hero.maxLevel <= hero.level;
                // When battle rewards depend on level, money and the dictionary exp of non-hero
                // casts are multiplied by the level; for example ROM exp 20 at level 5 gives 100.
                // Otherwise the multiplier is 1.
                int displayLevel = catalog.getGameSettings(true).useLevelDependenceOfBattleRewards ?  hero.level : 1;
                int convertedLevel = Math.Min(hero.level, catalog.getGameSettings(true).MaxLevel);
                // Unlike the player tables, critical (16) is not capped at 100 here; entry 9 uses
                // ROM exp times displayLevel only when forDictionary is set and the cast is not a
                // hero.
                int[] castStatus = {
                    hero.level,
                    hero.maxHitpoint,
                    hero.hitpoint,
                    hero.maxMagicpoint,
                    hero.magicpoint,

                    hero.power,
                    hero.vitality,
                    hero.magic + statusEffect.magic,
                    hero.speed + statusEffect.speed,
                    !forDictionary || hero.rom.casttype == CastType.Hero ? hero.exp : hero.rom.exp * displayLevel,
                    isTheLevelIsMax ? 0 : (Misc.GetExpInfo(hero, convertedLevel)?.currentLevelRemainingExp ?? 0),

                    hero.power + statusEffect.attack,
                    hero.elementAttack,
                    hero.vitality + statusEffect.defense,
                    Math.Min(100, hero.dexterityBase),
                    Math.Min(100, hero.evasionBase),
                    hero.critical,
                    cast.money * displayLevel,
                    hero.maxLevel,
                    hero.CurrentExp,
                };
                if (castStatus.Length > statusIndex) {
                    return castStatus[statusIndex].ToString();
                }
            }
            return "";
        }
        
        public int GetGrowthFactor(Hero inHero, int inStatusIndex)
        {
            // Raw growth value for the configured status, from the consumption or normal status
            // set as the settings report; 0 when statusIndex has no configured parameter.
            var statusParamInfo = catalog.getGameSettings(true).GetCastStatusParamInfo(inStatusIndex, out var isConsumption);

            if (statusParamInfo == null) {
                return 0;
            }

            var statusValue = isConsumption ? inHero.consumptionStatusValue : inHero.statusValue;
            return statusValue.GetStatus(statusParamInfo.guId);
        }

        /// <summary>
        /// Battle-character version: the consumption set is read only when the parameter is marked
        /// Consumption and the settings report it as one; otherwise the live status by key, plus
        /// attack or defense base for "atk" and "def".
        /// </summary>
        public string GetGrowthFactor(BattleCharacterBase inHero, int inStatusIndex)
        {
            var gameSettings = catalog.getGameSettings(true);
            var CastStatusParamInfo = gameSettings.GetCastStatusParamInfo(inStatusIndex, out var isConsumption);
            if (CastStatusParamInfo == null) {
                return "";
            }

            int growthFactorValue = 0;
            if (CastStatusParamInfo.Consumption && isConsumption) {
                growthFactorValue = inHero.battleStatusData.consumptionStatusValue.GetStatus(CastStatusParamInfo.guId);
            }
            else {
                growthFactorValue = inHero.GetStatus(gameSettings, CastStatusParamInfo.Key);

                switch (CastStatusParamInfo.Key) {
                    case "atk":
                        growthFactorValue += inHero.AttackBase;
                        break;
                    case "def":
                        growthFactorValue += inHero.DefenseBase;
                        break;
                    default:
                        break;
                }
            }
            return growthFactorValue.ToString();
        }

        internal string GetPlayerStatus(GameMain gameMain, int heroIndex, int statusIndex, bool growthFactor)
        {
            // Index is into PlayersInMenu, so heroIndex follows menu order; an index at or past
            // the count returns "".
            if (gameMain.data.party.PlayersInMenu.Count > heroIndex) {
                Hero hero = gameMain.data.party.PlayersInMenu[heroIndex];

                if (growthFactor) {
                    var statusParamInfo = catalog.getGameSettings(true).GetCastStatusParamInfo(statusIndex);

                    if (statusParamInfo == null) {
                        return "";
                    }

                    // Starts from the raw growth value and adds attack or defense base for the atk
                    // and def keys, matching GetEquipmentStatus so the two displays agree.
                    int growthFactorStatus = GetGrowthFactor(hero, statusIndex);

                    // bakin側で一致するアイテム名 が 固定値直書きなのでひとまず固定値で比較 ビヘイビア設定値ではない
                    // 将来的にビヘイビア設定項目でkeyに対するアイテム名登録とかあってもいいかもしれない
                    switch (statusParamInfo.Key) {
                        case "atk":
                            growthFactorStatus += hero.attackBase;
                            break;
                        case "def":
                            growthFactorStatus += hero.defenseBase;
                            break;
                        default:
                            break;
                    }

                    return growthFactorStatus.ToString();
                }

                // Level is clamped to the settings' MaxLevel before asking Misc.GetExpInfo for the
                // remaining exp.
                int convertedLevel = Math.Min(hero.level, catalog.getGameSettings(true).MaxLevel);
                int[] heroStatus =
                {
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
                    Misc.GetExpInfo(hero, convertedLevel)?.currentLevelRemainingExp ?? 0,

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
                // Exp remaining (index 10) shows "-" for a hero at max level instead of the table
                // value; this check comes before the length check because the table is not used in
                // that case.
                if (statusIndex == 10 && hero.IsMaxLevel) {
                    return "-";
                }

                if (heroStatus.Length > statusIndex) {
                    return heroStatus[statusIndex].ToString();
                }
            }
            return "";
        }

        internal string GetHeroStatus(Hero hero, int statusIndex, bool growthFactor)
        {
            if (hero == null) {
                return "";
            }

            // Growth-factor mode: when the configured parameter's Index equals statusIndex, the
            // normal status set plus attack or defense base is used; otherwise the consumption set
            // is read without any base.
            if (growthFactor) {
                int growthFactorValue = 0;

                var statusParamInfo = catalog.getGameSettings(true).GetCastStatusParamInfo(statusIndex);

                if (statusParamInfo == null) {
                    return "";
                }

                if (statusParamInfo.Index == statusIndex) {
                    growthFactorValue = hero.statusValue.GetStatus(statusParamInfo.guId);

                    // bakin側で一致するアイテム名 が 固定値直書きなのでひとまず固定値で比較 ビヘイビア設定値ではない
                    // 将来的にビヘイビア設定項目でkeyに対するアイテム名登録とかあってもいいかもしれない
                    switch (statusParamInfo.Key) {
                        case "atk":
                            growthFactorValue += hero.attackBase;
                            break;
                        case "def":
                            growthFactorValue += hero.defenseBase;
                            break;
                        default:
                            break;
                    }
                }
                else {
                    growthFactorValue = hero.consumptionStatusValue.GetStatus(statusParamInfo.guId);
                }

                return growthFactorValue.ToString();
            }
            else {
                // Same clamped-level table and "-" rule for index 10 as GetPlayerStatus, but for a
                // hero passed directly.
                int convertedLevel = Math.Min(hero.level, catalog.getGameSettings(true).MaxLevel);
                int[] heroStatus =
                {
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
                    Misc.GetExpInfo(hero, convertedLevel)?.currentLevelRemainingExp ?? 0,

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

                if (statusIndex == 10 && hero.IsMaxLevel) {
                    return "-";
                }

                if (heroStatus.Length > statusIndex) {
                    return heroStatus[statusIndex].ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Builds a 19-entry table whose layout only partly matches the hero tables: 0–10 follow
        /// the same order with zeros for current HP and MP, 14 is recovery, 15 dexterity, 18 max
        /// level, and the rest are 0. A job without ROM data counts as max level, so its entry 10
        /// is 0. Returns null for a null job.
        /// </summary>
        public static int[] GetJobStatus(CastJob castJob)
        {
            if (castJob == null) {
                return null;
            }
            bool isTheLevelIsMax = castJob.rom == null || castJob.maxLevel <= castJob.level;
            int convertedLevel = Math.Min(castJob.level, Catalog.sInstance.getGameSettings(true).MaxLevel);
            int[] jobStatus = {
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
                isTheLevelIsMax ? 0 : (Misc.GetExpInfo(castJob, convertedLevel)?.currentLevelRemainingExp ?? 0),

                        0,
                        0,
                        0,
                castJob.recovery,
                castJob.dexterity,
                        0,
                        0,
                castJob.maxLevel,
            };
            return jobStatus;
        }


        internal string GetJobStatus(CastJob castJob, int statusIndex)
        {
            // Supplies LevelUpData reset by setEmptyParam, so the override in the next overload
            // only applies if that leaves CurrentLevel above zero.
            var tmp = new BattleEnum.LevelUpData();
            tmp.setEmptyParam();
            return GetJobStatus(castJob, statusIndex, tmp);
        }
        public string GetJobStatus(CastJob castJob, int statusIndex, BattleEnum.LevelUpData levelUpData)
        {
            int[] jobStatus = GetJobStatus(castJob);
            if (jobStatus == null) {
                return "";
            }

            if (jobStatus.Length > statusIndex) {
                // During a level-up display, level, exp and remaining exp (entries 0, 9 and 10)
                // are replaced by the level-up data's values.
                if (levelUpData.CurrentLevel > 0) {
                    jobStatus[0] = levelUpData.CurrentLevel;
                    jobStatus[9] = levelUpData.CurrentExp;
                    jobStatus[10] = levelUpData.CurrentNextLevelNeedExp;
                }

                return jobStatus[statusIndex].ToString();
            }
            return "";
        }

        public string GetHeroResistance(Hero hero, int resistanceIndex)
        {
            if (hero == null) {
                return "";
            }

            // Resistance is looked up by the attribute at resistanceIndex in the catalog list; an
            // attribute the hero has no entry for reads as "0", and an index past the list gives
            // "".
            var temp = catalog.getFilteredItemList(typeof(Attribute), true);
            if (temp.Count > resistanceIndex) {
                Attribute attribute = temp[resistanceIndex] as Attribute;
                if (hero.ElementDefense.ContainsKey(attribute.guId) != true) {
                    return "0";
                }
                return hero.ElementDefense[attribute.guId].ToString();
            }
            return "";
        }

        internal string GetCastResistance(Cast cast, int resistanceIndex)
        {
            if (cast == null) {
                return "";
            }

            // Unlike the hero variant, this indexes the cast's own AttrDefenceList, so the same
            // index may refer to a different attribute.
            if (cast.AttrDefenceList.Count > resistanceIndex) {
                return cast.AttrDefenceList[resistanceIndex].value.ToString();
            }
            return "";
        }


        /// <summary>
        /// Main build path for one special text: resolves every parsed content, formats them with
        /// their colors, merges desc entries when needed, and resizes the owning container when a
        /// content asked for it. The result keeps the source's CanUse flag.
        /// </summary>
        internal RenderContent Create(SpecialTextRenderer source, AbstractRenderObject.GameContent gameContent, bool skipBattleReplace)
        {
            RenderContent result = new RenderContent();

            result.CanUse = source.CanUse;

            string formattedText = source.Text;
            bool needChangeSize = false;

            // Parsing happens once per source; later calls reuse the cached parse and only refresh
            // its variables.
            if (source.Cache == null) {
                source.Cache = Parse(source.Text);
            }

            source.Cache?.UpdateVariable(gameMain.data);

            // Resolves one content: unless battle replacement is skipped, the battle getter is
            // asked first and its non-null text wins, marked as not variable; otherwise the
            // general getter runs and reports whether it used a variable. Both share
            // needChangeSize, upDown and the result object.
            System.Func<int, Tuple<string, bool, StatusUpDown>> createContent = (attrIndex) =>
            {
                StatusUpDown upDown = StatusUpDown.noChange;
                if (!skipBattleReplace) {
                    var battleContent = GameContentCreatorSub.BattleContentGetterBase.Get()
                        ?.GetContent(source.Cache.contents[attrIndex], gameContent, ref needChangeSize, gameMain, catalog, isPreview, this, result, ref upDown);
                    if (battleContent != null) {
                        return Tuple.Create(battleContent, false, upDown);
                    }
                }

                bool useVariable = false;
                return Tuple.Create(GameContentCreatorSub.GameContentGetter.Get(source.Cache.contents[attrIndex], gameContent,
                    ref needChangeSize, ref useVariable, gameMain, catalog, isPreview, isThumbnail, this, result, ref upDown), useVariable, upDown);
            };

            var contentResults = new Tuple<string, StatusUpDown>[source.Cache.contents.Count];
            string[] descTexts = new string[contentResults.Length];
            bool hasOtherMessageEntry = false;
            bool hasVariableContent = false;

            // The previous MessageEntry and desc flag are saved and the flag cleared so
            // TrackDescMessageEntry can tell whether this content produced a new desc entry.
            for (int i = 0; i < contentResults.Length; i++) {
                var prevEntry = result.MessageEntry;
                bool prevIsDesc = result.IsMessageEntryDesc;
                result.IsMessageEntryDesc = false;
                var createContentResult = createContent(i);
                contentResults[i] = Tuple.Create(createContentResult.Item1, createContentResult.Item3);
                TrackDescMessageEntry(result, prevEntry, prevIsDesc, descTexts, i, ref hasOtherMessageEntry);
                if (createContentResult.Item2) {
                    hasVariableContent = true;
                }
            }

            var tagList = new List<Tuple<string, Microsoft.Xna.Framework.Color>>();
            formattedText = string.Empty;

            // When any content used a variable, or the parse holds no text content, a single empty
            // tag in the menu item's text color is used and formattedText stays empty.
            if (hasVariableContent || source.Cache.TextCount == 0) {
                // variables arent ready or all variables are text-only, no need to pass them into the formatter
                tagList.Add(new Tuple<string, Microsoft.Xna.Framework.Color>(string.Empty, source.MenuItem.GetTextColor()));
            }
            else {
                tagList.AddRange(source.Cache.Format(contentResults, source.MenuItem));
                foreach (var tag in tagList) {
                    formattedText += tag.Item1;
                }

                // When desc entries must be merged, the text moves into a merged MessageEntry and
                // the draw text is reduced to a single empty colored tag.
                if (NeedMergeDesc(descTexts, hasOtherMessageEntry, formattedText))
                {
                    result.MessageEntry = CreateMergedDescMessageEntry(source, contentResults, descTexts);
                    result.MergedDescText = result.MessageEntry.text;
                    tagList.Clear();
                    tagList.Add(new Tuple<string, Microsoft.Xna.Framework.Color>(string.Empty, source.MenuItem.GetTextColor()));
                    formattedText = string.Empty;
                }
            }

            // In the empty-tag cases above this compares "" with the source text, so DrawText
            // becomes empty and DrawTextParams holds the one colored tag unless the source text is
            // itself empty.
            if (tagList[0].Item1 != source.Text) { //動的置換テキストの場合.
                // 置換後のテキストが異なる場合
                result.DrawText = formattedText;
                result.DrawTextParams = tagList;

                // An input window changes height only; any other content resizes the help
                // container to fit the formatted text plus AutoSizeMargin.
                if (needChangeSize) {
                    if (result.inputStringRenderer != null) {
                        // 入力ウィンドウのサイズを変える
                        float windowHeight = result.inputStringRenderer.GetInputWindowHeight();
                        this.specialTextRenderer?.ChangeParentContainerHeight(windowHeight);
                    }
                    else {
                        //Helpの再サイズ
                        this.specialTextRenderer?.ChangeParentContainerSize(formattedText, result.AutoSizeMargin);
                    }
                }
            }

            return result;
        }

        private static void TrackDescMessageEntry(RenderContent result, MessageReader.MessageEntry prevMessageEntry, bool prevIsMessageEntryDesc,
            string[] descTexts, int index, ref bool hasOtherMessageEntry)
        {
            // A new entry is detected by reference change; a desc entry has its text stored at
            // this content's index, any other kind sets hasOtherMessageEntry.
            if (result.MessageEntry != null && result.MessageEntry != prevMessageEntry) {
                if (result.IsMessageEntryDesc) {
                    descTexts[index] = result.MessageEntry.text;
                }
                else {
                    hasOtherMessageEntry = true;
                }
            }
            // ORs back the flag saved before this content, so IsMessageEntryDesc stays true once
            // any content set it.
            result.IsMessageEntryDesc |= prevIsMessageEntryDesc;
        }

        private static bool NeedMergeDesc(string[] descTexts, bool hasOtherMessageEntry, string formattedText)
        {
            if (hasOtherMessageEntry) {//<msg>と<desc>が混在した場合は、テキスト内に整形済み<desc>が含まれている = <msg>と<desc>は結合済み
                return false;
            }

            //テキストの<desc>の数が2つ以上or<desc>が前後どちらかにしかテキストがない場合
            int descCount = descTexts.Count(x => x != null);
            // Examples: descTexts {null, "A", null} with formattedText "HP: " gives true; two desc
            // entries give true; one desc with empty formatted text gives false.
            return descCount > 1 || (descCount == 1 && formattedText != string.Empty);
        }

        private static MessageReader.MessageEntry CreateMergedDescMessageEntry(SpecialTextRenderer source,
            Tuple<string, StatusUpDown>[] results, string[] descTexts)
        {
            // <desc>を新規整形して結合する
            var mergeContentResults = new Tuple<string, StatusUpDown>[results.Length];
            // Each position holding a desc text is replaced by that text, keeping the original
            // up/down marker; the other positions keep their resolved content.
            for (int j = 0; j < results.Length; j++) {
                mergeContentResults[j] = descTexts[j] != null ? Tuple.Create(descTexts[j], results[j].Item2) : results[j];
            }
            // Formats again with the substituted contents and joins only the text parts of the
            // tags, dropping their colors.
            var mergedFormattedText = string.Concat(source.Cache.Format(mergeContentResults, source.MenuItem).Select(x => x.Item1));
            var entry = new MessageReader.MessageEntry() { text = mergedFormattedText };
            // The entry is split into commands with white as the base color, and time is set to
            // Int16.MaxValue (32767).
            entry.separateByCommands(1, Microsoft.Xna.Framework.Color.White);
            entry.time = Int16.MaxValue;
            return entry;
        }

        /// <summary>
        /// Rebuilds an entry whose content can change while shown, such as names, levels, HP/MP or
        /// item text; returns null for a null text, in preview mode, or for contents not listed in
        /// updateValidTypes.
        /// </summary>
        internal RenderContent CreateUpdateItem(SpecialTextRenderer source, AbstractRenderObject.GameContent gameContent, bool hasMergedDesc)
        {
            if (source?.Text == null || isPreview) {
                return null;
            }
            string formattedText = source.Text;
            bool sizeChanged = false;

            if (source.Cache == null) {
                source.Cache = Parse(source.Text);
            }

            source.Cache?.UpdateVariable(gameMain.data);

            // Example: a first content of type ItemName proceeds; a first content of another type
            // proceeds only when hasMergedDesc is true and some later content, such as HeroName,
            // is in the list.
            if (source.Cache == null || source.Cache.contents.Count == 0 ||
                !updateValidTypes.Contains(source.Cache.contents[0].type) &&
                (!hasMergedDesc || !source.Cache.contents.Any(x => updateValidTypes.Contains(x.type)))) {
                return null;
            }

            RenderContent result = new RenderContent();
            var tagList = new List<Tuple<string, Microsoft.Xna.Framework.Color>>();
            var contentResults = new Tuple<string, StatusUpDown>[source.Cache.contents.Count];
            string[] descTexts = new string[contentResults.Length];
            bool hasOtherMessageEntry = false;

            for (int i = 0; i < contentResults.Length; i++) {
                var prevEntry = result.MessageEntry;
                bool prevIsMessageEntryDesc = result.IsMessageEntryDesc;
                result.IsMessageEntryDesc = false;
                bool useVariable = false;
                var upDown = StatusUpDown.noChange;
                // Unlike Create, only the general getter is used here; the battle getter is not
                // consulted.
                var content = GameContentCreatorSub.GameContentGetter.Get(source.Cache.contents[i], gameContent,
                    ref sizeChanged, ref useVariable, gameMain, catalog, isPreview, isThumbnail, this, result, ref upDown);
                contentResults[i] = Tuple.Create(content, upDown);
                TrackDescMessageEntry(result, prevEntry, prevIsMessageEntryDesc, descTexts, i, ref hasOtherMessageEntry);
            }

            formattedText = string.Empty;
            tagList.AddRange(source.Cache.Format(contentResults, source.MenuItem));
            foreach (var tag in tagList) {
                formattedText += tag.Item1;
            }

            // A merged desc returns at once with only MessageEntry and MergedDescText set;
            // DrawText stays null.
            if (NeedMergeDesc(descTexts, hasOtherMessageEntry, formattedText))
            {
                result.MessageEntry = CreateMergedDescMessageEntry(source, contentResults, descTexts);
                result.MergedDescText = result.MessageEntry.text;
                return result;
            }

            // DrawText is set only when formatting changed the text; an unchanged result carries
            // no draw text.
            if (formattedText != source.Text) {
                result.DrawText = formattedText;
                result.DrawTextParams = tagList;
            }

            return result;
        }

        /// <summary>
        /// 経験値リストから現在の経験値がどのレベルに位置しているのかを返します。
        /// 存在しない場合は-1を返します。
        /// </summary>
        public static int GetExpLevelIndex(List<int> expTable, int exp)
        {
            // Returns the first index whose threshold exceeds exp. With table {10, 30, 60}: exp 5
            // gives 0, exp 25 gives 1, exp 60 or more gives -1. A null table gives -1.
            if (expTable != null) {
                for (int index = 0; index < expTable.Count; index++) {
                    if (exp < expTable[index]) {
                        return index;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// 経験値リストから次のレベルまでに必要な経験値を返します。
        /// 存在しない場合は-1を返します。
        /// </summary>
        public static int GetNextLevelExp(List<int> expTable, int exp)
        {
            int remainingExp = -1;
            if (expTable != null) {
                // With table {10, 30, 60}: exp 25 gives 30 - 25 = 5; exp 70 is past the table and
                // gives -1.
                int expIndex = GameContentCreator.GetExpLevelIndex(expTable, exp);
                if (expIndex >= 0) {
                    remainingExp = expTable[expIndex] - exp;
                }
            }
            return remainingExp;
        }


        /// <summary>
        /// 経験値リストから現在のレベルに到ってからの経験値を返します。
        /// 存在しない場合は-1を返します。
        /// </summary>
        public static int GetCurrentLevelExp(List<int> expTable, int exp)
        {
            int currentLevelExp = -1;
            if (expTable != null) {
                // With table {10, 30, 60}: exp 25 gives 25 - 10 = 15; exp 5 (first level) gives 5
                // itself; exp past the table gives -1.
                int expIndex = GameContentCreator.GetExpLevelIndex(expTable, exp);
                if (expIndex == 0) {
                    return exp;
                }
                else if (expIndex >= 1) {
                    currentLevelExp = exp - expTable[expIndex - 1];
                }
            }
            return currentLevelExp;
        }

        /// <summary>
        /// 所有経験値テーブルから各項目の出力を行います
        /// </summary>
        public static string GetJobExpStatus(CastJob castJob, int index)
        {
            // -1 marks "no value": a missing job or ROM data, an index outside 0–4, or a helper
            // returning -1 all yield "".
            int result = -1;
            if (castJob != null && castJob.rom != null) {
                switch (index) {
                    case 0: // 現在レベル値を返す
                        result = castJob.level;
                        break;

                    case 1: // 現在の所持経験値を返す
                        result = castJob.exp;
                        break;

                    case 2: // 次のレベルアップで必要な経験値を返す
                        result = GetNextLevelExp(castJob.rom.levelUpExpList, castJob.exp);
                        break;

                    case 3: // 最大レベルを返す
                        result = castJob.maxLevel;
                        break;

                    case 4: // 現在のレベルに到った際の経験値を返す
                        result = GetCurrentLevelExp(castJob.rom.levelUpExpList, castJob.exp);
                        break;
                }
            }
            if (result == -1) {
                return "";
            }

            return result.ToString();
        }

        /// <summary>
        /// 所有経験値テーブルから各項目の出力を行います
        /// </summary>
        public static string GetJobExpStatus(Job job, int index)
        {
            // Same index meanings and -1 sentinel as the CastJob overload, but reads the Job's own
            // level, exp and level-up list.
            int result = -1;
            if (job != null) {
                switch (index) {
                    case 0: // 現在レベル値を返す(単位に依存)
                        result = job.level;
                        break;

                    case 1: // 現在の所持経験値を返す
                        result = job.exp;
                        break;

                    case 2: // 次のレベルアップで必要な経験値を返す
                        result = GetNextLevelExp(job.levelUpExpList, job.exp);
                        break;

                    case 3: // 最大レベルを返す
                        result = job.maxLevel;
                        break;

                    case 4: // 現在のレベルに到った際の経験値を返す
                        result = GetCurrentLevelExp(job.levelUpExpList, job.exp);
                        break;
                }
            }
            if (result == -1) {
                return "";
            }

            return result.ToString();
        }


        /// <summary>
        /// サムネイル情報
        /// </summary>
        public class Thumbnail
        {
            /// <summary>
            /// Graphic the thumbnails are rendered from; its guid is what GetGraphicGuid reports.
            /// </summary>
            Common.Resource.GfxResourceBase graphic;
            bool isAnimation;

            /// <summary>
            /// One thumbnail per requested size, created on demand through ThumbnailManager.
            /// </summary>
            Dictionary<Vector2, ThumbnailManager.ThumbnailInfo> thumbnailInfoDic;

            internal Common.Resource.Texture GetTexture(Vector2 inSize)
            {
                // The first request for a size starts creation and returns null; later requests
                // return null until IsCreated, then the texture. Callers must ask again on later
                // frames to get the image.
                if (thumbnailInfoDic != null) {
                    if (thumbnailInfoDic.ContainsKey(inSize)) {
                        ThumbnailManager.ThumbnailInfo info = thumbnailInfoDic[inSize];
                        if (info.IsCreated == false) {
                            return null;
                        }
                        return info.GetTexture();
                    }
                    else {
                        thumbnailInfoDic.Add(inSize, ThumbnailManager.CreateThumbnail((int)inSize.X, (int)inSize.Y, graphic.guId, isAnimation));
                    }
                }
                return null;
            }

            internal Common.Resource.Texture GetTexture(int inWidth, int inHeight)
            {
                return GetTexture(new Vector2(inWidth, inHeight));
            }

            private Thumbnail(Common.Resource.GfxResourceBase inGraphic, bool inIsAnimation)
            {
                this.graphic = inGraphic;
                this.isAnimation = inIsAnimation;

                // The dictionary exists only when a graphic is given; create passes only non-null
                // graphics, so instances made through it have one.
                if (this.graphic != null) {
                    thumbnailInfoDic = new Dictionary<Vector2, ThumbnailManager.ThumbnailInfo>();
                }
            }

            public void Release()
            {
                // Releases every size created so far back to ThumbnailManager.
                foreach (KeyValuePair<Vector2, ThumbnailManager.ThumbnailInfo> pair in thumbnailInfoDic) {
                    ThumbnailManager.ReleaseThumbnail(pair.Value);
                }
            }

            public Guid GetGraphicGuid()
            {
                Guid result = Guid.Empty;
                if (this.graphic != null) {
                    result = this.graphic.guId;
                }
                return result;
            }

            /// <summary>
            /// Returns null for a null graphic; the Set* helpers use that null as their failure
            /// signal.
            /// </summary>
            public static Thumbnail create(Common.Resource.GfxResourceBase inGraphic, bool inIsAnimation)
            {
                if (inGraphic != null) {
                    return new Thumbnail(inGraphic, inIsAnimation);
                }
                return null;
            }
        }


        /// <summary>
        /// Everything one special text entry needs to draw: text with colored segments, texture ids
        /// and thumbnails per category, message entries and layout flags. The Set* helpers and
        /// content getters fill it, and Release frees what it holds.
        /// </summary>
        public class RenderContent
        {
            public string DrawText;
            internal List<Tuple<string, Microsoft.Xna.Framework.Color>> DrawTextParams;

            internal Common.Resource.Texture PartyImageId;
            internal Thumbnail PartyThumbnail;
            internal Common.Resource.Icon.Ref PartyImageIcon;
            internal Common.Resource.Texture PartyIconImageId;
            internal Thumbnail PartyIconThumbnail;

            internal Common.Resource.Icon.Ref PartySkillIcon;
            internal Common.Resource.Texture PartySkillIconImageId;

            public Icon.Ref ItemIcon;
            public Common.Resource.Texture ItemIconImageId;
            public Thumbnail ItemIconThumbnail;
            
            internal Icon.Ref SkillIcon;
            internal Common.Resource.Texture SkillIconImageId;

            internal Icon.Ref EquipmentIcon;
            internal Common.Resource.Texture EquipmentIconImageId;

            internal Icon.Ref EquipmentItemIcon;
            internal Common.Resource.Texture EquipmentItemIconImageId;
            internal Thumbnail EquipmentItemIconThumbnail;

            internal Icon.Ref ConditionIcon;
            internal Common.Resource.Texture ConditionIconImageId;
            internal Thumbnail ConditionIconThumbnail;

            internal Icon.Ref AttributeIcon;
            internal Common.Resource.Texture AttributeIconImageId;
            internal Thumbnail AttributeIconThumbnail;

            internal Icon.Ref JobIcon;
            internal Common.Resource.Texture JobIconImageId;

            internal AbstractRenderObject MapRenderer;

            public Common.Resource.Texture ReserveImageId;
            internal Thumbnail ReserveThumbnail;
            public Icon.Ref ReserveImageIcon;
            public Common.Resource.Texture ReserveIconImageId;
            internal Thumbnail ReserveIconThumbnail;
            internal Icon.Ref ReserveSkillIcon;
            internal Common.Resource.Texture ReserveSkillIconImageId;

            internal Common.Resource.Texture TelopImageId;

            internal MessageReader.MessageEntry MessageEntry;

            internal bool NeedWordWrap = false;
            internal InputStringLayoutWindow outputStringRenderer;
            internal InputStringLayoutWindow inputStringRenderer;

            internal bool HasNamePlate = false;
            /// <summary>
            /// The three Has*Element properties share ElementType, so at most one reads true;
            /// assigning false is ignored and leaves the current type.
            /// </summary>
            public bool HasLevelUpElement
            {
                get { return ElementType == SpecialTextRenderer.SpecialTexts.LevelUp; }
                set { if (value) ElementType = SpecialTextRenderer.SpecialTexts.LevelUp; }
            }

            public bool HasPartyElement
            {
                get { return ElementType == SpecialTextRenderer.SpecialTexts.Party; }
                set { if (value) ElementType = SpecialTextRenderer.SpecialTexts.Party; }
            }

            public bool HasItemElement
            {
                get { return ElementType == SpecialTextRenderer.SpecialTexts.Item; }
                set { if (value) ElementType = SpecialTextRenderer.SpecialTexts.Item; }
            }

            public SpecialTextRenderer.SpecialTexts ElementType = SpecialTextRenderer.SpecialTexts.None;

            internal bool UseMiniMap;
            internal bool IsMessageEntryDesc = false;
            internal string MergedDescText = null;

            public bool HasRightDialogueCharacter = false;
            public bool HasLeftDialogueCharacter = false;

            internal bool NeedSetFontToMessageEntry = true;

            /// <summary>
            /// 文字サイズの増減時、枠のサイズ調整に使うマージン値
            /// </summary>
            internal Vector2 AutoSizeMargin = Vector2.Zero;

            /// <summary>
            /// [Shop用表示ウィンドウ専用フラグ]
            /// 文字列内に置換があったかどうか
            /// 　　置換が無い場合、kmyのshopequipコントローラーでは再描画しない
            /// </summary>
            internal bool HasVariable = false;

            /// <summary>
            /// 形式判定。true = <may-use>, false = <cannot-use>
            /// </summary>
            internal bool CanUse;

            public Common.Resource.Icon.Ref NewItemImageIcon;
            internal Common.Resource.Texture NewItemImageId;

            /// <summary>
            /// Sets every field to its empty value; thumbnail fields are not listed but start null
            /// by default.
            /// </summary>
            internal RenderContent()
            {
                this.DrawText = null;
                this.DrawTextParams = null;

                this.PartyImageId = null;
                this.PartyImageIcon = null;
                this.PartyIconImageId = null;

                this.PartySkillIcon = null;
                this.PartySkillIconImageId = null;

                this.ItemIcon = null;
                this.ItemIconImageId = null;

                this.SkillIcon = null;
                this.SkillIconImageId = null;

                this.EquipmentIcon = null;
                this.EquipmentIconImageId = null;

                this.EquipmentItemIcon = null;
                this.EquipmentItemIconImageId = null;

                this.ConditionIcon = null;
                this.ConditionIconImageId = null;

                this.AttributeIcon = null;
                this.AttributeIconImageId = null;

                this.JobIcon = null;
                this.JobIconImageId = null;

                this.MapRenderer = null;

                this.ReserveImageId = null;
                this.ReserveImageIcon = null;
                this.ReserveIconImageId = null;

                this.ReserveSkillIcon = null;
                this.ReserveSkillIconImageId = null;

                this.TelopImageId = null;

                this.MessageEntry = null;
                this.outputStringRenderer = null;
                this.inputStringRenderer = null;

                this.HasNamePlate = false;
                this.ElementType = SpecialTextRenderer.SpecialTexts.None;
                this.AutoSizeMargin = Vector2.Zero;

                this.HasVariable = false;
                this.CanUse = false;

                this.NewItemImageIcon = null;
                this.NewItemImageId = null;

                this.UseMiniMap = false;
                this.IsMessageEntryDesc = false;
                this.MergedDescText = null;
            }

            internal void Release()
            {
                // The map renderer is detached from its parent before being released below.
                this.RemoveFromParent();

                this.DrawText = null;
                this.DrawTextParams = null;

                // Each texture field is unloaded only when set, pairing with the LoadImage calls
                // made when it was filled, and is then cleared.
                if (this.PartyImageId != null) {
                    Graphics.UnloadImage(this.PartyImageId);
                }
                this.PartyImageId = null;
                this.PartyImageIcon = null;
                if (this.PartyIconImageId != null) {
                    Graphics.UnloadImage(this.PartyIconImageId);
                }
                this.PartyIconImageId = null;

                this.PartySkillIcon = null;
                if (this.PartySkillIconImageId != null) {
                    Graphics.UnloadImage(this.PartySkillIconImageId);
                }
                this.PartySkillIconImageId = null;

                this.ItemIcon = null;
                if (this.ItemIconImageId != null) {
                    Graphics.UnloadImage(this.ItemIconImageId);
                }
                this.ItemIconImageId = null;

                this.SkillIcon = null;
                if (this.SkillIconImageId != null) {
                    Graphics.UnloadImage(this.SkillIconImageId);
                }
                this.SkillIconImageId = null;

                this.EquipmentIcon = null;
                if (this.EquipmentIconImageId != null) {
                    Graphics.UnloadImage(this.EquipmentIconImageId);
                }
                this.EquipmentIconImageId = null;

                this.EquipmentItemIcon = null;
                if (this.EquipmentItemIconImageId != null) {
                    Graphics.UnloadImage(this.EquipmentItemIconImageId);
                }
                this.EquipmentItemIconImageId = null;

                this.ConditionIcon = null;
                if (this.ConditionIconImageId != null) {
                    Graphics.UnloadImage(this.ConditionIconImageId);
                }
                this.ConditionIconImageId = null;

                this.AttributeIcon = null;
                if (this.AttributeIconImageId != null) {
                    Graphics.UnloadImage(this.AttributeIconImageId);
                }
                this.AttributeIconImageId = null;

                if (this.JobIconImageId != null) {
                    Graphics.UnloadImage(this.JobIconImageId);
                }
                this.JobIconImageId = null;
                if (this.ReserveImageId != null) {
                    Graphics.UnloadImage(this.ReserveImageId);
                }
                this.ReserveImageId = null;
                this.ReserveImageIcon = null;
                if (this.ReserveIconImageId != null) {
                    Graphics.UnloadImage(this.ReserveIconImageId);
                }
                this.ReserveIconImageId = null;

                this.ReserveSkillIcon = null;
                if (this.ReserveSkillIconImageId != null) {
                    Graphics.UnloadImage(this.ReserveSkillIconImageId);
                }
                this.ReserveSkillIconImageId = null;

                if (this.TelopImageId != null) {
                    Graphics.UnloadImage(this.TelopImageId);
                }
                this.TelopImageId = null;

                // Thumbnails release their per-size ThumbnailManager entries before being cleared.
                if (this.PartyThumbnail != null) {
                    this.PartyThumbnail.Release();
                }
                this.PartyThumbnail = null;
                if (this.PartyIconThumbnail != null) {
                    this.PartyIconThumbnail.Release();
                }
                this.PartyIconThumbnail = null;
                if (this.ItemIconThumbnail != null) {
                    this.ItemIconThumbnail.Release();
                }
                this.ItemIconThumbnail = null;
                if (this.EquipmentItemIconThumbnail != null) {
                    this.EquipmentItemIconThumbnail.Release();
                }
                this.EquipmentItemIconThumbnail = null;
                if (this.ConditionIconThumbnail != null) {
                    this.ConditionIconThumbnail.Release();
                }
                this.ConditionIconThumbnail = null;
                if (this.AttributeIconThumbnail != null) {
                    this.AttributeIconThumbnail.Release();
                }
                this.AttributeIconThumbnail = null;
                if (this.ReserveThumbnail != null) {
                    this.ReserveThumbnail.Release();
                }
                this.ReserveThumbnail = null;
                if (this.ReserveIconThumbnail != null) {
                    this.ReserveIconThumbnail.Release();
                }
                this.ReserveIconThumbnail = null;

                if(this.MapRenderer != null) { this.MapRenderer.Release(); };
                this.MapRenderer = null;
                this.MessageEntry = null;

                this.NewItemImageIcon = null;
                if (this.NewItemImageId != null) {
                    Graphics.UnloadImage(this.NewItemImageId);
                }
                this.NewItemImageId = null;
            }

            public bool IsContentIncluded()
            {
                // True when there is any text, message entry, input or output window, or graphic
                // content.
                bool result = false;

                if (DrawText != null) {
                    result = true;
                }
                if (DrawTextParams != null) {
                    result = true;
                }
                if (this.MessageEntry != null) {
                    result = true;
                }
                if (this.outputStringRenderer != null) {
                    result = true;
                }
                if (this.inputStringRenderer != null) {
                    result = true;
                }
                if (IsGraphicContentIncluded()) {
                    result = true;
                }
                return result;
            }

            public bool IsGraphicContentIncluded()
            {
                // True when any texture, thumbnail or map renderer field is set, or the mini map
                // is used; Icon.Ref fields alone do not count.
                bool result = false;

                if (PartyImageId != null) {
                    result = true;
                }
                if (this.PartyThumbnail != null) {
                    result = true;
                }
                if (PartyIconImageId != null) {
                    result = true;
                }
                if (PartySkillIconImageId != null) {
                    result = true;
                }
                if (this.PartyIconThumbnail != null) {
                    result = true;
                }
                if (ItemIconImageId != null) {
                    result = true;
                }
                if (this.ItemIconThumbnail != null) {
                    result = true;
                }
                if (SkillIconImageId != null) {
                    result = true;
                }
                if (EquipmentIconImageId != null) {
                    result = true;
                }
                if (EquipmentItemIconImageId != null) {
                    result = true;
                }
                if (this.EquipmentItemIconThumbnail != null) {
                    result = true;
                }
                if (ConditionIconImageId != null) {
                    result = true;
                }
                if (this.ConditionIconThumbnail != null) {
                    result = true;
                }
                if (AttributeIconImageId != null) {
                    result = true;
                }
                if (this.AttributeIconThumbnail != null) {
                    result = true;
                }
                if (JobIconImageId != null) {
                    result = true;
                }
                if (this.MapRenderer != null) {
                    result = true;
                }
                if (ReserveImageId != null) {
                    result = true;
                }
                if (this.ReserveThumbnail != null) {
                    result = true;
                }
                if (ReserveIconImageId != null) {
                    result = true;
                }
                if (ReserveSkillIconImageId != null) {
                    result = true;
                }
                if (this.ReserveIconThumbnail != null) {
                    result = true;
                }
                if (TelopImageId != null) {
                    result = true;
                }
                if (NewItemImageId != null) {
                    result = true;
                }

                if (UseMiniMap) {
                    result = true;
                }

                return result;
            }

            internal bool IsIncludedThumbnail()
            {
                // Considers only the Thumbnail fields, not textures.
                bool result = false;

                if (this.PartyThumbnail != null) {
                    result = true;
                }
                if (this.PartyIconThumbnail != null) {
                    result = true;
                }
                if (this.ItemIconThumbnail != null) {
                    result = true;
                }
                if (this.EquipmentItemIconThumbnail != null) {
                    result = true;
                }
                if (this.ConditionIconThumbnail != null) {
                    result = true;
                }
                if (this.AttributeIconThumbnail != null) {
                    result = true;
                }
                if (this.ReserveThumbnail != null) {
                    result = true;
                }
                if (this.ReserveIconThumbnail != null) {
                    result = true;
                }

                return result;
            }

            internal Guid GetThumbnailGuid()
            {
                // Later checks overwrite earlier ones, so the last non-null thumbnail in this
                // order wins, with ReserveIconThumbnail first in priority; Guid.Empty when none is
                // set.
                Guid result = Guid.Empty;
                if (this.PartyThumbnail != null) {
                    result = this.PartyThumbnail.GetGraphicGuid();
                }
                if (this.PartyIconThumbnail != null) {
                    result = this.PartyIconThumbnail.GetGraphicGuid();
                }
                if (this.ItemIconThumbnail != null) {
                    result = this.ItemIconThumbnail.GetGraphicGuid();
                }
                if (this.EquipmentItemIconThumbnail != null) {
                    result = this.EquipmentItemIconThumbnail.GetGraphicGuid();
                }
                if (this.ConditionIconThumbnail != null) {
                    result = this.ConditionIconThumbnail.GetGraphicGuid();
                }
                if (this.AttributeIconThumbnail != null) {
                    result = this.AttributeIconThumbnail.GetGraphicGuid();
                }
                if (this.ReserveThumbnail != null) {
                    result = this.ReserveThumbnail.GetGraphicGuid();
                }
                if (this.ReserveIconThumbnail != null) {
                    result = this.ReserveIconThumbnail.GetGraphicGuid();
                }
                return result;
            }


            internal void RemoveFromParent()
            {
                // Detaches the map renderer from its parent if it has one; the renderer itself is
                // not released here.
                if (this.MapRenderer?.Parent != null) {
                    this.MapRenderer.Parent.RemoveChild(this.MapRenderer);
                }
            }
        }

    }

}

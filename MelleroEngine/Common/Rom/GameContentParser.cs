/*
 * Turns a menu text into literal runs and tags once and keeps them in a CachedResult that can be
 * refreshed and formatted many times. Parse walks the string and hands each backslash to ParseTag,
 * which either consumes a whole tag with its bracketed arguments or declines so that the backslash
 * stays text. UpdateVariable later fills the attr slots of "$" arguments from the game's
 * variables, and Format zips the literal runs with one caller-supplied result per tag into colored
 * pieces. GetContent and TextCount let callers find a tag and count the pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mellero.Common.GameData;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Parses the tags in a menu text. A tag is a backslash, a ContentType name (any case) and
    /// zero or more [argument]s: "HP \PartyMemberHP[0]". Numeric arguments go to attrs in order,
    /// "$name" puts the value of variable name there, "growth" sets growthFactor; every argument
    /// is kept as written in options. A backslash word that names no ContentType stays text.
    /// </summary>
    public class GameContentParser
    {
        /// <summary>
        /// Each member name is a tag spelling matched by Enum.TryParse with case ignored, so
        /// "\partymemberhp" and "\PartyMemberHP" give the same tag, and renaming a member changes
        /// which texts parse.
        /// </summary>
        public enum ContentType
        {
            /// <summary>
            /// Values follow declaration order from 0, so inserting a member shifts the numeric
            /// value of every member after it.
            /// </summary>
            HeroLevel, HeroName, ItemDescription, ItemName, JobGuardName, JobLuckName, JobName, NewItemName, PartyMemberHP,
            PartyMemberLevel, PartyMemberMP, PartyMemberMaxHP, PartyMemberMaxMP, PartyMemberName,
            SLIDER_CONTENT_BGM_BALANCE, SLIDER_CONTENT_BGM_BALANCE_ARRAY, SLIDER_CONTENT_CURRENT_CAST_CURRENT_PARAM,
            SLIDER_CONTENT_CURRENT_MEMBER_CAST_CURRENT_EXP, SLIDER_CONTENT_CURRENT_MEMBER_CAST_CURRENT_HP,
            SLIDER_CONTENT_CURRENT_MEMBER_CAST_CURRENT_MP, SLIDER_CONTENT_CURRENT_MEMBER_CAST_CURRENT_PARAM,
            SLIDER_CONTENT_CURRENT_PARTY_CAST_CURRENT_EXP, SLIDER_CONTENT_CURRENT_PARTY_CAST_CURRENT_HP,
            SLIDER_CONTENT_CURRENT_PARTY_CAST_CURRENT_MP, SLIDER_CONTENT_CURRENT_PARTY_CAST_CURRENT_PARAM,
            SLIDER_CONTENT_CURRENT_RESERVE_PARTY_CAST_CURRENT_EXP, SLIDER_CONTENT_CURRENT_RESERVE_PARTY_CAST_CURRENT_HP,
            SLIDER_CONTENT_CURRENT_RESERVE_PARTY_CAST_CURRENT_MP, SLIDER_CONTENT_CURRENT_RESERVE_PARTY_CAST_CURRENT_PARAM,
            SLIDER_CONTENT_INPUT_DELAY, SLIDER_CONTENT_PARTY_CAST_CURRENT_EXP, SLIDER_CONTENT_PARTY_CAST_CURRENT_HP,
            SLIDER_CONTENT_PARTY_CAST_CURRENT_MP, SLIDER_CONTENT_PARTY_CAST_CURRENT_PARAM,
            SLIDER_CONTENT_RESERVE_CURRENT_MEMBER_CAST_CURRENT_EXP, SLIDER_CONTENT_RESERVE_CURRENT_MEMBER_CAST_CURRENT_HP,
            SLIDER_CONTENT_RESERVE_CURRENT_MEMBER_CAST_CURRENT_MP,
            SLIDER_CONTENT_RESERVE_CURRENT_MEMBER_CAST_CURRENT_PARAM, SLIDER_CONTENT_RESERVE_PARTY_CAST_CURRENT_EXP,
            SLIDER_CONTENT_RESERVE_PARTY_CAST_CURRENT_HP, SLIDER_CONTENT_RESERVE_PARTY_CAST_CURRENT_MP,
            SLIDER_CONTENT_RESERVE_PARTY_CAST_CURRENT_PARAM, SLIDER_CONTENT_SAVE_DATA_PARTY_CAST_CURRENT_EXP,
            SLIDER_CONTENT_SAVE_DATA_PARTY_CAST_CURRENT_HP, SLIDER_CONTENT_SAVE_DATA_PARTY_CAST_CURRENT_MP,
            /// <summary>
            /// SceneVariable is matched specially by GetContent: asking for it returns the first
            /// tag that has a "$" argument, whatever that tag's own type is.
            /// </summary>
            SLIDER_CONTENT_SAVE_DATA_PARTY_CAST_CURRENT_PARAM, SceneVariable, VALUE, VALUE_CONST_NEG, VALUE_CONST_POS,
            VARIABLE_VECTOR2,
            /// <summary>
            /// The *_BEGIN and *_END members bracket groups of tags; they are members like any
            /// other, so "\GAME_BEGIN" also parses as a tag.
            /// </summary>
            GAME_BEGIN, GAME_NAME, GAME_SUBTITLE, MAP_NAME, MAP_RENDERER, MINIMAP, MINIMAP_RENDERER, MONEY, MONEYNAME,
            PLAYTIME, SAVEMAXPAGEANDPAGESIZE, SAVEPAGE, STEPEFFECTPARAMNAME, STEPS, GAME_END,
            PARTY_CAST_BEGIN, cct_party_bigimage, cct_party_classlevel, cct_party_classstatus, cct_party_condition,
            cct_party_dec, cct_party_elementicon, cct_party_equip_icon, cct_party_equip_name, cct_party_extra_class,
            cct_party_extra_param, cct_party_flavor, cct_party_icon, cct_party_name, cct_party_race, cct_party_resist,
            cct_party_resisticon, cct_party_skill_consumptionhp, cct_party_skill_consumptionmp, cct_party_skill_dec,
            cct_party_skill_flavor, cct_party_skill_icon, cct_party_skill_name, cct_party_skillidx_consumptionsp,
            cct_party_state_icon, cct_party_status, cct_party_subclass_icon, cct_party_sublevel, cct_party_substatus,
            cct_party_total_state_icon, cct_partyidx_allcondition, cct_partyidx_bigimage, cct_partyidx_classicon,
            cct_partyidx_classicon_fromidx, cct_partyidx_classlevel, cct_partyidx_classstatus, cct_partyidx_condition,
            cct_partyidx_dec, cct_partyidx_elementicon, cct_partyidx_equip_icon, cct_partyidx_equip_name,
            cct_partyidx_extra_class, cct_partyidx_extra_param, cct_partyidx_flavor, cct_partyidx_graphic,
            cct_partyidx_graphic_fromidx, cct_partyidx_icon, cct_partyidx_name, cct_partyidx_race, cct_partyidx_resist,
            cct_partyidx_resisticon, cct_partyidx_skill_consumptionhp, cct_partyidx_skill_consumptionmp,
            cct_partyidx_skill_consumptionsp, cct_partyidx_skill_dec, cct_partyidx_skill_flavor, cct_partyidx_skill_icon,
            cct_partyidx_skill_name, cct_partyidx_state_icon, cct_partyidx_status, cct_partyidx_subclass,
            cct_partyidx_subclasslevel, cct_partyidx_substatus, PARTY_CAST_END,
            CURRENT_PARTY_CAST_BEGIN, CurrentPartyAttrIconX, CurrentPartyClass, CurrentPartyClassExpStatus,
            CurrentPartyClassIcon, CurrentPartyClassLevel, CurrentPartyCon, CurrentPartyConIcon, CurrentPartyConIconX,
            CurrentPartyConX, CurrentPartyDescX, CurrentPartyDescription, CurrentPartyEquipImageX, CurrentPartyEquipNameX,
            CurrentPartyExtraParameter, CurrentPartyGraphic, CurrentPartyImage, CurrentPartyImageIcon, CurrentPartyName,
            CurrentPartyResIconX, CurrentPartyResX, CurrentPartySkillConsumptionHPX, CurrentPartySkillConsumptionMPX,
            CurrentPartySkillConsumptionSPX, CurrentPartySkillDescriptionX, CurrentPartySkillImageX,
            CurrentPartySkillNameX, CurrentPartyStatus, CurrentPartySubClassExpStatus, CurrentPartySubClassLevel,
            CurrentSidePartyClass, CurrentSidePartyClassIcon, SkillDescriptionX, CURRENT_PARTY_CAST_END,
            /// <summary>
            /// char.IsLetterOrDigit is true for katakana, so these prefixed names scan as one word
            /// in ParseTag and parse just like the ASCII ones.
            /// </summary>
            RESERVE_PARTY_CAST_BEGIN, アクションReserveAttrIcon, アクションReserveAttrIconX, アクションReserveAttrIconXY,
            アクションReserveAttrX, アクションReserveAttrXY, アクションReserveClass, アクションReserveClassIcon, アクションReserveClassIconX,
            アクションReserveClassLevel, アクションReserveClassLevelX, アクションReserveClassX, アクションReserveCon, アクションReserveConIcon,
            アクションReserveConIconX, アクションReserveConIconXY, アクションReserveConX, アクションReserveConXY, アクションReserveDes,
            アクションReserveDesX, アクションReserveDescX, アクションReserveDescXY, アクションReserveEquipImageX, アクションReserveEquipImageXY,
            アクションReserveEquipNameX, アクションReserveEquipNameXY, アクションReserveExtraParamX, アクションReserveExtraParamXY,
            アクションReserveGraphic, アクションReserveGraphicX, アクションReserveImage, アクションReserveImageIcon, アクションReserveImageIconX,
            アクションReserveImageX, アクションReserveName, アクションReserveNameX, アクションReserveResistanceIconX,
            アクションReserveSkillConsumptionHPX, アクションReserveSkillConsumptionHPXY, アクションReserveSkillConsumptionMPX,
            アクションReserveSkillConsumptionMPXY, アクションReserveSkillConsumptionSPXY, アクションReserveSkillConsumptionSPXYZ,
            アクションReserveSkillDesX, アクションReserveSkillDesXY, アクションReserveSkillDescXY, アクションReserveSkillDescXYZ,
            アクションReserveSkillImageX, アクションReserveSkillImageXY, アクションReserveSkillNameX, アクションReserveSkillNameXY,
            アクションReserveStatusX, アクションReserveStatusXY, アクションReserveSubClass, アクションReserveSubClassIcon,
            アクションReserveSubClassIconX, アクションReserveSubClassLevel, アクションReserveSubClassLevelX, アクションReserveSubClassX,
            RESERVE_PARTY_CAST_END,
            CURRENT_DISPLAY_CAST_BEGIN, CurReserveAttrIcon, CurReserveAttrIconIndex, CurReserveClass, CurReserveClassIcon,
            /// <summary>
            /// ParseTag scans the longest run of letters, digits and underscores before matching,
            /// so "\CurReserveDesc" becomes CurReserveDesc, never CurReserveDes followed by the
            /// text "c"; "\CurReserveDesX" matches nothing and stays text.
            /// </summary>
            CurReserveClassLevel, CurReserveCon, CurReserveCon2, CurReserveConIcon, CurReserveConIconAll, CurReserveDes,
            CurReserveDesc, CurReserveEq, CurReserveEqIcon, CurReserveExtParams, CurReserveIcon, CurReserveImage,
            CurReserveName, CurReserveRes, CurReserveSkillDes, CurReserveSkillDescription, CurReserveSkillHpCostText,
            CurReserveSkillIcon, CurReserveSkillImage, CurReserveSkillMpCostText, CurReserveSkillName,
            CurReserveSkillSpCost, CurReserveStatus, CurReserveSubClass, CurReserveSubClassIcon, CurReserveSubClassLevel,
            CurReserveThumbnail, CURRENT_DISPLAY_CAST_END,
            SAVE_DATA_BEGIN, GC_SAVE, GC_SAVE_DATETIME, GC_SAVE_DATETIME_DATE, GC_SAVE_DATETIME_DATE_TIME,
            GC_SAVE_DATETIME_DAY, GC_SAVE_DATETIME_MONTH, GC_SAVE_DATETIME_TIME_HOUR, GC_SAVE_DATETIME_TIME_MINUTE,
            GC_SAVE_DATETIME_TIME_SECOND, GC_SAVE_DATETIME_YEAR, GC_SAVE_MAP, GC_SAVE_NUMBER, GC_SAVE_PARTY_0,
            GC_SAVE_PARTY_CON_ICON_0, GC_SAVE_PARTY_CON_ICON_NAME, GC_SAVE_PARTY_CON_ICON_X, GC_SAVE_PARTY_CON_NAMES,
            GC_SAVE_PARTY_CON_NAME_X, GC_SAVE_PARTY_CON_X, GC_SAVE_PARTY_IMAGE_0, GC_SAVE_PARTY_IMAGE_ICON_0,
            GC_SAVE_PARTY_IMAGE_ICON_X, GC_SAVE_PARTY_IMAGE_X, GC_SAVE_PARTY_JOB_LEVEL_0, GC_SAVE_PARTY_JOB_LEVEL_X,
            GC_SAVE_PARTY_JOB_NAME_0, GC_SAVE_PARTY_JOB_X, GC_SAVE_PARTY_MONEY, GC_SAVE_PARTY_NAME_0, GC_SAVE_PARTY_NAME_X,
            GC_SAVE_PARTY_SIDEJOB_LEVEL, GC_SAVE_PARTY_SIDEJOB_LEVEL_X, GC_SAVE_PARTY_SIDEJOB_NAME,
            GC_SAVE_PARTY_SIDEJOB_X, GC_SAVE_PARTY_STATUS_X, GC_SAVE_PARTY_STATUS_XY, GC_SAVE_PARTY_X, GC_SAVE_PLAY_TIME,
            GC_SAVE_TITLE, GC_SAVE_VARIABLE, GC_SAVE_VARIABLE_ARRAY, SAVE_DATA_END,
            CURRENT_SAVE_DATA_BEGIN, SaveDay, SaveElapsedTime, SaveHMS, SaveHour, SaveMapName, SaveMemberClassLevel,
            SaveMemberClassName, SaveMemberCondition, SaveMemberConditionIconThumbnail, SaveMemberGraphicThumbnail,
            SaveMemberIconThumbnail, SaveMemberName, SaveMemberNumClassLevel, SaveMemberNumClassName,
            SaveMemberNumConditionIconThumbnail, SaveMemberNumConditionThumbnail, SaveMemberNumGraphicThumbnail,
            SaveMemberNumIconThumbnail, SaveMemberNumName, SaveMemberNumStatus, SaveMemberNumStatusColor,
            SaveMemberNumThumbnail, SaveMemberStatus, SaveMemberStatusColor, SaveMemberThumbnail, SaveMinute, SaveMonth,
            SavePartyGold, SaveSecond, SaveStr, SaveStrArray, SaveSubMemberClassLevel, SaveSubMemberClassName,
            SaveSubMemberNumClassLevel, SaveSubMemberNumClassName, SaveYMD, SaveYMDHMS, SaveYear, CURRENT_SAVE_DATA_END,
            ITEM_BEGIN, ITEM_ATTRIBUIT_IMAGE, ITEM_ATTR_IMG, ITEM_BUY, ITEM_DATA, ITEM_DES, ITEM_FLAVOR, ITEM_IMG,
            ITEM_MAX_NUM, ITEM_NAME, ITEM_NEW_FLAG, ITEM_NUM, ITEM_SELL, ITEM_STATUS, ITEM_TYPE, ITEM_END,
            CURRENT_ITEM_BEGIN, CUR_ITEM_ATTR_ICON, CUR_ITEM_ATTR_ICON0, CUR_ITEM_DATA, CUR_ITEM_DESCRIPTION,
            CUR_ITEM_EQUIP_DIFF_STATUS, CUR_ITEM_EQUIP_DIFF_STATUS0, CUR_ITEM_EQUIP_STATUS, CUR_ITEM_EQUIP_STATUS0,
            CUR_ITEM_FLAVOR_TEXT, CUR_ITEM_MAX_NUM, CUR_ITEM_NAME, CUR_ITEM_NUM, CUR_ITEM_PRICE, CUR_ITEM_SELL_PRICE,
            CUR_ITEM_STATUS, CUR_ITEM_THUMBNAIL, CUR_ITEM_TYPE, CURRENT_ITEM_END,
            SKILL_BEGIN, SkillConsumptionHP, SkillConsumptionItemName, SkillConsumptionItemNumber, SkillConsumptionMP,
            SkillConsumptionSP, SkillDescription, SkillDescription_Flavor, SkillDetailDescription_Flavor, SkillImage,
            SkillName, SkillSelectConSumptionHP, SkillSelectConSumptionItemName, SkillSelectConSumptionItemNumber,
            SkillSelectConSumptionMP, SkillSelectConSumptionSP, SkillSelectDescription, SkillSelectImage, SkillSelectName,
            SKILL_END,
            CURRENT_SKILL_BEGIN, CUR_SKILL_CONSUMPTION_HP, CUR_SKILL_CONSUMPTION_HP_VALUE, CUR_SKILL_CONSUMPTION_ITEM,
            CUR_SKILL_CONSUMPTION_ITEM_NAME, CUR_SKILL_CONSUMPTION_ITEM_NUM, CUR_SKILL_CONSUMPTION_MP,
            CUR_SKILL_CONSUMPTION_MP_VALUE, CUR_SKILL_CONSUMPTION_SP, CUR_SKILL_CONSUMPTION_SP_ATTR, CUR_SKILL_DESCRIPTION,
            CUR_SKILL_FLAVOR_TEXT, CUR_SKILL_ICON, CUR_SKILL_NAME, CURRENT_SKILL_END,
            EQUIPPED_ITEM_BEGIN, EquipAttrIcon, EquipAttrIconEquipping, EquipDiffStatus, EquipIcon, EquipImage,
            EquipImageEquipping, EquipName, EquipNameEquipping, EquipPosIcon, EquipPosIconEquipping, EquipPosName,
            EquipPosNameEquipping, EquipSelectIcon, EquipStatus, EQUIPPED_ITEM_END,
            DICTIONARY_CONTENT_BEGIN, CastDictionaryAttributeIcon, CastDictionaryAttributeIcon2, CastDictionaryBattlerIcon,
            CastDictionaryBattlerIcon2, CastDictionaryBattlerImage, CastDictionaryBattlerImage2, CastDictionaryClass,
            CastDictionaryClass2, CastDictionaryClassIcon, CastDictionaryClassIcon2, CastDictionaryClassLevel,
            CastDictionaryClassLevel2, CastDictionaryDescription, CastDictionaryExtraParamiter,
            CastDictionaryExtraParamiter2, CastDictionaryHabitat, CastDictionaryHabitat2, CastDictionaryItemsName,
            CastDictionaryItemsName3, CastDictionaryItemsName4, CastDictionaryName, CastDictionaryName2,
            CastDictionaryPartyImage, CastDictionaryPartyImage2, CastDictionaryResister, CastDictionaryResister2,
            CastDictionaryResisterIcon, CastDictionaryResisterIcon3, CastDictionarySkillsName, CastDictionarySkillsName2,
            CastDictionarySkillsName3, CastDictionaryStatus, CastDictionaryStatus2, CastDictionarySubClass,
            CastDictionarySubClass2, CastDictionarySubClassIcon, CastDictionarySubClassIcon2, CastDictionarySubClassLevel,
            CastDictionarySubClassLevel2, CastDictionaryWord, CastDictionaryWord2, CastFoundRateNumeric,
            CastOkDescriptionUniversal, DICTIONARY_CONTENT_END,
            CURRENT_DICTIONARY_BEGIN, CurCastAttributeInFront, CurCastDes, CurCastExtraParam, CurCastFlavor,
            CurCastHabitat, CurCastHabitats, CurCastIcon, CurCastImage, CurCastImageWithoutPos, CurCastItem,
            CurCastItemName, CurCastItems, CurCastItemsName, CurCastJobIcons, CurCastJobLevels, CurCastJobName,
            CurCastName, CurCastResistance, CurCastResistanceValue, CurCastSkillName, CurCastSkills, CurCastSkillsName,
            CurCastStatus, CurCastSubJobIcons, CurCastSubJobLevels, CurCastSubJobName, CURRENT_DICTIONARY_END,
            ITEM_DICTIONARY_BEGIN, ITEM_DIC_ATTR_ICON_CURSOR, ITEM_DIC_ATTR_ICON_X, ITEM_DIC_ATTR_ICON_X_CURSOR,
            ITEM_DIC_DATA, ITEM_DIC_DATA_X, ITEM_DIC_DESC, ITEM_DIC_DESC_EX, ITEM_DIC_DESC_EX_INDEX, ITEM_DIC_DESC_X,
            ITEM_DIC_IMAGE, ITEM_DIC_IMAGE_X, ITEM_DIC_NAME, ITEM_DIC_NAME_X, ITEM_DIC_SELL_PRICE, ITEM_DIC_SELL_PRICE_X,
            ITEM_DIC_STATUS, ITEM_DIC_STATUS_X, ITEM_DIC_TYPE, ITEM_DIC_TYPE_X, ITEM_DICTIONARY_END,
            CURRENT_ITEM_DICTIONARY_BEGIN, CURRENT_ITEMDICTIONARY_ATTR_ICON, CURRENT_ITEMDICTIONARY_ATTR_ICON_X,
            CURRENT_ITEMDICTIONARY_DATA, CURRENT_ITEMDICTIONARY_DESCRIPTION, CURRENT_ITEMDICTIONARY_DESCRIPTION_X,
            CURRENT_ITEMDICTIONARY_IMAGE, CURRENT_ITEMDICTIONARY_NAME, CURRENT_ITEMDICTIONARY_SELLPRICE,
            CURRENT_ITEMDICTIONARY_STATUS, CURRENT_ITEMDICTIONARY_TYPE, CURRENT_ITEM_DICTIONARY_END,
            SKILL_DICTIONARY_BEGIN, ShowSkillDictionaryConsumptionHPValue, ShowSkillDictionaryConsumptionHPValueX,
            ShowSkillDictionaryConsumptionMPValue, ShowSkillDictionaryConsumptionMPValueX,
            ShowSkillDictionaryConsumptionSPValue, ShowSkillDictionaryConsumptionSPValueX, ShowSkillDictionaryDescription,
            ShowSkillDictionaryDescriptionX, ShowSkillDictionaryFlavorText, ShowSkillDictionaryFlavorTextWithDefault,
            ShowSkillDictionaryImage, ShowSkillDictionaryImageX, ShowSkillDictionaryName, ShowSkillDictionaryNameX,
            SKILL_DICTIONARY_END,
            CURRENT_SKILL_DICTIONARY_BEGIN, CURRENT_SKILLDICTIONARY_CONSUMPTION_HP, CURRENT_SKILLDICTIONARY_CONSUMPTION_MP,
            CURRENT_SKILLDICTIONARY_CONSUMPTION_SP, CURRENT_SKILLDICTIONARY_DESCRIPTION,
            CURRENT_SKILLDICTIONARY_DESCRIPTION_X, CURRENT_SKILLDICTIONARY_IMAGE, CURRENT_SKILLDICTIONARY_NAME,
            CURRENT_SKILL_DICTIONARY_END,
            SHOP_BEGIN, ShopItemCategory, ShopItemDescription, ShopItemDescriptionX, ShopItemImage,
            ShopItemMaxPossessionNum, ShopItemName, ShopItemPossessionNum, ShopItemPrice, ShopItemSellingPrice,
            ShopItemStatus, ShopItemStockCount, ShopQuantity, SHOP_END,
            SELECT_SHOP_BEGIN, SELECT_SHOP_CATEGORY, SELECT_SHOP_DESCRIPTION, SELECT_SHOP_DESCRIPTION_X,
            SELECT_SHOP_EQUIP_STATUS_DIFF, SELECT_SHOP_EQUIP_STATUS_DIFF_XY, SELECT_SHOP_EQUIP_STATUS_X,
            SELECT_SHOP_EQUIP_STATUS_XY, SELECT_SHOP_IMAGE, SELECT_SHOP_ITEMNAME, SELECT_SHOP_MAX_NUM, SELECT_SHOP_NUM,
            SELECT_SHOP_PRICE, SELECT_SHOP_STATUS_EQUIPMENT, SELECT_SHOP_STOCK, SELECT_SHOP_TOTAL_PRICE, SELECT_SHOP_END,
            EVENT_BEGIN, DialogueChar, DialogueCharLeft, DialogueCharRight, DialogueNoChar, EventSelection1,
            EventSelection2, INN_PRICE, INPUT_STRINGS, Message, Name, OUTPUT_STRINGS, StrArray, StrVariable, Telop,
            EVENT_END,
            BACKLOG_BEGIN, BackLog, BACKLOG_END,
            BATTLE_BEGIN, BATTLE_CHARACTER_NAME, BATTLE_COMMAND, BATTLE_ENEMY_ATTR_ICON, BATTLE_ENEMY_ATTR_LEVEL,
            BATTLE_ENEMY_CLASS, BATTLE_ENEMY_CLASS_ICON, BATTLE_ENEMY_CLASS_LEVEL, BATTLE_ENEMY_CONDITION,
            BATTLE_ENEMY_CONDITION_ICON, BATTLE_ENEMY_CONDITION_ICON_X, BATTLE_ENEMY_CONDITION_X, BATTLE_ENEMY_GRAPHIC,
            BATTLE_ENEMY_ICON, BATTLE_ENEMY_IMAGE, BATTLE_ENEMY_NAME, BATTLE_ENEMY_PARAMS, BATTLE_ENEMY_PARAMS_XY,
            BATTLE_ENEMY_RES_ICON_X, BATTLE_ENEMY_SUBCLASS, BATTLE_ENEMY_SUBCLASS_ICON, BATTLE_ENEMY_SUBCLASS_LEVEL,
            BATTLE_FORGET_SKILLS, BATTLE_FORGET_SKILL_CONSUMPTION_HP, BATTLE_FORGET_SKILL_CONSUMPTION_MP,
            BATTLE_FORGET_SKILL_CONSUMPTION_SP, BATTLE_FORGET_SKILL_DES, BATTLE_FORGET_SKILL_IMAGE,
            BATTLE_FORGET_SKILL_IMAGES, BATTLE_FORGET_SKILL_NAME, BATTLE_LEARN_SKILL_NAME, BATTLE_LEARN_SKILL_NAMES,
            BATTLE_LEVELUP_AFTER, BATTLE_LEVELUP_BEFORE, BATTLE_LEVELUP_DIFFSTATUS, BATTLE_LEVELUP_NAME,
            BATTLE_LEVELUP_STATUS, BATTLE_LEVELUP_UPDATEDIFFSTATUS, BATTLE_LEVELUP_UPDATEDIFFSTATUS2,
            BATTLE_LEVELUP_UPDATESTATUS, BATTLE_SKILL_CONSUMPTION_HP, BATTLE_SKILL_CONSUMPTION_ITEM,
            BATTLE_SKILL_CONSUMPTION_MP, BATTLE_SKILL_CONSUMPTION_SP, BATTLE_SKILL_DES, BATTLE_SKILL_IMAGE,
            BATTLE_SKILL_NAME, BATTLE_END,
            INPUT_CONFIG_BEGIN, DirectionKeyBindName, DirectionPadBindName, KeyBindName, PadBindName,
            PARENT_ATTACK_CAPTION, PARENT_ATTACK_PAD_CAPTION, SYSTEM_BINDINGS_CAPTION, SYSTEM_BINDINGS_PAD_CAPTION,
            INPUT_CONFIG_END
        }

        /// <summary>
        /// The change Format tints a result for: up gives a blue, down a red, and noChange keeps
        /// the menu item's text color.
        /// </summary>
        public enum StatusUpDown { noChange, up, down }

        /// <summary>
        /// One parsed text: contents holds the tags in order and texts holds the literal runs
        /// around them, so after Parse texts has exactly one more entry than contents.
        /// </summary>
        public class CachedResult
        {
            /// <summary>
            /// One tag with its arguments; every bracketed argument lands in options, but only
            /// numbers and "$" arguments take an attrs slot.
            /// </summary>
            public class Content
            {
                public ContentType type;
                /// <summary>
                /// Numeric arguments and "$" placeholders in order of appearance; "[growth]" and
                /// other words take no slot, so "\VALUE[growth][3]" gives attrs [3].
                /// </summary>
                public List<int> attrs = new List<int>();
                /// <summary>
                /// Every argument as written between the brackets, including numbers, "$" names and
                /// "growth".
                /// </summary>
                public List<string> options = new List<string>();
                /// <summary>
                /// The first argument as written, or "" for a tag with no brackets.
                /// </summary>
                public string option = "";
                /// <summary>
                /// Set by a "[growth]" argument in any case and at any position.
                /// </summary>
                public bool growthFactor;
                /// <summary>
                /// Maps an attrs index to the name of the variable read into that slot;
                /// "\VALUE[2][$hp]" gives attrs [2, 0] and the entry 1 to "hp".
                /// </summary>
                internal Dictionary<int, string> variables = new Dictionary<int, string>();

                /// <summary>
                /// Indexes at or past the end give 0, so a tag written with fewer arguments than
                /// its reader expects reads zeros.
                /// </summary>
                public int GetAttrValue(int index)
                {
                    return index < attrs.Count ? attrs[index] : 0;
                }
            }

            /// <summary>
            /// The tags in text order; Format pairs results[i] with contents[i].
            /// </summary>
            public List<Content> contents = new List<Content>();
            // texts[i] is the text before contents[i]; the last one follows the last tag.
            List<string> texts = new List<string>();

            /// <summary>
            /// The number of pieces Format emits when results covers every tag: one per tag plus
            /// one per non-empty literal run, so "HP \PartyMemberHP[0]" counts 2 and an empty text
            /// counts 0.
            /// </summary>
            public int TextCount => contents.Count + texts.Count(x => x.Length > 0);

            // SceneVariable finds the first tag that reads a variable.
            public Content GetContent(ContentType type)
            {
                // Tags are found here by having a "$" argument rather than by type, so a
                // "\SceneVariable" tag without one is not returned and null comes back.
                if (type == ContentType.SceneVariable)
                    return contents.FirstOrDefault(x => x.variables.Count > 0);
                return contents.FirstOrDefault(x => x.type == type);
            }

            /// <summary>
            /// Copies the current value of each "$" variable, through an int cast, into its attrs
            /// slot; Parse leaves those slots at 0, so this must run again whenever variables may
            /// have changed.
            /// </summary>
            public void UpdateVariable(GameDataManager data)
            {
                // Without game data the slots keep their last values.
                if (data?.system == null) return;
                foreach (var content in contents)
                    foreach (var v in content.variables)
                        content.attrs[v.Key] = (int)data.system.GetVariable(v.Value);
            }

            // The text with each tag replaced by its result; a rise or fall is tinted.
            public List<Tuple<string, Color>> Format(Tuple<string, StatusUpDown>[] results, MenuSettings.MenuItem menuItem)
            {
                // The menu item's color is used for literal runs and for unchanged results.
                var color = menuItem.GetTextColor();
                var list = new List<Tuple<string, Color>>();
                // Walks texts rather than contents, so the trailing run after the last tag is
                // emitted too.
                for (int i = 0; i < texts.Count; i++)
                {
                    // Empty runs, as between two adjacent tags, produce no piece.
                    if (texts[i].Length > 0)
                        list.Add(Tuple.Create(texts[i], color));
                    // results is matched to contents by index: a shorter array drops the later
                    // tags' pieces but keeps their surrounding text, extra entries are ignored,
                    // and a null string shows as empty.
                    if (i < contents.Count && i < results.Length)
                        list.Add(Tuple.Create(results[i].Item1 ?? "",
                            results[i].Item2 == StatusUpDown.up ? new Color(96, 160, 255) : results[i].Item2 == StatusUpDown.down ? new Color(255, 96, 96) : color));
                }
                return list;
            }

            /// <summary>
            /// Keeps texts and contents aligned: each tag is added together with the run before it,
            /// and the final call passes null so that only the trailing run is added.
            /// </summary>
            internal void Add(string text, Content content)
            {
                texts.Add(text);
                if (content != null)
                    contents.Add(content);
            }
        }

        /// <summary>
        /// A single pass: literal characters build up until a tag parses, then the run and the tag
        /// are stored together. Example: "A\ItemName[3]B" gives texts ["A", "B"] and one ItemName
        /// content with attrs [3].
        /// </summary>
        public static CachedResult Parse(string text)
        {
            var result = new CachedResult();
            var literal = new StringBuilder();
            // A null text parses like "", giving one empty run and no tags.
            text = text ?? "";
            int pos = 0;
            while (pos < text.Length)
            {
                // Only a backslash can start a tag, and ParseTag advances pos only when it
                // succeeds.
                var content = text[pos] == '\\' ? ParseTag(text, ref pos) : null;
                if (content == null)
                {
                    // A failed tag leaves pos at the backslash, so the backslash and then its word
                    // are copied as text one character at a time; a doubled backslash is no
                    // escape, since in "\\HeroName" the first backslash is text and the second
                    // still starts a tag.
                    literal.Append(text[pos++]);
                    continue;
                }
                // The buffer is cleared after each tag so every run holds only the text since the
                // previous tag.
                result.Add(literal.ToString(), content);
                literal.Clear();
            }
            // Always adds the trailing run, even an empty one, which keeps texts one longer than
            // contents.
            result.Add(literal.ToString(), null);
            return result;
        }

        // Reads the tag at pos and moves pos past it, or returns null and leaves pos.
        static CachedResult.Content ParseTag(string text, ref int pos)
        {
            int end = pos + 1;
            // Scans the longest run of letters, digits and underscores after the backslash;
            // brackets, spaces and punctuation end the name.
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                end++;
            // An empty name fails TryParse and short-circuits the test, so text[pos + 1] is read
            // only when a name was found and is in range. Enum.TryParse also accepts numeric
            // strings, so without the digit check "\5" would parse as the member with value 5;
            // with it, any name starting with a digit stays text.
            if (!Enum.TryParse(text.Substring(pos + 1, end - pos - 1), true, out ContentType type) || char.IsDigit(text[pos + 1]))
                return null;
            var content = new CachedResult.Content { type = type };
            // Arguments must follow the name directly: "\ItemName [3]" is a tag with no arguments
            // followed by the text " [3]".
            while (end < text.Length && text[end] == '[')
            {
                // An argument ends at the first ']', so brackets cannot nest and "[a[b]" gives the
                // argument "a[b"; a '[' with no ']' ends argument reading and stays as text.
                int close = text.IndexOf(']', end);
                if (close < 0) break;
                var arg = text.Substring(end + 1, close - end - 1);
                content.options.Add(arg);
                // int.TryParse accepts a sign and surrounding spaces, so "[-1]" and "[ 2 ]" give
                // -1 and 2; a number too large for int fails and is kept only in options.
                if (int.TryParse(arg, out var value))
                    content.attrs.Add(value);
                else if (arg.StartsWith("$"))
                {
                    // The variable's slot index is attrs.Count before the placeholder 0 is added,
                    // so UpdateVariable overwrites exactly that position.
                    content.variables[content.attrs.Count] = arg.Substring(1);
                    content.attrs.Add(0);
                }
                else if (string.Equals(arg, "growth", StringComparison.OrdinalIgnoreCase))
                    content.growthFactor = true;
                end = close + 1;
            }
            // option is the first argument even when it is a number or a "$" name.
            content.option = content.options.FirstOrDefault() ?? "";
            // pos moves past the name and every argument read; an unclosed '[' is left for Parse
            // to copy as text.
            pos = end;
            return content;
        }
    }
}

/*
 * Base class for getters that turn one parsed content entry into the text shown for it, plus
 * shared helpers for item data. A getter is built once with the game, catalog, shared dictionary
 * lists and preview flags. SetParameters then binds the current content entry, render object,
 * owning creator and result record. Get must come after it, since it reads the owner's page state
 * to work out the list position before handing off to the subclass's GetContent. The helpers
 * format item stats, equipment summaries and item kinds from the game settings glossary, build a
 * preview of a changed status value, fill the result's message entry, and split content attributes
 * into description indices.
 */
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

namespace Mellero.Engine.GameContentGetter
{
    abstract class AbstractContentGetter
    {
        /// <summary>
        /// Groups the lists of casts, items and skills handed to a getter; each list starts null
        /// until a caller fills it.
        /// </summary>
        internal class DictionaryProperty
        {
            internal List<Cast> DictionaryCasts;
            internal List<NItem> DictionaryItems;
            internal List<NSkill> DictionarySkills;

            internal DictionaryProperty()
            {
                DictionaryCasts = null;
                DictionaryItems = null;
                DictionarySkills = null;
            }
        }

        protected GameMain gameMain;
        protected Catalog catalog;
        protected GameContentParser.CachedResult.Content content;
        protected AbstractRenderObject.GameContent gameContent;
        protected GameContentCreator owner;
        protected GameContentCreator.RenderContent result;
        protected DictionaryProperty dictionaryProperty;
        protected bool isPreview;
        protected bool isThumbnail;
        /// <summary>
        /// Absolute position of the entry in the owner's list; reset to zero on construction and in
        /// SetParameters, then recomputed by Get.
        /// </summary>
        protected int index;
        public AbstractContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;
            this.dictionaryProperty = dictionaryProperty;
            this.isPreview = isPreview;
            this.isThumbnail = isThumbnail;
            index = 0;
        }
        /// <summary>
        /// Rebinds the getter to a new content entry and result record so one instance can serve
        /// several entries; it must run before Get, which dereferences owner.
        /// </summary>
        public void SetParameters(GameContentParser.CachedResult.Content content, AbstractRenderObject.GameContent gameContent, GameContentCreator owner, GameContentCreator.RenderContent result)
        {
            index = 0;
            this.content = content;
            this.gameContent = gameContent;
            this.owner = owner;
            this.result = result;
        }

        internal string Get(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
        {
            // Page offset plus position on the page, e.g. ContentIndex 2 on page 1 with 8 entries
            // per page gives 2 + 8 * 1 = 10.
            index = owner.ContentIndex + (owner.OnePageContenAmount * owner.ContentPage);
            // A negative sum is floored to zero so subclasses never see a position before the
            // first entry.
            if (index < 0)
            {
                index = 0;
            }
            return GetContent(ref needChangeSize, ref forceEmptyText, ref refStatusUpDown);
        }
        /// <summary>
        /// Implemented per content family; besides returning the text it may set the ref flags and
        /// the status direction.
        /// </summary>
        protected abstract string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown);

        // アイテムステータスから値取得
        protected static string GetItemData(Catalog catalog, NItem item, int statusIndex, bool growthFactor)
        {
            // 成長要素の場合は成長要素を返す
            if (growthFactor)
            {
                // Growth mode reports the item's status change effect for the status picked by
                // statusIndex instead of a fixed stat.
                StatusParamInfo statusParamInfo = catalog.getGameSettings().GetCastStatusParamInfo(statusIndex);

                if (statusParamInfo == null)
                {
                    // No status definition at this index yields empty text.
                    return "";
                }

                // 成長要素を取得
                StatusChangeEffectParam statusChangeEffectParam = item.EffectParamSettings.GetStatusChangeEffectParam(statusParamInfo.guId);

                if (statusChangeEffectParam == null)
                {
                    // The item has no effect on that status, shown as zero.
                    return "0";
                }
                else
                {
                    // A percent change gets a trailing %, e.g. ChangeParam 5 of type Percent gives
                    // "5%"; other change types show the bare number.
                    return statusChangeEffectParam.ChangeParam.ToString() + ((statusChangeEffectParam.ChangeType == Util.StatusChangeType.Percent) ? "%" : "");
                }
            }

            string string_value = string.Empty;

            // 攻撃属性と射程距離情報は別管理の為、別途取得
            int int_value_attackatt = 0;
            float float_value_range = 0;
            // Non-weapons keep zero for both, so they report attribute attack 0 and always take
            // the zero range branch below.
            if (item.IsWeapon)
            {
                int_value_attackatt = item.weapon.attrAttack;
                float_value_range = item.Range;
            }

            // The position in this array is the statusIndex a caller passes; entry 10 holds a
            // truncated range but is never read, because index 10 is handled before the lookup.
            int[] param_tmp =
            {
                item.MaxHitpoint,
                item.MaxMagicpoint,
                item.Attack,
                int_value_attackatt,
                item.Defense,
                item.Magic,
                item.Speed,
                item.Evasion,
                item.Dexterity,
                item.Critical,
                (int)item.Range,
                item.Hitpoint,
                item.HitpointPercent,
                item.Magicpoint,
                item.MagicpointPercent
            };

            // 個別情報を取得
            if (statusIndex == 10)
            {
                if (float_value_range == 0)
                {
                    // A weapon with zero range, and every non-weapon, shows the glossary's text
                    // for zero range.
                    return catalog.getGameSettings().glossary.itemRange0;
                }
                else
                {
                    // Three decimals with trailing zeros and a dangling point removed, e.g. 1.5
                    // gives "1.500" then "1.5", and 2 gives "2.000", "2.", then "2".
                    return float_value_range.ToString("F3").TrimEnd('0').TrimEnd('.');
                }
            }
            else if (statusIndex >= 0 && statusIndex < param_tmp.Length)
            {
                string_value = param_tmp[statusIndex].ToString();
            }

            // An index outside 0 to 14 falls through with empty text.
            return string_value;
        }

        // アイテムステータスから能力情報取得
        protected static string GetItemStatus(Catalog catalog, NItem item)
        {
            string string_value = string.Empty;

            // 装備テキスト作成
            if (item.IsWeapon)
            {
                // Weapons show their attack power; when the item names an attack attribute, the
                // attribute's name and its elemental attack value are appended.
                string_value = catalog.getGameSettings().glossary.attackPower + " : " + item.weapon.attack.ToString();

                if (item.AttackAttribute != System.Guid.Empty)
                {
                    Mellero.Common.Rom.Attribute att = catalog.getItemFromGuid<Mellero.Common.Rom.Attribute>(item.AttackAttribute);
                    string string_tmp = "";
                    // An attribute id not found in the catalog leaves the name blank, but the
                    // value is still shown.
                    if (att != null)
                    {
                        string_tmp = att.Name;
                    }
                    string_value += "  " + catalog.getGameSettings().glossary.elementAttackPower + " : " + string_tmp;
                    string_value += " " + item.weapon.attrAttack.ToString();

                }
            }
            else if (item.IsArmor)
            {
                // Armor shows defense, and shields also show evasion with a percent sign; equip
                // positions not listed, and items that are neither weapon nor armor, give empty
                // text.
                switch (item.equipType)
                {
                    case NItem.EquipPos.Cloth:
                        string_value = catalog.getGameSettings().glossary.defense + " : " + item.equipable.defense.ToString(); break;
                    case NItem.EquipPos.Shield:
                        string_value = catalog.getGameSettings().glossary.defense + " : " + item.equipable.defense.ToString() + "  " + catalog.getGameSettings().glossary.evasion + " : " + item.equipable.evasion.ToString() + "%"; break;
                    case NItem.EquipPos.Head:
                        string_value = catalog.getGameSettings().glossary.defense + " : " + item.equipable.defense.ToString(); break;
                    case NItem.EquipPos.Accessorie:
                        string_value = catalog.getGameSettings().glossary.defense + " : " + item.equipable.defense.ToString(); break;
                    case NItem.EquipPos.Ring:
                        string_value = catalog.getGameSettings().glossary.defense + " : " + item.equipable.defense.ToString(); break;
                    default: break;
                }
            }
            return string_value;
        }

        // アイテムステータスから種別情報取得
        protected static string GetItemType(Catalog catalog, NItem item)
        {
            string string_value = string.Empty;

            if (item.IsWeapon)
            {
                string_value = catalog.getGameSettings().glossary.weapon;
            }
            else if (item.IsArmor)
            {
                // Only the cloth, shield, head and accessory positions have a kind name; any other
                // equip position leaves the text empty.
                switch (item.equipType)
                {
                    case NItem.EquipPos.Cloth:
                        string_value = catalog.getGameSettings().glossary.armor; break;
                    case NItem.EquipPos.Shield:
                        string_value = catalog.getGameSettings().glossary.shield; break;
                    case NItem.EquipPos.Head:
                        string_value = catalog.getGameSettings().glossary.head; break;
                    case NItem.EquipPos.Accessorie:
                        string_value = catalog.getGameSettings().glossary.accessory; break;
                    default: break;
                }
            }
            else
            {
                // Non-equipment counts as expendable when it is usable either in the field or in
                // battle, otherwise as a valuable item.
                if ((item.Expendable_AvailableInField == true) ||
                    (item.ExpendableWithSkill_AvailableInBattle == true))
                {
                    string_value = catalog.getGameSettings().glossary.expendableItem;
                }
                else
                {
                    string_value = catalog.getGameSettings().glossary.valuableItem;
                }
            }

            return string_value;
        }

        /// <summary>
        /// Turns the two-character sequence backslash-n into a CRLF line break, so "A\nB" becomes
        /// two lines; null becomes empty text.
        /// </summary>
        protected string ReplaceVariableString(string variableString)
        {
            if (variableString == null)
            {
                return "";
            }

            return variableString.Replace("\\n", "\r\n");
        }
        protected string GetPreviewChangeParamText(Cast cast, int statusIndex, ref GameContentParser.StatusUpDown refStatusUpDown, bool diff = false)
        {
            int statusParam;

            // 対象のパラメータを取得
            if (!int.TryParse(owner.GetCastStatus(cast, statusIndex, content.growthFactor, false), out statusParam))
            {
                // A status text that doesn't parse as an integer gives null rather than a preview.
                return null;
            }

            if (!content.growthFactor)
            {
                // Outside growth mode the value is first shifted by the content's first attribute:
                // 2, 4 and 10 subtract one, 11 to 13 add ten, 14 to 16 force 100, and other values
                // leave it unchanged; the content needs at least one attribute here.
                switch (content.attrs[0])
                {
                    case 2:
                    case 4:
                        statusParam -= 1;
                        break;

                    case 10:
                        statusParam -= 1;
                        break;

                    case 11:
                    case 12:
                    case 13:
                        statusParam += 10;
                        break;

                    case 14:
                    case 15:
                    case 16:
                        statusParam = 100;
                        break;
                }
            }

            if (diff)
            {
                // 現在値を表示し、変動後の色テキストを返す
                return GameContentCreator.GetStatusDiffText(0, 1, out refStatusUpDown);
            }
            else
            {
                // 影響度を+1する かつ プレビュー結果を返す
                statusParam += 1;
                refStatusUpDown = GameContentCreator.CompareStatus(0, 1);
                // E.g. a value of 5 with first attribute 11 becomes 15, then 16 after the +1, and
                // is returned as the glossary arrow followed by "16"; with no GameMain instance
                // the arrow is left out.
                return (GameMain.instance?.catalog.getGameSettings().glossary.Arrow ?? "") + statusParam.ToString();
            }
        }

        /// <summary>
        /// The lower bound is applied before the upper, so when min exceeds max the result is max;
        /// e.g. Clamp(5, 0, 3) gives 3 and Clamp(-2, 0, 3) gives 0.
        /// </summary>
        public static T Clamp<T>(T val, T min, T max) where T : IComparable
        {
            val = val.CompareTo(min) < 0 ? min : val;
            val = val.CompareTo(max) > 0 ? max : val;
            return val;
        }

        /// <summary>
        /// Builds a message entry from the text after the game's format replacement, split into
        /// commands with white as the color, and marks the result as carrying a description
        /// message; null text leaves the result untouched.
        /// </summary>
        protected void CreateMessageEntry(string text)
        {
            if (text != null)
            {
                MessageReader.MessageEntry me = new MessageReader.MessageEntry();
                me.text = gameMain.replaceForFormat(text);
                me.separateByCommands(1f, Microsoft.Xna.Framework.Color.White);
                me.time = 32767.0f;
                result.MessageEntry = me;
                result.IsMessageEntryDesc = true;
            }
        }

        /// <summary>
        /// When the entry has the given two-parameter type, both indices come from its attributes,
        /// so attributes [3, 7] give 3, 7 and true; for any other type the first index is the list
        /// position from Get and the second is attribute 0, giving index, 3 and false.
        /// </summary>
        protected void GetDescParams(GameContentParser.ContentType twoParamsContentType, out int index0, out int index1, out bool has2Params)
        {
            index0 = 0;
            index1 = 0;

            has2Params = false;
            if (content.type == twoParamsContentType)
            {
                index0 = content.GetAttrValue(0);
                index1 = content.GetAttrValue(1);
                has2Params = true;
            }
            else
            {
                index0 = index;
                index1 = content.GetAttrValue(0);
            }
        }

        /// <summary>
        /// The same split with three indices: the matching type reads attributes 0 to 2, and any
        /// other type uses the list position followed by attributes 0 and 1.
        /// </summary>
        protected void GetDescParams(GameContentParser.ContentType threeParamsContentType, out int index0, out int index1, out int index2, out bool has3Params)
        {
            index0 = 0;
            index1 = 0;
            index2 = 0;

            has3Params = false;
            if (content.type == threeParamsContentType)
            {
                index0 = content.GetAttrValue(0);
                index1 = content.GetAttrValue(1);
                index2 = content.GetAttrValue(2);
                has3Params = true;
            }
            else
            {
                index0 = index;
                index1 = content.GetAttrValue(0);
                index2 = content.GetAttrValue(1);
            }
        }
    }
}

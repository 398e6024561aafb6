/*
 * Works out the text, or the icon, for a UI element that describes the current skill, choosing by
 * the element's content type. Preview mode takes the first NSkill in the catalog's filtered list
 * and falls back to a fixed placeholder label when there is none. Live mode reads
 * gameContent.Skill. The result object is marked as a skill element before any case runs. Icons
 * are written into result, flavor text goes out through CreateMessageEntry, and the cost cases
 * build text from the element's option strings, with a FormatException giving an empty string.
 * Paths that find nothing end in an empty string.
 */
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Reads the inherited content, gameContent, result and catalog members, and handles only
    /// CUR_SKILL_* content types.
    /// </summary>
    internal class CurrentSkillContentGetter : AbstractContentGetter
    {
        internal CurrentSkillContentGetter(GameMain gameMain, Catalog catalog,
                                           DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail) :
            base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// None of the three ref parameters is read or changed by this override.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
        {
            // Set before the switch, so every path has the Skill element type, including preview,
            // unhandled types and empty results.
            result.ElementType = SpecialTextRenderer.SpecialTexts.Skill;

            switch (content.type)
            {
                case ContentType.CUR_SKILL_NAME:
                    {
                        if (isPreview)
                        {
                            string previewStr = "CurrentSkillName";
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                previewStr = (previewSkills[0] as NSkill).name;
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            // Parsed as (skill is null) == false, that is a non-null check; a null
                            // skill breaks out to the empty string.
                            if (skill is null == false)
                                return skill.name;
                        }
                    }
                    break;

                case ContentType.CUR_SKILL_ICON:
                    {
                        if (isPreview)
                        {
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                NSkill skill = previewSkills[0] as NSkill;
                                // The icon's guid is looked up in the catalog; only if it resolves
                                // to a Texture is the image loaded and its wrap mode set to
                                // REPEAT. This preview path then breaks and returns an empty
                                // string.
                                result.SkillIcon = skill.Icon;
                                result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                                if (result.SkillIconImageId != null)
                                {
                                    Graphics.LoadImage(result.SkillIconImageId);
                                    result.SkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.REPEAT);
                                }
                            }
                            else
                                return "CurrentSkillImage";
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                result.SkillIcon = skill.Icon;
                                result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                                if (result.SkillIconImageId != null)
                                {
                                    Graphics.LoadImage(result.SkillIconImageId);
                                    result.SkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.REPEAT);
                                }
                            }
                            // When result reports no content included, for example when there is
                            // no skill or no texture, DrawText is set to an empty string.
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                case ContentType.CUR_SKILL_DESCRIPTION:
                    {
                        if (isPreview)
                        {
                            string previewStr = "CurrentSkillDes";
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                previewStr = (previewSkills[0] as NSkill).description;
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill is null == false)
                                return skill.description;
                        }
                    }
                    break;

                case ContentType.CUR_SKILL_FLAVOR_TEXT:
                    {
                        int topicID = content.GetAttrValue(0);
                        if (isPreview)
                        {
                            string previewStr = null;
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                                previewStr = (previewSkills[0] as NSkill)?.GetFlavorText(topicID);

                            return previewStr ?? "CurrentSkillDescX";
                        }
                        else
                        {
                            // The ?. chain gives null when there is no gameContent, no skill or no
                            // text for the topic, and then no message entry is created.
                            string flavorText = gameContent?.Skill?.GetFlavorText(topicID);
                            if (flavorText != null)
                                CreateMessageEntry(flavorText);

                            // The live path always returns an empty string; any visible text
                            // reaches the screen through the message entry.
                            return "";
                        }
                    }

                case ContentType.CUR_SKILL_CONSUMPTION_SP:
                    // Catches a FormatException from string.Format when options[1] does not fit
                    // the arguments, and returns an empty string instead.
                    try
                    {
                        if (isPreview)
                        {
                            // The second option string is the format, with 0 as the default cost
                            // shown when no SP text is found.
                            string previewStr = string.Format(content.options[1], 0);
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                NSkill skill = previewSkills[0] as NSkill;
                                // The first attribute picks which SP consumption text to take;
                                // without attributes the preview keeps the formatted 0.
                                if (content.attrs.Count > 0)
                                {
                                    string spText = skill.GetConsumptionSPText(content.attrs[0]);
                                    if (!string.IsNullOrEmpty(spText))
                                        previewStr = string.Format(content.options[1], spText);
                                }
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            // The live path returns text only if there is a skill, an attribute
                            // and a non-empty SP text; otherwise it breaks to an empty string.
                            if (skill != null && content.attrs.Count > 0)
                            {
                                string spText = skill.GetConsumptionSPText(content.attrs[0]);
                                if (!string.IsNullOrEmpty(spText))
                                    return string.Format(content.options[1], spText);
                            }
                        }
                    }
                    catch (System.FormatException)
                    {
                        return "";
                    }
                    break;

                case ContentType.CUR_SKILL_CONSUMPTION_HP:
                    try
                    {
                        if (isPreview)
                        {
                            string previewStr = string.Format(content.option, 0);
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                NSkill skill = previewSkills[0] as NSkill;
                                // Only a positive cost is formatted: with option "HP {0}" and a
                                // cost of 12 the result is "HP 12", while a cost of 0 leaves the
                                // preview as "HP 0".
                                if (skill.ConsumptionHitpoint > 0)
                                    previewStr = string.Format(content.option, skill.ConsumptionHitpoint);
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                if (skill.ConsumptionHitpoint > 0)
                                    return string.Format(content.option, skill.ConsumptionHitpoint);

                                // In live mode a zero cost gives an empty string rather than a
                                // formatted 0, unlike the preview.
                                return "";
                            }
                        }
                    }
                    catch (System.FormatException)
                    {
                        return "";
                    }
                    break;

                case ContentType.CUR_SKILL_CONSUMPTION_MP:
                    try
                    {
                        if (isPreview)
                        {
                            // Works the same way as the HP case, but with ConsumptionMagicpoint.
                            string previewStr = string.Format(content.option, 0);
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                NSkill skill = previewSkills[0] as NSkill;
                                if (skill.ConsumptionMagicpoint > 0)
                                    previewStr = string.Format(content.option, skill.ConsumptionMagicpoint);
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                if (skill.ConsumptionMagicpoint > 0)
                                    return string.Format(content.option, skill.ConsumptionMagicpoint);

                                return "";
                            }
                        }
                    }
                    catch (System.FormatException)
                    {
                        return "";
                    }
                    break;

                case ContentType.CUR_SKILL_CONSUMPTION_ITEM:
                    try
                    {
                        if (isPreview)
                        {
                            // The format takes three arguments, the item name, the required amount
                            // and the held count; the preview uses empty or zero values for all
                            // three.
                            string previewStr = string.Format(content.option, "", 0, 0);
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                NSkill skill = previewSkills[0] as NSkill;
                                // ConsumptionItem is a guid resolved through the catalog; text is
                                // built only if it resolves to an NItem and the amount is
                                // positive.
                                NItem item = catalog.getItemFromGuid(skill.ConsumptionItem) as NItem;
                                if (skill.ConsumptionItemAmount > 0 && item != null)
                                    previewStr = string.Format(content.option, item.name, skill.ConsumptionItemAmount, 0);
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                NItem item = catalog.getItemFromGuid(skill.ConsumptionItem) as NItem;
                                // The third argument is the party's held count of that item, read
                                // through GameMain.instance; the preview shows 0 for it.
                                if (skill.ConsumptionItemAmount > 0 && item != null)
                                    return string.Format(content.option, item.name,
                                        skill.ConsumptionItemAmount, GameMain.instance.data.party.GetItemNum(skill.ConsumptionItem));

                                return "";
                            }
                        }
                    }
                    catch (System.FormatException)
                    {
                        return "";
                    }
                    break;

                case ContentType.CUR_SKILL_CONSUMPTION_SP_ATTR:
                    {
                        if (isPreview)
                        {
                            // Returns the SP text with no format applied, unlike
                            // CUR_SKILL_CONSUMPTION_SP, which wraps it in options[1].
                            string previewStr = "CurrentSkillConSumptionSP_A";
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            // The sample is replaced only when the element has an attribute and
                            // the catalog has a skill.
                            if (content.attrs.Count > 0 && previewSkills.Count > 0)
                            {
                                NSkill skill = previewSkills[0] as NSkill;
                                previewStr = skill.GetConsumptionSPText(content.attrs[0]);
                            }
                            return previewStr;
                        }
                        else
                        {
                            if (content.attrs.Count > 0)
                            {
                                NSkill skill = gameContent?.Skill;
                                if (skill != null)
                                {
                                    return skill.GetConsumptionSPText(content.attrs[0]);
                                }
                            }
                        }

                    }
                    break;

                case ContentType.CUR_SKILL_CONSUMPTION_HP_VALUE:
                    {
                        if (isPreview)
                        {
                            string previewStr = "CurrentSkillConSumptionHP";
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                // The raw cost is shown even when it is 0, unlike
                                // CUR_SKILL_CONSUMPTION_HP, which hides a zero cost in live mode.
                                int hpCost = ((NSkill)previewSkills[0]).ConsumptionHitpoint;
                                previewStr = hpCost.ToString();
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                int hpCost = skill.ConsumptionHitpoint;
                                return hpCost.ToString();
                            }
                        }

                    }
                    break;

                case ContentType.CUR_SKILL_CONSUMPTION_MP_VALUE:
                    {
                        if (isPreview)
                        {
                            string previewStr = "CurrentSkillConSumptionMP";
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                // Shows the raw MP cost, including 0.
                                int mpCost = ((NSkill)previewSkills[0]).ConsumptionMagicpoint;
                                previewStr = mpCost.ToString();
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                int mpCost = skill.ConsumptionMagicpoint;
                                return mpCost.ToString();
                            }
                        }

                    }
                    break;

                case ContentType.CUR_SKILL_CONSUMPTION_ITEM_NUM:
                    {
                        if (isPreview)
                        {
                            string previewStr = "CurrentSkillConSumptionItemNum";
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                NSkill skill = ((NSkill)previewSkills[0]);
                                // The amount is shown only if the consumption item's guid resolves
                                // in the catalog; otherwise the text is empty, in both preview and
                                // live mode.
                                RomItem item = catalog.getItemFromGuid(skill.ConsumptionItem);
                                if (item is null)
                                    previewStr = "";
                                else
                                {
                                    int amount = skill.ConsumptionItemAmount;
                                    previewStr = amount.ToString();
                                }
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                RomItem item = catalog.getItemFromGuid(skill.ConsumptionItem);
                                if (item == null)
                                    return "";

                                int amount = skill.ConsumptionItemAmount;
                                return amount.ToString();
                            }
                        }
                    }
                    break;

                case ContentType.CUR_SKILL_CONSUMPTION_ITEM_NAME:
                    {
                        if (isPreview)
                        {
                            string previewStr = "CurrentSkillConSumptionItemName";
                            List<RomItem> previewSkills = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (previewSkills.Count > 0)
                            {
                                NSkill skill = ((NSkill)previewSkills[0]);
                                RomItem item = catalog.getItemFromGuid(skill.ConsumptionItem);
                                // If the guid does not resolve, the name is an empty string rather
                                // than the placeholder.
                                previewStr = item?.name ?? "";
                            }
                            return previewStr;
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                RomItem item = catalog.getItemFromGuid(skill.ConsumptionItem);
                                return item?.name ?? "";
                            }
                        }
                    }
                    break;
            }
            // Reached by unhandled content types and by every case that breaks without a value.
            return "";
        }
    }
}

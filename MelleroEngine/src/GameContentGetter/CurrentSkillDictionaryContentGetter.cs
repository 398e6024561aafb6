/*
 * Produces the display text or skill icon for one "current skill" dictionary field, chosen by
 * content.type. In preview mode each field reads the first NSkill from the catalog's filtered
 * list, or returns a fixed placeholder when that list is empty. At runtime it reads gameContent's
 * Skill. ShouldShowSkill then uses the game settings and the party's FoundSkills list to decide
 * between the real value and the glossary's notFoundSkill text. The image case stores the icon and
 * its loaded texture in result, the flavour-text case hands its text to CreateMessageEntry, and
 * both return an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpBrimeTix;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine.GameContentGetter
{
    internal class CurrentSkillDictionaryContentGetter : AbstractContentGetter
    {
        internal CurrentSkillDictionaryContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, 
            bool isThumbnail)
            : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
        }

        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
        {
            // A plain list of Guids that ShouldShowSkill searches linearly. Nothing in this class
            // modifies it.
            List<Guid> foundSkills = gameMain.data.party.FoundSkills;
            switch (content.type)
            {
                case ContentType.CURRENT_SKILLDICTIONARY_NAME:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count <= 0)
                            {
                                return "CurSkillDicName";
                            }
                            return items[0].name;
                        }
                        // Null when gameContent is null or holds no skill, in which case the case
                        // breaks to the empty return.
                        NSkill skill = gameContent?.Skill;
                        if (skill != null)
                        {
                            if (ShouldShowSkill(skill, catalog, foundSkills))
                            {
                                return skill.name;
                            }
                            else
                            {
                                return catalog.getGameSettings().glossary.notFoundSkill;
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_SKILLDICTIONARY_IMAGE:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count > 0)
                            {
                                NSkill item = items[0] as NSkill;
                                // The icon reference is stored first, then its guId is resolved
                                // through the catalog to a Texture. If that Guid maps to nothing
                                // or to a non-Texture, SkillIconImageId stays null and loading is
                                // skipped.
                                result.SkillIcon = item.Icon;
                                result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Mellero.Common.Resource.Texture;
                                if (result.SkillIconImageId != null)
                                {
                                    Graphics.LoadImage(result.SkillIconImageId);
                                    result.SkillIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                                }
                            }
                            else
                            { 
                                return "CurSkillDicImage";
                            }
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                if (ShouldShowSkill(skill, catalog, foundSkills))
                                {
                                    result.SkillIcon = skill.Icon;
                                    // The same lookup as the preview branch, applied to the
                                    // current skill only once it passes the found-check.
                                    result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Mellero.Common.Resource.Texture;
                                    if (result.SkillIconImageId != null)
                                    {
                                        Graphics.LoadImage(result.SkillIconImageId);
                                        result.SkillIconImageId.getTexture().setWrap(WRAPTYPE.CLAMP);
                                    }
                                }
                            }

                            // Cleared when no icon was stored, including for hidden skills, so the
                            // element shows no text either.
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_SKILLDICTIONARY_DESCRIPTION:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count <= 0)
                            {
                                return "CurSkillDicDes";
                            }
                            return (items[0] as NSkill).description;
                        }

                        NSkill skill = gameContent?.Skill;
                        if (skill != null)
                        {
                            if (ShouldShowSkill(skill, catalog, foundSkills))
                            {
                                return skill.description;
                            }
                            else
                            {
                                return catalog.getGameSettings().glossary.notFoundSkill;
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_SKILLDICTIONARY_DESCRIPTION_X:
                    {
                        // Attribute 0 selects the flavour-text slot for both preview and runtime.
                        int flavorIndex = content.GetAttrValue(0);
                        if (isPreview)
                        {
                            string value = null;
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count > 0)
                            {
                                NSkill item = items[0] as NSkill;
                                value = item?.GetFlavorText(flavorIndex);
                            }
                            return value ?? "CurSkillDicDescX";
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                string drawText = null;
                                // Unlike the item getter, the not-found text here also goes
                                // through CreateMessageEntry, and this case returns an empty
                                // string on every path.
                                if (ShouldShowSkill(skill, catalog, foundSkills))
                                {
                                    drawText = skill.GetFlavorText(flavorIndex);
                                }
                                else
                                {
                                    drawText = catalog.getGameSettings().glossary.notFoundSkill;
                                }
                                // A shown skill whose flavour slot is empty gives null, so no
                                // message entry is created.
                                if (drawText != null)
                                {
                                    CreateMessageEntry(drawText);
                                }
                            }
                        }
                        return "";
                    }
                case ContentType.CURRENT_SKILLDICTIONARY_CONSUMPTION_SP:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            // attrs[0] is read below, so this needs both an attribute and at least
                            // one skill; otherwise it returns the placeholder.
                            if (content.attrs.Count <= 0 || items.Count <= 0)
                            {
                                return "CurSkillDicConsumptionHP";
                            }
                            return (items[0] as NSkill).GetConsumptionSPText(content.attrs[0]);
                        }
                        else
                        {
                            // With no attribute the runtime branch falls to the empty return, even
                            // for a valid skill.
                            if (content.attrs.Count > 0)
                            {
                                NSkill skill = gameContent?.Skill;
                                if (skill != null)
                                {
                                    if (ShouldShowSkill(skill, catalog, foundSkills))
                                    {
                                        return skill.GetConsumptionSPText(content.attrs[0]);
                                    }
                                    else
                                    {
                                        return catalog.getGameSettings().glossary.notFoundSkill;
                                    }
                                }
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_SKILLDICTIONARY_CONSUMPTION_HP:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count <= 0)
                            {
                                return "CurSkillDicConsumptionHP";
                            }
                            // The raw numeric cost is printed with ToString, the same as in the
                            // runtime branch.
                            var value = (items[0] as NSkill).ConsumptionHitpoint;
                            return value.ToString();
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                if (ShouldShowSkill(skill, catalog, foundSkills))
                                {
                                    var value = skill.ConsumptionHitpoint;
                                    return value.ToString();
                                }
                                else
                                {
                                    return catalog.getGameSettings().glossary.notFoundSkill;
                                }
                            }
                        }
                        break;
                    }
                case ContentType.CURRENT_SKILLDICTIONARY_CONSUMPTION_MP:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count <= 0)
                            {
                                return "CurSkillDicConsumptionMP";
                            }
                            var value = (items[0] as NSkill).ConsumptionMagicpoint;
                            return value.ToString();
                        }
                        else
                        {
                            NSkill skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                if (ShouldShowSkill(skill, catalog, foundSkills))
                                {
                                    var value = skill.ConsumptionMagicpoint;
                                    return value.ToString();
                                }
                                else
                                {
                                    return catalog.getGameSettings().glossary.notFoundSkill;
                                }
                            }
                        }
                        break;
                    }
            }
            return "";
        }

        /// <summary>
        /// Same rule as for items, but keyed on the skill's own guId. Null is hidden, and every
        /// skill shows when showOnlyFoundSkill is off; otherwise only Guids in FoundSkills show.
        /// </summary>
        bool ShouldShowSkill(NSkill skill, Catalog catalog, List<Guid> foundSkills)
        {
            if (skill == null)
            {
                return false;
            }
            if (catalog.getGameSettings().showOnlyFoundSkill == false)
            {
                return true;
            }
            if (foundSkills.Contains(skill.guId))
            {
                return true;
            }
            return false;
        }
    }

}

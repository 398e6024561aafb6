/*
 * Turns skill-related content tokens into display text or skill icon data for the special text
 * renderer. GetContent switches on content.type. In preview mode it reads skills from the
 * catalog's filtered NSkill list, clamps positions into range, and falls back to fixed placeholder
 * strings when that list is empty. At runtime it reads the hero's skills through GetFilteredSkills
 * and yields an empty string when there is no hero or the position is past the end. Indexed
 * variants take the position from content.attrs[0], "Select" variants use the index member, and
 * image cases fill fields on result instead of returning text.
 */
using static Mellero.Engine.SpecialTextRenderer;
using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;
using Mellero.Common.Resource;
using Mellero.Engine.GameContentGetter;

namespace Mellero.Engine.GameContentGetter
{
  /// <summary>
  /// Content getter for skill tokens; content, result, index, gameContent and isPreview are members
  /// it reads but does not declare.
  /// </summary>
  internal class SkillContentGetter: AbstractContentGetter
  {
    /// <summary>
    /// Forwards every argument unchanged to the base constructor; isPreview later decides between
    /// catalog-driven preview output and live hero data in GetContent.
    /// </summary>
    internal SkillContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail) : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
    {
    }
    
    /// <summary>
    /// Returns the text for the current token, or sets icon fields on result and returns an empty
    /// string. Cases that break instead of returning end at the final return, so they yield empty
    /// text.
    /// </summary>
    protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
    {
      // Set before the switch so the result is tagged as skill content on every path, including
      // those that return early.
      result.ElementType = SpecialTexts.Skill;
      switch (content.type)
      {
        // Skill Name (with Index)
        case GameContentParser.ContentType.SkillName:
          // Preview example: attrs[0] = 5 with 3 catalog skills clamps to 2. With 0 skills, Min
          // gives -1 and Max lifts it to 0, so the Count check fails and the placeholder is
          // returned.
          if (isPreview)
          {
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            int setIndex = content.attrs[0];
            setIndex = Math.Min(setIndex, skillList.Count - 1);
            setIndex = Math.Max(0, setIndex);
            if (skillList.Count > setIndex)
            {
              return (skillList[setIndex] as NSkill).Name;
            }
            else
            {
              return "SkillNameX";
            }
          }
          else
          {
            // At runtime the position is not clamped, so a position past the end of the hero's
            // filtered skills yields an empty string instead of the last skill.
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              int setIndex = content.attrs[0];
              if (skills.Count > setIndex)
              {
                return skills[setIndex].Name;
              }
            }
            return "";
          }
        // Selected Skill Name
        case GameContentParser.ContentType.SkillSelectName:
          // Selected variants take the position from the index member rather than an attribute,
          // clamped the same way so any cursor position maps to some catalog skill when one
          // exists.
          if (isPreview)
          {
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            if (skillList.Count > 0)
            {
              int i = Math.Min(index, skillList.Count - 1);
              i = Math.Max(0, i);
              return skillList[i].name;
            }
            else
            {
              return "SkillName";
            }
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              // With no skills at all, the first row shows the glossary's no-skill wording from
              // the game settings. Any other row past the end breaks out and ends as an empty
              // string.
              if (skills.Count == 0 && index == 0)
              {
                return gameMain.catalog.getGameSettings(true).glossary.noSkill;
              } else if (skills.Count > index)
              {
                return skills[index].name;
              }
            }
            break;
          }
        // Skill Image (with Index)
        case GameContentParser.ContentType.SkillImage:
          // Icon cases return no text on success. They store the skill's icon reference on result,
          // resolve its texture by GUID from the catalog, load it, set clamp wrapping, then leave
          // the switch.
          if (isPreview)
          {
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            int setIndex = content.attrs[0];
            setIndex = Math.Min(setIndex, skillList.Count - 1);
            setIndex = Math.Max(0, setIndex);
            if (skillList.Count > setIndex)
            {
              var n = skillList[setIndex] as NSkill;
              result.SkillIcon = n.Icon;
              // The "as Texture" cast gives null when the GUID resolves to nothing or to another
              // item type. In that case only SkillIcon is set and loading is skipped.
              result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
              if (result.SkillIconImageId != null)
              {
                // The image is loaded before the wrap mode is set, because setWrap works on the
                // texture object returned by getTexture.
                Graphics.LoadImage(result.SkillIconImageId);
                result.SkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
              }
            }
            else
            {
              return "SkillImageX";
            }
          }
          else
          {
            // On this path, without a hero or with a position past the end, result is left as it
            // was before this call and only the check below applies.
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              int setIndex = content.attrs[0];
              if (skills.Count > setIndex)
              {
                var n = skills[setIndex];
                result.SkillIcon = n.Icon;
                result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                if (result.SkillIconImageId != null)
                {
                  Graphics.LoadImage(result.SkillIconImageId);
                  result.SkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                }
              }
            }
            // When result reports no included content after the lookup, its DrawText is set to an
            // empty string.
            if (result.IsContentIncluded() == false)
            {
              result.DrawText = "";
            }
          }
          break;
        // Selected Skill Image
        case GameContentParser.ContentType.SkillSelectImage:
          if (isPreview)
          {
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            if (skillList.Count > 0)
            {
              // Here the clamped value is written back to index itself rather than to a local, so
              // index keeps the clamped value after this call.
              index = Math.Min(index, skillList.Count - 1);
              index = Math.Max(0, index);
              var n = skillList[index] as NSkill;
              result.SkillIcon = n.Icon;                
              result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
              if (result.SkillIconImageId != null)
              {
                Graphics.LoadImage(result.SkillIconImageId);
                result.SkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
              }
            }
            else
            {
              return "SkillImage";
            }
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              // Unlike preview, the cursor position is used as is. A row beyond the hero's list
              // leaves the icon fields untouched.
              if (skills.Count > index)
              {
                var n = skills[index];
                result.SkillIcon = n.Icon;
                result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                if (result.SkillIconImageId != null)
                {
                  Graphics.LoadImage(result.SkillIconImageId);
                  result.SkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                }
              }
            }
            if (result.IsContentIncluded() == false)
            {
              result.DrawText = "";
            }
          }
          break;
        // Skill Description (with Index)
        case GameContentParser.ContentType.SkillDescription:
          if (isPreview)
          {
            // The same clamp as the name case. An empty catalog is the only way to reach the
            // "SkillDesX" placeholder.
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            int setIndex = content.attrs[0];
            setIndex = Math.Min(setIndex, skillList.Count - 1);
            setIndex = Math.Max(0, setIndex);
            if (skillList.Count > setIndex)
            {
          	  return (skillList[setIndex] as NSkill).description;
            }
            else
            {
              return "SkillDesX";
            }			      
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              int setIndex = content.attrs[0];
              if (skills.Count > setIndex)
              {
                // Returns the skill's description field as stored, with no further processing.
                return skills[setIndex].description;
              }
            }
            return "";			      
          }
        // Selected Skill Description
        case GameContentParser.ContentType.SkillSelectDescription:
          if (isPreview)
          {
            // The placeholder is the starting value and is only replaced when the catalog has at
            // least one skill.
            string ret = "SkillDes";
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            if (skillList.Count > 0)
            {
              int i = Math.Min(index, skillList.Count - 1);
              i = Math.Max(0, i);
              ret = (skillList[i] as NSkill).description;
            }
            return ret;			      
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              // An out-of-range row breaks out and ends as an empty string at the bottom of the
              // method.
              if (skills.Count > index)
              {
                return skills[index].description;
              }
            }
          }
          break;
        // Both flavor token kinds share one path. GetDescParams fills the skill position, the
        // flavor position and whether the detail form was requested.
        case GameContentParser.ContentType.SkillDescription_Flavor:
        case GameContentParser.ContentType.SkillDetailDescription_Flavor:
          {
            int skillIndex = 0;
            int flavorIndex = 0;
            bool isDetail = false;
            GetDescParams(GameContentParser.ContentType.SkillDescription_Flavor, out skillIndex, out flavorIndex, out isDetail);

            if (isPreview)
            {
              string ret = null;
              List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
              if (skillList.Count > 0)
              {
                // Util.Clamp gets 0 and Count - 1 as bounds, so the position stays inside the
                // catalog list.
                skillIndex = Mellero.Common.Util.Clamp(skillIndex, 0, skillList.Count - 1);
                ret = (skillList[skillIndex] as NSkill)?.GetFlavorText(flavorIndex);
              }
              // A null flavor text, or an empty catalog, falls back to a placeholder whose form
              // depends on isDetail.
              return ret ?? (isDetail ? "SkillDescXY" : "SkillDescX");
            }
            else
            {
              if (gameContent?.Hero != null)
              {
                List<NSkill> skills = GetFilteredSkills();
                // Both bounds are checked here because skillIndex comes from GetDescParams rather
                // than from attrs.
                if (skillIndex >= 0 && skillIndex < skills.Count)
                {
                  string s = skills[skillIndex]?.GetFlavorText(flavorIndex);
                  if (s != null)
                  {
                    // At runtime the flavor text is passed to CreateMessageEntry rather than
                    // returned, and the token itself renders as an empty string.
                    CreateMessageEntry(s);
                  }
                }
              }
              return "";
            }
          }
        // Skill Consumption SP (with Index)
        case GameContentParser.ContentType.SkillConsumptionSP:
          if (isPreview)
          {
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            int setIndex = content.attrs[0];
            setIndex = Math.Min(setIndex, skillList.Count - 1);
            setIndex = Math.Max(0, setIndex);
            // The SP text takes its argument from attrs[1]. A token with fewer than two attributes
            // yields the placeholder in preview and an empty string at runtime.
            if (content.attrs.Count > 1 && skillList.Count > setIndex)
            {
              return (skillList[setIndex] as NSkill).GetConsumptionSPText(content.attrs[1]);
            }
            else
            {
              return "SkillConsumptionSPXY";
            }
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              int setIndex = content.attrs[0];
              // Requires the second attribute as well as a valid position. For example, attrs =
              // [2] with three skills still returns an empty string.
              if (content.attrs.Count > 1 && skills.Count > setIndex)
              {
                return skills[setIndex].GetConsumptionSPText(content.attrs[1]);
              }
            }
            return "";
          }
        // Selected Skill Consumption SP
        case GameContentParser.ContentType.SkillSelectConSumptionSP:
          if (isPreview)
          {
            string ret = "SkillConSumptionSPX";
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            // The selected form has no position attribute, so the GetConsumptionSPText argument
            // moves to attrs[0], and a token without attributes keeps the placeholder.
            if (content.attrs.Count > 0 && skillList.Count > 0)
            {
              int i = Math.Min(index, skillList.Count - 1);
              i = Math.Max(0, i);
              ret = (skillList[i] as NSkill).GetConsumptionSPText(content.attrs[0]);
            }
            return ret;
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              if (content.attrs.Count > 0 && skills.Count > index)
              {
                return skills[index].GetConsumptionSPText(content.attrs[0]);
              }
            }
          }
          break;
        // Skill Consumption HP (with Index)
        case GameContentParser.ContentType.SkillConsumptionHP:
          if (isPreview)
          {
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            int setIndex = content.attrs[0];
            setIndex = Math.Min(setIndex, skillList.Count - 1);
            setIndex = Math.Max(0, setIndex);
            if (skillList.Count > setIndex)
            {
              // HP and MP costs are rendered with a plain ToString and, unlike the SP text, take
              // no formatting argument.
              return (skillList[setIndex] as NSkill).ConsumptionHitpoint.ToString();
            }
            else
            {
              return "SkillConsumptionHPX";
            }
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              int setIndex = content.attrs[0];
              if (skills.Count > setIndex)
              {
                // Returns the numeric HP cost as text, for example "0" for a skill that costs
                // nothing.
                return skills[setIndex].ConsumptionHitpoint.ToString();
              }
            }
            return "";
          }
        // Selected Skill Consumption HP
        case GameContentParser.ContentType.SkillSelectConSumptionHP:
          if (isPreview)
          {
            string ret = "SkillConSumptionHP";
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            if (skillList.Count > 0)
            {
              int i = Math.Min(index, skillList.Count - 1);
              i = Math.Max(0, i);
              ret = (skillList[i] as NSkill).ConsumptionHitpoint.ToString();
            }
            return ret;
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              if (skills.Count > index)
              {
                return skills[index].ConsumptionHitpoint.ToString();
              }
            }
          }
          break;
        // Skill Consumption MP (with Index)
        case GameContentParser.ContentType.SkillConsumptionMP:
          if (isPreview)
          {
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            int setIndex = content.attrs[0];
            setIndex = Math.Min(setIndex, skillList.Count - 1);
            setIndex = Math.Max(0, setIndex);
            if (skillList.Count > setIndex)
            {
              return (skillList[setIndex] as NSkill).ConsumptionMagicpoint.ToString();
            }
            else
            {
              return "SkillConsumptionMPX";
            }
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              int setIndex = content.attrs[0];
              if (skills.Count > setIndex)
              {
                return skills[setIndex].ConsumptionMagicpoint.ToString();
              }
            }
            return "";
          }
        // Selected Skill Consumption MP
        case GameContentParser.ContentType.SkillSelectConSumptionMP:
          if (isPreview)
          {
            string ret = "SkillConSumptionMP";
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            if (skillList.Count > 0)
            {
              int i = Math.Min(index, skillList.Count - 1);
              i = Math.Max(0, i);
              ret = (skillList[i] as NSkill).ConsumptionMagicpoint.ToString();
            }
            return ret;
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              if (skills.Count > index)
              {
                // Out-of-range rows fall to the break below and end as an empty string.
                return skills[index].ConsumptionMagicpoint.ToString();
              }
            }
            break;
          }
        // Skill Consumption Item Number (with Index)
        case GameContentParser.ContentType.SkillConsumptionItemNumber:
          if (isPreview)
          {
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            int setIndex = content.attrs[0];
            setIndex = Math.Min(setIndex, skillList.Count - 1);
            setIndex = Math.Max(0, setIndex);
            if (skillList.Count > setIndex)
            {
              var n = skillList[setIndex] as NSkill;
              // The amount is shown only when the skill's consumption item resolves in the
              // catalog. A skill with no item, or with one absent from the catalog, yields an
              // empty string rather than its stored amount.
              if (catalog.getItemFromGuid(n.ConsumptionItem) == null)
              {
                return "";
              }
              return n.ConsumptionItemAmount.ToString();
            }
            else
            {
              return "SkillConsumptionItemNumX";
            }
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              int setIndex = content.attrs[0];
              if (skills.Count > setIndex)
              {
                var n = skills[setIndex];
                // The same catalog check as the preview path, so an amount never appears without a
                // resolvable item.
                if (catalog.getItemFromGuid(n.ConsumptionItem) == null)
                {
                  return "";
                }
                return n.ConsumptionItemAmount.ToString();
              }
            }
            return "";
          }
        // Selected Skill Consumption Item Number
        case GameContentParser.ContentType.SkillSelectConSumptionItemNumber:
          if (isPreview)
          {
            string ret = "SkillConSumptionItemNum";
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            if (skillList.Count > 0)
            {
              int i = Math.Min(index, skillList.Count - 1);
              i = Math.Max(0, i);
              var n = skillList[i] as NSkill;
              // Same rule as above in one expression: an unresolved item gives an empty string,
              // not the placeholder.
              ret = catalog.getItemFromGuid(n.ConsumptionItem) != null ? n.ConsumptionItemAmount.ToString() : "";
            }
            return ret;
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              if (skills.Count > index)
              {
                var n = skills[index];
                if (catalog.getItemFromGuid(n.ConsumptionItem) == null)
                {
                  return "";
                }
                return n.ConsumptionItemAmount.ToString();
              }
            }
            break;
          }

        // Skill Consumption Item Name (with Index)
        case GameContentParser.ContentType.SkillConsumptionItemName:
          if (isPreview)
          {
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            int setIndex = content.attrs[0];
            setIndex = Math.Min(setIndex, skillList.Count - 1);
            setIndex = Math.Max(0, setIndex);
            if (skillList.Count > setIndex)
            {
              var n = skillList[setIndex] as NSkill;
              // Null-conditional access turns an unresolved consumption item into an empty name
              // rather than the placeholder, which is used only when the catalog has no skills.
              return catalog.getItemFromGuid(n.ConsumptionItem)?.name ?? "";
            }
            else
            {
              return "SkillConsumptionItemNameX";
            }
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              int setIndex = content.attrs[0];
              if (skills.Count > setIndex)
              {
                var n = skills[setIndex];
                // Returns the resolved item's name field, or an empty string when the GUID does
                // not resolve.
                return catalog.getItemFromGuid(n.ConsumptionItem)?.name ?? "";
              }
            }
            return "";
          }
        // Selected Skill Consumption Item Name
        case GameContentParser.ContentType.SkillSelectConSumptionItemName:
          if (isPreview)
          {
            string ret = "SkillConSumptionItemName";
            List<RomItem> skillList = catalog.getFilteredItemList(typeof(NSkill), true);
            if (skillList.Count > 0)
            {
              int i = Math.Min(index, skillList.Count - 1);
              i = Math.Max(0, i);
              var n = skillList[i] as NSkill;
              ret = catalog.getItemFromGuid(n.ConsumptionItem)?.name ?? "";
            }
            return ret;
          }
          else
          {
            if (gameContent?.Hero != null)
            {
              List<NSkill> skills = GetFilteredSkills();
              if (skills.Count > index)
              {
                var n = skills[index];
                // Same lookup as the indexed case, but using the index member as the position.
                return catalog.getItemFromGuid(n.ConsumptionItem)?.name ?? "";
              }
            }
            break;
          }
      }
      // Reached by every case that breaks and by any token type not handled above.
      return "";
    }

    /// <summary>
    /// Picks the skill list for live output: the layout state's filtered list first, then
    /// gameContent's own filtered list, then the hero's skill list, otherwise a new empty list.
    /// Every caller checks gameContent?.Hero first, so gameContent and Hero are not null here.
    /// </summary>
    List<NSkill> GetFilteredSkills()
    {
      // The "is var" pattern names the chosen list in the condition. A null LayoutState, or a null
      // filtered list on it, falls through to gameContent.FilteredSkills.
      if ((gameContent.LayoutState?.items.FilteredSkills ?? gameContent.FilteredSkills) is var layoutItems && layoutItems != null)
      {
        // A non-empty list whose first entry is null acts as a marker that skills are disabled for
        // this UI. Callers then see an empty list, so every Count check against it fails.
        if (layoutItems.Count > 0 && layoutItems[0] == null)
        {
          return new List<NSkill>(0); // disable UI
        }
        return layoutItems;
      }
      // Reached only when neither filtered list exists. A hero whose skill list is null still
      // yields an empty list.
      return gameContent?.Hero.skills ?? new List<NSkill>(0);
    }
  }
}

/*
 * Decides whether skills, items, casts and battle commands pass a list of tag filters, and copies
 * the entries that pass into result lists. CreateFilteringTagFromText turns "#tag" and "-#tag"
 * tokens into filter properties. Each per-object check then parses that object's own tags into the
 * shared static itemTags list and walks the filters in order. In most checks every filter must
 * hold: a plus filter requires its tag or property, a minus filter forbids it, and the first
 * failing filter returns false. The ActionInfo overload of FilterCommand instead returns true on
 * the first filter that holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.Script;
using static Mellero.Common.Rom.MenuSettings.MenuItem;

namespace Mellero.Engine
{
  public static class ItemFilter
  {
    /// <summary>
    /// Adds no members of its own; it gives the filter lists throughout this class their own
    /// element type over the common base.
    /// </summary>
    public class FilterTagProperty : Common.FilterTagProperty
    {
      public FilterTagProperty(string tag, bool isMinusTag) : base(tag, isMinusTag) { }
    }

    /// <summary>
    /// Null or empty text gives an empty list. Tokens from ParseTag that begin with "-#" become
    /// minus filters with both prefix characters removed, and tokens that begin with "#" become
    /// plus filters without the "#". Any other token is dropped; for example "-#fire" yields tag
    /// "fire" with IsMinusTag true.
    /// </summary>
    public static List<FilterTagProperty> CreateFilteringTagFromText(string filteringTagText)
    {
      var result = new List<FilterTagProperty>();
      if (string.IsNullOrEmpty(filteringTagText))
      {
        return result;
      }

      var filtering = TagDataManager.ParseTag(filteringTagText, false, true);
      foreach (var f in filtering)
      {
        if (f.StartsWith("-#"))
        {
          result.Add(new FilterTagProperty(f.Substring(2), true));
        }
        else if (f.StartsWith("#"))
        {
          result.Add(new FilterTagProperty(f.Substring(1), false));
        }
      }

      return result;
    }

    /// <summary>
    /// Scratch list holding the parsed tags of the object most recently passed to InitializeTags.
    /// Every method that reads it refills it first, so its contents only describe the object of the
    /// current call.
    /// </summary>
    private static List<string> itemTags = new List<string>();
    /// <summary>
    /// The RomItem overload parses the object's tags field; skills, items, casts and battle
    /// commands all come through here.
    /// </summary>
    private static void InitializeTags(RomItem romItem)
    {
      itemTags = TagDataManager.ParseTag(romItem.tags, true, false);
    }

    /// <summary>
    /// Used when the caller has only a raw tag string, as for ActionInfo tags.
    /// </summary>
    private static void InitializeTags(string itemTag)
    {
      itemTags = TagDataManager.ParseTag(itemTag, true, false);
    }

    /// <summary>
    /// A null skill passes. Filter types without a case in the switch below are ignored, so they
    /// never reject a skill.
    /// </summary>
    public static bool FilterSkillWithUserTag(GameMain gameMain, NSkill skill, List<FilterTagProperty> filteringProperties)
    {
      if (skill == null)
      {
        return true;
      }

      InitializeTags(skill);

      foreach (var filter in filteringProperties)
      {
        switch (filter.TagType)
        {
          case Common.FilterTagProperty.TagTypes.User:
            // Rejects when tag presence equals IsMinusTag: a plus filter fails if the tag is
            // absent (false == false), and a minus filter fails if it is present (true == true).
            if (itemTags.Contains(filter.Tag) == filter.IsMinusTag)
            {
              return false;
            }
            break;
          // The same equality test is applied to the skill's field and battle availability flags
          // instead of its tags.
          case Common.FilterTagProperty.TagTypes.AvailableField:
            if (skill.AvailableInField == filter.IsMinusTag)
            {
              return false;
            }
            break;

          case Common.FilterTagProperty.TagTypes.AvailableBattle:
            if (skill.AvailableInBattle == filter.IsMinusTag)
            {
              return false;
            }
            break;

          case Common.FilterTagProperty.TagTypes.Found:
            // Found looks the skill's guId up in the party's FoundSkills, which dereferences
            // gameMain.
            if (gameMain.data.party.FoundSkills.Contains(skill.guId) == filter.IsMinusTag)
            {
              return false;
            }
            break;
        }
      }
      return true;
    }

    /// <summary>
    /// Forwards unchanged to FilterSkillWithUserTag.
    /// </summary>
    internal static bool FilterSkill(GameMain gameMain, NSkill skill, List<FilterTagProperty> filteringProperties)
    {
      return FilterSkillWithUserTag(gameMain, skill, filteringProperties);
    }

    /// <summary>
    /// A null item passes. User and Found filters are checked here, and every other filter type is
    /// left to the item itself.
    /// </summary>
    public static bool FilterItem(GameMain gameMain, NItem item, List<FilterTagProperty> filteringProperties)
    {
      if (item == null)
      {
        return true;
      }

      InitializeTags(item);

      foreach (var filter in filteringProperties)
      {
        switch (filter.TagType)
        {
          case Common.FilterTagProperty.TagTypes.User:
            if (itemTags.Contains(filter.Tag) == filter.IsMinusTag)
            {
              return false;
            }
            break;
          case Common.FilterTagProperty.TagTypes.Found:
            // For items, Found means the party's ItemDict has a key for this guId.
            if (gameMain.data.party.ItemDict.ContainsKey(item.guId) == filter.IsMinusTag)
            {
              return false;
            }
            break;
          default:
            // Unlike the skill and cast checks, unknown filter types are not ignored: a false from
            // IsMatchSystemTags rejects the item.
            if (!item.IsMatchSystemTags(filter))
            {
              return false;
            }
            break;
        }
      }
      return true;
    }
    /// <summary>
    /// Item and Potential both map to CommandItem. Any unlisted command type returns User, which
    /// the command filters treat as having no command tag.
    /// </summary>
    public static Common.FilterTagProperty.TagTypes CommandTypeToTagTypes(BattleCommand.CommandType inCommandType)
    {
      switch (inCommandType)
      {
        case BattleCommand.CommandType.Called: return Common.FilterTagProperty.TagTypes.CommandFolder;
        case BattleCommand.CommandType.Attack: return Common.FilterTagProperty.TagTypes.CommandAttack;
        case BattleCommand.CommandType.Guard: return Common.FilterTagProperty.TagTypes.CommandGuard;
        case BattleCommand.CommandType.Flee: return Common.FilterTagProperty.TagTypes.CommandFlee;
        case BattleCommand.CommandType.Item:
        case BattleCommand.CommandType.Potential: return Common.FilterTagProperty.TagTypes.CommandItem;
        case BattleCommand.CommandType.Magic: return Common.FilterTagProperty.TagTypes.CommandSkill;
        case BattleCommand.CommandType.Equip: return Common.FilterTagProperty.TagTypes.CommandEquip;
        case BattleCommand.CommandType.Customized: return Common.FilterTagProperty.TagTypes.CommandOriginal;
        case BattleCommand.CommandType.Charge: return Common.FilterTagProperty.TagTypes.CommandCharge;
      }
      return Common.FilterTagProperty.TagTypes.User;
    }

    /// <summary>
    /// Both unlocked-attack variants map to CommandAttack and UsedWeaponItem maps to CommandItem.
    /// Unlisted action types fall back to User.
    /// </summary>
    public static Common.FilterTagProperty.TagTypes ActionTypeToTagTypes(ActionType inActionType)
    {
      switch (inActionType)
      {
        case ActionType.CalledCommand: return Common.FilterTagProperty.TagTypes.CommandFolder;
        case ActionType.AttackCommand:
        case ActionType.UnlockedAttackCommand:
        case ActionType.UnlockedAttackCommandReverse: return Common.FilterTagProperty.TagTypes.CommandAttack;
        case ActionType.Item:
        case ActionType.UsedWeaponItem: return Common.FilterTagProperty.TagTypes.CommandItem;
        case ActionType.GuardCommand: return Common.FilterTagProperty.TagTypes.CommandGuard;
        case ActionType.FleeCommand: return Common.FilterTagProperty.TagTypes.CommandFlee;
        case ActionType.OriginalCommand: return Common.FilterTagProperty.TagTypes.CommandOriginal;
      }
      return Common.FilterTagProperty.TagTypes.User;
    }

    /// <summary>
    /// An unmapped command type is rejected outright. Otherwise each filter's type is compared with
    /// the command's: a plus filter of any other type rejects, so plus filters naming two different
    /// types let nothing through, and a minus filter rejects only its own type.
    /// </summary>
    public static bool FilterCommandType(BattleCommand.CommandType inCommandType, List<FilterTagProperty> filteringProperties)
    {
      var tagType = CommandTypeToTagTypes(inCommandType);
      if (tagType == Common.FilterTagProperty.TagTypes.User)
      {
        return false;
      }

      foreach (var filter in filteringProperties)
      {
        if ((filter.TagType == tagType) == filter.IsMinusTag)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// User filters test the command's parsed tags, and every other filter is matched against the
    /// command's mapped type. Unlike FilterCommandType, an unmapped type is not rejected up front;
    /// it maps to User, which no non-User filter equals, so plus filters reject it and minus
    /// filters let it pass.
    /// </summary>
    public static bool FilterCommand(BattleCommand inCommand, List<FilterTagProperty> filteringProperties)
    {
      InitializeTags(inCommand);
      var tagType = CommandTypeToTagTypes(inCommand.type);

      foreach (var filter in filteringProperties)
      {
        if (filter.TagType == Common.FilterTagProperty.TagTypes.User)
        {
          if (itemTags.Contains(filter.Tag) == filter.IsMinusTag)
          {
            return false;
          }
        }
        else
        {
          if ((filter.TagType == tagType) == filter.IsMinusTag)
          {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Uses any-match logic, the reverse of the other overloads: the first filter that holds
    /// returns true, and an empty filter list returns false. Every filter is tested both against
    /// the tags and against the mapped action type.
    /// </summary>
    public static bool FilterCommand(ActionInfo inInfo, List<FilterTagProperty> filteringProperties)
    {
      InitializeTags(inInfo.tags);
      var tagType = ActionTypeToTagTypes(inInfo.type);

      foreach (var filter in filteringProperties)
      {
        // Holds when a plus filter's tag is present or a minus filter's tag is absent.
        if (itemTags.Contains(filter.Tag) != filter.IsMinusTag)
        {
          return true;
        }

        if ((filter.TagType == tagType) != filter.IsMinusTag)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Same type comparison as FilterCommandType, but with the tag type supplied directly and no
    /// rejection of User.
    /// </summary>
    public static bool FilterCommand(Common.FilterTagProperty.TagTypes inTagType, List<FilterTagProperty> filteringProperties)
    {
      foreach (var filter in filteringProperties)
      {
        if ((filter.TagType == inTagType) == filter.IsMinusTag)
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Every filter is treated as a tag-presence test on the string, whatever its TagType.
    /// </summary>
    public static bool FilterCommand(string inTags, List<FilterTagProperty> filteringProperties)
    {
      InitializeTags(inTags);

      foreach (var filter in filteringProperties)
      {
        if (itemTags.Contains(filter.Tag) == filter.IsMinusTag)
        {
          return false;
        }
      }
      return true;
    }

    /// <returns>true: pass filter</returns>
    public static bool FilterRomItemWithUserTag(Common.Rom.RomItem romItem, List<FilterTagProperty> filteringProperties)
    {
      // NSkill is checked before NItem, and anything that is neither fails. A null gameMain is
      // passed on to both checks.
      NSkill skill = romItem as NSkill;
      if (skill != null)
      {
        return FilterSkillWithUserTag(null, skill, filteringProperties);
      }

      NItem item = romItem as NItem;
      if (item != null)
      {
        return FilterItem(null, item, filteringProperties);
      }
      return false;
    }

    /// <summary>
    /// A null stack passes. Otherwise the stack's item is checked, and a null item also passes.
    /// </summary>
    internal static bool FilterItem(GameMain gameMain, Common.GameData.Party.ItemStack itemStack, List<FilterTagProperty> filteringProperties)
    {
      if (itemStack == null)
      {
        return true;
      }

      var item = itemStack.item;
      return FilterItem(gameMain, item, filteringProperties);
    }

    /// <summary>
    /// A null filter list copies every stack. Because the per-item checks return true for null
    /// entries, null stacks are kept as well. The returned list is always new.
    /// </summary>
    public static List<Common.GameData.Party.ItemStack> FilterItems(GameMain gameMain, List<Common.GameData.Party.ItemStack> itemStacks, List<FilterTagProperty> filteringProperties)
    {
      var result = new List<Common.GameData.Party.ItemStack>();
      foreach (var itemStack in itemStacks)
      {
        if (filteringProperties == null)
        {
          result.Add(itemStack);
          continue;
        }

        if (FilterItem(gameMain, itemStack, filteringProperties))
        {
          result.Add(itemStack);
        }
      }
      return result;
    }

    /// <summary>
    /// IEnumerable counterpart; List arguments bind to the List overload above.
    /// </summary>
    public static List<Common.GameData.Party.ItemStack> FilterItems(GameMain gameMain, IEnumerable<Common.GameData.Party.ItemStack> itemStacks, List<FilterTagProperty> filteringProperties)
    {
      var result = new List<Common.GameData.Party.ItemStack>();
      foreach (var itemStack in itemStacks)
      {
        if (filteringProperties == null)
        {
          result.Add(itemStack);
          continue;
        }

        if (FilterItem(gameMain, itemStack, filteringProperties))
        {
          result.Add(itemStack);
        }
      }
      return result;
    }

    /// <summary>
    /// Appends to the caller's inResult without clearing it and returns that same instance, so
    /// repeated calls accumulate results.
    /// </summary>
    public static List<Common.GameData.Party.ItemStack> FilterItems(GameMain gameMain, List<Common.GameData.Party.ItemStack> itemStacks, List<FilterTagProperty> filteringProperties, List<Common.GameData.Party.ItemStack> inResult)
    {
      foreach (var itemStack in itemStacks)
      {
        if (filteringProperties == null)
        {
          inResult.Add(itemStack);
          continue;
        }

        if (FilterItem(gameMain, itemStack, filteringProperties))
        {
          inResult.Add(itemStack);
        }
      }
      return inResult;
    }

    public static List<Common.GameData.Party.ItemStack> FilterItems(GameMain gameMain, IEnumerable<Common.GameData.Party.ItemStack> itemStacks, List<FilterTagProperty> filteringProperties, List<Common.GameData.Party.ItemStack> inResult)
    {
      foreach (var itemStack in itemStacks)
      {
        if (filteringProperties == null)
        {
          inResult.Add(itemStack);
          continue;
        }

        if (FilterItem(gameMain, itemStack, filteringProperties))
        {
          inResult.Add(itemStack);
        }
      }
      return inResult;
    }

    /// <summary>
    /// Same append-and-return pattern for bare NItem lists, using the NItem overload of FilterItem.
    /// </summary>
    public static List<NItem> FilterItems(GameMain gameMain, List<NItem> items, List<FilterTagProperty> filteringProperties, List<NItem> inResult)
    {
      foreach (var item in items)
      {
        if (filteringProperties == null)
        {
          inResult.Add(item);
          continue;
        }

        if (FilterItem(gameMain, item, filteringProperties))
        {
          inResult.Add(item);
        }
      }
      return inResult;
    }

    public static List<NItem> FilterItems(GameMain gameMain, IEnumerable<NItem> items, List<FilterTagProperty> filteringProperties, List<NItem> inResult)
    {
      foreach (var item in items)
      {
        if (filteringProperties == null)
        {
          inResult.Add(item);
          continue;
        }

        if (FilterItem(gameMain, item, filteringProperties))
        {
          inResult.Add(item);
        }
      }
      return inResult;
    }

    /// <summary>
    /// Same append-and-return pattern for skills, checked through FilterSkillWithUserTag.
    /// </summary>
    public static List<NSkill> FilterSkills(GameMain gameMain, List<NSkill> skills, List<FilterTagProperty> filteringProperties, List<NSkill> inResult)
    {
      foreach (var skill in skills)
      {
        if (filteringProperties == null)
        {
          inResult.Add(skill);
          continue;
        }

        if (FilterSkillWithUserTag(gameMain, skill, filteringProperties))
        {
          inResult.Add(skill);
        }
      }
      return inResult;
    }

    public static List<NSkill> FilterSkills(GameMain gameMain, IEnumerable<NSkill> skills, List<FilterTagProperty> filteringProperties, List<NSkill> inResult)
    {
      foreach (var skill in skills)
      {
        if (filteringProperties == null)
        {
          inResult.Add(skill);
          continue;
        }

        if (FilterSkillWithUserTag(gameMain, skill, filteringProperties))
        {
          inResult.Add(skill);
        }
      }
      return inResult;
    }

    /// <summary>
    /// A null cast passes. User and Found filters work as they do for skills, each cast-type filter
    /// compares casttype with one value, and other filter types are ignored.
    /// </summary>
    internal static bool FilterCastWithUserTag(GameMain gameMain, Cast cast, List<FilterTagProperty> filteringProperties)
    {
      if (cast == null)
      {
        return true;
      }

      InitializeTags(cast);

      foreach (var filter in filteringProperties)
      {
        switch (filter.TagType)
        {
          case Common.FilterTagProperty.TagTypes.User:
            if (itemTags.Contains(filter.Tag) == filter.IsMinusTag)
            {
              return false;
            }
            break;
          case Common.FilterTagProperty.TagTypes.CastTypeBuff:
            // For example, a plus CastTypeBuff filter rejects a heal cast (false == false), and a
            // minus one rejects a buff cast (true == true).
            if ((cast.casttype == CastType.buff) == filter.IsMinusTag)
            {
              return false;
            }
            break;
          case Common.FilterTagProperty.TagTypes.CastTypeDebuff:
            if ((cast.casttype == CastType.debuff) == filter.IsMinusTag)
            {
              return false;
            }
            break;
          case Common.FilterTagProperty.TagTypes.CastTypeHeal:
            if ((cast.casttype == CastType.heal) == filter.IsMinusTag)
            {
              return false;
            }
            break;
          case Common.FilterTagProperty.TagTypes.CastTypeRemove:
            if ((cast.casttype == CastType.remove) == filter.IsMinusTag)
            {
              return false;
            }
            break;
          case Common.FilterTagProperty.TagTypes.Found:
            // Found looks the guId up in the party's FoundCasts, which dereferences gameMain.
            if (gameMain.data.party.FoundCasts.Contains(cast.guId) == filter.IsMinusTag)
            {
              return false;
            }
            break;
        }
      }
      return true;
    }

    /// <summary>
    /// Forwards unchanged to FilterCastWithUserTag.
    /// </summary>
    internal static bool FilterCast(GameMain gameMain, Cast cast, List<FilterTagProperty> filteringProperties)
    {
      return FilterCastWithUserTag(gameMain, cast, filteringProperties);
    }

    /// <summary>
    /// Appends passing casts to inResult and returns it; a null filter list copies every cast.
    /// </summary>
    public static List<Cast> FilterCasts(GameMain gameMain, List<Cast> casts, List<FilterTagProperty> filteringProperties, List<Cast> inResult)
    {
      foreach (var cast in casts)
      {
        if (filteringProperties == null)
        {
          inResult.Add(cast);
          continue;
        }

        if (FilterCast(gameMain, cast, filteringProperties))
        {
          inResult.Add(cast);
        }
      }
      return inResult;
    }

    /// <summary>
    /// Despite its name, this is the IEnumerable counterpart of FilterCasts. It calls
    /// FilterCastWithUserTag directly, which FilterCast only forwards to, so results match.
    /// </summary>
    public static List<Cast> FilterSkills(GameMain gameMain, IEnumerable<Cast> casts, List<FilterTagProperty> filteringProperties, List<Cast> inResult)
    {
      foreach (var cast in casts)
      {
        if (filteringProperties == null)
        {
          inResult.Add(cast);
          continue;
        }

        if (FilterCastWithUserTag(gameMain, cast, filteringProperties))
        {
          inResult.Add(cast);
        }
      }
      return inResult;
    }
  }
}

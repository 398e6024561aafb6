/*
 * Resolves each battle content tag to the text it should show, or fills the shared result with an
 * image, choosing the branch by content.type. In preview mode it draws sample data from the
 * catalog's filtered item lists of casts, conditions, jobs, attributes and skills, clamping index
 * into range and returning a fixed placeholder name when a list is empty. Outside preview it reads
 * the live gameContent: the hero, the current skill, the learned and forgotten skills, level-up
 * data and learned skill names. Image cases write into result and return an empty string, and
 * several of them clear result.DrawText when result reports no content. The shared fields content,
 * index, result, owner, catalog and gameContent are read throughout, and some cases write a
 * clamped value back into index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;
using static Mellero.Engine.BattleEnum;
using static Mellero.Engine.SpecialTextRenderer;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Content getter for battle tags; all of its behaviour is in the GetContent override, and the
    /// constructor only forwards its arguments.
    /// </summary>
    internal class BattleContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Hands every argument unchanged to the AbstractContentGetter constructor; isPreview and
        /// isThumbnail pass through there, and isPreview is read on nearly every path below.
        /// </summary>
        internal BattleContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail) : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// Returns the text for content.type, or an empty string when the work is done through
        /// result (images, icons) or nothing applies. needChangeSize and forceEmptyText are never
        /// assigned in this override. refStatusUpDown is set to up only by the level-up AFTER and
        /// UPDATESTATUS preview cases, and may be set by GetPreviewChangeParamText in the
        /// status-change preview cases.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
        {
            // Every case either returns directly or breaks, and a break drops to the final return
            // of an empty string, so a case that only fills result still yields "".
            switch (content.type)
            {
                case GameContentParser.ContentType.BATTLE_COMMAND:
                    // The current command name has only a preview placeholder here; outside
                    // preview the break leads to an empty string.
                    if (isPreview) { return "CurCommandName"; }
                    break;
                case GameContentParser.ContentType.BATTLE_ENEMY_NAME:
                    // The enemy name also has only a preview placeholder, so in live play this
                    // case yields an empty string.
                    if (isPreview) { return "EnemyName"; }
                    break;
                case GameContentParser.ContentType.BATTLE_ENEMY_IMAGE:
                    if (isPreview)
                    {
                        // Casts stand in for the enemy in preview. The Min/Max pair that follows
                        // clamps index into the list: index 5 with 3 casts becomes 2, and a
                        // negative index becomes 0. The result is written back into index.
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        // With an empty list Min gives -1 and Max then gives 0, so the Count >
                        // index test below fails and the placeholder is returned; this is why that
                        // test follows the clamp.
                        index = Math.Min(index, items.Count - 1);
                        index = Math.Max(0, index);
                        if (items.Count > index)
                        {
                            // The thumbnail setter fills result with the cast's image. The case
                            // then breaks and returns an empty string, so the image, not text, is
                            // what gets drawn.
                            owner.SetPartyImageThumbnail(result, items[index] as Cast);
                        }
                        else
                        {
                            return "EnemyImage";
                        }
                        // If the setter left nothing drawable in result, DrawText is blanked so no
                        // stray tag text appears in the image's place.
                        if (!result.IsContentIncluded()) { result.DrawText = ""; }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_ENEMY_ICON:
                    if (isPreview)
                    {
                        // Same clamp-and-pick of a preview cast as the image case, but for the
                        // icon.
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        index = Math.Min(index, items.Count - 1);
                        index = Math.Max(0, index);
                        if (items.Count > index)
                        {
                            // The icon setter reports failure through its return value; a cast
                            // without a usable icon falls back to the placeholder text instead of
                            // an empty slot.
                            if (!owner.SetPartyIconThumbnail(result, items[index] as Cast))
                            {
                                return "EnemyImageIcon";
                            }
                        }
                        else
                        {
                            return "EnemyImageIcon";
                        }
                        if (!result.IsContentIncluded()) { result.DrawText = ""; }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_ENEMY_GRAPHIC:
                    if (isPreview)
                    {
                        // Same clamping pattern, applied to the full enemy graphic thumbnail.
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        index = Math.Min(index, items.Count - 1);
                        index = Math.Max(0, index);
                        if (items.Count > index)
                        {
                            // Unlike the icon case, the return value of this setter is not
                            // checked; a missing graphic is caught only by the IsContentIncluded
                            // test below.
                            owner.SetPartyThumbnail(result, items[index] as Cast);
                        }
                        else
                        {
                            return "EnemyGraphic";
                        }
                        if (!result.IsContentIncluded()) { result.DrawText = ""; }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_ENEMY_CONDITION_X:
                    if (isPreview)
                    {
                        // Here attrs[0] picks the condition, not index, and it is not clamped. It
                        // must be below Count: attrs[0] = 2 with 3 conditions gives the third
                        // condition's name, while attrs[0] = 3 gives the placeholder.
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Condition), true);
                        if (items.Count > 0 && items.Count > content.attrs[0])
                        {
                            return items[content.attrs[0]].name;
                        }
                        else
                        {
                            return "EnemyConX";
                        }
                    }
                    break;

                case GameContentParser.ContentType.BATTLE_ENEMY_CONDITION:
                    if (isPreview)
                    {
                        // Without an index attribute, the preview shows the first condition, or
                        // the placeholder when no conditions exist.
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Condition), true);
                        if (items.Count <= 0)
                        {
                            return "EnemyCon";
                        }
                        else
                        {
                            return items[0].name;
                        }
                    }
                    break;

                case GameContentParser.ContentType.BATTLE_ENEMY_CONDITION_ICON_X:
                    if (isPreview)
                    {
                        // Same attrs[0] selection as the condition name case, but the condition's
                        // icon is put into result and the case returns an empty string.
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Condition), true);
                        if (items.Count > 0 && items.Count > content.attrs[0])
                        {
                            owner.SetConditionIconThumbnail(result, items[content.attrs[0]] as Condition);
                        }
                        else
                        {
                            return "EnemyConIconX";
                        }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_ENEMY_CONDITION_ICON:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Condition), true);
                        // Shows the first condition's icon; there is no attribute to choose among
                        // conditions.
                        if (items.Count > 0)
                        {
                            owner.SetConditionIconThumbnail(result, items[0] as Condition);
                        }
                        else
                        {
                            return "EnemyConIcon";
                        }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_ENEMY_CLASS_ICON:
                case GameContentParser.ContentType.BATTLE_ENEMY_SUBCLASS_ICON:
                    {
                        // Class and subclass share this branch. isSubClass only decides which
                        // placeholder name is returned; both read the same job list.
                        bool isSubClass = content.type == GameContentParser.ContentType.BATTLE_ENEMY_SUBCLASS_ICON;
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(Job), true);
                            if (items.Count > 0)
                            {
                                // The clamp goes into a local idx, so index keeps its value,
                                // unlike the enemy image and graphic cases.
                                int idx = Math.Max(0, Math.Min(index, items.Count - 1));
                                owner.SetJobIcon(result, items[idx] as Job);
                            }
                            else
                            {
                                return isSubClass ? "EnemySubClassIcon" : "EnemyClassIcon";
                            }
                        }
                        break;
                    }
                case GameContentParser.ContentType.BATTLE_ENEMY_CLASS_LEVEL:
                case GameContentParser.ContentType.BATTLE_ENEMY_SUBCLASS_LEVEL:
                    {
                        // isSubClass again only chooses the placeholder text.
                        bool isSubClass = content.type == GameContentParser.ContentType.BATTLE_ENEMY_SUBCLASS_LEVEL;
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(Job), true);
                            if (items.Count > 0)
                            {
                                // This case writes the clamped value back into index, as the cast
                                // image cases do. Example: index 9 with 4 jobs becomes 3.
                                index = Math.Max(0, Math.Min(index, items.Count - 1));
                                // The job's level becomes the text; the cast to Job assumes the
                                // Job-filtered list holds only Job items.
                                return ((Mellero.Common.Rom.Job)items[index]).level.ToString();
                            }
                            else
                            {
                                return isSubClass ? "EnemySubClassLevel" : "EnemyClassLevel";
                            }
                        }
                        break;
                    }
                case GameContentParser.ContentType.BATTLE_ENEMY_CLASS:
                case GameContentParser.ContentType.BATTLE_ENEMY_SUBCLASS:
                    {
                        // Class and subclass name previews differ only in their placeholder text.
                        bool isSubClass = content.type == GameContentParser.ContentType.BATTLE_ENEMY_SUBCLASS;
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(Job), true);
                            if (items.Count > 0)
                            {
                                // Clamped into a local idx; index itself is left unchanged.
                                int idx = Math.Max(0, Math.Min(index, items.Count - 1));
                                return items[idx].name;
                            }
                            else
                            {
                                return isSubClass ? "EnemySubClass" : "EnemyClass";
                            }
                        }
                        break;
                    }


                case GameContentParser.ContentType.BATTLE_ENEMY_ATTR_ICON:
                    if (isPreview)
                    {
                        // The attribute icon preview always uses the first attribute in the list.
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);
                        if (items.Count > 0)
                        {
                            owner.SetAttributeIconThumbnail(result, items[0] as Mellero.Common.Rom.Attribute);
                        }
                        else
                        {
                            return "EnemyAttrIcon";
                        }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_ENEMY_RES_ICON_X:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);
                        // attrs[0] chooses the resistance attribute without clamping, so it must
                        // be below Count to get an icon; otherwise the placeholder is returned.
                        if (items.Count > 0 && items.Count > content.attrs[0])
                        {
                            owner.SetAttributeIconThumbnail(result, items[content.attrs[0]] as Mellero.Common.Rom.Attribute);
                        }
                        else
                        {
                            return "EnemyResIconX";
                        }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_ENEMY_ATTR_LEVEL:
                    if (isPreview)
                    {
                        // The attribute level preview is a fixed "0"; outside preview the break
                        // gives an empty string.
                        return "0";
                    }
                    break;

                case GameContentParser.ContentType.BATTLE_ENEMY_PARAMS_XY:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        // In this two-argument form, attrs[0] chooses the cast instead of index,
                        // and options[1] names the extra parameter to read.
                        int idx = content.attrs[0];   // _x
                        // Clamped like index elsewhere. Example: attrs[0] = 7 with 4 casts gives
                        // idx 3; with no casts it ends at 0 and fails the Count test below.
                        idx = Math.Min(idx, items.Count - 1);
                        idx = Math.Max(0, idx);
                        // Both a cast and a second option entry are needed. If options holds fewer
                        // than two entries, the placeholder is shown even when casts exist.
                        if (items.Count > idx && content.options.Count > 1)
                        {
                            Cast cast = items[idx] as Cast;
                            return owner.GetCastExtraParameter(cast, content.options[1]); // _y
                        }
                        else
                        {
                            return "EnemyExtraParamXY";
                        }
                    }
                    break;

                case GameContentParser.ContentType.BATTLE_ENEMY_PARAMS:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        // The one-argument form picks the cast by the clamped index, written back
                        // to index, and reads the parameter named by content.option.
                        index = Math.Min(index, items.Count - 1);
                        index = Math.Max(0, index);
                        if (items.Count > index)
                        {
                            Cast cast = items[index] as Cast;
                            return owner.GetCastExtraParameter(cast, content.option);
                        }
                        else
                        {
                            return "EnemyExtraParamX";
                        }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_LEVELUP_NAME:
                    if (isPreview)
                    {
                        // Preview shows the first cast as the character who levelled up.
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        if (items.Count > 0)
                        {
                            return (items[0] as Cast).Name;
                        }
                        else
                        {
                            return "LevelUpName";
                        }
                    }
                    else
                    {
                        // Live level-up data is indexed by index. An out-of-range index yields
                        // null rather than throwing, and a missing player gives an empty string.
                        CharacterLevelUpData data = (gameContent.CharacterLevelUpData.Count > index) ? gameContent.CharacterLevelUpData[index] : null;
                        if (data?.player != null)
                        {
                            return data.player.Name;
                        }
                        return "";
                    }
                case GameContentParser.ContentType.BATTLE_LEVELUP_BEFORE:
                    if (isPreview)
                    {
                        // Preview status comes from owner.GetCastStatus for cast slot 0, with
                        // attrs[0] and growthFactor passed through; a null or empty answer falls
                        // back to the placeholder.
                        string status = owner.GetCastStatus(0, content.attrs[0], content.growthFactor);
                        if (String.IsNullOrEmpty(status))
                        {
                            return "LevelUpBeforeStatusX";
                        }
                        return status;
                    }
                    // The before/after and update status tags have no live path in this method and
                    // always give an empty string outside preview.
                    return "";
                case GameContentParser.ContentType.BATTLE_LEVELUP_AFTER:
                    if (isPreview)
                    {
                        string status = owner.GetCastStatus(0, content.attrs[0], content.growthFactor);
                        if (String.IsNullOrEmpty(status))
                        {
                            return "LevelUpAfterStatusX";
                        }
                        // Only the after value is flagged as up, so the preview can style it as a
                        // raised stat; the before value leaves refStatusUpDown alone.
                        refStatusUpDown = GameContentParser.StatusUpDown.up;
                        return status;
                    }
                    return "";
                case GameContentParser.ContentType.BATTLE_LEVELUP_STATUS:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        if (items.Count > 0)
                        {
                            // GetPreviewChangeParamText builds the change text for the first cast
                            // and stat attrs[0], and may set refStatusUpDown through the ref. A
                            // null answer falls through to the placeholder.
                            string retStr = GetPreviewChangeParamText(items[0] as Cast, content.attrs[0], ref refStatusUpDown);
                            if (retStr != null) { return retStr; }
                        }
                        return "LevelUpStatusX";
                    }
                    return "";
                case GameContentParser.ContentType.BATTLE_LEVELUP_DIFFSTATUS:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        if (items.Count > 0)
                        {
                            // Same change text as the status case; only the placeholder name
                            // differs.
                            string retStr = GetPreviewChangeParamText(items[0] as Cast, content.attrs[0], ref refStatusUpDown);
                            if (retStr != null) { return retStr; }
                        }
                        return "LevelUpDiffStatusX";
                    }
                    return "";

                case GameContentParser.ContentType.BATTLE_LEVELUP_UPDATESTATUS:
                    if (isPreview)
                    {
                        // Same lookup as the before and after cases. A non-empty status is flagged
                        // as up, as in the after case.
                        string status = owner.GetCastStatus(0, content.attrs[0], content.growthFactor);
                        if (String.IsNullOrEmpty(status))
                        {
                            return "LevelUpUpdateStatusX";
                        }
                        refStatusUpDown = GameContentParser.StatusUpDown.up;
                        return status;
                    }
                    return "";
                case GameContentParser.ContentType.BATTLE_LEVELUP_UPDATEDIFFSTATUS:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        if (items.Count > 0)
                        {
                            // Shares the change-text builder with the other diff-status previews;
                            // only the placeholder differs.
                            string retStr = GetPreviewChangeParamText(items[0] as Cast, content.attrs[0], ref refStatusUpDown);
                            if (retStr != null) { return retStr; }
                        }
                        return "LevelUpUpdateDiffStatusX";
                    }
                    return "";
                case GameContentParser.ContentType.BATTLE_LEVELUP_UPDATEDIFFSTATUS2:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        if (items.Count > 0)
                        {
                            // The second update-diff variant behaves the same as the first in
                            // preview, apart from its placeholder.
                            string retStr = GetPreviewChangeParamText(items[0] as Cast, content.attrs[0], ref refStatusUpDown);
                            if (retStr != null) { return retStr; }
                        }
                        return "LevelUpUpdateDiffStatus2X";
                    }
                    return "";

                case GameContentParser.ContentType.BATTLE_CHARACTER_NAME:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(Cast), true);
                        if (items.Count > 0)
                        {
                            // Clamped into a local idx, so an out-of-range index still names some
                            // cast.
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);
                            return items[idx].Name;
                        }
                        return "CharacterName";
                    }
                    else
                    {
                        // Outside preview the name is fetched through the party by the hero's rom
                        // guId rather than read from the rom entry directly.
                        Hero player = gameContent?.Hero;
                        if (player != null)
                        {
                            return gameMain.data.party.getHeroName(player.rom.guId);
                        }
                        return "";
                    }

                case GameContentParser.ContentType.BATTLE_LEARN_SKILL_NAMES:
                    {
                        // This tag has no preview branch and always reads gameContent.
                        // LearnSkillNames is keyed by index, and attrs[0] picks one name from that
                        // entry's list.
                        var attr = content.attrs[0];
                        if (gameContent.LearnSkillNames.ContainsKey(index))
                        {
                            List<string> list = gameContent.LearnSkillNames[index];
                            if (list.Count > attr)
                            {
                                // ElementType is set to LearnSkill only when a name is found, so
                                // the renderer can treat it as a learned-skill element; a missing
                                // key or short list breaks to an empty string.
                                result.ElementType = SpecialTexts.LearnSkill;
                                return list[attr];
                            }
                        }
                        break;
                    }
                case GameContentParser.ContentType.BATTLE_LEARN_SKILL_NAME:
                    {
                        // The singular form shows the first learned skill name for index, with the
                        // same key and length checks as above.
                        if (gameContent.LearnSkillNames.ContainsKey(index))
                        {
                            List<string> list = gameContent.LearnSkillNames[index];
                            if (list.Count > 0)
                            {
                                result.ElementType = SpecialTexts.LearnSkill;
                                return list[0];
                            }
                        }
                        break;
                    }
                case GameContentParser.ContentType.BATTLE_SKILL_NAME:
                    if (isPreview)
                    {
                        // Preview names a sample skill chosen by the clamped index, kept in a
                        // local idx.
                        List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                        if (items.Count > 0)
                        {
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);
                            return items[idx].name;
                        }
                        return "SkillName";
                    }
                    else
                    {
                        // Live mode shows the skill held in gameContent.Skill; the
                        // null-conditional also covers a missing gameContent.
                        NSkill skill = gameContent?.Skill;
                        if (skill != null)
                        {
                            return skill.name;
                        }
                        return "";
                    }
                case GameContentParser.ContentType.BATTLE_SKILL_IMAGE:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                        if (items.Count > 0)
                        {
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);
                            // The icon reference is copied into result, and its texture is looked
                            // up by guid. A guid that finds no Texture leaves SkillIconImageId
                            // null and skips loading.
                            NSkill skill = items[idx] as NSkill;
                            result.SkillIcon = skill.Icon;
                            result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                            if (result.SkillIconImageId != null)
                            {
                                // The texture is loaded before its wrap mode is set; getTexture is
                                // called only after LoadImage.
                                Graphics.LoadImage(result.SkillIconImageId);

                                // Wrap is set to CLAMP on the texture after loading.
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
                        NSkill skill = gameContent?.Skill;
                        if (skill != null)
                        {
                            // The live branch loads the icon the same way, from gameContent.Skill.
                            result.SkillIcon = skill.Icon;
                            result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                            if (result.SkillIconImageId != null)
                            {
                                Graphics.LoadImage(result.SkillIconImageId);

                                result.SkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                            }
                        }
                        // Only this live branch blanks DrawText when result has no content; the
                        // preview branch above leaves DrawText as it is.
                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_SKILL_DES:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                        if (items.Count > 0)
                        {
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);

                            NSkill skill = items[idx] as NSkill;
                            // Preview description comes from the sample skill picked by the
                            // clamped index.
                            return skill.description;
                        }
                        return "SkillDes";
                    }
                    else
                    {
                        NSkill skill = gameContent?.Skill;
                        if (skill != null)
                        {
                            // The live description is the current skill's; with no skill the text
                            // is empty.
                            return skill.description;
                        }
                        return "";
                    }
                case GameContentParser.ContentType.BATTLE_SKILL_CONSUMPTION_SP:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                        // The SP text needs attrs[0], which is passed to GetConsumptionSPText.
                        // Without attributes the placeholder is shown even when skills exist.
                        if (content.attrs.Count > 0 && items.Count > 0)
                        {
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);

                            NSkill skill = items[idx] as NSkill;
                            return skill.GetConsumptionSPText(content.attrs[0]);
                        }
                        return "SkillConsumptionSP";
                    }
                    else
                    {
                        // Live mode needs both an attribute and a current skill; if either is
                        // missing, an empty string is returned.
                        if (content.attrs.Count > 0)
                        {
                            var skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                return skill.GetConsumptionSPText(content.attrs[0]);
                            }
                        }
                        return "";
                    }
                case GameContentParser.ContentType.BATTLE_SKILL_CONSUMPTION_HP:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Min(index, items.Count - 1);
                                idx = Math.Max(0, idx);
                                // The HP cost is printed as a plain integer, so 0 shows as "0"
                                // rather than as an empty string.
                                int val = (items[idx] as NSkill).ConsumptionHitpoint;
                                return val.ToString();
                            }
                            return "SkillConsumptionHP";
                        }
                        else
                        {
                            var skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                // Live HP cost of the current skill, formatted the same way.
                                int val = skill.ConsumptionHitpoint;
                                return val.ToString();
                            }
                            return "";
                        }
                    }
                case GameContentParser.ContentType.BATTLE_SKILL_CONSUMPTION_MP:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Min(index, items.Count - 1);
                                idx = Math.Max(0, idx);
                                // MP cost follows the same pattern as HP, reading
                                // ConsumptionMagicpoint.
                                int val = (items[idx] as NSkill).ConsumptionMagicpoint;
                                return val.ToString();
                            }
                            return "SkillConsumptionMP";
                        }
                        else
                        {
                            var skill = gameContent?.Skill;
                            if (skill != null)
                            {
                                // Live MP cost of the current skill.
                                int val = skill.ConsumptionMagicpoint;
                                return val.ToString();
                            }
                            return "";
                        }
                    }
                case GameContentParser.ContentType.BATTLE_SKILL_CONSUMPTION_ITEM:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Min(index, items.Count - 1);
                                idx = Math.Max(0, idx);
                                NSkill skill = items[idx] as NSkill;
                                // The consumed item is resolved by guid. If none is found, even
                                // the preview returns an empty string instead of the placeholder;
                                // otherwise the text is name, " x", amount, for example "Potion
                                // x3".
                                RomItem item = catalog.getItemFromGuid(skill.ConsumptionItem);
                                if (item == null) { return ""; }
                                return item.name + " x" + skill.ConsumptionItemAmount;
                            }
                            return "SkillConsumptionItem";
                        }
                        else
                        {
                            var skill = gameContent?.Skill;
                            // The live branch resolves the item and formats it the same way, with
                            // an empty string for no skill or no item.
                            if (skill == null) { return ""; }
                            RomItem item = catalog.getItemFromGuid(skill.ConsumptionItem);
                            if (item == null) { return ""; }
                            return item.name + " x" + skill.ConsumptionItemAmount;
                        }
                    }
                case GameContentParser.ContentType.BATTLE_FORGET_SKILL_NAME:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                        if (items.Count > 0)
                        {
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);
                            // The preview for a forgotten skill name uses the same clamped sample
                            // skill as the skill name case.
                            return items[idx].name;
                        }
                        return "SkillName";
                    }
                    else
                    {
                        // Live mode reads gameContent.LearnSkill for the forget-skill tags, not
                        // gameContent.Skill.
                        NSkill skill = gameContent?.LearnSkill;
                        if (skill != null)
                        {
                            return skill.name;
                        }
                        return "";
                    }
                case GameContentParser.ContentType.BATTLE_FORGET_SKILL_IMAGE:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                        if (items.Count > 0)
                        {
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);
                            // Same icon loading as the skill image case: copy the icon, look up
                            // its texture by guid, load it, then clamp its wrap.
                            NSkill skill = items[idx] as NSkill;
                            result.SkillIcon = skill.Icon;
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
                        NSkill skill = gameContent?.LearnSkill;
                        if (skill != null)
                        {
                            // Live icon for gameContent.LearnSkill, loaded in the same order as
                            // above.
                            result.SkillIcon = skill.Icon;
                            result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                            if (result.SkillIconImageId != null)
                            {
                                Graphics.LoadImage(result.SkillIconImageId);

                                result.SkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                            }
                        }
                        // As in the skill image case, only the live branch blanks DrawText when
                        // nothing was put into result.
                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
                case GameContentParser.ContentType.BATTLE_FORGET_SKILL_DES:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                        if (items.Count > 0)
                        {
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);

                            NSkill skill = items[idx] as NSkill;
                            // Preview description of the clamped sample skill.
                            return skill.description;
                        }
                        return "SkillDes";
                    }
                    else
                    {
                        NSkill skill = gameContent?.LearnSkill;
                        if (skill != null)
                        {
                            // Live description of gameContent.LearnSkill.
                            return skill.description;
                        }
                        return "";
                    }
                case GameContentParser.ContentType.BATTLE_FORGET_SKILL_CONSUMPTION_SP:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                        // As with the skill SP tag, both an attribute and at least one skill are
                        // needed for preview text.
                        if (content.attrs.Count > 0 && items.Count > 0)
                        {
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);

                            NSkill skill = items[idx] as NSkill;
                            return skill.GetConsumptionSPText(content.attrs[0]);
                        }
                        return "SkillConsumptionSP";
                    }
                    else
                    {
                        if (content.attrs.Count > 0)
                        {
                            // Live SP text for gameContent.LearnSkill, using attrs[0] as the
                            // argument.
                            var skill = gameContent?.LearnSkill;
                            if (skill != null)
                            {
                                return skill.GetConsumptionSPText(content.attrs[0]);
                            }
                        }
                        return "";
                    }
                case GameContentParser.ContentType.BATTLE_FORGET_SKILL_CONSUMPTION_HP:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Min(index, items.Count - 1);
                                idx = Math.Max(0, idx);
                                // HP cost of the clamped sample skill, printed as an integer.
                                int val = (items[idx] as NSkill).ConsumptionHitpoint;
                                return val.ToString();
                            }
                            return "SkillConsumptionHP";
                        }
                        else
                        {
                            var skill = gameContent?.LearnSkill;
                            if (skill != null)
                            {
                                // Live HP cost of gameContent.LearnSkill.
                                int val = skill.ConsumptionHitpoint;
                                return val.ToString();
                            }
                            return "";
                        }
                    }
                case GameContentParser.ContentType.BATTLE_FORGET_SKILL_CONSUMPTION_MP:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Min(index, items.Count - 1);
                                idx = Math.Max(0, idx);
                                // MP cost of the clamped sample skill.
                                int val = (items[idx] as NSkill).ConsumptionMagicpoint;
                                return val.ToString();
                            }
                            return "SkillConsumptionMP";
                        }
                        else
                        {
                            var skill = gameContent?.LearnSkill;
                            if (skill != null)
                            {
                                // Live MP cost of gameContent.LearnSkill.
                                int val = skill.ConsumptionMagicpoint;
                                return val.ToString();
                            }
                            return "";
                        }
                    }
                case GameContentParser.ContentType.BATTLE_FORGET_SKILLS:
                    {
                        if (isPreview)
                        {
                            List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                            if (items.Count > 0)
                            {
                                int idx = Math.Min(index, items.Count - 1);
                                idx = Math.Max(0, idx);

                                // This plural form uses the skill's Name property, where the
                                // single forget-skill case uses name.
                                return (items[idx] as NSkill).Name;
                            }
                            return "SkillName";
                        }
                        else
                        {
                            // Live mode indexes ForgetSkills directly by index without clamping;
                            // an index at or past Count gives an empty string.
                            var list = gameContent.ForgetSkills;
                            if (list.Count > index)
                            {
                                return list[index].Name;
                            }
                            return "";
                        }
                    }
                case GameContentParser.ContentType.BATTLE_FORGET_SKILL_IMAGES:
                    if (isPreview)
                    {
                        List<RomItem> items = catalog.getFilteredItemList(typeof(NSkill), true);
                        if (items.Count > 0)
                        {
                            int idx = Math.Min(index, items.Count - 1);
                            idx = Math.Max(0, idx);
                            // Preview icon for the list form; it loads the same way as the other
                            // skill image cases.
                            NSkill skill = items[idx] as NSkill;
                            result.SkillIcon = skill.Icon;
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
                        // Live icon comes from the ForgetSkills entry at index, guarded only by
                        // the Count check.
                        var list = gameContent.ForgetSkills;
                        if (list.Count > index)
                        {
                            NSkill skill = list[index];
                            result.SkillIcon = skill.Icon;
                            result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                            if (result.SkillIconImageId != null)
                            {
                                Graphics.LoadImage(result.SkillIconImageId);

                                result.SkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                            }
                        }
                        // DrawText is blanked when no icon ended up in result, including when
                        // index is past the end of the list.
                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;
            }
            // Reached by content types not handled above and by every case that breaks, so those
            // yield an empty string and rely on result for anything drawn.
            return "";
        }
    }
}

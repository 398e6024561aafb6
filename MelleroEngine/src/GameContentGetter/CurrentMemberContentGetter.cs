/*
 * Turns one party-member text tag into a display string or into graphics placed on the shared
 * result object, reading either the active hero or, when the tag's first argument is 1, the
 * reserve member. GetContent switches on content.type, and each case has a preview branch and a
 * live branch. Preview branches take values from the first suitable catalog entry (cast,
 * condition, job or attribute) and return a fixed placeholder label when the catalog has none.
 * Live branches read the Hero or Reserve on gameContent and call owner helpers to fill result with
 * icons and images. A live case that finds nothing ends in an empty string.
 */
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;
using static Mellero.Engine.AbstractRenderObject;

namespace Mellero.Engine.GameContentGetter
{
    class CurrentMemberContentGetter : AbstractContentGetter
    {
        // Tag arguments: [reserve flag (1 = reserve member), list index, flavor text or SP index].
        const int attrReserveIndex = 0;
        /// <summary>
        /// Slot 1 is one argument read under two names: a list index for most tags, and the skill
        /// index for the skill-description tag.
        /// </summary>
        const int attrIndexIndex = 1;
        const int attrSkillIndex = 1;
        /// <summary>
        /// Slot 2 is likewise shared: the skill-description tag reads it as a flavor-text index,
        /// and the SP cost tag reads it as the argument for its SP text.
        /// </summary>
        const int attrFlavorIndex = 2;
        const int attrSPIndex = 2;

        /// <summary>
        /// Only the preview reserve-name branch writes this field, storing the first catalog cast's
        /// name just before returning it.
        /// </summary>
        string persistentContent;

        /// <summary>
        /// All state goes to the base getter. The isPreview flag chosen here decides, in every case
        /// below, whether values come from the catalog or from live game state.
        /// </summary>
        internal CurrentMemberContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryCasts, bool isPreview, bool isThumbnail) : base(gameMain, catalog, dictionaryCasts, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// Graphic cases fill result and produce an empty string, either by returning it directly
        /// or by breaking to the final return. Text cases return the string itself. Preview
        /// branches read only the catalog and owner. Live branches start from gameContent and use
        /// the catalog only for guid lookups and glossary words.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
        {
            switch (content.type) {
            case ContentType.CurReserveName:
                if(isPreview) {
                    // In preview the reserve name is the first catalog cast's name, so the editor
                    // shows a realistic name instead of the placeholder.
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        persistentContent = members[0].Name;

                        return persistentContent;
                    }
                    return "CurrentMemberNameX";
                } else {
                    // Every live branch picks its member the same way: it starts with the active
                    // hero and replaces it with the reserve when slot 0 is 1. If gameContent is
                    // null, or slot 0 is 1 and there is no reserve, member is null and the case
                    // yields an empty string.
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        // ElementType is set only once a member exists. This marks the result as
                        // reserve content for the special-text renderer; a result without a member
                        // keeps its previous type.
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // The name comes from the party data by the member's rom guid, not from
                        // the rom entry directly.
                        return gameMain.data.party.getHeroName(member.rom.guId);
                    }
                    break;
                }
            case ContentType.CurReserveIcon:
                if(isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    int index = content.attrs[attrIndexIndex];
                    // The index is clamped into the cast list. For example, index 5 with 3 casts
                    // gives Min(5, 2) = 2. With 0 casts it gives Min(5, -1) = -1, then Max(0, -1)
                    // = 0, and the Count > 0 test then sends control to the placeholder.
                    index = System.Math.Min(index, members.Count - 1);
                    index = System.Math.Max(0, index);
                    if (members.Count > index) {
                        // A false return from the thumbnail helper means no icon could be set, so
                        // the placeholder label is shown instead.
                        if (owner.SetReserveIconThumbnail(result, members[index] as Cast) == false)
                            return "CurrentMemberImageIconX";
                    } else {
                        return "CurrentMemberImageIconX";
                    }
                    // When the helper placed no graphic on result, DrawText is cleared so the tag
                    // leaves no text behind. The same guard follows each graphic case below.
                    if (!result.IsContentIncluded()) result.DrawText = "";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // Unlike the image and thumbnail helpers, the icon helper also takes
                        // gameMain.data alongside the member.
                        owner.SetMemberIconThumbnail(result, gameMain.data, member);
                    }

                    if (!result.IsContentIncluded()) result.DrawText = "";
                }
                break;
            case ContentType.CurReserveImage:
                if (isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        // The preview image always uses the first cast. This tag never reads the
                        // list index in slot 1.
                        owner.SetReserveImageThumbnail(result, members[0] as Cast);
                    } else {
                        return "CurrentMemberImageX";
                    }
                    if (!result.IsContentIncluded()) result.DrawText = "";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;

                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        owner.SetMemberImageThumbnail(result, member);
                    }

                    if (!result.IsContentIncluded()) result.DrawText = "";
                }
                break;
            case ContentType.CurReserveThumbnail:
                if (isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        // The preview graphic likewise comes from the first catalog cast, whatever
                        // the tag arguments are.
                        owner.SetReserveThumbnail(result, members[0] as Cast);
                    } else {
                        return "CurrentMemberGraphicX";
                    }
                    if (!result.IsContentIncluded()) result.DrawText = "";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;

                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        owner.SetMemberThumbnail(result, member);
                    }

                    if (!result.IsContentIncluded()) result.DrawText = "";
                }
                break;
            case ContentType.CurReserveStatus:
                if (isPreview) {
                    // The preview status is read for cast 0, with slot 1 choosing the stat and the
                    // tag's growthFactor applied. An empty or null text falls back to the
                    // placeholder.
                    string text = owner.GetCastStatus(0, content.attrs[1], content.growthFactor);
                    if (string.IsNullOrEmpty(text))
                        return "CurReserveStatusXY";
                    return text;
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // The live status uses the same stat selector in slot 1 and the same
                        // growthFactor, but applies them to the chosen hero.
                        return owner.GetHeroStatus(member, content.attrs[1], content.growthFactor);
                    }
                    return "";
                }
            case ContentType.CurReserveDesc:
                // GetAttrValue is used here instead of indexing attrs directly. Slot 1 is read as
                // the flavor-text index for this tag.
                bool isReserve = content.GetAttrValue(attrReserveIndex) == 1;
                int flavorIndexRD = content.GetAttrValue(1);
                if (isPreview) {
                    string text = null;
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        // The ?. after the cast makes a non-Cast entry give null, so the
                        // placeholder is returned instead of failing.
                        text = (members[0] as Cast)?.GetFlavorText(flavorIndexRD);
                    }
                    return text ?? "CurrentMemberDescXY";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (isReserve)
                        member = this.gameContent?.Reserve;

                    // The null-conditional chain lets a missing member, rom or flavor text all
                    // produce null. In that case nothing is queued, ElementType is left alone, and
                    // an empty string is returned.
                    var result2 = member?.rom?.GetFlavorText(flavorIndexRD);
                    if (result2 != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // The flavor text goes out through CreateMessageEntry instead of the
                        // return value, which is why this branch always returns an empty string.
                        CreateMessageEntry(result2);
                    }

                    return "";
                }
            case ContentType.CurReserveDes:
                if(isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        // The first cast's Description is returned as it is, even when it is
                        // empty.
                        return (members[0] as Cast).Description;
                    }
                    return "CurrentMemberDesX";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // The description is read straight from the member's rom entry.
                        return member.rom.Description;
                    }
                    return "";
                }
            case ContentType.CurReserveConIcon:
                if (isPreview) {
                    var conditions = catalog.getFilteredItemList(typeof(Condition), true);
                    // Slot 1 picks a catalog condition by position. For example, with 2 conditions
                    // and index 2, the test 2 > 2 fails and the placeholder is returned.
                    if (conditions.Count > 0 && conditions.Count > content.attrs[attrIndexIndex]) {
                        owner.SetConditionIconThumbnail(result, conditions[content.attrs[attrIndexIndex]] as Condition);
                    } else {
                        return "CurrentMemberConIconXY";
                    }
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // This overload picks one condition from the member's condition dictionary
                        // by the index in slot 1.
                        owner.SetConditionIconThumbnail(result, member.conditionInfoDic, content.attrs[attrIndexIndex]);
                    }

                    if (!result.IsContentIncluded()) result.DrawText = "";
                }
                break;
            case ContentType.CurReserveConIconAll:
                if (isPreview) {
                    var conditions = catalog.getFilteredItemList(typeof(Condition), true);
                    if (conditions.Count > 0) {
                        // Without a list index, the preview shows the first condition's icon.
                        owner.SetConditionIconThumbnail(result, conditions[0] as Condition);
                    } else {
                        return "CurrentMemberConIconX";
                    }
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // This overload receives the whole condition dictionary with no index, so
                        // the helper decides which conditions to show.
                        owner.SetConditionIconThumbnail(result, member.conditionInfoDic);
                    }

                    if (!result.IsContentIncluded()) result.DrawText = "";
                }
                break;
            case ContentType.CurReserveCon:
                if (isPreview) {
                    var conditions = catalog.getFilteredItemList(typeof(Condition), true);
                    if (conditions.Count > 0 && conditions.Count > content.attrs[attrIndexIndex]) {
                        // The preview name is read from the catalog condition at the position
                        // given in slot 1.
                        return (conditions[content.attrs[attrIndexIndex]] as Condition).name;
                    }
                    return "CurrentMemberConXY";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        // A member with no conditions shows the glossary's "normal" word, but only
                        // for index 0. For example, index 1 with an empty dictionary still goes on
                        // to SetConditionName.
                        if (member.conditionInfoDic.Count == 0 && content.attrs[attrIndexIndex] == 0) {
                            return catalog.getGameSettings().glossary.normal;
                        }
                        // An empty or null name breaks out to the final empty return without
                        // setting ElementType.
                        string name = owner.SetConditionName(member.conditionInfoDic, content.attrs[attrIndexIndex]);
                        if (!string.IsNullOrEmpty(name)) {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            return name;
                        }
                    }
                    break;
                }
            case ContentType.CurReserveCon2:
                if (isPreview) {
                    var conditions = catalog.getFilteredItemList(typeof(Condition), true);
                    if (conditions.Count > 0) {
                        return (conditions[0] as Condition).name;
                    }
                    return "CurrentMemberConX";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        // Unlike the indexed variant, this tag shows the "normal" word whenever
                        // the member has no conditions, whatever the index.
                        if (member.conditionInfoDic.Count == 0) {
                            return catalog.getGameSettings().glossary.normal;
                        }
                        // The name comes from the whole condition dictionary with no index.
                        string name = owner.SetConditionName(member.conditionInfoDic);
                        if (!string.IsNullOrEmpty(name)) {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            return name;
                        }
                    }
                    break;
                }
            case ContentType.CurReserveClassIcon:
            case ContentType.CurReserveSubClassIcon:
                // The class and sub-class icon tags share this case. The flag picks which job the
                // live helper reads.
                var isSubClass = content.type == ContentType.CurReserveSubClassIcon;
                if (isPreview) {
                    // The preview shows the first catalog job for both variants; only the
                    // placeholder label differs.
                    var members = catalog.getFilteredItemList(typeof(Job), true);
                    if (members.Count > 0) {
                        owner.SetJobIcon(result, members[0] as Job);
                    } else {
                        if (!isSubClass)
                            return "CurrentMemberClassIconX";
                        return "CurrentMemberSubClassIconX";
                    }
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    // ElementType is set only when SetHeroJobIcon reports that it placed an icon.
                    if (member != null && owner.SetHeroJobIcon(result, member, isSubClass))
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;

                    if (!result.IsContentIncluded()) result.DrawText = "";
                }
                break;
            case ContentType.CurReserveClassLevel:
            case ContentType.CurReserveSubClassLevel:
                var isSubClassLevel = content.type == ContentType.CurReserveSubClassLevel;
                if (isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Job), true);
                    if (members.Count > 0) {
                        // The preview level is the first catalog job's level, used for both the
                        // main and the sub variant.
                        return (members[0] as Job).level.ToString();
                    }
                    if (!isSubClassLevel)
                        return "CurrentMemberClassLevelX";
                    return "CurrentMemberSubClassLevelX";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // isSubClassLevel picks the side job cast or the main job cast, and
                        // GetJobStatus formats it with selector 0.
                        CastJob jobCast = isSubClassLevel ? member.sideJobCast : member.jobCast;
                        return owner.GetJobStatus(jobCast, 0);
                    }
                    break;
                }
            case ContentType.CurReserveClass:
                if (isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        var mainJob = members[0] as Cast;
                        // The cast's job guid is looked up in the catalog. A missing entry yields
                        // an empty string rather than the placeholder.
                        return catalog.getItemFromGuid(mainJob.job)?.name ?? "";
                    }
                    return "CurrentMemberClassX";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // A member without a job cast, or whose job cast has no rom, gets an empty
                        // name. ElementType has already been set at this point.
                        return member.jobCast?.rom?.name ?? "";
                    }
                    break;
                }
            case ContentType.CurReserveSubClass:
                if (isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        var subJob = members[0] as Cast;
                        // The sub-class name is resolved the same way as the main class, through
                        // the cast's sideJob guid.
                        return catalog.getItemFromGuid(subJob.sideJob)?.name ?? "";
                    }
                    return "CurrentMemberSubClassX";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // Same null-safe chain as the main class, applied to the side job cast.
                        return member.sideJobCast?.rom?.name ?? "";
                    }
                    break;
                }
            case ContentType.CurReserveAttrIcon:
                if (isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Attribute), true);
                    if (members.Count > 0) {
                        // The preview shows the first catalog attribute's icon.
                        owner.SetAttributeIconThumbnail(result, members[0] as Attribute);
                    } else {
                        return "CurrentMemberAttrIconX";
                    }
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    // ElementType is set only when the helper reports that an attribute icon was
                    // placed for the member.
                    if (member != null && owner.SetHeroAttributeIconThumbnail(result, member))
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;

                    if (!result.IsContentIncluded()) result.DrawText = "";
                }
                break;
            case ContentType.CurReserveAttrIconIndex:
                if (isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Attribute), true);
                    // Slot 1 chooses a catalog attribute by position, and any index at or past
                    // Count gives the placeholder.
                    if (members.Count > 0 && members.Count > content.attrs[attrIndexIndex]) {
                        owner.SetAttributeIconThumbnail(result, members[content.attrs[attrIndexIndex]] as Attribute);
                    } else {
                        return "CurrentMemberResIconXY";
                    }
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    // In live mode the same slot-1 index goes to the resistance icon helper, which
                    // reports whether it placed one.
                    if (member != null && owner.SetHeroResistanceIconThumbnail(result, member, content.attrs[attrIndexIndex]))
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;

                    if (!result.IsContentIncluded()) result.DrawText = "";
                }
                break;
            case ContentType.CurReserveRes:
                if(isPreview) {
                    // The preview resistance is always the text "0"; no catalog data is read.
                    return "0";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        // Unlike most live branches, ElementType is not set before the resistance
                        // text is returned.
                        return owner.GetHeroResistance(member, content.attrs[attrIndexIndex]);
                    }
                    return "";
                }
            case ContentType.CurReserveSkillName:
                if(isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        // Entries in FiltererdavailableSkills hold skill guids, so each pick is
                        // resolved to an NSkill through the catalog.
                        var skills = (members[0] as Cast).FiltererdavailableSkills;
                        // Clamping makes an out-of-range preview index show the nearest skill. For
                        // example, index 7 with 3 skills shows skill 2.
                        int index = content.attrs[attrIndexIndex];
                        index = System.Math.Min(index, skills.Count - 1);
                        index = System.Math.Max(0, index);
                        if (skills.Count > index) {
                            var skill = catalog.getItemFromGuid(skills[index].skill) as NSkill;
                            return skill.name;
                        }
                    }
                    return "CurrentMemberSkillNameXY";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        List<NSkill> skills = member.skills;
                        int index = content.attrs[attrIndexIndex];
                        // Live skill lookups are not clamped. An index at or past the member's
                        // skill count gives an empty string.
                        if (skills.Count > index) {
                            return skills[index].name;
                        }
                    }
                    return "";
                }
            case ContentType.CurReserveSkillImage:
            // The image and icon tags share one path. Both store the skill icon and its texture on
            // result instead of returning text.
            case ContentType.CurReserveSkillIcon:
                if(isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        var skills = (members[0] as Cast).FiltererdavailableSkills;
                        int index = content.attrs[attrIndexIndex];
                        index = System.Math.Min(index, skills.Count - 1);
                        index = System.Math.Max(0, index);
                        if (skills.Count > index) {
                            var skill = catalog.getItemFromGuid(skills[index].skill) as NSkill;
                            // The icon reference and its catalog texture are both kept on result
                            // so the renderer can draw them later.
                            result.ReserveSkillIcon = skill.Icon;
                            result.ReserveSkillIconImageId = catalog.getItemFromGuid(result.ReserveSkillIcon.guId) as Texture;
                            if (result.ReserveSkillIconImageId != null) {
                                // The texture is loaded and set to clamp wrapping before it is
                                // drawn. The branch returns the empty string only once a texture
                                // has been found.
                                Graphics.LoadImage(result.ReserveSkillIconImageId);
                                result.ReserveSkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                return "";
                            }
                        }
                    }
                    return "CurrentMemberSkillImageXY";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        List<NSkill> skills = member.skills;
                        int index = content.attrs[attrIndexIndex];
                        if (skills.Count > index) {
                            NSkill refSkill = skills[index];
                            result.ReserveSkillIcon = refSkill.Icon;
                            result.ReserveSkillIconImageId = catalog.getItemFromGuid(result.ReserveSkillIcon.guId) as Texture;
                            // A skill icon whose guid resolves to no texture leaves
                            // ReserveSkillIconImageId null, and no load happens.
                            if (result.ReserveSkillIconImageId != null) {
                                Graphics.LoadImage(result.ReserveSkillIconImageId);
                                result.ReserveSkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                            }
                        }
                    }
                   

                    if (!result.IsContentIncluded()) result.DrawText = "";
                }
                break;
            case ContentType.CurReserveSkillDescription:
                // Three arguments are read through GetAttrValue: the reserve flag, the skill index
                // (slot 1) and the flavor index (slot 2).
                bool isReserveSkillDescription = content.GetAttrValue(attrReserveIndex) == 1;
                int skillIndexSD = content.GetAttrValue(attrSkillIndex);
                int flavorIndexSD = content.GetAttrValue(attrFlavorIndex);
                if (isPreview) {
                    string text = null;
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        var skills = (members[0] as Cast)?.FiltererdavailableSkills;

                        if (skills != null && skills.Count > 0) {
                            // The skill index is clamped into range. For example, index 4 with 2
                            // skills becomes 1, and a negative index becomes 0.
                            skillIndexSD = Util.Clamp(skillIndexSD, 0, skills.Count - 1);
                            var skill = catalog.getItemFromGuid(skills[skillIndexSD].skill) as NSkill;
                            text = skill?.GetFlavorText(flavorIndexSD);
                        }
                    }
                    return text ?? "CurrentMemberSkillDescXYZ";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (isReserveSkillDescription)
                        member = this.gameContent?.Reserve;

                    if (member != null) {
                        List<NSkill> skills = member.skills;
                        // In live mode IsValidIndex guards the lookup, so an out-of-range skill
                        // index queues nothing.
                        if (skills.IsValidIndex(skillIndexSD)) {
                            NSkill refSkill = skills[skillIndexSD];
                            var text = refSkill?.GetFlavorText(flavorIndexSD);
                            if (text != null)
                                CreateMessageEntry(text);
                        }
                    }

                    return "";
                }
            case ContentType.CurReserveSkillDes:
                if (isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        var skills = (members[0] as Cast).FiltererdavailableSkills;
                        int index = content.attrs[attrIndexIndex];
                        index = System.Math.Min(index, skills.Count - 1);
                        index = System.Math.Max(0, index);
                        if (skills.Count > index) {
                            var skill = catalog.getItemFromGuid(skills[index].skill) as NSkill;
                            // The preview returns the chosen skill's description field, not its
                            // flavor text.
                            return skill.description;
                        }
                    }
                    return "CurrentMemberSkillDesXY";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        List<NSkill> skills = member.skills;
                        int index = content.attrs[attrIndexIndex];
                        if (skills.Count > index) {
                            // The live branch returns the description of the member's own skill at
                            // the unclamped index.
                            return skills[index].description;
                        }
                    }
                    return "";
                }
            case ContentType.CurReserveSkillSpCost:
                if (isPreview) {
                    var members = catalog.getFilteredItemList(typeof(Cast), true);
                    if (members.Count > 0) {
                        var skills = (members[0] as Cast).FiltererdavailableSkills;
                        int index = content.attrs[attrIndexIndex];
                        index = System.Math.Min(index, skills.Count - 1);
                        index = System.Math.Max(0, index);
                        if (skills.Count > index) {
                            var skill = catalog.getItemFromGuid(skills[index].skill) as NSkill;
                            // The SP text needs slot 2. A tag with only two arguments falls
                            // through to the placeholder.
                            if (content.attrs.Count > attrSPIndex) {
                                return skill.GetConsumptionSPText(content.attrs[attrSPIndex]);
                            }
                        }
                    }
                    return "CurrentMemberSkillConsumptionHPXY";
                } else {
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        List<NSkill> skills = member.skills;
                        int index = content.attrs[attrIndexIndex];
                        // Both the slot-2 argument and the skill index are checked before the SP
                        // text is built for the member's skill.
                        if (content.attrs.Count > attrSPIndex && skills.Count > index) {
                            return skills[index].GetConsumptionSPText(content.attrs[attrSPIndex]);
                        }
                    }
                    return "";
                }
            case ContentType.CurReserveSkillHpCostText:
                {
                    if (isPreview) {
                        var members = catalog.getFilteredItemList(typeof(Cast), true);
                        if (members.Count > 0) {
                            var skills = (members[0] as Cast).FiltererdavailableSkills;
                            int index = content.attrs[attrIndexIndex];
                            index = System.Math.Min(index, skills.Count - 1);
                            index = System.Math.Max(0, index);
                            if (skills.Count > index) {
                                var skill = catalog.getItemFromGuid(skills[index].skill) as NSkill;
                                // The HP cost is an integer converted to decimal text. For
                                // example, a cost of 12 is shown as "12".
                                int cost = skill.ConsumptionHitpoint;
                                return cost.ToString();
                            }
                        }
                        return "CurrentMemberSkillConsumptionHPXY";
                    }
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        List<NSkill> skills = member.skills;
                        int index = content.attrs[attrIndexIndex];
                        if (skills.Count > index) {
                            // The live HP cost uses the member's own skill at the unclamped index.
                            int cost = skills[index].ConsumptionHitpoint;
                            return cost.ToString();
                        }
                    }
                    return "";
                }
            case ContentType.CurReserveSkillMpCostText:
                {
                    if (isPreview) {
                        var members = catalog.getFilteredItemList(typeof(Cast), true);
                        if (members.Count > 0) {
                            var skills = (members[0] as Cast).FiltererdavailableSkills;
                            int index = content.attrs[attrIndexIndex];
                            index = System.Math.Min(index, skills.Count - 1);
                            index = System.Math.Max(0, index);
                            if (skills.Count > index) {
                                var skill = catalog.getItemFromGuid(skills[index].skill) as NSkill;
                                // The MP cost follows the HP path but reads ConsumptionMagicpoint
                                // instead.
                                int cost = skill.ConsumptionMagicpoint;
                                return cost.ToString();
                            }
                        }
                        return "CurrentMemberSkillConsumptionMPXY";
                    }
                    Hero member = this.gameContent?.Hero;
                    if (content.attrs[attrReserveIndex] == 1)
                        member = this.gameContent?.Reserve;
                    if (member != null) {
                        List<NSkill> skills = member.skills;
                        int index = content.attrs[attrIndexIndex];
                        if (skills.Count > index) {
                            // The live MP cost also uses the unclamped index.
                            int cost = skills[index].ConsumptionMagicpoint;
                            return cost.ToString();
                        }
                    }
                    return "";
                }
            case ContentType.CurReserveEq:
                {
                    if (isPreview) {
                        var members = catalog.getFilteredItemList(typeof(Cast), true);
                        if (members.Count > 0) {
                            int index = content.attrs[attrIndexIndex];
                            // The game settings' equipment parameter list defines the slots, and
                            // slot 1 of the tag picks one of them.
                            var epList = catalog.getGameSettings().EquipParamInfoList;
                            // The upper clamp is Count, so an index at or past Count stays there
                            // and fails the next test. For example, 4 slots with index 9 gives 4,
                            // and 4 > 4 fails, giving the placeholder.
                            index = System.Math.Min(index, epList.Count);
                            index = System.Math.Max(0, index);
                            if (epList.Count > index) {
                                // The first cast's equipment parameter for that slot's guid gives
                                // an item id, which the catalog resolves to an NItem.
                                var equipItemId = (members[0] as Cast).EquipParam.GetParam(epList[index].guId).ItemId;
                                var item = catalog.getItemFromGuid(equipItemId) as NItem;
                                if (item != null) {
                                    return item.name;
                                } else {
                                    // An empty slot shows the glossary's "nothing" word, not an
                                    // empty string.
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                            }
                        }
                        return "CurrentMemberEquipNameXY";
                    } 
                        Hero member = this.gameContent?.Hero;
                        if (content.attrs[attrReserveIndex] == 1)
                            member = this.gameContent?.Reserve;
                        if (member != null) {
                            EquipmentItemArray equipments = member.equipments;
                            int index = content.attrs[attrIndexIndex];
                            // The member's equipments array is indexed directly by the slot
                            // number. An index past its length also shows the "nothing" word.
                            if (equipments.Length > index) {
                                NItem item = equipments[index];
                                if (item != null) {
                                    return item.name;
                                } else {
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                            } else {
                            return catalog.getGameSettings().glossary.nothing;
                        }
                        } else {
                            // Only a missing member gives an empty string here. Every path with a
                            // member returns some text.
                            return "";
                        }
                }
                

            case ContentType.CurReserveEqIcon:
                {
                    if (isPreview) {
                        var members = catalog.getFilteredItemList(typeof(Cast), true);
                        if (members.Count > 0) {
                            int index = content.attrs[attrIndexIndex];
                            var epList = catalog.getGameSettings().EquipParamInfoList;
                            index = System.Math.Min(index, epList.Count);
                            index = System.Math.Max(0, index);
                            if (epList.Count > index) {
                                var equipItemId = (members[0] as Cast).EquipParam.GetParam(epList[index].guId).ItemId;
                                var item = catalog.getItemFromGuid(equipItemId) as NItem;
                                // The resolved item may be null when the slot is empty. It is
                                // still passed to the icon helper, and an empty string is
                                // returned.
                                owner.SetEquipmentItemIconThumbnail(result, item);
                                return "";
                            }
                        }
                        return "CurrentMemberEquipImageXY";
                    } 
                        Hero member = this.gameContent?.Hero;
                        if (content.attrs[attrReserveIndex] == 1)
                            member = this.gameContent?.Reserve;
                        if (member != null) {
                            EquipmentItemArray equipments = member.equipments;
                            int index = content.attrs[attrIndexIndex];
                            if (equipments.Length > index) {
                                // In live mode the icon helper is called only when the slot index
                                // is within the equipments array.
                                owner.SetEquipmentItemIconThumbnail(result, equipments[index]);
                            }
                        }

                        // The graphic case clears DrawText when no icon was placed, then returns
                        // directly instead of breaking.
                        if (!result.IsContentIncluded()) result.DrawText = "";
                        return "";
                }
                

            case ContentType.CurReserveExtParams:
                {
                    if (isPreview) {
                        var members = catalog.getFilteredItemList(typeof(Cast), true);
                        if (members.Count > 0) {
                            var cast = members[0] as Cast;
                            // The extra-parameter selector is read from content.options, not
                            // content.attrs, at position 1.
                            return owner.GetCastExtraParameter(cast, content.options[attrIndexIndex]);
                        } 
                        return "CurrentMemberExtraParamX";
                    } 
                        Hero member = this.gameContent?.Hero;
                        if (content.attrs[attrReserveIndex] == 1)
                            member = this.gameContent?.Reserve;
                        if (member != null) {
                            // This case marks the result as party content instead of reserve
                            // content, even when the reserve member was chosen.
                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                            return owner.GetHeroExtraParameter(member, content.options[attrIndexIndex]);
                        }
                        return "";
                }

            }

            // Cases that break instead of returning end here with an empty string, as does any
            // content type not handled above.
            return "";
        }
    }
}

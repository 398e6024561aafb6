/*
 * Resolves each content slot of a dictionary page to the text or image for one cast, switching on
 * the parsed content type. In preview mode a value comes from the first cast of the dictionary
 * property or the first matching catalog entry. When neither exists, a fixed label naming the slot
 * is returned instead. Outside preview the cast comes from the current game content, and every
 * branch passes it through ShouldShowCast. That check combines a game setting with the party's
 * list of found cast ids, so a hidden cast gets the glossary's not-found text, an empty string or
 * no image. Text values are returned as strings, while icons and pictures are written into the
 * inherited result through owner helpers. Lists of skills and drop items are joined with commas
 * and cut short with an ellipsis at a position fixed by the case or taken from the content's
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// 現在の図鑑ページ情報を取得するクラス
    /// </summary>
    class CurrentDictionaryContentGetter : AbstractContentGetter
    {

        /// <summary>
        /// Passes every argument unchanged to the base class. The isPreview flag given here is what
        /// each case of GetContent tests to choose between sample data and the live cast.
        /// </summary>
        internal CurrentDictionaryContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail) : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail) { }

        /// <summary>
        /// Turns the inherited content description into a value for the cast on the current page.
        /// Text cases return their string directly. Picture cases store an icon or image in
        /// this.result via owner and then reach the shared empty return at the end. No branch
        /// assigns the three ref parameters, so callers keep the values they passed in.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
        {
            // Read once per call so every ShouldShowCast check below sees the same list. The list
            // only matters when the showOnlyFoundCast setting is on.
            List<Guid> foundCasts = gameMain.data.party.FoundCasts;
            // Sample casts for preview mode. Each preview branch that needs a cast checks Count
            // first and uses only element 0. With an empty list it falls back to a fixed label, or
            // to the empty return in the single-skill and single-item cases.
            List<Cast> dictionaryCasts = dictionaryProperty.DictionaryCasts; 

            // Each case either returns its own value or breaks to the final return. A case that
            // ends in break therefore yields an empty string unless it stored a picture in result.
            switch (content.type)
            {
                case GameContentParser.ContentType.CurCastName:
                    // In preview the first sample cast's name is shown. With no sample casts the
                    // literal label is returned, so the slot still shows which field it is.
                    if (isPreview)
                    {
                        if (dictionaryCasts.Count > 0)
                        {
                            return dictionaryCasts[0].Name;
                        }
                        return "CurDictionaryName";
                    }
                    else
                    {
                        // A null cast breaks to the empty return. A cast hidden by ShouldShowCast
                        // shows the glossary's not-found text in place of its name.
                        Cast cast = gameContent.Cast;
                        if (cast != null)
                        {
                            if (ShouldShowCast(cast, catalog, foundCasts))
                            {
                                return cast.Name;
                            }
                            return catalog.getGameSettings().glossary.notFoundCast;
                        }
                    }
                    break;
                // Main and sub job icons share one block. isSubJob is derived from the content
                // type and only reaches owner.SetCastJobIcon, so the preview draws the same job
                // for both slots.
                case GameContentParser.ContentType.CurCastJobIcons:
                case GameContentParser.ContentType.CurCastSubJobIcons:
                    {
                        bool isSubJob = content.type == GameContentParser.ContentType.CurCastSubJobIcons;
                        if (isPreview)
                        {
                            // The preview icon comes from the first Job in the catalog's filtered
                            // job list. The sample casts are not used for this case.
                            List<RomItem> jobList = catalog.getFilteredItemList(typeof(Job), true);
                            if (jobList.Count > 0)
                            {
                                // SetJobIcon stores the icon in result. The block then breaks to
                                // the final empty return, so the icon, not the string, carries the
                                // value.
                                owner.SetJobIcon(this.result, jobList[0] as Job);
                            }
                            else
                            {
                                // Only reached when the catalog holds no jobs. The label differs
                                // for the main and sub job slots.
                                return isSubJob ? "CurDictionarySubClassIcon" : "CurDictionaryClassIcon";
                            }
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            // When the cast is null or hidden, no icon is stored. The check below
                            // then clears the draw text.
                            if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                            {
                                owner.SetCastJobIcon(this.result, cast, isSubJob);
                            }

                            // If result received no icon, whether from a null or hidden cast or
                            // because the owner stored nothing, the draw text is set to empty so
                            // the slot renders nothing.
                            if (!this.result.IsContentIncluded())
                            {
                                this.result.DrawText = "";
                            }
                        }
                    }
                    break;
                // Level slots return text. The preview prints the level of the first catalog job
                // for both main and sub job. Outside preview owner.GetCastJobLevel picks the job
                // by isSubJob.
                case GameContentParser.ContentType.CurCastJobLevels:
                case GameContentParser.ContentType.CurCastSubJobLevels:
                    {
                        bool isSubJob = content.type == GameContentParser.ContentType.CurCastSubJobLevels;
                        if (isPreview)
                        {
                            List<RomItem> jobList = catalog.getFilteredItemList(typeof(Job), true);
                            if (jobList.Count > 0)
                            {
                                // The first list entry is cast with as Job before its level field
                                // is read. The type passed to getFilteredItemList is what selects
                                // the jobs.
                                return (jobList[0] as Job).level.ToString();
                            }
                            else
                            {
                                return isSubJob ? "CurDictionarySubClassLevel" : "CurDictionaryClassLevel";
                            }
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                            {
                                return owner.GetCastJobLevel(cast, isSubJob);
                            }
                        }
                    }
                    // Only live calls with a null or hidden cast reach this point, because both
                    // preview paths return earlier.
                    return "";
                // The job guid is looked up in the catalog. If the lookup gives null, the ?. chain
                // yields null and ?? turns it into an empty string, so an unknown job shows
                // nothing.
                case GameContentParser.ContentType.CurCastJobName:
                    {
                        if (isPreview)
                        {
                            if (dictionaryCasts.Count > 0)
                            {
                                return catalog.getItemFromGuid(dictionaryCasts[0].job)?.name ?? "";
                            }
                            return "CurDictionaryClass";
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            if (cast != null)
                            {
                                // A hidden cast gets an empty job name here. The name and
                                // description cases show the not-found text instead.
                                if (ShouldShowCast(cast, catalog, foundCasts))
                                {
                                    return catalog.getItemFromGuid(cast.job)?.name ?? "";
                                }
                                return "";
                            }
                        }
                    }
                    // Reached only when the live cast is null. The final return then gives an
                    // empty string.
                    break;
                // Same flow as the job name case, but reads the sideJob guid of the cast.
                case GameContentParser.ContentType.CurCastSubJobName:
                    {
                        if (isPreview)
                        {
                            if (dictionaryCasts.Count > 0)
                            {
                                return catalog.getItemFromGuid(dictionaryCasts[0].sideJob)?.name ?? "";
                            }
                            return "CurDictionarySubClass";
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            if (cast != null)
                            {
                                if (ShouldShowCast(cast, catalog, foundCasts))
                                {
                                    return catalog.getItemFromGuid(cast.sideJob)?.name ?? "";
                                }
                                return "";
                            }
                        }
                    }
                    break;

                // SetPartyImageThumbnail fills result from the first sample cast. The
                // IsContentIncluded check afterwards clears the draw text if nothing was stored.
                case GameContentParser.ContentType.CurCastImage: // 顔の位置指定あり
                    if (isPreview)
                    {
                        if (dictionaryCasts.Count > 0)
                        {
                            owner.SetPartyImageThumbnail(this.result, dictionaryCasts[0]);
                        }
                        else
                        {
                            // With no sample casts the preview returns a label instead of an
                            // image, so the slot stays visible in the layout.
                            return "CurDictionaryImage";
                        }

                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }
                    }
                    else
                    {
                        Cast cast = gameContent.Cast;
                        // The image is set only for a visible cast. Otherwise result keeps no
                        // content and the following check empties its text.
                        if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                        {
                            owner.SetPartyImageThumbnail(this.result, cast);
                        }

                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }
                    }
                    break;

                // Unlike the other picture setters, SetPartyIconThumbnail reports whether it
                // succeeded, and a false result changes what is returned.
                case GameContentParser.ContentType.CurCastIcon: // 顔のみ
                    if (isPreview)
                    {
                        if (dictionaryCasts.Count > 0)
                        {
                            // When no icon could be set for the sample cast, the preview returns
                            // the same label as the no-sample case.
                            if (!owner.SetPartyIconThumbnail(this.result, dictionaryCasts[0]))
                            {
                                return "CurDictionaryImageIcon";
                            }
                        }
                        else
                        {
                            return "CurDictionaryImageIcon";
                        }

                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }
                    }
                    else
                    {
                        Cast cast = gameContent.Cast;
                        if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                        {
                            // Outside preview a failed icon returns an empty string at once and
                            // skips the IsContentIncluded check below.
                            if (!owner.SetPartyIconThumbnail(this.result, cast))
                            {
                                return "";
                            }
                        }

                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }
                    }
                    break;

                // Same flow as CurCastImage, but uses SetPartyThumbnail, which takes no face
                // position.
                case GameContentParser.ContentType.CurCastImageWithoutPos: // 顔の位置指定なし
                    if (isPreview)
                    {
                        if (dictionaryCasts.Count > 0)
                        {
                            owner.SetPartyThumbnail(this.result, dictionaryCasts[0]);
                        }
                        else
                        {
                            return "CurDictionaryImage";
                        }

                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }
                    }
                    else
                    {
                        Cast cast = gameContent.Cast;
                        if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                        {
                            // result here is the same inherited field written as this.result in
                            // the other cases.
                            owner.SetPartyThumbnail(result, cast);
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;

                // The status slot forwards content.attrs[0], content.growthFactor and true to
                // owner.GetCastStatus. Which statistic is shown and how growth applies are decided
                // there.
                case GameContentParser.ContentType.CurCastStatus: // ステータス
                    {
                        if (isPreview)
                        {
                            if (dictionaryCasts.Count > 0)
                            {
                                Cast cast = dictionaryCasts[0];
                                string status = owner.GetCastStatus(cast, content.attrs[0], content.growthFactor, true);
                                // An empty or null status from the sample cast falls back to the
                                // label rather than leaving the slot blank.
                                if (String.IsNullOrEmpty(status))
                                {
                                    return "CurDictionaryStatusX";
                                }

                                return status;
                            }
                            return "CurDictionaryStatusX";
                        }
                        else
                        {
                            // There is no separate null check because ShouldShowCast returns false
                            // for a null cast. A missing cast therefore also produces the
                            // not-found text.
                            Cast cast = gameContent.Cast;
                            if (ShouldShowCast(cast, catalog, foundCasts))
                            {
                                return owner.GetCastStatus(cast, content.attrs[0], content.growthFactor, true);
                            }
                            return catalog.getGameSettings().glossary.notFoundCast;
                        }
                    }

                // The description slot shows the raw description of the sample or live cast. A
                // hidden cast gets the not-found text and a null cast gets the empty return.
                case GameContentParser.ContentType.CurCastDes:
                    {
                        if (isPreview)
                        {
                            if (dictionaryCasts.Count > 0)
                            {
                                return dictionaryCasts[0].description;
                            }
                            return "CurDictionaryDes";
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            if (cast != null)
                            {
                                if (ShouldShowCast(cast, catalog, foundCasts))
                                {
                                    return cast.description;
                                }
                                return catalog.getGameSettings().glossary.notFoundCast;
                            }
                        }
                    }
                    break;
                case GameContentParser.ContentType.CurCastFlavor:
                    {
                        // GetAttrValue(0) selects which flavor text of the cast is fetched. The
                        // same value is used in preview and live mode.
                        int attrValue = content.GetAttrValue(0);
                        if (isPreview)
                        {
                            string flavor = null;
                            if (dictionaryCasts.Count > 0)
                            {
                                // The ?. guards against a null first element. A null flavor, from
                                // that or from GetFlavorText, falls back to the label through ??.
                                flavor = dictionaryCasts[0]?.GetFlavorText(attrValue);
                            }
                            return flavor ?? "CurDictionaryDescX";
                        }
                        else
                        {
                            // Outside preview the flavor is not returned as a string. It is passed
                            // to CreateMessageEntry, and the case always returns empty.
                            Cast cast = gameContent.Cast;
                            if (cast != null)
                            {
                                string flavor = null;
                                if (ShouldShowCast(cast, catalog, foundCasts))
                                {
                                    flavor = cast.GetFlavorText(attrValue);
                                }
                                else
                                {
                                    // A hidden cast sends the not-found text through the same
                                    // message entry. A null flavor creates no entry, and a null
                                    // cast skips the step entirely.
                                    flavor = catalog.getGameSettings().glossary.notFoundCast;
                                }
                                if (flavor != null)
                                {
                                    CreateMessageEntry(flavor);
                                }
                            }
                        }
                    }
                    // Every live flavor path, including a null cast, ends here with an empty
                    // string. The visible text comes from the message entry created above.
                    return "";
                case GameContentParser.ContentType.CurCastSkillsName:
                    {
                        if (isPreview)
                        {
                            // The cut-off is attrs[0] plus two, with small values clamped. For
                            // attrs[0] = 2: 2 + 1 = 3, then Max(0, 3) + 1 = 4, the same cut-off
                            // CurCastSkills uses. attrs[0] = 0 gives 2, and attrs[0] = -5 gives
                            // -4, clamped to 0, then 1.
                            int attrIndex = content.attrs[0] + 1;
                            attrIndex = Math.Max(0, attrIndex) + 1;
                            if (dictionaryCasts.Count > 0)
                            {
                                Cast cast = dictionaryCasts[0];
                                List<SkillInfo> skillList = new List<SkillInfo>();
                                // Copies available skills until the list holds attrIndex + 1
                                // entries, which is five when attrIndex is 4. Entries whose skill
                                // guid does not resolve are still copied; they are skipped only
                                // while joining.
                                foreach (var skillInfo in cast.FiltererdavailableSkills)
                                {
                                    skillList.Add(skillInfo);
                                    if (skillList.Count > attrIndex)
                                    {
                                        break;
                                    }
                                }

                                string output = "";
                                if (skillList.Count > 0)
                                {
                                    bool isNeedComma = false;
                                    int displayIndex = 0;

                                    // Joins the skill names with commas. displayIndex counts only
                                    // the names actually written. For attrIndex 4 and resolvable
                                    // skills A to E, positions 0 to 2 write "A,B,C". At i = 3
                                    // displayIndex is also 3, so "..." is appended with no comma
                                    // and the loop stops, giving "A,B,C...". With only three
                                    // skills the loop ends first and the result is "A,B,C".
                                    for (int i = 0; i < skillList.Count; ++i)
                                    {
                                        RomItem skill = catalog.getItemFromGuid(skillList[i].skill);

                                        // The ellipsis replaces the entry at attrIndex - 1 only
                                        // when every earlier entry produced a name. If one earlier
                                        // skill did not resolve, displayIndex lags behind i, so no
                                        // ellipsis is added and later names are written instead.
                                        if (i == attrIndex - 1 && displayIndex == i)
                                        {
                                            output += "...";
                                            break;
                                        }


                                        // isNeedComma is reset on every pass, so a comma is
                                        // written only when the entry just before this one also
                                        // resolved to a name.
                                        if (isNeedComma && skill != null)
                                        {
                                            output += ",";
                                        }

                                        isNeedComma = false;

                                        if (skill != null)
                                        {
                                            output += skill.name;
                                            isNeedComma = true;
                                            ++displayIndex;
                                        }
                                    }
                                }
                                else
                                {
                                    // A cast with no available skills shows the glossary's nothing
                                    // text instead of an empty string.
                                    output += catalog.getGameSettings().glossary.nothing;
                                }

                                return output;

                            }
                            return "CurDictionarySkillsNameX";
                        }
                        else
                        {
                            // Uses the same cut-off formula as the preview branch: attrs[0] + 1,
                            // clamped at zero, plus one.
                            int attrIndex = content.attrs[0] + 1;
                            attrIndex = Math.Max(0, attrIndex) + 1;
                            Cast cast = gameContent.Cast;
                            if (cast != null)
                            {
                                if (ShouldShowCast(cast, catalog, foundCasts))
                                {
                                    List<SkillInfo> skillList = new List<SkillInfo>();
                                    foreach (var skillInfo in cast.FiltererdavailableSkills)
                                    {
                                        skillList.Add(skillInfo);
                                        if (skillList.Count > attrIndex)
                                        {
                                            break;
                                        }
                                    }

                                    string output = "";
                                    if (skillList.Count > 0)
                                    {
                                        bool isNeedComma = false;
                                        int displayIndex = 0;

                                        for (int i = 0; i < skillList.Count; ++i)
                                        {
                                            RomItem skill = catalog.getItemFromGuid(skillList[i].skill);

                                            if (i == attrIndex - 1 && displayIndex == i)
                                            {
                                                output += "...";
                                                break;
                                            }


                                            if (isNeedComma && skill != null)
                                            {
                                                output += ",";
                                            }

                                            isNeedComma = false;

                                            if (skill != null)
                                            {
                                                output += skill.name;
                                                isNeedComma = true;
                                                ++displayIndex;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        output += catalog.getGameSettings().glossary.nothing;
                                    }

                                    return output;
                                }
                                
                                // A hidden cast shows the not-found text instead of its skill
                                // list. A null cast breaks to the empty return.
                                return catalog.getGameSettings().glossary.notFoundCast;
                            }
                        }
                    }
                    break;
                // This is the fixed form of CurCastSkillsName. It collects at most five skills and
                // checks for the ellipsis at position 3, the same as attrs[0] = 2 in the indexed
                // form.
                case GameContentParser.ContentType.CurCastSkills:
                    {
                        if (isPreview)
                        {
                            if (dictionaryCasts.Count > 0)
                            {
                                Cast cast = dictionaryCasts[0];
                                List<SkillInfo> skillList = new List<SkillInfo>();
                                foreach (var skillInfo in cast.FiltererdavailableSkills)
                                {
                                    skillList.Add(skillInfo);
                                    // The loop stops right after the fifth entry is added, when
                                    // Count becomes 5, which is greater than 4.
                                    if (skillList.Count > 4)
                                    {
                                        break;
                                    }
                                }

                                string output = "";
                                if (skillList.Count > 0)
                                {
                                    bool isNeedComma = false;
                                    int displayIndex = 0;

                                    for (int i = 0; i < skillList.Count; ++i)
                                    {
                                        RomItem skill = catalog.getItemFromGuid(skillList[i].skill);

                                        // With four resolvable skills A to D, i = 3 finds
                                        // displayIndex 3, so the output is "A,B,C..." and D is not
                                        // written. If the skill at i = 1 does not resolve,
                                        // displayIndex is only 2 at i = 3, and the entries after
                                        // it are written instead.
                                        if (i == 3 && displayIndex == i)
                                        {
                                            output += "...";
                                            break;
                                        }


                                        if (isNeedComma && skill != null)
                                        {
                                            output += ",";
                                        }

                                        isNeedComma = false;

                                        if (skill != null)
                                        {
                                            output += skill.name;
                                            isNeedComma = true;
                                            ++displayIndex;
                                        }
                                    }
                                }
                                else
                                {
                                    output += catalog.getGameSettings().glossary.nothing;
                                }

                                return output;

                            }
                            // Returned only when there are no sample casts. A sample cast without
                            // skills returns the nothing text above instead.
                            return "CurDictionarySkillsName";
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            if (cast != null)
                            {
                                if (ShouldShowCast(cast, catalog, foundCasts))
                                {
                                    // The live branch repeats the preview logic on the current
                                    // cast: at most five entries collected, and an ellipsis at
                                    // position 3 when the first three all resolve.
                                    List<SkillInfo> skillList = new List<SkillInfo>();
                                    foreach (var skillInfo in cast.FiltererdavailableSkills)
                                    {
                                        skillList.Add(skillInfo);
                                        if (skillList.Count > 4)
                                        {
                                            break;
                                        }
                                    }

                                    string output = "";
                                    if (skillList.Count > 0)
                                    {
                                        bool isNeedComma = false;
                                        int displayIndex = 0;

                                        for (int i = 0; i < skillList.Count; ++i)
                                        {
                                            RomItem skill = catalog.getItemFromGuid(skillList[i].skill);

                                            if (i == 3 && displayIndex == i)
                                            {
                                                output += "...";
                                                break;
                                            }


                                            if (isNeedComma && skill != null)
                                            {
                                                output += ",";
                                            }

                                            isNeedComma = false;

                                            if (skill != null)
                                            {
                                                output += skill.name;
                                                isNeedComma = true;
                                                ++displayIndex;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        output += catalog.getGameSettings().glossary.nothing;
                                    }

                                    return output;
                                }
                                // A hidden cast shows the not-found text. A null cast breaks to
                                // the empty return.
                                return catalog.getGameSettings().glossary.notFoundCast;
                            }
                        }
                    }
                    break;
                case GameContentParser.ContentType.CurCastItemsName:
                    {
                        if (isPreview)
                        {
                            // Unlike the skills name case, the cut-off here is attrs[0] + 1
                            // clamped at zero, with no extra one. attrs[0] = 3 gives 4, matching
                            // CurCastItems. attrs[0] = 0 gives 1, and attrs[0] = -1 gives 0.
                            int attrIndex = content.attrs[0] + 1;
                            attrIndex = Math.Max(0, attrIndex);
                            if (dictionaryCasts.Count > 0)
                            {
                                Cast cast = dictionaryCasts[0];
                                List<DropInfo> dropItems = new List<DropInfo>();
                                // Only drops whose item guid resolves in the catalog are
                                // collected, and collection stops at attrIndex + 1 entries. An
                                // unresolvable drop therefore takes no position, and the joining
                                // loop below normally writes every entry.
                                foreach (var item in cast.FilteredDropItems)
                                {
                                    if (catalog.getItemFromGuid(item.item) != null)
                                    {
                                        dropItems.Add(item);
                                        if (dropItems.Count > attrIndex)
                                        {
                                            break;
                                        }
                                    }
                                }

                                string output = "";
                                if (dropItems.Count > 0)
                                {
                                    bool isNeedComma = false;
                                    int count = 0;

                                    for (int i = 0; i < dropItems.Count; ++i)
                                    {
                                        RomItem dropItem = catalog.getItemFromGuid(dropItems[i].item);

                                        // For attrIndex 4 and drops A to E, positions 0 to 2 write
                                        // "A,B,C", and at i = 3 count is 3, so the output is
                                        // "A,B,C...". For attrIndex 1 the check fires at i = 0 and
                                        // the whole output is "...". For attrIndex 0 it never
                                        // fires, and only the first drop's name is written.
                                        if (i == attrIndex - 1 && count == i)
                                        {
                                            output += "...";
                                            break;
                                        }


                                        if (isNeedComma && dropItem != null)
                                        {
                                            output += ",";
                                        }

                                        isNeedComma = false;

                                        if (dropItem != null)
                                        {
                                            output += dropItem.name;
                                            isNeedComma = true;
                                            ++count;
                                        }
                                    }
                                }
                                else
                                {
                                    // Also reached when the cast has drops but none of them
                                    // resolve in the catalog, because those drops were never
                                    // collected.
                                    output += catalog.getGameSettings().glossary.nothing;
                                }

                                return output;

                            }
                            return "CurDictionaryItemsNameX";
                        }
                        else
                        {
                            // Same cut-off as the preview branch: attrs[0] + 1, clamped at zero.
                            int attrIndex = content.attrs[0] + 1;
                            attrIndex = Math.Max(0, attrIndex);
                            Cast cast = gameContent.Cast;
                            if (cast != null)
                            {
                                if (ShouldShowCast(cast, catalog, foundCasts))
                                {
                                    List<DropInfo> dropItems = new List<DropInfo>();
                                    foreach (var item in cast.FilteredDropItems)
                                    {
                                        if (catalog.getItemFromGuid(item.item) != null)
                                        {
                                            dropItems.Add(item);
                                            if (dropItems.Count > attrIndex)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    string output = "";
                                    if (dropItems.Count > 0)
                                    {
                                        bool isNeedComma = false;
                                        int count = 0;

                                        for (int i = 0; i < dropItems.Count; ++i)
                                        {
                                            RomItem dropItem = catalog.getItemFromGuid(dropItems[i].item);

                                            if (i == attrIndex - 1 && count == i)
                                            {
                                                output += "...";
                                                break;
                                            }


                                            if (isNeedComma && dropItem != null)
                                            {
                                                output += ",";
                                            }

                                            isNeedComma = false;

                                            if (dropItem != null)
                                            {
                                                output += dropItem.name;
                                                isNeedComma = true;
                                                ++count;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        output += catalog.getGameSettings().glossary.nothing;
                                    }

                                    return output;
                                }
                                
                                // A hidden cast shows the not-found text. A null cast breaks to
                                // the empty return.
                                return catalog.getGameSettings().glossary.notFoundCast;
                            }
                        }
                    }
                    break;
                // This is the fixed form of CurCastItemsName, equal to attrs[0] = 3 there. It
                // collects up to five resolvable drops and checks for the ellipsis at position 3.
                case GameContentParser.ContentType.CurCastItems:
                    {
                        if (isPreview)
                        {
                            if (dictionaryCasts.Count > 0)
                            {
                                Cast cast = dictionaryCasts[0];
                                List<DropInfo> dropItems = new List<DropInfo>();
                                foreach (var item in cast.FilteredDropItems)
                                {
                                    if (catalog.getItemFromGuid(item.item) != null)
                                    {
                                        dropItems.Add(item);
                                        if (dropItems.Count > 4)
                                        {
                                            break;
                                        }
                                    }
                                }

                                string output = "";
                                if (dropItems.Count > 0)
                                {
                                    bool isNeedComma = false;
                                    int count = 0;

                                    for (int i = 0; i < dropItems.Count; ++i)
                                    {
                                        RomItem dropItem = catalog.getItemFromGuid(dropItems[i].item);

                                        // With drops A, B, C and D all in the catalog, i = 3 finds
                                        // count 3 and the result is "A,B,C...". With three drops
                                        // the loop ends first and the result is "A,B,C".
                                        if (i == 3 && count == i)
                                        {
                                            output += "...";
                                            break;
                                        }


                                        if (isNeedComma && dropItem != null)
                                        {
                                            output += ",";
                                        }

                                        isNeedComma = false;

                                        if (dropItem != null)
                                        {
                                            output += dropItem.name;
                                            isNeedComma = true;
                                            ++count;
                                        }
                                    }
                                }
                                else
                                {
                                    output += catalog.getGameSettings().glossary.nothing;
                                }

                                return output;

                            }
                            return "CurDictionaryItemsName";
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            if (cast != null)
                            {
                                if (ShouldShowCast(cast, catalog, foundCasts))
                                {
                                    // The live branch repeats the preview flow on the current
                                    // cast. Unresolvable drops are dropped before counting, and
                                    // the nothing text is used when none remain.
                                    List<DropInfo> dropItems = new List<DropInfo>();
                                    foreach (var item in cast.FilteredDropItems)
                                    {
                                        if (catalog.getItemFromGuid(item.item) != null)
                                        {
                                            dropItems.Add(item);
                                            if (dropItems.Count > 4)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    string output = "";
                                    if (dropItems.Count > 0)
                                    {
                                        bool isNeedComma = false;
                                        int count = 0;

                                        for (int i = 0; i < dropItems.Count; ++i)
                                        {
                                            RomItem dropItem = catalog.getItemFromGuid(dropItems[i].item);

                                            if (i == 3 && count == i)
                                            {
                                                output += "...";
                                                break;
                                            }


                                            if (isNeedComma && dropItem != null)
                                            {
                                                output += ",";
                                            }

                                            isNeedComma = false;

                                            if (dropItem != null)
                                            {
                                                output += dropItem.name;
                                                isNeedComma = true;
                                                ++count;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        output += catalog.getGameSettings().glossary.nothing;
                                    }

                                    return output;
                                }
                                
                                return catalog.getGameSettings().glossary.notFoundCast;
                            }
                        }
                    }
                    break;

                // attrs[0], held in competitor or attr, selects one habitat string. An index past
                // the end, or a null or empty entry, yields an empty string.
                case GameContentParser.ContentType.CurCastHabitats:
                    {
                        int competitor;
                        Cast cast;
                        if (isPreview)
                        {
                            competitor = content.attrs[0];
                            if (dictionaryCasts.Count > 0)
                            {
                                cast = dictionaryCasts[0];
                                if (cast.habitats.Count > competitor)
                                {
                                    var output = cast.habitats[competitor];
                                    if (string.IsNullOrEmpty(output))
                                    {
                                        return "";
                                    }
                                    return output;
                                }
                                return "";
                            }
                            // Returned only when there are no sample casts. A sample cast with too
                            // few habitats returns empty above instead.
                            return $"CurrentDictionaryHabitatX";
                        }
                        else
                        {
                            Cast cast1 = gameContent.Cast;
                            int attr = content.attrs[0];
                            if (cast1 != null)
                            {
                                // Unlike most text cases, a hidden cast gets an empty string here,
                                // not the not-found text.
                                if (ShouldShowCast(cast1, catalog, foundCasts))
                                {
                                    if (cast1.habitats.Count > attr)
                                    {
                                        var output = cast1.habitats[attr];
                                        if (string.IsNullOrEmpty(output))
                                        {
                                            return "";
                                        }
                                        return output;
                                    }
                                    return "";
                                }
                                return "";
                            }
                        }
                    }
                    break;
                // Single-habitat form of the case above, with the index fixed at 0 in both preview
                // and live mode.
                case GameContentParser.ContentType.CurCastHabitat:
                    {
                        int competitor;
                        Cast cast;
                        if (isPreview)
                        {
                            competitor = 0;
                            if (dictionaryCasts.Count > 0)
                            {
                                cast = dictionaryCasts[0];
                                if (cast.habitats.Count > competitor)
                                {
                                    var output = cast.habitats[competitor];
                                    if (string.IsNullOrEmpty(output))
                                    {
                                        return "";
                                    }
                                    return output;
                                }
                                return "";
                            }
                            return $"CurrentDictionaryHabitat";
                        }
                        else
                        {
                            Cast cast1 = gameContent.Cast;
                            int attr = 0;
                            if (cast1 != null)
                            {
                                if (ShouldShowCast(cast1, catalog, foundCasts))
                                {
                                    if (cast1.habitats.Count > attr)
                                    {
                                        var output = cast1.habitats[attr];
                                        if (string.IsNullOrEmpty(output))
                                        {
                                            return "";
                                        }
                                        return output;
                                    }
                                    return "";
                                }
                                return "";
                            }
                        }
                    }
                    break;
                case GameContentParser.ContentType.CurCastSkillName:
                    if (isPreview)
                    {
                        // The preview clamps an index past the end to the last skill, so the slot
                        // shows a name, or the nothing text when that guid does not resolve. A
                        // negative index is not clamped.
                        int idx = content.attrs[0];
                        // With no sample casts the preview falls through to break and the empty
                        // return, without a label.
                        if (dictionaryCasts.Count > 0)
                        {
                            List<SkillInfo> skillInfos = dictionaryCasts[0].FiltererdavailableSkills;
                            if (skillInfos.Count > 0)
                            {
                                if (idx >= skillInfos.Count)
                                {
                                    idx = skillInfos.Count - 1;
                                }
                                return catalog.getItemFromGuid(skillInfos[idx].skill)?.Name ?? catalog.getGameSettings().glossary.nothing;
                            }
                            else if (idx == 0)
                            {
                                return catalog.getGameSettings().glossary.nothing;
                            }
                            return "CurDictionarySkillNameX";
                        }
                    }
                    else
                    {
                        // The live branch does not clamp: an index past the end gives an empty
                        // string, and an unresolvable guid gives empty rather than the nothing
                        // text.
                        Cast cast = gameContent.Cast;
                        int idx = content.attrs[0];
                        if (cast != null)
                        {
                            if (ShouldShowCast(cast, catalog, foundCasts))
                            {
                                List<SkillInfo> skillInfos = cast.FiltererdavailableSkills;
                                if (skillInfos.Count > 0)
                                {
                                    if (skillInfos.Count > idx)
                                    {
                                        return catalog.getItemFromGuid(skillInfos[idx].skill)?.Name ?? "";
                                    }
                                    return "";
                                }
                                else if (idx == 0)
                                {
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                                return "";
                            }
                            // A hidden cast shows the not-found text. A null cast breaks to the
                            // empty return.
                            return catalog.getGameSettings().glossary.notFoundCast;
                        }
                    }
                    break;
                // Same rules as CurCastSkillName, applied to drop items. FilteredDropItems is
                // indexed directly here, so unresolvable drops still take a position, unlike in
                // the list cases above.
                case GameContentParser.ContentType.CurCastItemName:
                    if (isPreview)
                    {
                        int idx = content.attrs[0];
                        if (dictionaryCasts.Count > 0)
                        {
                            var cast = dictionaryCasts[0];
                            var itemInfos = cast.FilteredDropItems;
                            if (itemInfos.Count > 0)
                            {
                                // An index past the end is clamped to the last drop. For example,
                                // with 3 drops and idx 5, item 2 is shown.
                                if (idx >= itemInfos.Count)
                                {
                                    idx = itemInfos.Count - 1;
                                }
                                return catalog.getItemFromGuid( itemInfos[idx].item)?.Name ?? catalog.getGameSettings().glossary.nothing;
                            }
                            else if (idx == 0)
                            {
                                return catalog.getGameSettings().glossary.nothing;
                            }
                            return "CurDictionaryItemNameX";
                        }
                    }
                    else
                    {
                        // In the live branch an index past the end gives an empty string and an
                        // unresolvable item gives empty. An empty drop list shows the nothing text
                        // only at index 0.
                        Cast cast = gameContent.Cast;
                        int idx = content.attrs[0];
                        if (cast != null)
                        {
                            if (ShouldShowCast(cast, catalog, foundCasts))
                            {
                                var itemInfos = cast.FilteredDropItems;
                                if (itemInfos.Count > 0)
                                {
                                    if (itemInfos.Count > idx)
                                    {
                                        return catalog.getItemFromGuid(itemInfos[idx].item)?.Name ?? "";
                                    }
                                    return "";
                                }
                                else if (idx == 0)
                                {
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                                return "";
                            }
                            return catalog.getGameSettings().glossary.notFoundCast;
                        }
                    }
                    break;

                case GameContentParser.ContentType.CurCastAttributeInFront: // アトリビュート
                                                                            // 画像
                    if (isPreview)
                    {
                        // The preview draws the first attribute in the catalog's filtered
                        // attribute list. Like the job icon preview, it does not run the
                        // IsContentIncluded check.
                        List<RomItem> attrList = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);
                        if (attrList.Count > 0)
                        {
                            owner.SetAttributeIconThumbnail(this.result, attrList[0] as Mellero.Common.Rom.Attribute);
                        }
                        else
                        {
                            return "CurDictionaryAttrIcon";
                        }
                    }
                    else
                    {
                        Cast cast = gameContent.Cast;
                        if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                        {
                            // SetCastAttributeIconThumbnail chooses the attribute from the cast
                            // itself. When nothing is stored, the check below empties the draw
                            // text.
                            owner.SetCastAttributeIconThumbnail(this.result, cast);
                        }

                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }
                    }
                    break;

                case GameContentParser.ContentType.CurCastResistance: // アトリビュート
                                                                      // 耐性画像
                    if (isPreview)
                    {
                        List<RomItem> attrList = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);
                        // attrs[0] indexes the catalog's attribute list in preview. When the list
                        // is empty or too short, the label is returned instead of an icon.
                        if (attrList.Count > 0 && attrList.Count > content.attrs[0])
                        {
                            owner.SetAttributeIconThumbnail(this.result, attrList[content.attrs[0]] as Mellero.Common.Rom.Attribute);
                        }
                        else
                        {
                            return "CurDictionaryResIconX";
                        }
                    }
                    else
                    {
                        Cast cast = gameContent.Cast;
                        if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                        {
                            // The same attrs[0] tells the owner which resistance of the live cast
                            // to draw.
                            owner.SetCastResistanceIconThumbnail(this.result, cast, content.attrs[0]);
                        }

                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }
                    }
                    break;

                case GameContentParser.ContentType.CurCastResistanceValue: // アトリビュート
                                                                           // 耐性値
                    {
                        if (isPreview)
                        {
                            // The preview always shows a fixed "0" for the resistance value,
                            // without consulting any cast.
                            return "0";
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                            {
                                // The resistance text comes from owner.GetCastResistance for the
                                // attribute index in attrs[0]. A null or hidden cast falls through
                                // to the empty return.
                                return owner.GetCastResistance(cast, content.attrs[0]);
                            }
                        }
                    }
                    return "";

                case GameContentParser.ContentType.CurCastExtraParam: // 追加パラメータ
                    {
                        if (isPreview)
                        {
                            if (dictionaryCasts.Count > 0)
                            {
                                // content.option is passed to the owner, which picks the extra
                                // parameter. Both preview and live mode use the same call.
                                return owner.GetCastExtraParameter(dictionaryCasts[0], content.option);
                            }
                            return "CurDictionaryExtraParam";
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                            {
                                return owner.GetCastExtraParameter(cast, content.option);
                            }
                        }
                    }
                    return "";

                case GameContentParser.ContentType.CurCastItem: // アイテム画像
                    {
                        // idx selects one entry of FilteredDropItems. That list is indexed
                        // directly, so unresolvable drops also take a position.
                        int idx = content.attrs[0];

                        if (isPreview)
                        {
                            if (dictionaryCasts.Count > 0)
                            {
                                Cast cast = dictionaryCasts[0];
                                if (cast.FilteredDropItems.Count > 0)
                                {
                                    // Clamps idx into the valid range, so with 5 drops idx 7
                                    // becomes 4 and idx -2 becomes 0.
                                    idx = Util.Clamp(idx, 0, cast.FilteredDropItems.Count - 1);
                                    RomItem item = catalog.getItemFromGuid(cast.FilteredDropItems[idx].item);
                                    // The catalog item is converted with as NItem before being
                                    // drawn. The preview returns empty only when the icon was set.
                                    // A missing item, an empty drop list or a false return all
                                    // give the label.
                                    if (item != null && owner.SetItemIconThumbnail(this.result, item as NItem))
                                    {
                                        return "";
                                    }
                                }
                            }
                            return "CurDictionaryItemIcon";
                        }
                        else
                        {
                            Cast cast = gameContent.Cast;
                            if (cast != null && ShouldShowCast(cast, catalog, foundCasts))
                            {
                                // Outside preview an out-of-range index draws nothing, and the
                                // check below then empties the draw text.
                                if (cast.FilteredDropItems.Count > idx)
                                {
                                    RomItem item = catalog.getItemFromGuid(cast.FilteredDropItems[idx].item);
                                    if (item != null)
                                    {
                                        owner.SetItemIconThumbnail(this.result, item as NItem);
                                    }
                                }
                            }

                            if (!this.result.IsContentIncluded())
                            {
                                this.result.DrawText = "";
                            }
                        }
                    }
                    break;
            }

            // Shared exit for every case that breaks. Picture cases rely on it, since their value
            // lives in result rather than in the returned string.
            return "";
        }

        /// <summary>
        /// Decides whether a cast's details may be shown. A null cast is never shown. When
        /// showOnlyFoundCast is off, every cast is shown. Otherwise only casts whose guId is in the
        /// found list are shown. For example, with the setting on and an empty found list, every
        /// cast is hidden and the text cases fall back to the not-found text or empty strings.
        /// </summary>
        private bool ShouldShowCast(Cast cast, Catalog catalog, List<Guid> foundCasts)
        {
            if(cast == null)
            {
                return false;
            }

            // The setting is read from the catalog on every call, so a change applies from the
            // next call on.
            if (!catalog.getGameSettings().showOnlyFoundCast)
            {
                return true;
            }

            // List.Contains compares the guids one by one, so each call scans the party's found
            // list once.
            if(foundCasts.Contains(cast.guId))
            {
                return true;
            }

            return false;
        }


    }
}

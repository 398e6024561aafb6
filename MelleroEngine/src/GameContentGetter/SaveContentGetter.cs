/*
 * Resolves save-slot placeholders on a screen into text or images. GetContent switches on
 * content.type and, for the slot given by index, either returns sample values in preview mode (a
 * fixed label, or data taken from the catalog's cast, job and condition lists) or reads that
 * slot's cached save through gameContent.GetGameDataCache(catalog, index) and formats its map,
 * timestamp, play time, party, money or variables. Live reads tag result.ElementType as Save or
 * SaveParty. Image cases fill result through owner helpers and then break to the trailing empty
 * return. Missing data yields an empty string, sometimes with forceEmptyText raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Content getter for save-slot elements. It declares no fields of its own and reads content,
    /// result, index, isPreview, catalog, gameContent and owner from the base class. Here index
    /// selects which save slot is read, and in a few preview cases which sample cast or job is
    /// shown.
    /// </summary>
    class SaveContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Forwards every argument unchanged to the base constructor. The isPreview flag passed
        /// here decides, in each case of GetContent, whether sample text or real save data is
        /// produced.
        /// </summary>
        internal SaveContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        { }

        /// <summary>
        /// Returns the text for the current element. Of the ref parameters only forceEmptyText is
        /// ever written here: it is set true when a single date field, the seconds field or a party
        /// status has no save data behind it. needChangeSize and refStatusUpDown pass through
        /// untouched. Cases that end in break, and any content type not listed, return the empty
        /// string at the bottom of the method.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
        {
            switch (content.type)
            {
                // Slot label. Preview always shows the glossary's no-save text. In live mode the
                // same text appears only when the slot has no cached data, and an occupied slot
                // yields an empty string, so the element works as an empty-slot marker.
                case GameContentParser.ContentType.GC_SAVE:
                    // In the first three cases ElementType is set before any preview check, so it
                    // is tagged in preview mode as well. Most later cases tag it only on the live
                    // path.
                    result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                    if (isPreview)
                    {
                        return catalog.getGameSettings().glossary.noSaveData;
                    }
                    else if (gameContent.GetGameDataCache(catalog, index) == null)
                    {
                        return catalog.getGameSettings().glossary.noSaveData;
                    }
                    else
                    {
                        return "";
                    }
                case GameContentParser.ContentType.GC_SAVE_TITLE:
                    result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                    // With autosave on, slot 0 is the autosave slot and later slots keep their raw
                    // index as the number, so index 2 formats saveData with 2. With autosave off
                    // every slot is shifted by one, so index 2 formats with 3 and the first manual
                    // slot shows 1.
                    if (catalog.getGameSettings().autoSave)
                    {
                        if (index == 0)
                        {
                            return catalog.getGameSettings().glossary.autoSave;
                        }
                        else
                        {
                            // saveData is used as a composite format string, so its {0} receives
                            // the slot number. A glossary string without a placeholder would show
                            // the same text for every slot.
                            return string.Format(catalog.getGameSettings().glossary.saveData, index);
                        }
                    }
                    else
                    {
                        return string.Format(catalog.getGameSettings().glossary.saveData, index + 1);
                    }
                case GameContentParser.ContentType.GC_SAVE_NUMBER:
                    result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                    // Adds the configured start index to the zero-based slot index. With
                    // SaveDataStartIndex 1, index 0 prints 1 and index 4 prints 5. Preview and
                    // live print the same number, because neither reads the save.
                    return (index + catalog.getGameSettings().SaveDataStartIndex).ToString();

                case GameContentParser.ContentType.GC_SAVE_MAP:
                    // Preview prints a fixed label. Live mode reads the start map guid from the
                    // cached save and looks it up in the catalog.
                    if (isPreview)
                    {
                        return "Save Map Name";
                    }
                    else
                    {
                        var cache = gameContent.GetGameDataCache(catalog, index);
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                        var name = "";
                        // No cached data leaves name empty. A guid the catalog cannot resolve
                        // yields the fallback label instead, so a missing map entry can be told
                        // apart from an empty slot.
                        if (cache?.data != null)
                        {
                            var item = catalog.getItemFromGuid(cache.data.start.map);
                            name = item != null ? item.name : "Map Name";
                        }
                        return name;
                    }
                case GameContentParser.ContentType.GC_SAVE_DATETIME:
                    {
                        // Only the exact culture name ja-JP selects the year-first layout. Every
                        // other culture, including the neutral Japanese culture, gets month-first.
                        // In a .NET custom format string the slashes and colons are replaced by
                        // the current culture's date and time separators, so the printed
                        // separators can differ from these patterns.
                        var isJp = CultureInfo.CurrentCulture.Name == "ja-JP";
                        // This local result shadows the inherited result field, which is why the
                        // element type below is written through this.result.
                        var result = isPreview ? (isJp ? "YYYY/MM/DD HH:mm:SS" : "MM/DD/YYYY HH:mm:SS") : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            var dateTime = gameContent.GetGameDataCache(catalog, index)?.saveDateTime;
                            if (dateTime != null)
                            {
                                result = isJp ? dateTime.Value.ToString("yyyy/MM/dd HH:mm:ss") : dateTime.Value.ToString("MM/dd/yyyy HH:mm:ss");
                            }
                            else
                            {
                                // A slot without a save time returns empty here without raising
                                // forceEmptyText, unlike the single-field date cases below.
                                return "";
                            }
                        }
                        return result;
                    }
                case GameContentParser.ContentType.GC_SAVE_DATETIME_DATE:
                    {
                        var isJp = CultureInfo.CurrentCulture.Name == "ja-JP";
                        // Date-only text comes from the stored saveDate string rather than from
                        // saveDateTime. Its layout therefore follows however that string was
                        // written, not the culture check; the culture check here only picks the
                        // preview placeholder.
                        var result = isPreview ? (isJp ? "YY/MM/DD" : "MM/DD/YY") : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            var date = gameContent.GetGameDataCache(catalog, index)?.saveDate;
                            if (!string.IsNullOrEmpty(date))
                            {
                                // Splits on single spaces and keeps the first piece, so a value of
                                // the form "A B" yields "A". String.Split returns at least one
                                // element for a non-empty string, so a value without a space is
                                // returned whole.
                                var splitted = date.Split(' ');
                                if (splitted.Length != 0)
                                {
                                    result = splitted[0];
                                }
                            }
                        }
                        return result;
                    }
                case GameContentParser.ContentType.GC_SAVE_DATETIME_YEAR:
                    {
                        // The year, month, day, hour, minute and second cases share one shape.
                        // Preview shows a letter placeholder, and live mode formats one field of
                        // saveDateTime. A missing time raises forceEmptyText and yields empty.
                        var result = isPreview ? "YYYY" : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            var dateTime = gameContent.GetGameDataCache(catalog, index)?.saveDateTime;
                            if (dateTime != null)
                            {
                                // yyyy gives the year as at least four digits, padded with leading
                                // zeros for small years.
                                result = dateTime.Value.ToString("yyyy");
                            }
                            else
                            {
                                forceEmptyText = true;
                                return "";
                            }
                        }
                        return result;
                    }
                case GameContentParser.ContentType.GC_SAVE_DATETIME_MONTH:
                    {
                        var result = isPreview ? "MM" : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            var dateTime = gameContent.GetGameDataCache(catalog, index)?.saveDateTime;
                            if (dateTime != null)
                            {
                                // Uppercase MM is the two-digit month. The minute case below uses
                                // lowercase mm.
                                result = dateTime.Value.ToString("MM");
                            }
                            else
                            {
                                forceEmptyText = true;
                                return "";
                            }
                        }
                        return result;
                    }
                case GameContentParser.ContentType.GC_SAVE_DATETIME_DAY:
                    {
                        var result = isPreview ? "DD" : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            var dateTime = gameContent.GetGameDataCache(catalog, index)?.saveDateTime;
                            if (dateTime != null)
                            {
                                result = dateTime.Value.ToString("dd");
                            }
                            else
                            {
                                forceEmptyText = true;
                                return "";
                            }
                        }
                        return result;
                    }
                case GameContentParser.ContentType.GC_SAVE_DATETIME_DATE_TIME:
                    {
                        var result = isPreview ? "HH:MM:SS" : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            // Time-of-day text is the second space-separated piece of saveDate, so
                            // "A B" gives "B". A value with no space leaves result empty, and no
                            // failure path in this case sets forceEmptyText.
                            var date = gameContent.GetGameDataCache(catalog, index)?.saveDate;
                            if (!string.IsNullOrEmpty(date))
                            {
                                var splitted = date.Split(' ');
                                if (splitted.Length > 1)
                                {
                                    result = splitted[1];
                                }
                            }
                        }
                        return result;
                    }
                case GameContentParser.ContentType.GC_SAVE_DATETIME_TIME_HOUR:
                    {
                        var result = isPreview ? "HH" : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            var dateTime = gameContent.GetGameDataCache(catalog, index)?.saveDateTime;
                            if (dateTime != null)
                            {
                                // HH is the zero-padded 24-hour clock, so a save made at 9 PM
                                // prints 21.
                                result = dateTime.Value.ToString("HH");
                            }
                            else
                            {
                                forceEmptyText = true;
                                return "";
                            }
                        }
                        return result;
                    }
                case GameContentParser.ContentType.GC_SAVE_DATETIME_TIME_MINUTE:
                    {
                        // The preview placeholder reads MM, the same as the month case, while the
                        // live value uses mm, the minute specifier.
                        var result = isPreview ? "MM" : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            var dateTime = gameContent.GetGameDataCache(catalog, index)?.saveDateTime;
                            if (dateTime != null)
                            {
                                result = dateTime.Value.ToString("mm");
                            }
                            else
                            {
                                forceEmptyText = true;
                                return "";
                            }
                        }
                        return result;
                    }
                case GameContentParser.ContentType.GC_SAVE_DATETIME_TIME_SECOND:
                    {
                        var result = isPreview ? "SS" : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            var dateTime = gameContent.GetGameDataCache(catalog, index)?.saveDateTime;
                            if (dateTime != null)
                            {
                                result = dateTime.Value.ToString("ss");
                            }
                            else
                            {
                                // With no save time this case clears result.DrawText and falls
                                // through to return result, which is still the empty string. Its
                                // siblings return early instead.
                                forceEmptyText = true;
                                this.result.DrawText = "";
                            }
                        }
                        return result;
                    }
                case GameContentParser.ContentType.GC_SAVE_PLAY_TIME:
                    {
                        // Play time is formatted by the save's system data. Preview shows a fixed
                        // pattern, and a slot without data yields empty without forceEmptyText.
                        var result = isPreview ? "HH:MM:SS" : "";
                        if (!isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.Save;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                result = cache.data.system.GetPlayTime();
                            }
                        }
                        return result;
                    }
                // In the _X cases attrs[0] is the party position. Preview names the cast at that
                // position in the catalog's filtered cast list, falling back to a fixed label when
                // the list is too short. Live mode reads the saved party member.
                case GameContentParser.ContentType.GC_SAVE_PARTY_NAME_X:
                    {
                        List<RomItem> casts;
                        if (isPreview)
                        {
                            casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            if (casts.Count <= content.attrs[0])
                            {
                                return "SavePartyNameX";
                            }
                            return casts[content.attrs[0]].Name;
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var member = cache.data.party.GetMember(content.attrs[0]);
                                // A missing member, or a member without a rom record, yields
                                // empty. The name is fetched from the saved party by the rom guid
                                // rather than read from the rom, so the text comes from what the
                                // save holds for that hero.
                                if (member?.rom == null)
                                {
                                    return "";
                                }
                                return cache.data.party.getHeroName(member.rom.guId);
                            }
                        }
                    }
                    // Reached only in live mode when the slot has no data; the method then returns
                    // empty at the bottom.
                    break;
                // Same as the _X case, with the position fixed at the first party member and the
                // first catalog cast.
                case GameContentParser.ContentType.GC_SAVE_PARTY_NAME_0:
                    {
                        List<RomItem> casts;
                        if (isPreview)
                        {
                            casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            if (casts.Count <= 0)
                            {
                                return "SavePartyName";
                            }
                            return casts[0].Name;
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var member = cache.data.party.GetMember(0);
                                if (member?.rom == null)
                                {
                                    return "";
                                }
                                return cache.data.party.getHeroName(member.rom.guId);
                            }
                        }
                    }
                    break;
                case GameContentParser.ContentType.GC_SAVE_PARTY_JOB_X:
                case GameContentParser.ContentType.GC_SAVE_PARTY_SIDEJOB_X:
                    {
                        // Job and side-job share this code; isSideJob picks which rom field, or
                        // which member cast, is read.
                        bool isSideJob = content.type == GameContentParser.ContentType.GC_SAVE_PARTY_SIDEJOB_X;
                        List<RomItem> casts;
                        int cast_ind;
                        Mellero.Common.Rom.Cast cast;
                        if (isPreview)
                        {
                            casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            cast_ind = content.attrs[0];
                            // Clamps attrs[0] into the list range. With 3 casts and attrs[0] of 5,
                            // Min gives 2, and a negative value becomes 0 through Max. With an
                            // empty list Count - 1 is -1, Max lifts it to 0, and the Count >
                            // cast_ind test then fails, which leads to the fallback label.
                            cast_ind = Math.Min(cast_ind, casts.Count - 1);
                            cast_ind = Math.Max(0, cast_ind);
                            if (casts.Count > cast_ind)
                            {
                                cast = casts[cast_ind] as Mellero.Common.Rom.Cast;
                                // A job guid the catalog cannot resolve yields an empty string,
                                // not the fallback label.
                                return catalog.getItemFromGuid(isSideJob ? cast.sideJob : cast.job)?.name ?? "";
                            }
                            else
                            {
                                return isSideJob ? "SavePartySubClassX" : "SavePartyClassX";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var member = cache.data.party.GetMember(content.attrs[0]);
                                // Returns empty when the member is absent, when the selected job
                                // cast is null, or when that cast has no rom record.
                                return member != null ? (isSideJob ? member.sideJobCast : member.jobCast)?.rom?.name ?? "" : "";
                            }
                        }
                    }
                    break;
                case GameContentParser.ContentType.GC_SAVE_PARTY_JOB_NAME_0:
                case GameContentParser.ContentType.GC_SAVE_PARTY_SIDEJOB_NAME:
                    {
                        bool isSideJob = content.type == GameContentParser.ContentType.GC_SAVE_PARTY_SIDEJOB_NAME;
                        List<RomItem> casts;
                        int cast_ind;
                        Mellero.Common.Rom.Cast cast;
                        if (isPreview)
                        {
                            casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            // Preview picks the sample cast by the slot index, so different index
                            // values preview different casts, with the same clamping as the _X
                            // case. Live mode always reads member 0.
                            cast_ind = index;
                            cast_ind = Math.Min(cast_ind, casts.Count - 1);
                            cast_ind = Math.Max(0, cast_ind);
                            if (casts.Count > cast_ind)
                            {
                                cast = casts[cast_ind] as Mellero.Common.Rom.Cast;
                                return catalog.getItemFromGuid(isSideJob ? cast.sideJob : cast.job)?.name ?? "";
                            }
                            else
                            {
                                return isSideJob ? "SavePartySubClass" : "SavePartyClass";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var member = cache.data.party.GetMember(0);
                                return member != null ? (isSideJob ? member.sideJobCast : member.jobCast)?.rom?.name ?? "" : "";
                            }
                        }
                    }
                    break;
                case GameContentParser.ContentType.GC_SAVE_PARTY_JOB_LEVEL_X:
                case GameContentParser.ContentType.GC_SAVE_PARTY_SIDEJOB_LEVEL_X:
                    {
                        var isSideJob = content.type == GameContentParser.ContentType.GC_SAVE_PARTY_SIDEJOB_LEVEL_X;
                        // Level cases preview a job's level from the catalog's job list, clamped
                        // like the cast cases. Live mode instead asks owner.GetJobStatus for the
                        // member's job or side-job cast.
                        if (isPreview)
                        {
                            var jobs = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Job), true);
                            if (jobs.Count > 0)
                            {
                                var job_ind = Math.Max(0, Math.Min(content.attrs[0], jobs.Count - 1));
                                // The preview value is the job rom's own level field, not any
                                // party member's level.
                                return (jobs[job_ind] as Mellero.Common.Rom.Job).level.ToString();
                            }
                            else
                            {
                                return isSideJob ? "SavePartySubClassLevelX" : "SavePartyClassLevelX";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var member = cache.data.party.GetMember(content.attrs[0]);
                                if (member == null)
                                {
                                    // This break leaves the switch, so an absent member returns
                                    // empty through the method's last line.
                                    break;
                                }
                                var cast = isSideJob ? member.sideJobCast : member.jobCast;
                                return owner.GetJobStatus(cast, 0);
                            }
                        }
                    }
                    break;
                case GameContentParser.ContentType.GC_SAVE_PARTY_JOB_LEVEL_0:
                case GameContentParser.ContentType.GC_SAVE_PARTY_SIDEJOB_LEVEL:
                    {
                        var isSideJob = content.type == GameContentParser.ContentType.GC_SAVE_PARTY_SIDEJOB_LEVEL;
                        List<RomItem> jobs;
                        if (isPreview)
                        {
                            jobs = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Job), true);
                            if (jobs.Count > 0)
                            {
                                // The clamp is written back into index itself rather than into a
                                // local, so index holds the clamped value for the rest of this
                                // call. The preview branch returns right after.
                                index = Math.Max(0, Math.Min(index, jobs.Count - 1));
                                return (jobs[index] as Mellero.Common.Rom.Job).level.ToString();
                            }
                            else
                            {
                                return isSideJob ? "SavePartySubClassLevel" : "SavePartyClassLevel";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var member = cache.data.party.GetMember(0);
                                if (member == null)
                                {
                                    break;
                                }
                                var cast = isSideJob ? member.sideJobCast : member.jobCast;
                                return owner.GetJobStatus(cast, 0);
                            }
                        }
                    }
                    break;
                // Image cases produce no text: owner.SetPartyImageThumbnail fills result, and the
                // case breaks to the empty return. When nothing ended up in result, DrawText is
                // cleared so no leftover text is drawn in the image's place. Preview shows the
                // catalog cast at attrs[0], or a fixed label when that position is out of range.
                case GameContentParser.ContentType.GC_SAVE_PARTY_IMAGE_X:
                    {
                        if (isPreview)
                        {
                            var casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            if (casts.Count > content.attrs[0])
                            {
                                owner.SetPartyImageThumbnail(result, casts[content.attrs[0]] as Mellero.Common.Rom.Cast);
                            }
                            else
                            {
                                return "SavePartyImageX";
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                // Live mode passes the whole save data and the party position, so
                                // member lookup is left to the owner helper. With no cached data
                                // nothing is set, and DrawText is cleared below.
                                owner.SetPartyImageThumbnail(result, cache.data, content.attrs[0]);
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                    }
                // Same flow as the _X image case, with the position fixed at 0.
                case GameContentParser.ContentType.GC_SAVE_PARTY_IMAGE_0:
                    {
                        if (isPreview)
                        {
                            var casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            if (casts.Count > 0)
                            {
                                owner.SetPartyImageThumbnail(result, casts[0] as Mellero.Common.Rom.Cast);
                            }
                            else
                            {
                                return "SavePartyImage";
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                owner.SetPartyImageThumbnail(result, cache.data, 0);
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                    }
                // Icon variant. In preview the helper's boolean result is checked, and false
                // returns the label text so the element still shows something. The live call's
                // result is not checked; that path only falls back to clearing DrawText.
                case GameContentParser.ContentType.GC_SAVE_PARTY_IMAGE_ICON_X:
                    {
                        if (isPreview)
                        {
                            var casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            if (casts.Count > content.attrs[0])
                            {
                                if (!owner.SetPartyIconThumbnail(result, casts[content.attrs[0]] as Mellero.Common.Rom.Cast))
                                {
                                    return "SavePartyImageIconX";
                                }
                            }
                            else
                            {
                                return "SavePartyImageIconX";
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                owner.SetPartyIconThumbnail(result, cache.data, content.attrs[0]);
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                    }
                case GameContentParser.ContentType.GC_SAVE_PARTY_IMAGE_ICON_0:
                    {
                        if (isPreview)
                        {
                            var casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            // Preview picks the sample cast by the slot index, while live mode
                            // reads party position 0.
                            if (casts.Count > index)
                            {
                                if (!owner.SetPartyIconThumbnail(result, casts[index] as Mellero.Common.Rom.Cast))
                                {
                                    return "SavePartyImageIcon";
                                }
                            }
                            else
                            {
                                return "SavePartyImageIcon";
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                owner.SetPartyIconThumbnail(result, cache.data, 0);
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                    }
                // Full party graphic through owner.SetPartyThumbnail, following the same
                // fill-then-clear pattern as the portrait cases.
                case GameContentParser.ContentType.GC_SAVE_PARTY_X:
                    {
                        if (isPreview)
                        {
                            var casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            if (casts.Count > content.attrs[0])
                            {
                                owner.SetPartyThumbnail(result, casts[content.attrs[0]] as Mellero.Common.Rom.Cast);
                            }
                            else
                            {
                                return "SavePartyGraphicX";
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                owner.SetPartyThumbnail(result, cache.data, content.attrs[0]);
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                    }
                case GameContentParser.ContentType.GC_SAVE_PARTY_0:
                    {
                        if (isPreview)
                        {
                            var casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            if (casts.Count > 0)
                            {
                                owner.SetPartyThumbnail(result, casts[0] as Mellero.Common.Rom.Cast);
                            }
                            else
                            {
                                return "SavePartyGraphic";
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                owner.SetPartyThumbnail(result, cache.data, 0);
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                            break;
                        }
                    }
                // attrs[0] is the party position and attrs[1] selects which status to show;
                // growthFactor is passed along to the owner helpers. Preview clamps the position
                // like the job cases and asks GetCastStatus for the catalog cast, substituting a
                // label when it returns null or empty.
                case GameContentParser.ContentType.GC_SAVE_PARTY_STATUS_XY:
                    {
                        List<RomItem> casts;
                        int cast_ind;
                        string ff;
                        if (isPreview)
                        {
                            casts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            cast_ind = content.attrs[0];
                            cast_ind = Math.Min(cast_ind, casts.Count - 1);
                            cast_ind = Math.Max(0, cast_ind);
                            ff = owner.GetCastStatus(cast_ind, content.attrs[1], content.growthFactor);
                            if (string.IsNullOrEmpty(ff))
                            {
                                return "SavePartyStatusXY";
                            }
                            else
                            {
                                return ff;
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var member = cache.data.party.GetMember(content.attrs[0]);
                                // The member is passed even when GetMember finds nobody.
                                // Formatting, and any handling of a missing member, belong to
                                // GetHeroStatus.
                                return owner.GetHeroStatus(member, content.attrs[1], content.growthFactor);
                            }
                            // No cached data raises forceEmptyText along with the empty result.
                            forceEmptyText = true;
                            return "";
                        }
                    }
                case GameContentParser.ContentType.GC_SAVE_PARTY_STATUS_X:
                    {
                        string ff;
                        if (isPreview)
                        {
                            // The single-attribute form uses attrs[0] as the status selector and
                            // always targets the first cast or member.
                            ff = owner.GetCastStatus(0, content.attrs[0], content.growthFactor);
                            if (string.IsNullOrEmpty(ff))
                            {
                                return "SavePartyStatusX";
                            }
                            else
                            {
                                return ff;
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var member = cache.data.party.GetMember(0);
                                return owner.GetHeroStatus(member, content.attrs[0], content.growthFactor);
                            }
                            forceEmptyText = true;
                            return "";
                        }
                    }
                // Condition text for party position attrs[0] and condition slot attrs[1]. Preview
                // shows the catalog condition at position attrs[1], or a label when the list is
                // too short.
                case GameContentParser.ContentType.GC_SAVE_PARTY_CON_X:
                    {
                        if (isPreview)
                        {
                            var conditions = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Condition), true);
                            if (conditions.Count > 0 && conditions.Count > content.attrs[1])
                            {
                                return conditions[content.attrs[1]].name;
                            }
                            else
                            {
                                return "SavePartyConX";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var hero = cache.data.party.GetMember(content.attrs[0]);
                                if (hero != null)
                                {
                                    // A hero with no conditions shows the glossary's normal text
                                    // only in slot 0. Other slots go to SetConditionName, and an
                                    // empty answer breaks out so the method returns empty.
                                    if (hero.conditionInfoDic.Count == 0 && content.attrs[1] == 0)
                                    {
                                        return catalog.getGameSettings().glossary.normal;
                                    }
                                    var text = owner.SetConditionName(hero.conditionInfoDic, content.attrs[1]);
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        return text;
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Same as the _X condition case for party position 0, with attrs[0] as the
                // condition slot.
                case GameContentParser.ContentType.GC_SAVE_PARTY_CON_NAME_X:
                    {
                        if (isPreview)
                        {
                            var conditions = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Condition), true);
                            if (conditions.Count > 0 && conditions.Count > content.attrs[0])
                            {
                                return conditions[content.attrs[0]].name;
                            }
                            else
                            {
                                return "SavePartyConX";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var hero = cache.data.party.GetMember(0);
                                if (hero != null)
                                {
                                    if (hero.conditionInfoDic.Count == 0 && content.attrs[0] == 0)
                                    {
                                        return catalog.getGameSettings().glossary.normal;
                                    }
                                    var text = owner.SetConditionName(hero.conditionInfoDic, content.attrs[0]);
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        return text;
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Condition summary for the first member. An empty condition set shows the normal
                // text; otherwise SetConditionName is called with -1 in place of a slot number.
                case GameContentParser.ContentType.GC_SAVE_PARTY_CON_NAMES:
                    {
                        if (isPreview)
                        {
                            var conditions = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Condition), true);
                            if (conditions.Count > 0)
                            {
                                return conditions[0].name;
                            }
                            else
                            {
                                return "PartyCon";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var hero = cache.data.party.GetMember(0);
                                if (hero == null)
                                {
                                    break;
                                }
                                if (hero.conditionInfoDic.Count == 0)
                                {
                                    return catalog.getGameSettings().glossary.normal;
                                }
                                var text = owner.SetConditionName(hero.conditionInfoDic, -1);
                                if (!string.IsNullOrEmpty(text))
                                {
                                    return text;
                                }
                            }
                        }
                    }
                    break;
                case GameContentParser.ContentType.GC_SAVE_PARTY_CON_ICON_X:
                    {
                        if (isPreview)
                        {
                            var conditions = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Condition), true);
                            if (conditions.Count > 0 && conditions.Count > content.attrs[1])
                            {
                                // Preview takes the catalog condition at attrs[1]. Live mode hands
                                // the hero's whole condition dictionary and the slot to the owner
                                // helper.
                                owner.SetConditionIconThumbnail(result, conditions[content.attrs[1]] as Mellero.Common.Rom.Condition);
                            }
                            else
                            {
                                return "SavePartyConIconXY";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var hero = cache.data.party.GetMember(content.attrs[0]);
                                if (hero != null)
                                {
                                    owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, content.attrs[1]);
                                }
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                        }
                    }
                    break;

                // Icon variant for party position 0, with attrs[0] as the condition slot in live
                // mode.
                case GameContentParser.ContentType.GC_SAVE_PARTY_CON_ICON_0:
                    {
                        if (isPreview)
                        {
                            var cons = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Condition), true);
                            if (cons.Count > 0 && cons.Count > content.attrs[0])
                            {
                                owner.SetConditionIconThumbnail(result, cons[0] as Mellero.Common.Rom.Condition);
                            }
                            else
                            {
                                return "SavePartyConIconX";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var hero = cache.data.party.GetMember(0);
                                if (hero != null)
                                {
                                    owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, content.attrs[0]);
                                }
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                        }
                    }
                    break;
                // Shows the icon of one condition the first member has. The code walks the
                // catalog's condition list in order and stops at the first condition whose guid is
                // a key in the hero's conditionInfoDic, so catalog order, not dictionary order,
                // decides which icon is shown.
                case GameContentParser.ContentType.GC_SAVE_PARTY_CON_ICON_NAME:
                    {
                        if (isPreview)
                        {
                            var conditions = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Condition), true);
                            if (conditions.Count > 0)
                            {
                                owner.SetConditionIconThumbnail(result, conditions[0] as Mellero.Common.Rom.Condition);
                            }
                            else
                            {
                                return "SavePartyConIcon";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            if (cache?.data != null)
                            {
                                var hero = cache.data.party.GetMember(0);
                                if (hero != null && hero.conditionInfoDic.Count > 0)
                                {
                                    foreach (Mellero.Common.Rom.Condition condition in Catalog.sInstance.getFilteredItemList(typeof(Mellero.Common.Rom.Condition), true))
                                    {
                                        if (hero.conditionInfoDic.ContainsKey(condition.guId))
                                        {
                                            owner.SetConditionIconThumbnail(result, condition);
                                            // This break leaves only the foreach; the case's own
                                            // break follows after the DrawText check.
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!result.IsContentIncluded())
                            {
                                result.DrawText = "";
                            }
                        }
                    }
                    break;
                // Preview prints 0. Live mode prints the saved party money, or empty when the slot
                // has no data.
                case GameContentParser.ContentType.GC_SAVE_PARTY_MONEY:
                    {
                        if (isPreview)
                        {
                            return "0";
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            return cache?.data?.party.GetMoney().ToString() ?? "";
                        }
                    }
                // content.option identifies the variable, and its string value is passed through
                // owner.ReplaceVariableString before it is returned. With no cached data the
                // helper receives null, and a null from the helper becomes empty.
                case GameContentParser.ContentType.GC_SAVE_VARIABLE:
                    {
                        if (isPreview)
                        {
                            return "0";
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            var cache = gameContent.GetGameDataCache(catalog, index);
                            var name = cache?.data?.system?.GetVariableReference(content.option, Guid.Empty)?.getString();
                            name = owner.ReplaceVariableString(name);
                            return name ?? "";
                        }
                    }
                case GameContentParser.ContentType.GC_SAVE_VARIABLE_ARRAY:
                    {
                        if (isPreview)
                        {
                            return "0";
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            // An array element needs at least one attribute holding a non-negative
                            // array index; anything else returns empty. content.option names the
                            // array.
                            if (content.attrs.Count > 0)
                            {
                                var arrayIndex = content.attrs[0];
                                if (arrayIndex >= 0)
                                {
                                    var name = gameContent.GetGameDataCache(catalog, index)?.data?.system?.GetVariableReferenceFromArray(content.option, arrayIndex)?.getString();
                                    name = owner.ReplaceVariableString(name);
                                    return name ?? "";
                                }
                            }
                            return "";
                        }
                    }
            }
            // Reached by every case that ends in break and by content types this getter does not
            // handle. The image cases rely on it, since their output lives in result rather than
            // in the returned text.
            return "";
        }
    }
}

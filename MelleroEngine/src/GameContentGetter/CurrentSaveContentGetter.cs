/*
 * Turns one save-related text element into the string to draw. Each ContentType arm reads from the
 * current save. GetContent overrides the base getter. When isPreview is set, it returns a
 * placeholder label or sample data taken from the catalog's Cast, Job or Condition lists;
 * otherwise it reads gameContent.SaveData and the GameDataManager inside it. The plain Member
 * kinds take the party slot from content.attrs[0], while the Num kinds take it from the inherited
 * index and read their remaining attributes one position earlier. Live party arms tag result as
 * SaveParty, image arms let owner fill result and clear DrawText when no content was set, and any
 * arm that finds nothing ends in an empty string.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Common.GameData;
using ContentType = Mellero.Common.Rom.GameContentParser.ContentType;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Declares no fields of its own. The catalog, content, gameContent, result, owner, index and
    /// isPreview members that GetContent reads are reached through the base class set up by the
    /// constructor.
    /// </summary>
    internal class CurrentSaveContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Passes every argument straight to the base constructor. The isPreview flag given here
        /// decides, in every case of GetContent, whether placeholder text or live save data is
        /// produced.
        /// </summary>
        internal CurrentSaveContentGetter(
            GameMain gameMain,
            Catalog catalog,
            DictionaryProperty dictionaryProperty,
            bool isPreview,
            bool isThumbnail
            ) : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// Returns the text for the current content element. The three ref flags are never assigned
        /// here, so they reach the caller unchanged. Side effects go only to the shared result
        /// object: its ElementType, its DrawText, and whatever the owner's thumbnail setters write
        /// into it.
        /// </summary>
        protected override string GetContent(
            ref bool needChangeSize,
            ref bool forceEmptyText,
            ref Mellero.Common.Rom.GameContentParser.StatusUpDown refStatusUpDown
            )
        {
            // Arms that end in break instead of return fall through to the final return of an
            // empty string, which is the common "nothing to show" outcome.
            switch (content.type)
            {
                case ContentType.SaveMapName:
                    {
                        // In preview the fixed label is returned. In live mode the value starts
                        // empty and is replaced below.
                        string mapName = isPreview ? "Save Map Name" : "";
                        if (!isPreview)
                        {
                            if (gameContent.SaveData == null)
                            {
                                mapName = "";
                            }
                            else
                            {
                                // Looks up the save's starting map by its guid in the catalog. The
                                // as-cast yields null both when the guid finds nothing and when it
                                // finds an item that is not a Map.
                                Map map = catalog.getItemFromGuid(gameContent.SaveData.SaveData.start.map) as Map;
                                // An unresolved map shows the literal "Map Name". This differs
                                // from a missing save, which gives an empty string.
                                mapName = (map != null) ? map.name : "Map Name";
                            }
                        }
                        return mapName;
                    }
                case ContentType.SaveYMDHMS:
                    {
                        // Compares the full culture name exactly. Only ja-JP gets year-first
                        // order; the neutral "ja" and every other culture use month-first.
                        bool isJP = CultureInfo.CurrentCulture.Name == "ja-JP" ? true : false;
                        // The preview shows the layout pattern itself, so the element can be sized
                        // before any save exists.
                        string dateStr = isPreview ? (isJP ? "YYYY/MM/DD HH:mm:SS" : "MM/DD/YYYY HH:mm:SS") : "";
                        if (!isPreview)
                        {
                            if (gameContent.SaveData != null)
                            {
                                // The timestamp comes from the save wrapper, not from the
                                // GameDataManager inside it.
                                DateTime dt = gameContent.SaveData.DateTime;
                                if (isJP)
                                {
                                    // In a .NET custom format, "/" and ":" are replaced by the
                                    // current culture's date and time separators, so the printed
                                    // separators can differ from the pattern. HH is the 24-hour
                                    // clock.
                                    dateStr = dt.ToString("yyyy/MM/dd HH:mm:ss");
                                }
                                else
                                {
                                    dateStr = dt.ToString("MM/dd/yyyy HH:mm:ss");
                                }
                            }
                            else
                            {
                                // With no save, the glossary's "no save data" wording is shown.
                                // The other date and time arms show an empty string in this case.
                                dateStr = catalog.getGameSettings().glossary.noSaveData;
                            }
                        }
                        return dateStr;
                    }
                case ContentType.SaveYMD:
                    {
                        bool isJP = CultureInfo.CurrentCulture.Name == "ja-JP" ? true : false;
                        // This arm uses two-digit years (yy), unlike the four-digit yyyy of the
                        // full timestamp arm.
                        string dateStr = isPreview ? (isJP ? "YY/MM/DD" : "MM/DD/YY") : "";
                        // Preview mode and a missing save both leave dateStr as it was set above:
                        // the pattern in preview, empty otherwise.
                        if (!isPreview && gameContent.SaveData != null)
                        {
                            DateTime dt = gameContent.SaveData.DateTime;
                            if (isJP)
                            {
                                dateStr = dt.ToString("yy/MM/dd");
                            }
                            else
                            {
                                dateStr = dt.ToString("MM/dd/yy");
                            }
                        }
                        return dateStr;
                    }
                case ContentType.SaveYear:
                    {
                        // The single-field arms for year, month, day, hour, minute and second
                        // share one shape: a preview label, the formatted field when a save
                        // exists, and otherwise an empty return with DrawText cleared on result.
                        string yearStr = isPreview ? "YYYY" : "";
                        if (!isPreview)
                        {
                            if (gameContent.SaveData != null)
                            {
                                DateTime dt = gameContent.SaveData.DateTime;
                                // Always four digits, because yyyy pads the year to at least four
                                // digits.
                                yearStr = dt.ToString("yyyy");
                            }
                            else
                            {
                                // When there is no save, the returned string is empty and
                                // result.DrawText is also reset.
                                result.DrawText = "";
                            }
                        }
                        return yearStr;
                    }
                case ContentType.SaveMonth:
                    {
                        string monthStr = isPreview ? "MM" : "";
                        if (!isPreview)
                        {
                            if (gameContent.SaveData != null)
                            {
                                DateTime dt = gameContent.SaveData.DateTime;
                                // Upper-case MM is the month field in .NET formats, zero-padded to
                                // two digits.
                                monthStr = dt.ToString("MM");
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        return monthStr;
                    }
                case ContentType.SaveDay:
                    {
                        string dayStr = isPreview ? "DD" : "";
                        if (!isPreview)
                        {
                            if (gameContent.SaveData != null)
                            {
                                DateTime dt = gameContent.SaveData.DateTime;
                                dayStr = dt.ToString("dd");
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        return dayStr;
                    }
                case ContentType.SaveHMS:
                    {
                        string hmsStr = isPreview ? "HH:MM:SS" : "";
                        if (!isPreview && gameContent.SaveData != null)
                        {
                            DateTime dt = gameContent.SaveData.DateTime;
                            // Lower-case mm is minutes. The preview label spells minutes as MM,
                            // but the live output uses mm, as .NET requires.
                            hmsStr = dt.ToString("HH:mm:ss");
                        }
                        return hmsStr;
                    }
                case ContentType.SaveHour:
                    {
                        string hmsStr = isPreview ? "HH" : "";
                        if (!isPreview)
                        {
                            if (gameContent.SaveData != null)
                            {
                                DateTime dt = gameContent.SaveData.DateTime;
                                // HH gives the hour on the 24-hour clock, zero-padded, from 00 to
                                // 23.
                                hmsStr = dt.ToString("HH");
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        return hmsStr;
                    }
                case ContentType.SaveMinute:
                    {
                        string hmsStr = isPreview ? "MM" : "";
                        if (!isPreview)
                        {
                            if (gameContent.SaveData != null)
                            {
                                DateTime dt = gameContent.SaveData.DateTime;
                                // Lower-case mm here is minutes, even though this arm's preview
                                // label reads "MM", the same text the month arm shows.
                                hmsStr = dt.ToString("mm");
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        return hmsStr;
                    }
                case ContentType.SaveSecond:
                    {
                        string hmsStr = isPreview ? "SS" : "";
                        if (!isPreview)
                        {
                            if (gameContent.SaveData != null)
                            {
                                DateTime dt = gameContent.SaveData.DateTime;
                                hmsStr = dt.ToString("ss");
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        return hmsStr;
                    }
                case ContentType.SaveElapsedTime:
                    {
                        // The preview label matches the clock-time arm. The live value comes from
                        // a different source, the recorded play time.
                        string timeStr = isPreview ? "HH:MM:SS" : "";
                        if (!isPreview && gameContent.SaveData != null)
                        {
                            // Returns the save's play-time string as GetPlayTime produces it; its
                            // format is decided there, not here.
                            return gameContent.SaveData.SaveData.system.GetPlayTime();
                        }
                        return timeStr;
                    }
                case ContentType.SaveMemberName:
                    // The preview shows the name of a catalog cast, chosen by the member slot, so
                    // the layout shows a realistic name.
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        // Clamps the slot into the cast list. With attrs[0] = 5 and three casts,
                        // Min(5,2) = 2 and Max(0,2) = 2, so the third cast is used. With no casts,
                        // Min(5,-1) = -1 becomes 0 after Max, the Count > 0 test fails, and the
                        // placeholder is returned.
                        int previewIdx = content.attrs[0];
                        previewIdx = Math.Min(previewIdx, castList.Count - 1);
                        previewIdx = Math.Max(0, previewIdx);

                        if (castList.Count > previewIdx)
                        {
                            return castList[previewIdx].Name;
                        }
                        else
                        {
                            return "CurrentSavePartyNameX";
                        }
                    }
                    else
                    {
                        // The SaveParty tag is set before the save is checked, so it is applied
                        // even when no save exists and the arm ends empty.
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;
                            int idx = content.attrs[0];
                            // GetMember is given the raw slot from attrs[0]. A null hero, meaning
                            // an empty or missing slot, drops to the break and an empty string.
                            var hero = gameData.party.GetMember(idx);
                            if (hero != null)
                            {
                                // The name is asked of the party, keyed by the guid of the hero's
                                // Cast entry, rather than taken from the catalog name. This way a
                                // name held by the save's party is shown.
                                return gameData.party.getHeroName(((Cast)hero.rom).guId);
                            }
                        }
                    }
                    break;

                case ContentType.SaveMemberNumName:
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        // The Num variant takes its slot from the inherited index instead of
                        // content.attrs.
                        int previewIdx = this.index;
                        // The index is clamped into 0..Count-1. With an empty cast list it
                        // becomes 0, and the Count <= previewIdx test returns the placeholder.
                        if (previewIdx > (castList.Count - 1))
                        {
                            previewIdx = castList.Count - 1;
                        }
                        previewIdx = Math.Max(0, previewIdx);

                        if (castList.Count <= previewIdx)
                        {
                            return "CurrentSavePartyName";
                        }
                        else
                        {
                            return castList[previewIdx].Name;
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;
                            // A null hero at this index gives an empty string through the break
                            // below.
                            Hero hero = gameData.party.GetMember(this.index);
                            if (hero != null)
                            {
                                return gameData.party.getHeroName(((Cast)hero.rom).guId);
                            }
                        }
                    }
                    break;

                case ContentType.SaveMemberClassName:
                case ContentType.SaveSubMemberClassName:
                    {
                        // One arm serves both the main job and the sub job; isSub picks which of
                        // the cast's or hero's two job references is read.
                        bool isSub = (content.type == ContentType.SaveSubMemberClassName);
                        if (isPreview)
                        {
                            List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                            int previewIdx = content.attrs[0];
                            previewIdx = Math.Min(previewIdx, castList.Count - 1);
                            previewIdx = Math.Max(0, previewIdx);

                            if (castList.Count > previewIdx)
                            {
                                Cast cast = castList[previewIdx] as Cast;
                                // In preview the cast's job or sideJob guid is resolved through
                                // the catalog. An unset or unknown guid gives a null item, and ??
                                // turns that into an empty name.
                                RomItem item = catalog.getItemFromGuid(isSub ? cast.sideJob : cast.job);
                                return item?.name ?? "";
                            }
                            else
                            {
                                // Reached only when the cast list is empty, because the clamp
                                // above otherwise always lands on a valid index.
                                return isSub ? "CurrentSavePartySubClassX" : "CurrentSavePartyClassX";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            if (gameContent.SaveData != null)
                            {
                                GameDataManager gameData = gameContent.SaveData.SaveData;
                                Hero hero = gameData.party.GetMember(content.attrs[0]);
                                if (hero != null)
                                {
                                    // A hero's job data is held as CastJob objects on the hero
                                    // itself. The null-safe chain gives an empty name when the
                                    // chosen job, for example an absent sub job, has no CastJob or
                                    // no rom.
                                    CastJob job = isSub ? hero.sideJobCast : hero.jobCast;
                                    return job?.rom?.name ?? "";
                                }
                            }
                        }
                    }
                    break;

                case ContentType.SaveMemberNumClassName:
                case ContentType.SaveSubMemberNumClassName:
                    {
                        bool isSub = (content.type == ContentType.SaveSubMemberNumClassName);
                        if (isPreview)
                        {
                            List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                            // Clamps index the same way as the attrs-based arm: first cap it at
                            // Count-1, then floor it at 0.
                            int previewIdx = Math.Min(this.index, castList.Count - 1);
                            previewIdx = Math.Max(0, previewIdx);

                            if (castList.Count > previewIdx)
                            {
                                Cast cast = castList[previewIdx] as Cast;
                                // Same resolution as the attrs-based preview: an unknown or unset
                                // job guid shows as empty text.
                                RomItem item = catalog.getItemFromGuid(isSub ? cast.sideJob : cast.job);
                                return item?.name ?? "";
                            }
                            else
                            {
                                return isSub ? "CurrentSaveSubPartyClass" : "CurrentSavePartyClass";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            if (gameContent.SaveData != null)
                            {
                                GameDataManager gameData = gameContent.SaveData.SaveData;
                                Hero hero = gameData.party.GetMember(this.index);
                                if (hero != null)
                                {
                                    CastJob job = isSub ? hero.sideJobCast : hero.jobCast;
                                    return job?.rom?.name ?? "";
                                }
                            }
                        }
                    }
                    break;

                case ContentType.SaveMemberClassLevel:
                case ContentType.SaveSubMemberClassLevel:
                    {
                        bool isSub = content.type == ContentType.SaveSubMemberClassLevel;
                        if (isPreview)
                        {
                            // The level preview samples the Job list, not the Cast list, so the
                            // slot picks a job entry directly.
                            List<RomItem> jobList = catalog.getFilteredItemList(typeof(Job));
                            if (jobList.Count > 0)
                            {
                                // For example, attrs[0] = 4 with two jobs gives Min(4,1) = 1, so
                                // the second job's level is shown. The Count > 0 test above keeps
                                // Count-1 from going negative.
                                int previewIdx = Math.Max(0, Math.Min(content.attrs[0], jobList.Count - 1));
                                return ((Job)jobList[previewIdx]).level.ToString();
                            }
                            else
                            {
                                return isSub ? "SavePartySubClassLevelX" : "SavePartyClassLevelX";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            if (gameContent.SaveData != null)
                            {
                                GameDataManager gameData = gameContent.SaveData.SaveData;
                                Hero hero = gameData.party.GetMember(content.attrs[0]);
                                if (hero != null)
                                {
                                    CastJob job = isSub ? hero.sideJobCast : hero.jobCast;
                                    // The live level is formatted by the owner's GetJobStatus,
                                    // given the selected CastJob and the selector 0.
                                    return owner.GetJobStatus(job, 0);
                                }
                            }
                        }
                    }
                    break;

                case ContentType.SaveMemberNumClassLevel:
                case ContentType.SaveSubMemberNumClassLevel:
                    {
                        bool isSub = (content.type == ContentType.SaveSubMemberNumClassLevel);
                        if (isPreview)
                        {
                            List<RomItem> jobList = catalog.getFilteredItemList(typeof(Job));
                            if (jobList.Count > 0)
                            {
                                // Unlike the other preview arms, this one writes the clamped value
                                // back into the inherited index field. Later reads of index on
                                // this getter therefore see the clamped value.
                                this.index = Math.Max(0, Math.Min(this.index, jobList.Count - 1));
                                return ((Job)jobList[this.index]).level.ToString();
                            }
                            else
                            {
                                return isSub ? "SavePartySubClassLevel" : "SavePartyClassLevel";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                            if (gameContent.SaveData != null)
                            {
                                GameDataManager gameData = gameContent.SaveData.SaveData;
                                Hero hero = gameData.party.GetMember(this.index);
                                if (hero != null)
                                {
                                    CastJob job = isSub ? hero.sideJobCast : hero.jobCast;
                                    // Same formatting call as the attrs-based arm, with the party
                                    // slot taken from index.
                                    return owner.GetJobStatus(job, 0);
                                }
                            }
                        }
                    }
                    break;

                // The image arms return text only for placeholders. Otherwise the image goes into
                // result through the owner, and the arm ends in the common empty return.
                case ContentType.SaveMemberThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        int previewIdx = content.attrs[0];
                        previewIdx = Math.Min(previewIdx, castList.Count - 1);
                        previewIdx = Math.Max(0, previewIdx);

                        if (castList.Count > previewIdx)
                        {
                            // In preview the owner builds the party image from the catalog Cast.
                            // In live mode it is built from the save data and a slot.
                            owner.SetPartyImageThumbnail(result, castList[previewIdx] as Cast);
                        }
                        else
                        {
                            // The placeholder text is returned right away, so the DrawText reset
                            // below is skipped on this path.
                            return "CurrentSavePartyImageX";
                        }

                        // If the owner put no image content into result, its DrawText is set to
                        // empty so that the element carries no text.
                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;

                            int heroIdx = content.attrs[0];

                            // This arm checks that the slot holds a hero before asking for the
                            // image. With no hero, result is left as it was, apart from the
                            // DrawText reset.
                            var hero = gameData.party.GetMember(heroIdx);
                            if (hero != null)
                            {
                                owner.SetPartyImageThumbnail(result, gameData, heroIdx);
                            }
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }

                    break;

                case ContentType.SaveMemberNumThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        int previewIdx = this.index;
                        // The index is clamped into 0..Count-1. With an empty cast list it
                        // becomes 0, and the Count > previewIdx test returns the placeholder.
                        if (previewIdx > (castList.Count - 1))
                        {
                            previewIdx = (castList.Count - 1);
                        }
                        previewIdx = Math.Max(0, previewIdx);

                        if (castList.Count > previewIdx)
                        {
                            owner.SetPartyImageThumbnail(result, castList[previewIdx] as Cast);
                        }
                        else
                        {
                            return "CurrentSavePartyImage";
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;
                            int heroIdx = this.index;
                            // This Num variant passes the slot straight to the owner without first
                            // fetching the hero.
                            owner.SetPartyImageThumbnail(result, gameData, heroIdx);
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }

                    break;

                case ContentType.SaveMemberIconThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        int previewIdx = content.attrs[0];
                        previewIdx = Math.Min(previewIdx, castList.Count - 1);
                        previewIdx = Math.Max(0, previewIdx);

                        if (castList.Count > previewIdx)
                        {
                            // SetPartyIconThumbnail reports success as a bool. In preview a false
                            // result falls back to the placeholder label, not to an empty image.
                            if (!owner.SetPartyIconThumbnail(result, castList[previewIdx] as Cast))
                            {
                                return "CurrentSavePartyImageIconX";
                            }
                        }
                        else
                        {
                            return "CurrentSavePartyImageIconX";
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;

                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;

                            int heroIdx = content.attrs[0];
                            // The live icon setter's bool result is not used here;
                            // IsContentIncluded alone decides whether DrawText is cleared.
                            owner.SetPartyIconThumbnail(result, gameData, heroIdx);
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }

                    break;

                case ContentType.SaveMemberNumIconThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        int previewIdx = this.index;
                        // The index is capped at Count-1 here. The separate Count > 0 test below
                        // sends an empty cast list to the placeholder before any indexing.
                        if (previewIdx > (castList.Count - 1))
                        {
                            previewIdx = castList.Count - 1;
                        }

                        if (castList.Count > 0)
                        {
                            if (!owner.SetPartyIconThumbnail(result, castList[previewIdx] as Cast))
                            {
                                return "CurrentSavePartyImageIcon";
                            }
                        }
                        else
                        {
                            return "CurrentSavePartyImageIcon";
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;
                            int heroIdx = this.index;
                            var hero = gameData.party.GetMember(heroIdx);
                            // The owner is asked for the icon by slot whether or not GetMember
                            // found a hero.
                            owner.SetPartyIconThumbnail(result, gameData, heroIdx);
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }

                    break;

                case ContentType.SaveMemberGraphicThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        int previewIdx = content.attrs[0];
                        previewIdx = Math.Min(previewIdx, castList.Count - 1);
                        previewIdx = Math.Max(0, previewIdx);

                        if (castList.Count > previewIdx)
                        {
                            // The graphic variant uses SetPartyThumbnail, a different owner setter
                            // from the image and icon arms, with the same empty-content handling
                            // after it.
                            owner.SetPartyThumbnail(result, castList[previewIdx] as Cast);
                        }
                        else
                        {
                            return "CurrentSavePartyGraphicX";
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;
                            int heroIdx = content.attrs[0];
                            var hero = gameData.party.GetMember(heroIdx);
                            if (hero != null)
                            {
                                // As with the image arm, a missing hero skips the owner call and
                                // leaves only the DrawText reset.
                                owner.SetPartyThumbnail(result, gameData, heroIdx);
                            }
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }

                    break;

                case ContentType.SaveMemberNumGraphicThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        int previewIdx = index;
                        // The index is clamped into 0..Count-1. With an empty cast list it
                        // becomes 0, and the Count > previewIdx test returns the placeholder.
                        if (previewIdx > (castList.Count - 1))
                        {
                            previewIdx = (castList.Count - 1);
                        }
                        previewIdx = Math.Max(0, previewIdx);

                        if (castList.Count > previewIdx)
                        {
                            owner.SetPartyThumbnail(result, castList[previewIdx] as Cast);
                        }
                        else
                        {
                            return "CurrentSavePartyGraphic";
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;
                            // The Num graphic arm hands index to the owner without a hero lookup.
                            owner.SetPartyThumbnail(result, gameData, this.index);
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    break;

                case ContentType.SaveMemberStatus:
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        int previewIdx = content.attrs[0];
                        previewIdx = Math.Min(previewIdx, castList.Count - 1);
                        previewIdx = Math.Max(0, previewIdx);

                        // The preview status comes from the owner's cast-based lookup, using the
                        // clamped cast index, attrs[1] as the status selector and the content's
                        // growth factor. An empty or null result shows the placeholder label.
                        string status = owner.GetCastStatus(previewIdx, content.attrs[1], content.growthFactor);
                        if (string.IsNullOrEmpty(status))
                        {
                            return "CurrentSavePartyStatusXY";
                        }
                        else
                        {
                            return status;
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;

                            int memberIdx = content.attrs[0];
                            // A negative member slot from attrs[0] gives an empty string without
                            // calling GetMember.
                            if (memberIdx > -1)
                            {
                                Hero hero = gameData.party.GetMember(memberIdx);
                                // The hero from GetMember goes to GetHeroStatus as it is, together
                                // with the status selector in attrs[1] and the growth factor.
                                return owner.GetHeroStatus(hero, content.attrs[1], content.growthFactor);
                            }

                            return "";
                        }
                        return "";
                    }

                case ContentType.SaveMemberNumStatus:
                    if (isPreview)
                    {
                        List<RomItem> castList = catalog.getFilteredItemList(typeof(Cast));
                        int previewIdx = index;
                        previewIdx = Math.Min(previewIdx, castList.Count - 1);
                        previewIdx = Math.Max(0, previewIdx);

                        // Because the slot comes from index, the status selector moves to attrs[0]
                        // in this Num variant.
                        string status = owner.GetCastStatus(previewIdx, content.attrs[0], content.growthFactor);
                        if (string.IsNullOrEmpty(status))
                        {
                            return "CurrentSavePartyStatusX";
                        }
                        else
                        {
                            return status;
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;
                            Hero hero = gameData.party.GetMember(this.index);
                            // No sign test on index here. It goes straight to GetMember, and the
                            // resulting hero to GetHeroStatus.
                            return owner.GetHeroStatus(hero, content.attrs[0], content.growthFactor);
                        }
                        return "";
                    }

                case ContentType.SaveMemberStatusColor:
                    if (isPreview)
                    {
                        List<RomItem> conList = catalog.getFilteredItemList(typeof(Condition));
                        // In preview, attrs[1] indexes the catalog Condition list directly and
                        // that condition's name is shown. An index beyond the list gives the
                        // placeholder.
                        if (conList.Count > 0 && conList.Count > content.attrs[1])
                        {
                            return ((Condition)conList[content.attrs[1]]).name;
                        }
                        else
                        {
                            return "CurrentSavePartyConXY";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;
                            int heroIdx = content.attrs[0];
                            Hero hero = gameData.party.GetMember(heroIdx);
                            if (hero != null)
                            {
                                // A hero with no active conditions, asked for condition slot 0,
                                // shows the glossary's "normal" wording. Other slots on such a
                                // hero go on to SetConditionName.
                                if (hero.conditionInfoDic.Count == 0 && content.attrs[1] == 0)
                                {
                                    return catalog.getGameSettings().glossary.normal;
                                }

                                // SetConditionName receives the hero's condition dictionary and
                                // the requested condition slot. A null or empty name falls to the
                                // break and an empty string.
                                string conditionName = owner.SetConditionName(hero.conditionInfoDic, content.attrs[1]);
                                if (!string.IsNullOrEmpty(conditionName))
                                {
                                    return conditionName;
                                }
                            }
                        }
                    }

                    break;

                case ContentType.SaveMemberNumStatusColor:
                    if (isPreview)
                    {
                        List<RomItem> conList = catalog.getFilteredItemList(typeof(Condition));
                        // The Num variant reads the condition slot from attrs[0], because the
                        // member slot comes from index.
                        if (conList.Count > 0 && conList.Count > content.attrs[0])
                        {
                            return ((Condition)conList[content.attrs[0]]).name;
                        }
                        else
                        {
                            return "CurrentSavePartyConX";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;

                            Hero hero = gameData.party.GetMember(this.index);
                            if (hero != null)
                            {
                                // Same rule as the attrs-based arm: an empty condition dictionary
                                // with slot 0 gives the "normal" wording.
                                if (hero.conditionInfoDic.Count == 0 && content.attrs[0] == 0)
                                {
                                    return catalog.getGameSettings().glossary.normal;
                                }

                                string conditionName = owner.SetConditionName(hero.conditionInfoDic, content.attrs[0]);
                                if (!string.IsNullOrEmpty(conditionName))
                                {
                                    return conditionName;
                                }
                            }
                        }
                    }
                    break;

                case ContentType.SaveMemberCondition:
                    if (isPreview)
                    {
                        List<RomItem> conList = catalog.getFilteredItemList(typeof(Condition));
                        if (conList.Count > 0)
                        {
                            // The preview always shows the first condition defined in the catalog.
                            return conList[0].name;
                        }
                        else
                        {
                            return "CurrentPartyCon";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;

                            Hero hero = gameData.party.GetMember(this.index);
                            if (hero != null)
                            {
                                // Here any hero with an empty condition dictionary shows "normal",
                                // whatever the attributes say.
                                if (hero.conditionInfoDic.Count == 0)
                                {
                                    return catalog.getGameSettings().glossary.normal;
                                }

                                // Passes -1 instead of a condition slot; what that selects is up
                                // to SetConditionName.
                                string conditionName = owner.SetConditionName(hero.conditionInfoDic, -1);
                                if (!string.IsNullOrEmpty(conditionName))
                                {
                                    return conditionName;
                                }
                            }
                        }
                    }
                    break;

                case ContentType.SaveMemberNumConditionThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> conList = catalog.getFilteredItemList(typeof(Condition));
                        // This arm reads the member slot from attrs[0] and the condition slot from
                        // attrs[1] rather than using index. The preview therefore indexes the
                        // Condition list with attrs[1].
                        if (conList.Count > 0 && conList.Count > content.attrs[1])
                        {
                            owner.SetConditionIconThumbnail(result, conList[content.attrs[1]] as Condition);
                        }
                        else
                        {
                            return "CurrentSavePartyConIconX";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;

                            int heroIdx = content.attrs[0];
                            var hero = gameData.party.GetMember(heroIdx);
                            if (hero != null)
                            {
                                // The owner fills result with the icon for the chosen condition
                                // slot in the hero's dictionary. The IsContentIncluded check below
                                // clears DrawText when nothing was set.
                                owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, content.attrs[1]);
                            }
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }

                    break;

                case ContentType.SaveMemberNumConditionIconThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> conList = catalog.getFilteredItemList(typeof(Condition));
                        // The preview picks the condition by attrs[0]. An out-of-range value gives
                        // the placeholder label.
                        if (conList.Count > 0 && conList.Count > content.attrs[0])
                        {
                            owner.SetConditionIconThumbnail(result, conList[content.attrs[0]] as Condition);
                        }
                        else
                        {
                            return "CurrentSavePartyConIconX";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;

                            Hero hero = gameData.party.GetMember(this.index);
                            if (hero != null)
                            {
                                // The member slot comes from index, and attrs[0] is the condition
                                // slot passed to the owner.
                                owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, content.attrs[0]);
                            }
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }

                    break;

                case ContentType.SaveMemberConditionIconThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> conList = catalog.getFilteredItemList(typeof(Condition));
                        if (conList.Count > 0)
                        {
                            // The preview uses the first catalog condition's icon.
                            owner.SetConditionIconThumbnail(result, conList[0] as Condition);
                        }
                        else
                        {
                            return "CurrentSavePartyConIcon";
                        }
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;

                            int heroIdx = this.index;
                            var hero = gameData.party.GetMember(heroIdx);
                            if (hero != null)
                            {
                                // The live icon is requested with -1 as the condition slot, the
                                // same selector the plain condition-name arm passes.
                                owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, -1);
                            }
                        }

                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }

                    break;

                case ContentType.SavePartyGold:
                    if (isPreview)
                    {
                        // The preview shows a fixed "0" instead of a sample amount.
                        return "0";
                    }
                    else
                    {
                        result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;
                        if (gameContent.SaveData != null)
                        {
                            GameDataManager gameData = gameContent.SaveData.SaveData;
                            // Reads the party's money from the save and prints it with the default
                            // ToString of the value GetMoney returns.
                            return gameData.party.GetMoney().ToString();
                        }
                    }
                    break;

                case ContentType.SaveStr:
                    {
                        if (isPreview)
                        {
                            return "0";
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;

                            // Every link is null-safe. With no save, no system or no variable
                            // found, userStr becomes null and is passed on to
                            // ReplaceVariableString as it is.
                            GameDataManager gameData = this.gameContent.SaveData?.SaveData;
                            // The variable is looked up by content.option, with Guid.Empty and
                            // false as the other two arguments, and read as a string.
                            string userStr = gameData?.system?.GetVariableReference(content.option, Guid.Empty, false)?.getString();
                            userStr = this.owner.ReplaceVariableString(userStr);

                            // A null result from the replacement step is shown as an empty string.
                            return userStr ?? "";
                        }
                    }
                case ContentType.SaveStrArray:
                    {
                        if (isPreview)
                        {
                            return "0";
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SaveParty;

                            // Needs at least one attribute and a non-negative array index.
                            // Otherwise the arm returns an empty string.
                            if (content.attrs.Count > 0)
                            {
                                int idx = content.attrs[0];
                                if (idx >= 0)
                                {
                                    GameDataManager gameData = this.gameContent.SaveData?.SaveData;
                                    // Reads one element of the array variable named by
                                    // content.option at position idx. Any null link again leads to
                                    // an empty string.
                                    string userStr = gameData?.system?.GetVariableReferenceFromArray(content.option, idx)?.getString();
                                    userStr = this.owner.ReplaceVariableString(userStr);

                                    return userStr ?? "";
                                }
                            }
                        }

                        return "";
                    }
            }
            // Shared result for every arm that ended in break or produced nothing, and for any
            // content type not handled by this switch.
            return "";
        }
    }
}

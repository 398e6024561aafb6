/*
 * Builds the text, icons and images for the cast-dictionary elements of a game screen, choosing
 * the output by each element's content type. At the start of every GetContent call,
 * DictionaryContentGetter rebuilds a filtered list of dictionary casts and then resolves a
 * position in that list. Most types take that position from the element's first attribute; the
 * types whose names end in a digit and the two habitat types use the index member from the base
 * class instead. In preview mode the position is clamped into range, and fixed placeholder strings
 * stand in when there is nothing to show. In normal mode the raw position is bounds-checked and
 * ShouldShowCast hides casts the party has not found. Text is returned as a string, while icons
 * and images are written into the shared result object through owner helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Content getter for cast-dictionary elements. The base class supplies gameMain, catalog,
    /// dictionaryProperty, gameContent, content, result, owner, index and isPreview, all of which
    /// are read below. The class's only own state is the filtered cast list.
    /// </summary>
    internal class DictionaryContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Working list of the dictionary casts that pass the content's filter tags. Every cast
        /// position used in GetContent points into this list, not into
        /// dictionaryProperty.DictionaryCasts, so a position can name a different cast when the
        /// filter tags change.
        /// </summary>
        private List<Mellero.Common.Rom.Cast> filteredDictionaryCasts;

        /// <summary>
        /// Passes every argument to the base class. It also gives the filtered list an initial
        /// instance, so the Clear at the top of GetContent has a list to work on during the first
        /// call.
        /// </summary>
        internal DictionaryContentGetter(GameMain gameMain, Mellero.Common.Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
            this.filteredDictionaryCasts = new List<Mellero.Common.Rom.Cast>();
        }

        /// <summary>
        /// Returns the string to draw for the current element. For the icon and image types, the
        /// visible output is written into this.result instead, and the method returns an empty
        /// string, either directly or through the final return after a break. Content types without
        /// a case here also end at that final return, so they produce empty text.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref Mellero.Common.Rom.GameContentParser.StatusUpDown refStatusUpDown)
        {
            // The list is cleared before it is handed to the filter, so casts from the previous
            // call cannot carry over into this one. The list returned by the filter then becomes
            // the field, and every case below indexes into it.
            this.filteredDictionaryCasts.Clear();
            this.filteredDictionaryCasts = ItemFilter.FilterCasts(this.gameMain, this.dictionaryProperty.DictionaryCasts, this.gameContent.FilterTagProperties, this.filteredDictionaryCasts);
            // IDs of the casts the party has discovered. ShouldShowCast and the found-rate case
            // compare cast guIds against this list.
            List<Guid> foundCasts = this.gameMain.data.party.FoundCasts;
            // Branches on the element's content type. Each case has a preview path, which shows
            // representative data or a placeholder name, and a normal path, which shows the real
            // cast data subject to discovery.
            switch (this.content.type)
            {
                // キャストディクショナリの表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryName:
                    // Preview path: the attribute position is forced into range, so the editor
                    // shows some cast whenever the filtered list has at least one.
                    if (this.isPreview)
                    {
                        // The first content attribute selects the cast by its position in the
                        // filtered list.
                        int index = this.content.attrs[0];

                        // Clamping example: with 5 filtered casts and an attribute of 9, Min gives
                        // 4 and Max keeps it at 4, so the fifth cast is shown. With an empty list,
                        // Min gives -1 and Max raises it to 0.
                        index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        // This check still matters after the clamp: with an empty list the clamped
                        // position is 0, and Count > 0 is false, so the placeholder is used
                        // instead of reading past the end.
                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            return this.filteredDictionaryCasts[index].Name;

                        }
                        else
                        {

                            // Placeholder name that stands in for the element in preview when no
                            // cast passes the filter.
                            return "DictionaryNameX";

                        }

                    }
                    else
                    {

                        // The result is tagged as a cast-dictionary element before any early
                        // return, so the tag is set even when the returned text is empty.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;
                        // In normal mode the raw attribute is used without clamping; a position
                        // past the end of the list gives empty text.
                        int index = this.content.attrs[0];

                        if (this.filteredDictionaryCasts.Count > index)
                        {
                            // For the name types only, a cast that fails ShouldShowCast is
                            // replaced by the glossary's not-found-cast text rather than by empty
                            // text. The other text types below return an empty string in that
                            // situation.
                            if (this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                            {
                                return this.filteredDictionaryCasts[index].Name;
                            }
                            else
                            {
                                return this.catalog.getGameSettings().glossary.notFoundCast;
                            }
                        }

                        // The position lies beyond the filtered list, so nothing is shown.
                        return "";

                    }

                // キャストディクショナリの表示(クラス指定)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryName2:
                    // Variant of the name element that takes the cast position from the base-class
                    // index member instead of an attribute.
                    if (this.isPreview)
                    {
                        // Starts with the placeholder, which is overwritten only when a cast
                        // exists at the clamped position.
                        string result = "DictionaryName";

                        // The clamp goes into a local copy, so this.index itself is left unchanged
                        // here, unlike in the battler, party, status and habitat preview paths
                        // further down.
                        int index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            result = this.filteredDictionaryCasts[index].Name;

                        }

                        return result;

                    }
                    else
                    {

                        // Normal mode reads this.index directly, with only an upper bound check
                        // against the filtered list.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index)
                        {
                            if (this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                            {
                                return this.filteredDictionaryCasts[this.index].Name;
                            }
                            else
                            {
                                return this.catalog.getGameSettings().glossary.notFoundCast;
                            }
                        }
                    }

                    // Reached when this.index is beyond the list in normal mode; the method then
                    // falls through to the final empty-string return.
                    break;

                // キャストディクショナリのクラスのアイコンの表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryClassIcon:
                // キャストディクショナリのクラスのアイコンの表示(上級)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClassIcon:
                    {
                        // One case body serves both the main-class and the sub-class icon; this
                        // flag records which content type matched and is passed on to
                        // SetCastJobIcon.
                        bool isSub = (this.content.type == Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClassIcon);

                        if (this.isPreview)
                        {
                            // The preview ignores the dictionary casts altogether and shows a job
                            // icon taken from the catalog's job list, so the icon can appear even
                            // when no cast passes the filter.
                            List<Mellero.Common.Rom.RomItem> jobs = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Job));

                            if (jobs.Count > 0)
                            {
                                // The attribute is clamped into the job list. For example, with 3
                                // jobs and an attribute of 7, Min(7, 2) gives 2 and the third
                                // job's icon is used.
                                int index = Math.Max(0, Math.Min(this.content.attrs[0], jobs.Count - 1));

                                // Preview Thumbnail
                                this.owner.SetJobIcon(this.result, jobs[index] as Mellero.Common.Rom.Job);

                            }
                            else
                            {
                                // When the catalog holds no jobs, a placeholder name is returned,
                                // and it differs between the main-class and sub-class types.
                                if (!isSub)
                                {
                                    return "DictionaryClassIconX";
                                }
                                else
                                {
                                    return "DictionarySubClassIconX";
                                }
                            }
                        }
                        else
                        {

                            // Normal mode uses the cast at the attribute position and draws that
                            // cast's own job or side-job icon through the owner.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;
                            int index = this.content.attrs[0];

                            if (this.filteredDictionaryCasts.Count > index)
                            {
                                // A hidden cast gets no icon, but the code still goes on to the
                                // IsContentIncluded check below, so the element is left without
                                // text.
                                if (this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                                {
                                    Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                                    // SetCastJobIcon writes into this.result; isSub selects
                                    // between the cast's main and sub-class icon.
                                    this.owner.SetCastJobIcon(this.result, cast, isSub);

                                }

                                // If no icon content ended up in the result, for example because
                                // the cast was hidden, DrawText is set to empty so the element
                                // carries no text.
                                if (!this.result.IsContentIncluded())
                                {
                                    this.result.DrawText = "";
                                }

                            }
                            else
                            {
                                // The position lies beyond the filtered list, so empty text is
                                // returned and no icon is set.
                                return "";
                            }

                        }

                        // The icon is carried by this.result, so the case breaks and the final
                        // return supplies the empty string.
                        break;
                    }

                // キャストディクショナリのクラスのアイコンの表示(クラス指定)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryClassIcon2:
                // キャストディクショナリのクラスのアイコンの表示(クラス指定, 上級)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClassIcon2:
                    {
                        // Same flow as the attribute-indexed icon case above, but the position
                        // comes from this.index. In preview that index is clamped against the job
                        // list rather than the cast list.
                        bool isSub = (this.content.type == Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClassIcon2);

                        if (this.isPreview)
                        {
                            List<Mellero.Common.Rom.RomItem> jobs = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Job));

                            if (jobs.Count > 0)
                            {
                                // Example: with 4 jobs and this.index equal to 10, the clamp gives
                                // 3, so the fourth job's icon is shown in preview.
                                int index = Math.Max(0, Math.Min(this.index, jobs.Count - 1));

                                // Preview Thumbnail
                                this.owner.SetJobIcon(this.result, jobs[index] as Mellero.Common.Rom.Job);

                            }
                            else
                            {
                                // These placeholder names lack the trailing X used by the
                                // attribute-indexed variant, which keeps the two element kinds
                                // apart in preview.
                                if (!isSub)
                                {
                                    return "DictionaryClassIcon";
                                }
                                else
                                {
                                    return "DictionarySubClassIcon";
                                }
                            }
                        }
                        else
                        {

                            // In normal mode the cast comes from the filtered list at this.index,
                            // subject to discovery.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                            if (this.filteredDictionaryCasts.Count > this.index)
                            {
                                if (this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                                {
                                    Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                                    // Writes the main or sub-class job icon of the cast into the
                                    // result.
                                    this.owner.SetCastJobIcon(this.result, cast, isSub);

                                }

                                // Clears DrawText when no icon was added, for the same reason as
                                // in the attribute-indexed icon case.
                                if (!this.result.IsContentIncluded())
                                {
                                    this.result.DrawText = "";
                                }

                            }
                            else
                            {
                                return "";
                            }

                        }

                        // Falls through to the final empty-string return; the icon, if any, is
                        // already in this.result.
                        break;

                    }

                // キャストディクショナリのクラスのレベルの表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryClassLevel:
                // キャストディクショナリのクラスのレベルの表示(上級)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClassLevel:
                    {
                        // Job-level text for the main or sub class. The flag tells GetCastJobLevel
                        // which class to read.
                        bool isSub = (this.content.type == Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClassLevel);

                        if (this.isPreview)
                        {
                            // The preview takes the level from a catalog job rather than from a
                            // cast, using the same clamped attribute as the preview icon.
                            List<Mellero.Common.Rom.RomItem> jobs = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Job));

                            if (jobs.Count > 0)
                            {
                                int index = Math.Max(0, Math.Min(this.content.attrs[0], jobs.Count - 1));

                                // The job's level field turned into a string is the preview text.
                                return (jobs[index] as Mellero.Common.Rom.Job).level.ToString();

                            }
                            else
                            {
                                if (!isSub)
                                {
                                    // Placeholder names used when the catalog has no jobs.
                                    return "DictionaryClassLevelX";
                                }
                                else
                                {
                                    return "DictionarySubClassLevelX";
                                }
                            }
                        }
                        else
                        {

                            // In normal mode the level comes from the cast at the raw attribute
                            // position.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;
                            int index = this.content.attrs[0];

                            if (this.filteredDictionaryCasts.Count > index)
                            {
                                if (this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                                {
                                    Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                                    // The owner works out the level text from the cast; hidden or
                                    // out-of-range casts give empty text instead.
                                    return this.owner.GetCastJobLevel(cast, isSub);

                                }
                                else
                                {
                                    return "";
                                }

                            }
                            else
                            {
                                return "";
                            }

                        }
                    }

                // キャストディクショナリのクラスのレベルの表示(クラス指定)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryClassLevel2:
                // キャストディクショナリのクラスのレベルの表示(クラス指定, 上級)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClassLevel2:
                    {
                        // Variant of the level case that takes the position from this.index; the
                        // preview clamps that value against the job list.
                        bool isSub = (this.content.type == Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClassLevel2);

                        if (this.isPreview)
                        {
                            List<Mellero.Common.Rom.RomItem> jobs = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Job));

                            if (jobs.Count > 0)
                            {
                                // Clamped local copy of this.index; the member itself is not
                                // changed.
                                int index = Math.Max(0, Math.Min(this.index, jobs.Count - 1));

                                // Shows the level of the selected catalog job as the preview text.
                                return (jobs[index] as Mellero.Common.Rom.Job).level.ToString();

                            }
                            else
                            {
                                if (!isSub)
                                {
                                    return "DictionaryClassLevel";
                                }
                                else
                                {
                                    return "DictionarySubClassLevel";
                                }
                            }
                        }
                        else
                        {

                            // In normal mode the filtered cast at this.index is used, gated by
                            // ShouldShowCast.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                            if (this.filteredDictionaryCasts.Count > this.index)
                            {
                                if (this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                                {
                                    Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                                    // The level string comes from the owner for the selected main
                                    // or sub class.
                                    return this.owner.GetCastJobLevel(cast, isSub);

                                }
                                else
                                {
                                    return "";
                                }

                            }
                            else
                            {
                                return "";
                            }

                        }
                    }

                // Name of the cast's main class (its job), shown as text.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryClass:
                    if (this.isPreview)
                    {
                        // Clamping works as in the name case: for example, an attribute of 5 with
                        // 2 casts gives position 1.
                        int index = this.content.attrs[0];

                        index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // The cast's job GUID is looked up in the catalog; if no item matches,
                            // the null-conditional and the ?? give an empty string rather than the
                            // placeholder.
                            return this.catalog.getItemFromGuid(cast.job)?.name ?? "";

                        }
                        else
                        {

                            // Placeholder used only when the filtered list is empty.
                            return "DictionaryClassX";

                        }

                    }
                    else
                    {

                        // In normal mode the raw attribute position is used, with discovery
                        // checked by ShouldShowCast.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;
                        int index = this.content.attrs[0];

                        if (this.filteredDictionaryCasts.Count > index)
                        {
                            if (this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                                // An unknown job GUID gives empty text, as in preview.
                                return this.catalog.getItemFromGuid(cast.job)?.name ?? "";
                            }
                            else
                            {
                                // Hidden casts give empty text here, not the glossary's not-found
                                // text.
                                return "";
                            }
                        }
                        else
                        {

                            return "";

                        }

                    }

                // Main-class name taking its position from this.index.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryClass2:
                    if (this.isPreview)
                    {

                        // The placeholder stays only when the list is empty. If a cast exists but
                        // its job cannot be found, the empty string below replaces it.
                        string result = "DictionaryClass";

                        // Local clamp of this.index; the member is not written.
                        int index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // Replaces the placeholder with the job name, or with an empty string
                            // when the job GUID does not resolve.
                            result = this.catalog.getItemFromGuid(cast.job)?.name ?? "";

                        }

                        return result;

                    }
                    else
                    {

                        // In normal mode this.index is checked against the filtered list and the
                        // cast against discovery.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index)
                        {
                            if (this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                                return this.catalog.getItemFromGuid(cast.job)?.name ?? "";
                            }
                            else
                            {
                                return "";
                            }
                        }
                    }

                    // Reached when this.index is out of range in normal mode; the final return
                    // then gives an empty string.
                    break;

                // Same as the main-class name, but it reads the cast's sideJob GUID.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClass:
                    if (this.isPreview)
                    {
                        // The cast position comes from the first attribute and is clamped in
                        // preview.
                        int index = this.content.attrs[0];

                        index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // Name of the sub-class, or an empty string when sideJob does not
                            // resolve to a catalog item.
                            return this.catalog.getItemFromGuid(cast.sideJob)?.name ?? "";

                        }
                        else
                        {

                            return "DictionarySubClassX";

                        }

                    }
                    else
                    {

                        // Normal path for the sub-class name, using the raw attribute position.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;
                        int index = this.content.attrs[0];

                        if (this.filteredDictionaryCasts.Count > index)
                        {
                            if (this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                                // Looks up the side job of a visible cast; an unknown GUID gives
                                // empty text.
                                return this.catalog.getItemFromGuid(cast.sideJob)?.name ?? "";
                            }
                            else
                            {
                                return "";
                            }
                        }
                        else
                        {

                            return "";

                        }

                    }

                // Sub-class name variant driven by this.index.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySubClass2:
                    if (this.isPreview)
                    {

                        // Starting placeholder, which is replaced when a cast exists at the
                        // clamped position.
                        string result = "DictionarySubClass";

                        int index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // Replaces the placeholder with the sub-class name, or with an empty
                            // string.
                            result = this.catalog.getItemFromGuid(cast.sideJob)?.name ?? "";

                        }

                        return result;

                    }
                    else
                    {

                        // In normal mode the sub-class name of the cast at this.index is returned
                        // if the cast is visible.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index)
                        {
                            if (this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                                return this.catalog.getItemFromGuid(cast.sideJob)?.name ?? "";
                            }
                            else
                            {
                                return "";
                            }
                        }
                    }

                    // Falls through to the final empty-string return when this.index is past the
                    // end of the list.
                    break;

                // Battler image of a cast, written into this.result by SetPartyImageThumbnail; the
                // returned text stays empty unless a placeholder applies.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryBattlerImage:
                    if (this.isPreview)
                    {
                        // Clamped attribute position, as in the other attribute-indexed preview
                        // paths.
                        int index = this.content.attrs[0];

                        index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            // Puts the cast's battler image into the result.
                            this.owner.SetPartyImageThumbnail(this.result, this.filteredDictionaryCasts[index]);

                        }
                        else
                        {

                            // Placeholder used when no cast passes the filter.
                            return "DictionaryImageX";

                        }

                        // If the owner added no image content, DrawText is cleared so no text
                        // appears in its place.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }
                    else
                    {

                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        int index = this.content.attrs[0];

                        // Range and visibility are checked in one condition, and && stops before
                        // the list is indexed when the position is out of range.
                        if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                        {
                            this.owner.SetPartyImageThumbnail(this.result, this.filteredDictionaryCasts[index]);
                        }
                        else
                        {
                            // A hidden or out-of-range cast returns empty text, and the
                            // IsContentIncluded check below is skipped.
                            return "";
                        }

                        // Same clearing of DrawText after the owner call as in preview.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }

                    break;

                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryBattlerImage2:
                    if (this.isPreview)
                    {
                        // Unlike the local clamps in the name and class cases, this writes the
                        // clamped value back into this.index, so the member holds it after the
                        // call. Example: with 3 casts and this.index equal to 8, this.index
                        // becomes 2.
                        this.index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        this.index = Math.Max(0, this.index);

                        if (this.filteredDictionaryCasts.Count > this.index)
                        {

                            // Battler image of the cast at the clamped this.index.
                            this.owner.SetPartyImageThumbnail(this.result, this.filteredDictionaryCasts[this.index]);

                        }
                        else
                        {

                            // Placeholder used when the filtered list is empty.
                            return "DictionaryImage";

                        }

                        // DrawText is cleared when no image was added to the result.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }
                    else
                    {

                        // In normal mode the unclamped this.index is used; range and discovery are
                        // checked together.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {
                            // Writes the battler image of the visible cast into the result.
                            this.owner.SetPartyImageThumbnail(this.result, this.filteredDictionaryCasts[this.index]);
                        }
                        else
                        {
                            return "";
                        }

                        if (!this.result.IsContentIncluded())
                        {
                            // Clears DrawText when the owner added nothing.
                            this.result.DrawText = "";
                        }

                    }

                    break;

                // Small battler icon of a cast. SetPartyIconThumbnail returns a bool, and false
                // counts as "no icon".
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryBattlerIcon:
                    if (this.isPreview)
                    {
                        // The position is clamped into the filtered list for preview.
                        int index = this.content.attrs[0];

                        index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            // A failed icon lookup in preview returns the same placeholder as an
                            // empty list, so both cases look the same in the editor.
                            if (!this.owner.SetPartyIconThumbnail(this.result, this.filteredDictionaryCasts[index]))
                            {
                                return "DictionaryImageIconX";
                            }

                        }
                        else
                        {

                            return "DictionaryImageIconX";

                        }

                        // The icon was set; DrawText is cleared only if the result still holds no
                        // content.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }
                    else
                    {

                        // Normal mode: tag the element, then use the raw attribute position.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        int index = this.content.attrs[0];

                        // Out-of-range and hidden casts are both rejected here before the list is
                        // indexed.
                        if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // When the owner cannot set an icon, empty text is returned at once
                            // and DrawText is left untouched.
                            if (!this.owner.SetPartyIconThumbnail(this.result, cast))
                            {
                                return "";
                            }

                        }
                        else
                        {
                            return "";
                        }

                        // Clears DrawText when the result holds no icon content.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }

                    break;

                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryBattlerIcon2:
                    if (this.isPreview)
                    {
                        // Writes the clamped value back into this.index, as the other image
                        // variants do. With an empty list, Min gives -1 and Max makes it 0, so the
                        // Count check below then picks the placeholder.
                        this.index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        this.index = Math.Max(0, this.index);

                        if (this.filteredDictionaryCasts.Count > this.index)
                        {

                            // A false return from the icon helper gives the placeholder name in
                            // preview.
                            if (!this.owner.SetPartyIconThumbnail(this.result, this.filteredDictionaryCasts[this.index]))
                            {
                                return "DictionaryImageIcon";
                            }

                        }
                        else
                        {

                            // Placeholder used when no filtered cast exists.
                            return "DictionaryImageIcon";

                        }

                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }
                    else
                    {

                        // The normal path tags the element and then checks this.index and
                        // visibility together.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                            // No icon could be set for the visible cast, so empty text is
                            // returned.
                            if (!this.owner.SetPartyIconThumbnail(this.result, cast))
                            {
                                return "";
                            }

                        }
                        else
                        {
                            return "";
                        }

                        // DrawText is cleared when nothing was added to the result.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }

                    break;

                // Party image of a cast, set into the result by SetPartyThumbnail; otherwise the
                // flow matches the battler image case.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryPartyImage:
                    if (this.isPreview)
                    {
                        // The cast comes from the first attribute, clamped into range for preview.
                        int index = this.content.attrs[0];

                        index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            // Writes the cast's party image into the result.
                            this.owner.SetPartyThumbnail(this.result, this.filteredDictionaryCasts[index]);

                        }
                        else
                        {

                            // Placeholder used when the filtered list is empty.
                            return "DictionaryImageX";

                        }

                        // DrawText is cleared if the owner added no image.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }
                    else
                    {

                        // Normal mode for the party image, using the raw attribute position.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        int index = this.content.attrs[0];

                        // Range and discovery are both required before the party image is set.
                        if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                        {

                            this.owner.SetPartyThumbnail(this.result, this.filteredDictionaryCasts[index]);

                        }
                        else
                        {
                            // A hidden or out-of-range cast gives empty text and no image.
                            return "";
                        }

                        // DrawText is cleared when no image content was added.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }
                    }

                    break;

                // Party image variant driven by this.index, which the preview path writes back
                // after clamping.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryPartyImage2:
                    if (this.isPreview)
                    {
                        // Stores the clamped value in this.index itself, so the member is changed
                        // by preview rendering.
                        this.index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        this.index = Math.Max(0, this.index);

                        if (this.filteredDictionaryCasts.Count > this.index)
                        {

                            // Party image of the cast at the clamped position.
                            this.owner.SetPartyThumbnail(this.result, this.filteredDictionaryCasts[this.index]);

                        }
                        else
                        {

                            // Placeholder used when the filtered list is empty.
                            return "DictionaryImage";

                        }

                        // DrawText is cleared when the owner did not fill the result.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }
                    else
                    {

                        // Normal mode checks the unclamped this.index against the list and the
                        // cast against discovery.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {

                            // Sets the party image of the visible cast.
                            this.owner.SetPartyThumbnail(this.result, this.filteredDictionaryCasts[this.index]);

                        }
                        else
                        {
                            return "";
                        }

                        // DrawText is cleared when no image ended up in the result.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }

                    break;

                // A status value of a cast. The first attribute picks the cast, the second is
                // handed to GetCastStatus together with the content's growthFactor.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryStatus:
                    if (this.isPreview)
                    {
                        // The cast position is clamped for preview, as in the earlier cases.
                        int index = this.content.attrs[0];

                        index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];
                            // attrs[1] is passed through to the owner unchanged; this code does
                            // not check its range.
                            string res = this.owner.GetCastStatus(cast, this.content.attrs[1], this.content.growthFactor);
                            // A null or empty status string from the owner is replaced by the
                            // placeholder, so the preview never shows a blank.
                            if (string.IsNullOrEmpty(res))
                            {
                                return "DictionaryStatusXY";
                            }
                            return res;

                        }
                        else
                        {

                            // Placeholder used when the filtered list is empty.
                            return "DictionaryStatusXY";

                        }

                    }
                    else
                    {

                        // Normal status path: tag the element, then read the raw attribute
                        // position.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        int index = this.content.attrs[0];

                        if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                        {
                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // Whatever GetCastStatus returns, including an empty string, is shown
                            // as is; there is no placeholder outside preview.
                            return this.owner.GetCastStatus(cast, this.content.attrs[1], this.content.growthFactor);

                        }
                        else
                        {
                            return "";
                        }

                    }

                // Status variant where this.index picks the cast and the first attribute, not the
                // second, is passed to GetCastStatus.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryStatus2:
                    if (this.isPreview)
                    {
                        // Writes the clamped value back into this.index before it is used.
                        this.index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        this.index = Math.Max(0, this.index);

                        if (this.filteredDictionaryCasts.Count > this.index)
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                            // attrs[0] here has the role that attrs[1] has in the
                            // attribute-indexed status case.
                            string res = this.owner.GetCastStatus(cast, this.content.attrs[0], this.content.growthFactor);
                            // Null or empty status text is replaced by the placeholder in preview.
                            if (string.IsNullOrEmpty(res))
                            {
                                return "DictionaryStatusX";
                            }
                            return res;

                        }
                        else
                        {

                            // Placeholder used when no cast passes the filter.
                            return "DictionaryStatusX";

                        }

                    }
                    else
                    {

                        // Normal mode: this.index is used unclamped, with range and discovery
                        // checked together.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {
                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                            // Returns the owner's status text for the visible cast.
                            return this.owner.GetCastStatus(cast, this.content.attrs[0], this.content.growthFactor);

                        }
                        else
                        {
                            return "";
                        }

                    }

                // The cast's description field, shown as text.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryWord:
                    if (this.isPreview)
                    {
                        // The position comes from the first attribute and is clamped for preview.
                        int index = this.content.attrs[0];

                        index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            // The preview shows the description of the clamped cast directly.
                            return this.filteredDictionaryCasts[index].description;

                        }
                        else
                        {

                            // Placeholder used when the filtered list is empty.
                            return "DictionaryDesX";

                        }

                    }
                    else
                    {

                        // In normal mode the description is shown only for an in-range, visible
                        // cast.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        int index = this.content.attrs[0];

                        if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                        {

                            // Returns the description field of the selected cast.
                            return this.filteredDictionaryCasts[index].description;

                        }

                    }

                    // Out-of-range or hidden casts reach this break, and the final return gives an
                    // empty string.
                    break;

                // Description variant driven by this.index.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryWord2:
                    if (this.isPreview)
                    {

                        // Clamps into a local copy; this.index is not changed here.
                        int index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        if (this.filteredDictionaryCasts.Count > index)
                        {

                            // Shows the description of the clamped cast in preview.
                            return this.filteredDictionaryCasts[index].description;

                        }
                        else
                        {

                            // Placeholder used when the filtered list is empty.
                            return "DictionaryDes";

                        }

                    }
                    else
                    {

                        // Normal mode: this.index with a range and discovery check.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {

                            // Returns the description of the visible cast.
                            return this.filteredDictionaryCasts[this.index].description;

                        }

                    }

                    // Falls through to the final empty-string return when the cast is missing or
                    // hidden.
                    break;

                // Flavor text of a cast. Both content types share this body, and the text reaches
                // the screen through a message entry, not through the returned string.
                case Mellero.Common.Rom.GameContentParser.ContentType.CastOkDescriptionUniversal:
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryDescription:
                    {
                        int castIndex;
                        int flavorIndex;
                        bool needCastIndex = false;
                        // GetDescParams is always called with the Universal type, whichever of the
                        // two labels matched. It supplies the cast position, the flavor-text slot,
                        // and whether the element names a cast position explicitly.
                        this.GetDescParams(Mellero.Common.Rom.GameContentParser.ContentType.CastOkDescriptionUniversal, out castIndex, out flavorIndex, out needCastIndex);

                        // In preview, result starts as null so the ?? at the end can tell "no
                        // text" apart from a real empty string.
                        if (this.isPreview)
                        {
                            string result = null;

                            // The Count check comes first because Clamp with an upper bound of -1
                            // would give no usable position for an empty list.
                            if (filteredDictionaryCasts.Count > 0)
                            {
                                // Keeps castIndex within 0..Count-1. For example, 7 with 3 casts
                                // becomes 2.
                                castIndex = Mellero.Common.Util.Clamp(castIndex, 0, filteredDictionaryCasts.Count - 1);
                                // GetFlavorText picks one of the cast's flavor texts by
                                // flavorIndex; a null cast entry leaves the result null.
                                result = filteredDictionaryCasts[castIndex]?.GetFlavorText(flavorIndex);
                            }

                            // A null result shows a placeholder whose name depends on whether a
                            // cast position was part of the element's parameters.
                            return result ?? (needCastIndex ? "DictionaryDescXY" : "DictionaryDescX");
                        }
                        else
                        {
                            // Normal mode tags the element and validates castIndex with
                            // IsValidIndex instead of a single Count comparison.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                            // The flavor text is only taken for a valid position whose cast passes
                            // ShouldShowCast.
                            if (Mellero.Common.Misc.IsValidIndex(filteredDictionaryCasts, castIndex) && this.ShouldShowCast(this.filteredDictionaryCasts[castIndex], this.catalog, foundCasts))
                            {
                                string result = this.filteredDictionaryCasts[castIndex]?.GetFlavorText(flavorIndex);

                                if (result != null)
                                {
                                    // The text goes to CreateMessageEntry rather than being
                                    // returned, so the element itself draws an empty string.
                                    CreateMessageEntry(result);
                                }
                            }

                            // Always returns an empty string in normal mode; any visible text
                            // comes from the message entry created above.
                            return "";
                        }
                    }

                // キャストディクショナリのスキル名の結合の表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySkillsName:
                    {
                        // Comma-joined list of a cast's skill names, shortened with "..." once the
                        // list reaches the requested length.
                        if (this.isPreview)
                        {
                            int index = this.content.attrs[0];
                            // num is one more than the second attribute, so an attribute of 2
                            // gives num 3.
                            int num = this.content.attrs[1] + 1;

                            // Clamps the cast position for preview as in the other
                            // attribute-indexed cases.
                            index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (this.filteredDictionaryCasts.Count > index)
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];
                                List<Mellero.Common.Rom.SkillInfo> availableSkills = new List<Mellero.Common.Rom.SkillInfo>();

                                // Copies skill entries until the copy holds num + 1 of them, or
                                // until the source runs out. With num 3, at most 4 entries are
                                // kept.
                                foreach (Mellero.Common.Rom.SkillInfo idx in cast.FiltererdavailableSkills)
                                {
                                    availableSkills.Add(idx);

                                    if (availableSkills.Count > num)
                                    {
                                        break;
                                    }
                                }

                                string result = "";

                                if (availableSkills.Count > 0)
                                {
                                    bool sep = false;
                                    int count = 0;

                                    // Example with num 3 and four skills A, B, C, D that all
                                    // resolve: i=0 adds A, i=1 adds ",B", and at i=2 count is 2,
                                    // so "..." is added and the loop stops, giving "A,B...". With
                                    // only A and B, the loop ends normally with "A,B".
                                    for (int i = 0; i < availableSkills.Count; i++)
                                    {
                                        // The ellipsis is added only when every earlier entry
                                        // resolved to a catalog item. If one did not, count stays
                                        // below i, this test fails at i == num-1, and the loop
                                        // goes on through the remaining copied entries.
                                        if (i == num - 1 && count == i)
                                        {
                                            result += "...";
                                            break;
                                        }

                                        // Skill entries are not filtered beforehand, so this
                                        // lookup can give null for a skill GUID the catalog does
                                        // not hold.
                                        Mellero.Common.Rom.RomItem skill = this.catalog.getItemFromGuid(availableSkills[i].skill);
                                        // sep is true only when the previous entry resolved, so a
                                        // comma goes in only between two consecutive resolved
                                        // entries.
                                        if (sep && skill != null)
                                        {
                                            result += ",";
                                        }

                                        // sep is reset on every pass and set again only when this
                                        // entry resolves.
                                        sep = false;

                                        if (skill != null)
                                        {
                                            string text = skill.name;
                                            result += text;
                                            sep = true;

                                            // count tracks how many names have been written, which
                                            // the ellipsis test compares with i.
                                            count++;
                                        }
                                    }
                                }
                                else
                                {
                                    // A cast with no available skills shows the glossary's word
                                    // for "nothing" instead of an empty list.
                                    result += this.catalog.getGameSettings().glossary.nothing;
                                }

                                return result;

                            }
                            else
                            {

                                // Placeholder used when no cast passes the filter.
                                return "DictionarySkillsNameXY";

                            }

                        }
                        else
                        {
                            // The normal path repeats the preview join with the raw attribute
                            // position and a discovery check.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                            {
                                int index = this.content.attrs[0];
                                // Same num rule as in preview: the second attribute plus one.
                                int num = this.content.attrs[1] + 1;

                                // An out-of-range or hidden cast skips the join and reaches the
                                // break below.
                                if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                                {
                                    Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];
                                    List<Mellero.Common.Rom.SkillInfo> availableSkills = new List<Mellero.Common.Rom.SkillInfo>();

                                    // Copies up to num + 1 skill entries of the cast.
                                    foreach (Mellero.Common.Rom.SkillInfo idx in cast.FiltererdavailableSkills)
                                    {
                                        availableSkills.Add(idx);

                                        if (availableSkills.Count > num)
                                        {
                                            break;
                                        }
                                    }

                                    string result = "";

                                    if (availableSkills.Count > 0)
                                    {
                                        bool sep = false;
                                        int count = 0;

                                        // Same join and ellipsis rule as in preview, traced there
                                        // with num 3.
                                        for (int i = 0; i < availableSkills.Count; i++)
                                        {
                                            if (i == num - 1 && count == i)
                                            {
                                                result += "...";
                                                break;
                                            }

                                            Mellero.Common.Rom.RomItem skill = this.catalog.getItemFromGuid(availableSkills[i].skill);
                                            if (sep && skill != null)
                                            {
                                                result += ",";
                                            }

                                            sep = false;

                                            if (skill != null)
                                            {
                                                string text = skill.name;
                                                result += text;
                                                sep = true;

                                                count++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No skills: the glossary's "nothing" text is shown.
                                        result += this.catalog.getGameSettings().glossary.nothing;
                                    }

                                    return result;

                                }

                                // Leaves the switch for out-of-range or hidden casts, so the final
                                // return gives an empty string.
                                break;
                            }
                        }
                    }

                // キャストディクショナリのスキル名の結合の表示(クラス指定)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySkillsName2:
                    {
                        // This type has no preview branch, so in preview it reaches the break and
                        // shows an empty string.
                        if (!this.isPreview)
                        {
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                            // The first attribute plus one sets the length. Max keeps num at zero
                            // or more, so an attribute of -5 gives 0 rather than -4.
                            int num = this.content.attrs[0] + 1;
                            num = Math.Max(0, num);

                            // The cast comes from this.index, subject to range and discovery.
                            if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                                List<Mellero.Common.Rom.SkillInfo> availableSkills = new List<Mellero.Common.Rom.SkillInfo>();

                                // Copies at most num + 1 skill entries, as in the
                                // attribute-indexed case.
                                foreach (Mellero.Common.Rom.SkillInfo idx in cast.FiltererdavailableSkills)
                                {
                                    availableSkills.Add(idx);

                                    if (availableSkills.Count > num)
                                    {
                                        break;
                                    }
                                }

                                string result = "";

                                if (availableSkills.Count > 0)
                                {
                                    bool sep = false;
                                    int count = 0;

                                    // Same join with the ellipsis test at i == num-1. With num 1,
                                    // i=0 matches at once and the result is just "...".
                                    for (int i = 0; i < availableSkills.Count; i++)
                                    {
                                        if (i == num - 1 && count == i)
                                        {
                                            result += "...";
                                            break;
                                        }

                                        Mellero.Common.Rom.RomItem skill = this.catalog.getItemFromGuid(availableSkills[i].skill);
                                        if (sep && skill != null)
                                        {
                                            result += ",";
                                        }

                                        sep = false;

                                        if (skill != null)
                                        {
                                            string text = skill.name;
                                            result += text;
                                            sep = true;

                                            count++;
                                        }
                                    }
                                }
                                else
                                {
                                    // Uses the glossary's "nothing" text when the cast has no
                                    // skills.
                                    result += this.catalog.getGameSettings().glossary.nothing;
                                }

                                return result;

                            }
                        }

                        // Reached in preview, and when the cast is missing or hidden; the final
                        // return gives an empty string.
                        break;
                    }

                // キャストディクショナリのスキル名の結合の表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionarySkillsName3:
                    {
                        // Skill-name join with a fixed length, using this.index for the cast.
                        if (this.isPreview)
                        {

                            // The clamp goes into a local copy; this.index is not changed.
                            int index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (this.filteredDictionaryCasts.Count > index)
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];
                                List<Mellero.Common.Rom.SkillInfo> availableSkills = new List<Mellero.Common.Rom.SkillInfo>();

                                foreach (Mellero.Common.Rom.SkillInfo idx in cast.FiltererdavailableSkills)
                                {
                                    availableSkills.Add(idx);

                                    // Keeps at most 5 entries, matching the fixed length below the
                                    // way num + 1 does in the other skill cases.
                                    if (availableSkills.Count > 4)
                                    {
                                        break;
                                    }
                                }

                                string result = "";

                                if (availableSkills.Count > 0)
                                {
                                    bool sep = false;
                                    int count = 0;

                                    for (int i = 0; i < availableSkills.Count; i++)
                                    {
                                        // The fixed 3 acts like num 4. Example: with skills A, B,
                                        // C, D that all resolve, i=3 finds count 3 and gives
                                        // "A,B,C..."; with only A, B, C the result is "A,B,C".
                                        if (i == 3 && count == i)
                                        {
                                            result += "...";
                                            break;
                                        }

                                        // Each entry is resolved in the catalog; unresolved
                                        // entries add nothing and do not advance count.
                                        Mellero.Common.Rom.RomItem skill = this.catalog.getItemFromGuid(availableSkills[i].skill);
                                        if (sep && skill != null)
                                        {
                                            result += ",";
                                        }

                                        sep = false;

                                        if (skill != null)
                                        {
                                            string text = skill.name;
                                            result += text;
                                            sep = true;

                                            count++;
                                        }

                                    }

                                }
                                else
                                {
                                    // No skills: the glossary's "nothing" text.
                                    result += this.catalog.getGameSettings().glossary.nothing;
                                }

                                return result;

                            }
                            else
                            {

                                // Placeholder used when the filtered list is empty.
                                return "DictionarySkillsName";

                            }

                        }
                        else
                        {

                            // Normal mode uses this.index unclamped, with range and discovery
                            // checked.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                            if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                                List<Mellero.Common.Rom.SkillInfo> availableSkills = new List<Mellero.Common.Rom.SkillInfo>();

                                foreach (Mellero.Common.Rom.SkillInfo idx in cast.FiltererdavailableSkills)
                                {
                                    availableSkills.Add(idx);

                                    // Keeps at most 5 skill entries of the cast.
                                    if (availableSkills.Count > 4)
                                    {
                                        break;
                                    }

                                }

                                string result = "";

                                if (availableSkills.Count > 0)
                                {
                                    bool sep = false;
                                    int count = 0;

                                    for (int i = 0; i < availableSkills.Count; i++)
                                    {
                                        // Same fixed cutoff as in preview: "..." after three
                                        // resolved names when a fourth entry exists.
                                        if (i == 3 && count == i)
                                        {
                                            result += "...";
                                            break;
                                        }

                                        Mellero.Common.Rom.RomItem skill = this.catalog.getItemFromGuid(availableSkills[i].skill);
                                        if (sep && skill != null)
                                        {
                                            result += ",";
                                        }

                                        sep = false;

                                        if (skill != null)
                                        {
                                            string text = skill.name;
                                            result += text;
                                            sep = true;

                                            count++;
                                        }
                                    }
                                }
                                else
                                {
                                    // The glossary's "nothing" text when the cast has no skills.
                                    result += this.catalog.getGameSettings().glossary.nothing;
                                }

                                return result;

                            }

                        }

                        // Falls through to the final empty-string return for a missing or hidden
                        // cast.
                        break;

                    }

                // キャストディクショナリのドロップ結合の表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryItemsName:
                    {
                        // Comma-joined list of a cast's drop item names, with the same length rule
                        // as the skill list.
                        if (this.isPreview)
                        {

                            int index = this.content.attrs[0];
                            // num is the second attribute plus one.
                            int num = this.content.attrs[1] + 1;

                            index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (this.filteredDictionaryCasts.Count > index)
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];
                                List<Mellero.Common.Rom.DropInfo> availableDrops = new List<Mellero.Common.Rom.DropInfo>();

                                // Unlike the skill lists, a drop is kept only if its item resolves
                                // in the catalog, so every copied entry has a name.
                                foreach (Mellero.Common.Rom.DropInfo idx in cast.FilteredDropItems)
                                {
                                    if (this.catalog.getItemFromGuid(idx.item) != null)
                                    {
                                        availableDrops.Add(idx);

                                        // Copying stops after num + 1 resolved drops.
                                        if (availableDrops.Count > num)
                                        {
                                            break;
                                        }
                                    }
                                }

                                string result = "";

                                if (availableDrops.Count > 0)
                                {
                                    bool sep = false;
                                    int count = 0;

                                    for (int i = 0; i < availableDrops.Count; i++)
                                    {
                                        // All entries resolve, so count always equals i, and "..."
                                        // appears exactly when a drop exists at position num-1.
                                        // Example with num 2 and drops X, Y, Z: i=0 adds X, i=1
                                        // adds "...", giving "X...".
                                        if (i == num - 1 && count == i)
                                        {
                                            result += "...";
                                            break;
                                        }

                                        // The second lookup of the same GUID gives the name; it
                                        // resolves because of the filter above.
                                        Mellero.Common.Rom.RomItem item = this.catalog.getItemFromGuid(availableDrops[i].item);
                                        if (sep && item != null)
                                        {
                                            result += ",";
                                        }

                                        sep = false;

                                        if (item != null)
                                        {
                                            string text = item.name;
                                            result += text;
                                            sep = true;

                                            count++;
                                        }
                                    }
                                }
                                else
                                {
                                    // A cast without resolvable drops shows the glossary's
                                    // "nothing" text.
                                    result += this.catalog.getGameSettings().glossary.nothing;
                                }

                                return result;

                            }
                            else
                            {

                                // Placeholder used when no cast passes the filter.
                                return "DictionaryItemsNameXY";

                            }

                        }
                        else
                        {
                            // Normal mode repeats the preview join for a visible cast at the raw
                            // attribute position.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                            {
                                int index = this.content.attrs[0];
                                int num = this.content.attrs[1] + 1;

                                // Out-of-range or hidden casts skip the join and reach the break
                                // below.
                                if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                                {
                                    Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];
                                    List<Mellero.Common.Rom.DropInfo> availableDrops = new List<Mellero.Common.Rom.DropInfo>();

                                    // Only drops whose item exists in the catalog are kept.
                                    foreach (Mellero.Common.Rom.DropInfo idx in cast.FilteredDropItems)
                                    {
                                        if (this.catalog.getItemFromGuid(idx.item) != null)
                                        {
                                            availableDrops.Add(idx);

                                            if (availableDrops.Count > num)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    string result = "";

                                    if (availableDrops.Count > 0)
                                    {
                                        bool sep = false;
                                        int count = 0;

                                        for (int i = 0; i < availableDrops.Count; i++)
                                        {
                                            // Same cutoff as in preview; count always matches i
                                            // here because every entry resolves.
                                            if (i == num - 1 && count == i)
                                            {
                                                result += "...";
                                                break;
                                            }

                                            Mellero.Common.Rom.RomItem item = this.catalog.getItemFromGuid(availableDrops[i].item);
                                            if (sep && item != null)
                                            {
                                                result += ",";
                                            }

                                            sep = false;

                                            if (item != null)
                                            {
                                                string text = item.name;
                                                result += text;
                                                sep = true;

                                                count++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No resolvable drops: the glossary's "nothing" text.
                                        result += this.catalog.getGameSettings().glossary.nothing;
                                    }

                                    return result;

                                }

                                // Leaves the switch, so the final return gives an empty string.
                                break;
                            }
                        }
                    }

                // キャストディクショナリのドロップ結合の表示(ドロップ数指定)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryItemsName3:
                    {
                        // Drop list variant where this.index picks the cast and the first
                        // attribute sets the length.
                        if (this.isPreview)
                        {
                            // Length is the first attribute plus one, and never less than zero.
                            int num = this.content.attrs[0] + 1;
                            num = Math.Max(0, num);

                            // The preview here does not clamp this.index; a value past the end of
                            // the list shows the placeholder below.
                            if (this.filteredDictionaryCasts.Count > this.index)
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                                List<Mellero.Common.Rom.DropInfo> availableDrops = new List<Mellero.Common.Rom.DropInfo>();

                                // Keeps up to num + 1 drops whose items exist in the catalog.
                                foreach (Mellero.Common.Rom.DropInfo idx in cast.FilteredDropItems)
                                {
                                    if (this.catalog.getItemFromGuid(idx.item) != null)
                                    {
                                        availableDrops.Add(idx);

                                        if (availableDrops.Count > num)
                                        {
                                            break;
                                        }
                                    }
                                }

                                string result = "";

                                if (availableDrops.Count > 0)
                                {
                                    bool sep = false;
                                    int count = 0;

                                    for (int i = 0; i < availableDrops.Count; i++)
                                    {
                                        // Same cutoff as the other drop lists: for example, num 3
                                        // with four drops gives the first two names followed by
                                        // "...".
                                        if (i == num - 1 && count == i)
                                        {
                                            result += "...";
                                            break;
                                        }

                                        Mellero.Common.Rom.RomItem item = this.catalog.getItemFromGuid(availableDrops[i].item);
                                        if (sep && item != null)
                                        {
                                            result += ",";
                                        }

                                        sep = false;

                                        if (item != null)
                                        {
                                            string text = item.name;
                                            result += text;
                                            sep = true;

                                            count++;
                                        }
                                    }
                                }
                                else
                                {
                                    // The glossary's "nothing" text when no drop resolves.
                                    result += this.catalog.getGameSettings().glossary.nothing;
                                }

                                return result;

                            }
                            else
                            {

                                // Placeholder used when this.index lies beyond the filtered list.
                                return "DictionaryItemsNameX";

                            }

                        }
                        else
                        {

                            // Normal mode adds the discovery check to the same range test used in
                            // preview.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                            {
                                int num = this.content.attrs[0] + 1;
                                // Same non-negative length as in preview.
                                num = Math.Max(0, num);

                                if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                                {
                                    Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                                    List<Mellero.Common.Rom.DropInfo> availableDrops = new List<Mellero.Common.Rom.DropInfo>();

                                    // Only drops whose item resolves are kept, up to num + 1 of
                                    // them.
                                    foreach (Mellero.Common.Rom.DropInfo idx in cast.FilteredDropItems)
                                    {
                                        if (this.catalog.getItemFromGuid(idx.item) != null)
                                        {
                                            availableDrops.Add(idx);

                                            if (availableDrops.Count > num)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    string result = "";

                                    if (availableDrops.Count > 0)
                                    {
                                        bool sep = false;
                                        int count = 0;

                                        for (int i = 0; i < availableDrops.Count; i++)
                                        {
                                            // Ellipsis rule identical to the preview path.
                                            if (i == num - 1 && count == i)
                                            {
                                                result += "...";
                                                break;
                                            }

                                            Mellero.Common.Rom.RomItem item = this.catalog.getItemFromGuid(availableDrops[i].item);
                                            if (sep && item != null)
                                            {
                                                result += ",";
                                            }

                                            sep = false;

                                            if (item != null)
                                            {
                                                string text = item.name;
                                                result += text;
                                                sep = true;

                                                count++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No resolvable drops: the glossary's "nothing" text.
                                        result += this.catalog.getGameSettings().glossary.nothing;
                                    }

                                    return result;

                                }

                                // Falls through to the final empty-string return for a missing or
                                // hidden cast.
                                break;
                            }
                        }
                    }

                // キャストディクショナリのドロップ結合の表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryItemsName4:
                    {
                        // Drop list with a fixed length, driven by this.index.
                        if (this.isPreview)
                        {

                            // Clamps into a local copy, leaving this.index unchanged.
                            int index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (this.filteredDictionaryCasts.Count > index)
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];
                                List<Mellero.Common.Rom.DropInfo> availableDrops = new List<Mellero.Common.Rom.DropInfo>();

                                foreach (Mellero.Common.Rom.DropInfo idx in cast.FilteredDropItems)
                                {
                                    if (this.catalog.getItemFromGuid(idx.item) != null)
                                    {
                                        availableDrops.Add(idx);

                                        // Keeps at most 5 resolvable drops.
                                        if (availableDrops.Count > 4)
                                        {
                                            break;
                                        }
                                    }
                                }

                                string result = "";

                                if (availableDrops.Count > 0)
                                {
                                    bool sep = false;
                                    int count = 0;

                                    for (int i = 0; i < availableDrops.Count; i++)
                                    {
                                        // After three names, "..." is added if a fourth drop
                                        // exists. Example with drops P, Q, R, S: "P,Q,R...".
                                        if (i == 3 && count == i)
                                        {
                                            result += "...";
                                            break;
                                        }

                                        Mellero.Common.Rom.RomItem item = this.catalog.getItemFromGuid(availableDrops[i].item);
                                        if (sep && item != null)
                                        {
                                            result += ",";
                                        }

                                        sep = false;

                                        if (item != null)
                                        {
                                            string text = item.name;
                                            result += text;
                                            sep = true;

                                            count++;
                                        }

                                    }

                                }
                                else
                                {
                                    // The glossary's "nothing" text when no drop resolves.
                                    result += this.catalog.getGameSettings().glossary.nothing;
                                }

                                return result;

                            }
                            else
                            {

                                // Placeholder used when the filtered list is empty.
                                return "DictionaryItemsName";

                            }

                        }
                        else
                        {

                            // Normal mode: this.index unclamped, with range and discovery checked.
                            this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                            if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                            {
                                Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                                List<Mellero.Common.Rom.DropInfo> availableDrops = new List<Mellero.Common.Rom.DropInfo>();

                                foreach (Mellero.Common.Rom.DropInfo idx in cast.FilteredDropItems)
                                {
                                    if (this.catalog.getItemFromGuid(idx.item) != null)
                                    {
                                        availableDrops.Add(idx);

                                        // At most 5 resolvable drops are copied.
                                        if (availableDrops.Count > 4)
                                        {
                                            break;
                                        }
                                    }

                                }

                                string result = "";

                                if (availableDrops.Count > 0)
                                {
                                    bool sep = false;
                                    int count = 0;

                                    for (int i = 0; i < availableDrops.Count; i++)
                                    {
                                        // Same fixed cutoff as in preview.
                                        if (i == 3 && count == i)
                                        {
                                            result += "...";
                                            break;
                                        }

                                        Mellero.Common.Rom.RomItem item = this.catalog.getItemFromGuid(availableDrops[i].item);
                                        if (sep && item != null)
                                        {
                                            result += ",";
                                        }

                                        sep = false;

                                        if (item != null)
                                        {
                                            string text = item.name;
                                            result += text;
                                            sep = true;

                                            count++;
                                        }
                                    }
                                }
                                else
                                {
                                    // The glossary's "nothing" text when no drop resolves.
                                    result += this.catalog.getGameSettings().glossary.nothing;
                                }

                                return result;

                            }

                        }

                        // Falls through to the final empty-string return for a missing or hidden
                        // cast.
                        break;

                    }

                // キャストディクショナリの生息域の表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryHabitat:
                    // One habitat entry of a cast. The cast comes from this.index and the first
                    // attribute picks the habitat slot.
                    if (this.isPreview)
                    {
                        // Writes the clamped value back into this.index before it is used.
                        this.index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        this.index = Math.Max(0, this.index);

                        if (this.filteredDictionaryCasts.Count > this.index)
                        {
                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                            // Slot in the cast's habitats list; a slot at or past the end gives an
                            // empty string.
                            int num = this.content.attrs[0];

                            if (cast.habitats.Count > num)
                            {
                                string result = cast.habitats[num];

                                // A null or empty habitat entry is turned into an empty string, so
                                // the caller never receives null.
                                if (string.IsNullOrEmpty(result))
                                {
                                    return "";
                                }

                                return result;

                            }

                            // The cast has fewer habitats than the requested slot.
                            return "";

                        }
                        else
                        {

                            // Placeholder used only when the filtered list is empty, not when a
                            // slot is missing.
                            return "DictionaryHabitatX";

                        }

                    }
                    else
                    {

                        // Normal mode checks this.index and discovery before reading habitats.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {
                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                            // The same attribute selects the slot as in preview.
                            int num = this.content.attrs[0];

                            if (cast.habitats.Count > num)
                            {
                                string result = cast.habitats[num];

                                if (string.IsNullOrEmpty(result))
                                {
                                    return "";
                                }

                                // Returns the habitat text of the visible cast.
                                return result;

                            }

                            return "";

                        }

                        // Empty for an out-of-range or hidden cast.
                        return "";

                    }

                // キャストディクショナリの生息域の表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryHabitat2:
                    // Same as the habitat case above but always reads the first habitat slot.
                    if (this.isPreview)
                    {
                        // Writes the clamped value back into this.index, as the other habitat case
                        // does.
                        this.index = Math.Min(this.index, this.filteredDictionaryCasts.Count - 1);
                        this.index = Math.Max(0, this.index);

                        if (this.filteredDictionaryCasts.Count > this.index)
                        {
                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                            // Fixed slot 0, so only a cast with no habitats at all gives an empty
                            // string here.
                            int num = 0;

                            if (cast.habitats.Count > num)
                            {
                                string result = cast.habitats[num];

                                if (string.IsNullOrEmpty(result))
                                {
                                    return "";
                                }

                                return result;

                            }

                            return "";

                        }
                        else
                        {

                            // Placeholder used when the filtered list is empty.
                            return "DictionaryHabitat";

                        }

                    }
                    else
                    {

                        // Normal mode: range and discovery are checked before the first habitat is
                        // read.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {
                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];
                            // Slot 0 again, matching the preview path.
                            int num = 0;

                            if (cast.habitats.Count > num)
                            {
                                string result = cast.habitats[num];

                                if (string.IsNullOrEmpty(result))
                                {
                                    return "";
                                }

                                return result;

                            }

                            return "";

                        }

                        // Empty text for a missing or hidden cast.
                        return "";

                    }

                // キャストディクショナリの発見率を数字で表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastFoundRateNumeric:

                    // Percentage of filtered casts the party has found, as a whole number without
                    // a percent sign.
                    if (this.isPreview)
                    {
                        // The preview always shows a full 100.
                        return "100";
                    }
                    else
                    {

                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        // When undiscovered casts are not hidden, the rate is reported as 100
                        // without counting.
                        if (!this.catalog.getGameSettings().showOnlyFoundCast)
                        {
                            return "100";
                        }

                        // The divisor is the filtered list's size, raised to 1 when the list is
                        // empty so the division cannot be by zero. An empty list therefore gives 0
                        // / 1 = 0.
                        int norm = this.filteredDictionaryCasts.Count;

                        if (norm == 0)
                        {
                            norm = 1;
                        }

                        int num = 0;

                        // Counts the filtered casts whose guId appears in the party's found list.
                        foreach (Mellero.Common.Rom.Cast castInLoop in this.filteredDictionaryCasts)
                        {

                            if (foundCasts.Contains(castInLoop.guId))
                            {
                                num++;
                            }

                        }

                        // The cast to int cuts off the fraction. Example: 2 of 3 found gives
                        // 66.67, which becomes 66; 3 of 3 gives 100.
                        int result = (int)((float)num / norm * 100);

                        return result.ToString();


                    }

                // キャストディクショナリの属性のアイコンの表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryAttributeIcon:
                    // Icon of a cast's attribute, written into the result.
                    if (this.isPreview)
                    {
                        // The preview ignores the casts and uses the first attribute in the
                        // catalog's attribute list.
                        List<Mellero.Common.Rom.RomItem> attrs = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute));

                        if (attrs.Count > 0)
                        {
                            this.owner.SetAttributeIconThumbnail(this.result, attrs[0] as Mellero.Common.Rom.Attribute);
                        }
                        else
                        {

                            // Placeholder used when the catalog defines no attributes.
                            return "DictionaryAttrIconX";

                        }

                    }
                    else
                    {

                        // Normal mode takes the cast from the first content attribute.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        int index = this.content.attrs[0];

                        // The icon is set only for an in-range, visible cast. Unlike the image
                        // cases, there is no early return otherwise, so the DrawText check below
                        // still runs.
                        if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // SetCastAttributeIconThumbnail writes the cast's own attribute icon
                            // into the result.
                            this.owner.SetCastAttributeIconThumbnail(this.result, cast);

                        }

                        // No icon was added, for example for a hidden cast, so DrawText is
                        // cleared.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }

                    // Output is in this.result; the final return supplies the empty string.
                    break;

                // キャストディクショナリの属性のアイコンの表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryAttributeIcon2:
                    // Attribute icon variant that picks the cast by this.index.
                    if (this.isPreview)
                    {
                        // As in the other preview, the first catalog attribute stands in for the
                        // cast's attribute.
                        List<Mellero.Common.Rom.RomItem> attrs = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute));

                        if (attrs.Count > 0)
                        {
                            this.owner.SetAttributeIconThumbnail(this.result, attrs[0] as Mellero.Common.Rom.Attribute);
                        }
                        else
                        {

                            // Placeholder used when no attributes exist in the catalog.
                            return "DictionaryAttrIcon";

                        }

                    }
                    else
                    {

                        // Normal mode: this.index, range and discovery checked together.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                            // Writes the attribute icon of the visible cast.
                            this.owner.SetCastAttributeIconThumbnail(this.result, cast);

                        }

                        // DrawText is cleared if no icon ended up in the result.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }

                    break;

                // キャストディクショナリの属性耐性のアイコンの表示(キャスト指定)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryResisterIcon:
                    // Resistance icon of a cast for one attribute. The first content attribute
                    // picks the cast and the second picks the attribute.
                    if (this.isPreview)
                    {
                        // The preview shows the icon of the catalog attribute at the position
                        // given by the second content attribute.
                        List<Mellero.Common.Rom.RomItem> attrs = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute));

                        // The second attribute must lie below the list size for the icon to be
                        // shown; otherwise the placeholder is returned.
                        if (attrs.Count > 0 && attrs.Count > this.content.attrs[1])
                        {
                            this.owner.SetAttributeIconThumbnail(this.result, attrs[this.content.attrs[1]] as Mellero.Common.Rom.Attribute);
                        }
                        else
                        {

                            return "DictionaryResIconXY";

                        }

                    }
                    else
                    {

                        // Normal mode reads the cast from the first content attribute.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        int index = this.content.attrs[0];

                        if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // The attribute position is passed to the owner, which writes the
                            // cast's resistance icon for that attribute into the result.
                            this.owner.SetCastResistanceIconThumbnail(this.result, cast, this.content.attrs[1]);

                        }

                        // DrawText is cleared when no icon was added, including for hidden or
                        // out-of-range casts.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }

                    break;

                // キャストディクショナリの属性耐性のアイコンの表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryResisterIcon3:
                    // Resistance icon where this.index picks the cast and the first content
                    // attribute picks the attribute.
                    if (this.isPreview)
                    {
                        List<Mellero.Common.Rom.RomItem> attrs = this.catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute));

                        // The preview uses the catalog attribute at the first content attribute,
                        // if that position exists.
                        if (attrs.Count > 0 && attrs.Count > this.content.attrs[0])
                        {
                            this.owner.SetAttributeIconThumbnail(this.result, attrs[this.content.attrs[0]] as Mellero.Common.Rom.Attribute);
                        }
                        else
                        {

                            // Placeholder used when the attribute position is outside the catalog
                            // list.
                            return "DictionaryResIconX";

                        }

                    }
                    else
                    {

                        // Normal mode: the cast at this.index, subject to range and discovery.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                            // Passes attrs[0] as the attribute position, matching the role of
                            // attrs[1] in the case above.
                            this.owner.SetCastResistanceIconThumbnail(this.result, cast, this.content.attrs[0]);

                        }

                        // DrawText is cleared when the result holds no icon.
                        if (!this.result.IsContentIncluded())
                        {
                            this.result.DrawText = "";
                        }

                    }

                    break;

                // キャストディクショナリの属性耐性を数字で表示(キャスト指定)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryResister:
                    // Resistance value as text. The cast comes from the first content attribute
                    // and the attribute from the second; the preview shows a fixed "0".
                    if (this.isPreview)
                    {
                        return "0";
                    }
                    else
                    {

                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        // Normal mode reads the cast position from the first attribute.
                        int index = this.content.attrs[0];

                        if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts))
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // GetCastResistance formats the cast's resistance to the chosen
                            // attribute.
                            return this.owner.GetCastResistance(cast, this.content.attrs[1]);

                        }

                        // Empty text for a missing or hidden cast.
                        return "";

                    }

                // キャストディクショナリの属性耐性を数字で表示
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryResister2:
                    // Variant using this.index for the cast and the first content attribute for
                    // the attribute; the preview is also a fixed "0".
                    if (this.isPreview)
                    {
                        return "0";
                    }
                    else
                    {

                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                            // The attribute is picked by attrs[0] here.
                            return this.owner.GetCastResistance(cast, this.content.attrs[0]);

                        }

                        // Empty text when the cast is out of range or hidden.
                        return "";

                    }

                // キャストディクショナリの拡張情報を表示(キャストディクショナリ2)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryExtraParamiter:
                    // Extra parameter of a cast named by the content's second option string. The
                    // first attribute picks the cast.
                    if (this.isPreview)
                    {
                        // The cast position is clamped for preview as elsewhere.
                        int index = this.content.attrs[0];

                        index = Math.Min(index, this.filteredDictionaryCasts.Count - 1);
                        index = Math.Max(0, index);

                        // Both a cast and at least two options are needed; options[1] is the
                        // parameter key passed to the owner.
                        if (this.filteredDictionaryCasts.Count > index && this.content.options.Count > 1)
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            return this.owner.GetCastExtraParameter(cast, this.content.options[1]);

                        }
                        else
                        {

                            // Placeholder used when the list is empty or the option is missing.
                            return "DictionaryExtraParamXY";

                        }

                    }
                    else
                    {

                        // Normal mode adds the discovery check to the same conditions.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        int index = this.content.attrs[0];

                        if (this.filteredDictionaryCasts.Count > index && this.ShouldShowCast(this.filteredDictionaryCasts[index], this.catalog, foundCasts) && this.content.options.Count > 1)
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[index];

                            // Returns the owner's text for the named extra parameter of the
                            // visible cast.
                            return this.owner.GetCastExtraParameter(cast, this.content.options[1]);

                        }

                        // Empty text when any of the three conditions fails.
                        return "";

                    }

                // キャストディクショナリの拡張情報を表示(キャストディクショナリ2 コモン)
                case Mellero.Common.Rom.GameContentParser.ContentType.CastDictionaryExtraParamiter2:
                    // Extra parameter named by the content's single option value, with the cast
                    // taken from this.index in normal mode.
                    if (this.isPreview)
                    {
                        // The preview always uses the first filtered cast, whatever this.index
                        // holds.
                        if (this.filteredDictionaryCasts.Count > 0)
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[0];

                            return this.owner.GetCastExtraParameter(cast, this.content.option);

                        }
                        else
                        {

                            // Placeholder used when the filtered list is empty.
                            return "DictionaryExtraParamX";

                        }

                    }
                    else
                    {

                        // Normal mode checks this.index against the list and the cast against
                        // discovery.
                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.CastDictionary;

                        if (this.filteredDictionaryCasts.Count > this.index && this.ShouldShowCast(this.filteredDictionaryCasts[this.index], this.catalog, foundCasts))
                        {

                            Mellero.Common.Rom.Cast cast = this.filteredDictionaryCasts[this.index];

                            // Passes content.option as the parameter key for the visible cast.
                            return this.owner.GetCastExtraParameter(cast, this.content.option);

                        }

                        // Empty text for a missing or hidden cast.
                        return "";

                    }
            }

            // Shared exit for cases that break and for content types this switch does not handle.
            return "";
        }


        /// <summary>
        /// Decides whether a cast's real data may be shown. Null is never shown; otherwise the cast
        /// is shown when the game does not restrict the dictionary to found casts, or when the
        /// party's found list holds its guId.
        /// </summary>
        private bool ShouldShowCast(Mellero.Common.Rom.Cast cast, Mellero.Common.Catalog catalog, List<Guid> foundCasts)
        {
            // A null entry in the filtered list counts as not showable, so callers fall back to
            // empty or not-found text.
            if (cast == null)
            {
                return false;
            }

            // With showOnlyFoundCast off, every non-null cast is shown, whether or not it has been
            // found.
            if (!catalog.getGameSettings().showOnlyFoundCast)
            {
                return true;
            }

            // With the setting on, the cast must have been found by the party, matched by guId.
            if (foundCasts.Contains(cast.guId))
            {
                return true;
            }

            return false;
        }
    }
}

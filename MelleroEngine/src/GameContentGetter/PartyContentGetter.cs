/*
 * Resolves party placeholders in layout text into what gets drawn. The result is either a string
 * handed back to the caller, or an image, icon or message entry attached to the inherited result
 * object. GetContent switches on the inherited content's type, and nearly every case has two
 * branches. The preview branch reads Cast, Condition, Job and Attribute records from the catalog
 * and falls back to fixed placeholder words. The runtime branch reads live Hero objects from
 * GetFilteredPartyCasts. Runtime image cases first pass their position through
 * GetPartyIndexFromFilteredList, which maps a position in the filtered hero list to a position in
 * the party's PlayersInMenu list before owner draws it.
 */
using SharpBrimeTix;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Texture = Mellero.Common.Resource.Texture;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;
using static Mellero.Common.Resource.Texture;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// パーティー
    /// </summary>
    class PartyContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Adds no state of its own. Every argument goes straight to the base constructor, and
        /// GetContent then works only on inherited members such as content, index, result, owner,
        /// catalog and gameMain.
        /// </summary>
        internal PartyContentGetter(GameMain gameMain, Catalog catalog, AbstractContentGetter.DictionaryProperty dictionaryProperty,
            bool isPreview, bool isThumbnail)
            : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// Returns the text for one party placeholder, chosen by content.type. Cases that produce
        /// pictures store them on result and return an empty string, either directly or by breaking
        /// to the last line. Of the three ref flags, only forceEmptyText is assigned here: the
        /// status branches set it when there is nothing to show, and the condition branches set it
        /// when the position is out of range. A type not handled by the switch also gets an empty
        /// string.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref Mellero.Common.Rom.GameContentParser.StatusUpDown refStatusUpDown)
        {
            var type = content.type;

            // Cases mostly come in pairs. One member takes the party position from
            // content.attrs[0] and its other arguments from attrs[1] onward. The other member
            // takes the position from the inherited index and shifts its remaining arguments down
            // to attrs[0]. The names do not match the pattern: for name, big image and icon, the
            // partyidx type is the one that uses index. Check each case before copying arguments
            // from one to another.
            switch (type)
            {
                // 名前
                case GameContentParser.ContentType.cct_party_name:
                    {
                        // Preview reads the catalog's filtered Cast records rather than the live
                        // party, and it clamps out-of-range positions instead of rejecting them.
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIndex = content.attrs[0];

                            // Min then Max pulls the position into the list. With 3 casts,
                            // attrs[0] = 5 becomes Min(5, 2) = 2, and -3 becomes Max(0, -3) = 0.
                            // With an empty list, Min gives -1 and Max lifts it to 0, which the
                            // Count test below then rejects.
                            partyIndex = Math.Min(partyIndex, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            // After clamping, this test fails only when the cast list is empty. In
                            // that case the fixed placeholder word is returned.
                            if (filteredCasts.Count > partyIndex)
                                return filteredCasts[partyIndex].Name;
                            else
                                return "PartyNameX";
                        }
                        else
                        {
                            // At runtime the position is checked, not clamped, against the
                            // filtered heroes. A position past the end shows the glossary's
                            // reserve-member text instead of a name.
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];

                            if (Misc.IsValidIndex(filteredPartyCasts, partyIndex))
                            {
                                // The displayed name is looked up in the party data by the cast's
                                // guId, not read from the Cast record. The Hero's rom must
                                // therefore be a Cast for this cast to succeed.
                                string name = gameMain.data.party.getHeroName(((Cast) filteredPartyCasts[partyIndex].rom).guId);
                                // Marking the element as Party tells SpecialTextRenderer what kind
                                // of text this is. The same marking follows most runtime branches
                                // below.
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                return name;
                            }
                            else
                            {
                                return catalog.getGameSettings().glossary.change_member_party_to_reserve;
                            }                            
                        }
                    }
                // パーティからx番目の名前
                case GameContentParser.ContentType.cct_partyidx_name:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Cast), true);

                            // This case takes the inherited index as the party position, clamped
                            // with the same Min then Max steps into a local idx, so index itself
                            // is left unchanged.
                            int idx = Math.Min(index, filteredCasts.Count - 1);
                            idx = Math.Max(0, idx);

                            if (filteredCasts.Count > idx)
                            {
                                var cast = filteredCasts[idx] as Cast;
                                return cast.name;
                            }
                            else
                            {
                                return "PartyName";
                            }
                        }
                        else
                        {
                            // Same lookup as cct_party_name, but the position comes from index.
                            // The fallback for an invalid position depends on the current layout
                            // state.
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredPartyCasts, index))
                            {
                                string name = gameMain.data.party.getHeroName(((Cast)filteredPartyCasts[index].rom).guId);
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                return name;
                            }
                            else
                            {
                                // In the skill user-selection and skill-target layout states, an
                                // empty slot shows the glossary's no-cast text. In every other
                                // state it shows the reserve-member text.
                                if(gameContent.LayoutState is LayoutStateSkillSelectUser || gameContent.LayoutState is LayoutStateSkillTarget)
                                {
                                    return catalog.getGameSettings().glossary.noCast;
                                }
                                else
                                {
                                    return catalog.getGameSettings().glossary.change_member_party_to_reserve;
                                }
                            }
                        }
                    }
                // 大きいイメージ
                case GameContentParser.ContentType.cct_party_bigimage:
                    {
                        // Preview big image: the Cast record chosen by the clamped attrs[0] is
                        // handed to SetPartyImageThumbnail, which writes into result.
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIndex = content.attrs[0];

                            partyIndex = Math.Min(partyIndex, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            // Only an empty cast list reaches the placeholder return. Otherwise
                            // control continues to the DrawText check and then to the break.
                            if (filteredCasts.Count > partyIndex)
                                owner.SetPartyImageThumbnail(result, filteredCasts[partyIndex] as Mellero.Common.Rom.Cast);
                            else
                                return "PartyImageX";

                            // When nothing ended up attached to result, its DrawText is blanked.
                            // The same check follows most image and icon branches in this method.
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                        else
                        {
                            // Runtime image calls take a position in PlayersInMenu, not in the
                            // filtered list. GetPartyIndexFromFilteredList returns -1 when
                            // attrs[0] is outside the filtered list or its hero is missing from
                            // PlayersInMenu.
                            int partyIndex = GetPartyIndexFromFilteredList(
                                content.attrs[0]);

                            // With -1 no thumbnail is set, yet ElementType is still marked Party
                            // below.
                            if (partyIndex >= 0)
                            {
                                owner.SetPartyImageThumbnail(result, partyIndex);
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                        }
                    }
                    // Breaking out of the switch lands on the final return of an empty string. The
                    // picture travels on result, not in the returned text.
                    break;
                // パーティからx番目の大きいイメージ
                case GameContentParser.ContentType.cct_partyidx_bigimage:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            // Here the inherited index itself is reassigned with the clamped value
                            // instead of being copied to a local. Later reads of index during this
                            // call see the clamped number.
                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (filteredCasts.Count > index)
                                owner.SetPartyImageThumbnail(result, filteredCasts[index] as Mellero.Common.Rom.Cast);
                            else
                                return "PartyImage";

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                        else
                        {
                            // index is replaced by its PlayersInMenu position, or by -1 when it
                            // cannot be mapped.
                            index = GetPartyIndexFromFilteredList(index);

                            if (index >= 0)
                            {
                                owner.SetPartyImageThumbnail(result, index);
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                        }
                    }
                    break;
                // 小さいイメージ
                case GameContentParser.ContentType.cct_party_icon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIndex = content.attrs[0];

                            partyIndex = Math.Min(partyIndex, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            if (filteredCasts.Count > partyIndex)
                            {
                                // SetPartyIconThumbnail returns whether it set an icon. A false
                                // answer in preview shows the placeholder word instead of an empty
                                // icon.
                                if (owner.SetPartyIconThumbnail(result, filteredCasts[partyIndex] as Mellero.Common.Rom.Cast) == false)
                                    return "PartyImageIconX";
                            }
                            else
                            {
                                return "PartyImageIconX";
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                        else
                        {
                            int partyIndex = GetPartyIndexFromFilteredList(
                                content.attrs[0]);

                            if (partyIndex >= 0)
                            {
                                // The runtime icon call also receives gameMain.data along with the
                                // mapped position, unlike the big-image and graphic calls.
                                owner.SetPartyIconThumbnail(result, gameMain.data, partyIndex);
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                        }
                    }
                    break;
                // パーティからx番目の小さいイメージ
                case GameContentParser.ContentType.cct_partyidx_icon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (filteredCasts.Count > index)
                            {
                                if (owner.SetPartyIconThumbnail(result, filteredCasts[index] as Mellero.Common.Rom.Cast) == false)
                                    return "PartyImageIcon";
                            }
                            else
                            {
                                return "PartyImageIcon";
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                        else
                        {
                            index = GetPartyIndexFromFilteredList(index);

                            if (index >= 0)
                            {
                                owner.SetPartyIconThumbnail(result, gameMain.data, index);
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                        }
                    }
                    break;
                // 戦闘キャラ
                case GameContentParser.ContentType.cct_partyidx_graphic:
                    {
                        // Preview battle graphic: the clamped attrs[0] picks a Cast record for
                        // SetPartyThumbnail. This is a different owner method from the image and
                        // icon variants.
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int idx = content.attrs[0];

                            idx = Math.Min(idx, filteredCasts.Count - 1);
                            idx = Math.Max(0, idx);

                            if (filteredCasts.Count > idx)
                                owner.SetPartyThumbnail(result, filteredCasts[idx] as Mellero.Common.Rom.Cast);
                            else
                                return "PartyGraphicX";

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                        else
                        {
                            // Runtime graphic: attrs[0] is mapped to a PlayersInMenu position
                            // first. Nothing is drawn when the mapping gives -1.
                            int idx = GetPartyIndexFromFilteredList(content.attrs[0]);
                            if (idx >= 0)
                            {
                                owner.SetPartyThumbnail(result, idx);
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                        }
                    }
                    break;
                // パーティからx番目の戦闘キャラ
                case GameContentParser.ContentType.cct_partyidx_graphic_fromidx:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            // Same clamping as the other preview cases, written back into index.
                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (filteredCasts.Count > index)
                                owner.SetPartyThumbnail(result, filteredCasts[index] as Mellero.Common.Rom.Cast);
                            else
                                return "PartyGraphic";

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                        else
                        {
                            // index is replaced by its PlayersInMenu position, or -1.
                            index = GetPartyIndexFromFilteredList(index);
                            if (index >= 0)
                            {
                                owner.SetPartyThumbnail(result, index);
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                        }
                    }
                    break;
                //ステータス
                case GameContentParser.ContentType.cct_partyidx_status:
                    {
                        // Preview status: GetCastStatus receives the clamped position itself
                        // rather than a Cast record. attrs[1] selects the status, and growthFactor
                        // is passed through.
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIdx = content.attrs[0];

                            partyIdx = Math.Min(partyIdx, filteredCasts.Count - 1);
                            partyIdx = Math.Max(0, partyIdx);

                            var str = owner.GetCastStatus(partyIdx, content.attrs[1], content.growthFactor);
                            // A null or empty preview status becomes the placeholder word.
                            if (string.IsNullOrEmpty(str))
                                return "PartyStatusXY";
                            return str;
                        }
                        else
                        {
                            // idx is first the raw attrs[0] and then its PlayersInMenu position.
                            // GetPlayerStatus is given that mapped position along with gameMain.
                            int idx = content.attrs[0];
                            idx = GetPartyIndexFromFilteredList(idx);
                            if (idx >= 0)
                            {
                                // A non-empty status is returned marked as a Status element. An
                                // empty or null one sets forceEmptyText and is returned unchanged.
                                var str = owner.GetPlayerStatus(gameMain, idx, content.attrs[1], content.growthFactor);
                                if (!string.IsNullOrEmpty(str))
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Status;
                                    return str;
                                }
                                forceEmptyText = true;
                                return str;
                            }
                            else
                            {
                                // An unmappable position also sets forceEmptyText and returns an
                                // empty string.
                                forceEmptyText = true;
                                return "";
                            }
                        }
                    }
                // パーティからx番目のステータス
                case GameContentParser.ContentType.cct_party_status:
                    {
                        // Same as cct_partyidx_status, except that the party position is the
                        // inherited index and the status selector is attrs[0] instead of attrs[1].
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);

                            var str = owner.GetCastStatus(index, content.attrs[0], content.growthFactor);
                            if (string.IsNullOrEmpty(str))
                                return "PartyStatusX";
                            return str;
                        }
                        else
                        {
                            // index is reassigned to its PlayersInMenu position before
                            // GetPlayerStatus uses it.
                            index = GetPartyIndexFromFilteredList(index);
                            if (index >= 0)
                            {
                                var str = owner.GetPlayerStatus(gameMain, index, content.attrs[0], content.growthFactor);
                                if (!string.IsNullOrEmpty(str))
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Status;
                                    return str;
                                }
                                forceEmptyText = true;
                                return str;
                            }
                            else
                            {
                                forceEmptyText = true;
                                return "";
                            }
                        }
                    }
                //状態
                case GameContentParser.ContentType.cct_partyidx_condition:
                    {
                        // Preview condition text ignores the party position entirely. It shows the
                        // name of the catalog condition at attrs[1], which is range-checked, not
                        // clamped, so an out-of-range selector gives the placeholder.
                        if (isPreview == true)
                        {
                            List<RomItem> filteredConditions = catalog.getFilteredItemList(typeof(Condition), true);
                            int conditionIndex = content.attrs[1];

                            if (0 <= conditionIndex && conditionIndex < filteredConditions.Count)
                                return (filteredConditions[conditionIndex] as Mellero.Common.Rom.Condition).name;
                            else
                                return "PartyConXY";
                        }
                        else
                        {
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();
                            // This local index is declared inside the block and hides the
                            // inherited index, so here the party position comes from attrs[0].
                            int index = content.attrs[0];

                            if (Misc.IsValidIndex(filteredPartyCasts, index))
                            {
                                var hero = filteredPartyCasts[index];
                                // Only the combination of an empty conditionInfoDic and selector 0
                                // takes the glossary's normal text. A hero with no conditions and
                                // any other selector goes on to SetConditionName.
                                if (hero.conditionInfoDic.Count == 0 && content.attrs[1] == 0)
                                    // 状態が正常で正常を指定したら State_Normal を使う
                                    return catalog.getGameSettings().glossary.normal;

                                // SetConditionName resolves attrs[1] against the hero's condition
                                // dictionary. An empty or null name falls out of the block to
                                // break and the final empty string, and forceEmptyText stays
                                // unset.
                                string condName = owner.SetConditionName(hero.conditionInfoDic, content.attrs[1]);
                                if (!string.IsNullOrEmpty(condName))
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                    return condName;
                                }
                            }
                            else
                            {
                                // Only the out-of-range branch sets forceEmptyText in this case.
                                forceEmptyText = true;
                                return "";
                            }
                        }
                    }
                    break;
                // パーティxの状態
                case GameContentParser.ContentType.cct_party_condition:
                    {
                        if (isPreview == true)
                        {
                            // Preview for the index-based variant: the condition selector is
                            // attrs[0], range-checked against the catalog's condition list.
                            List<RomItem> filteredConditions = catalog.getFilteredItemList(typeof(Condition), true);

                            if (0 <= content.attrs[0] && content.attrs[0] < filteredConditions.Count)
                                return (filteredConditions[content.attrs[0]] as Mellero.Common.Rom.Condition).name;
                            else
                                return "PartyConX";
                        }
                        else
                        {
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();

                            // The inherited index is the party position here, checked rather than
                            // clamped.
                            if (Misc.IsValidIndex(filteredPartyCasts, index))
                            {
                                var hero = filteredPartyCasts[index];
                                if (hero.conditionInfoDic.Count == 0 && content.attrs[0] == 0)
                                    // 状態が正常で正常を指定したら State_Normal を使う
                                    return catalog.getGameSettings().glossary.normal;

                                string condName = owner.SetConditionName(hero.conditionInfoDic, content.attrs[0]);
                                if (!string.IsNullOrEmpty(condName))
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                    return condName;
                                }
                            }
                            else
                            {
                                forceEmptyText = true;
                                return "";
                            }
                        }
                    }
                    break;
                // パーティx全体の状態
                case GameContentParser.ContentType.cct_partyidx_allcondition:
                    {
                        if (isPreview == true)
                        {
                            // Preview of the all-conditions text shows the first catalog condition
                            // as a sample, or the placeholder when there are none.
                            List<RomItem> filteredConditions = catalog.getFilteredItemList(typeof(Condition), true);

                            if (filteredConditions.Count > 0)
                                return (filteredConditions[0] as Mellero.Common.Rom.Condition).name;
                            else
                                return "PartyCon";
                        }
                        else
                        {
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();

                            if (Misc.IsValidIndex(filteredPartyCasts, index))
                            {
                                var hero = filteredPartyCasts[index];
                                // A hero with no conditions shows the glossary's normal text
                                // regardless of any selector, since this case takes none.
                                if (hero.conditionInfoDic.Count == 0)
                                    // 状態が正常で正常を指定したら State_Normal を使う
                                    return catalog.getGameSettings().glossary.normal;

                                // This case and the total state icon case pass -1 to the owner
                                // instead of a selector taken from attrs.
                                string condName = owner.SetConditionName(hero.conditionInfoDic, -1);
                                if (!string.IsNullOrEmpty(condName))
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                    return condName;
                                }
                            }
                            else
                            {
                                forceEmptyText = true;
                                return "";
                            }
                        }
                    }
                    break;
                //説明
                case GameContentParser.ContentType.cct_partyidx_dec:
                    {
                        // Preview description: the clamped attrs[0] selects a Cast record, whose
                        // Description is returned.
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIndex = content.attrs[0];

                            partyIndex = Math.Min(partyIndex, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            if (filteredCasts.Count > partyIndex)
                                return (filteredCasts[partyIndex] as Mellero.Common.Rom.Cast).Description;
                            else
                                return "PartyDesX";
                        }
                        else
                        {
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();
                            // Another local index that hides the inherited one. It holds attrs[0].
                            int index = content.attrs[0];

                            if (Misc.IsValidIndex(filteredPartyCasts, index))
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                // The description comes from the hero's rom record, so it is the
                                // record's text, not any runtime value.
                                return filteredPartyCasts[index].rom.Description;
                            }
                            else
                            {
                                // An invalid position returns empty text but, unlike the status
                                // and condition cases, does not set forceEmptyText.
                                return "";
                            }
                        }
                    }
                // パーティからx番目の説明
                case GameContentParser.ContentType.cct_party_dec:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            // The inherited index is clamped into a local partyIndex, so index
                            // itself is left unchanged in this case.
                            int partyIndex = Math.Min(index, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            if (filteredCasts.Count > partyIndex)
                                return (filteredCasts[partyIndex] as Mellero.Common.Rom.Cast).Description;
                            else
                                return "PartyDes";
                        }
                        else
                        {
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();

                            if (Misc.IsValidIndex(filteredPartyCasts, index))
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                return filteredPartyCasts[index].rom.Description;
                            }
                            else
                            {
                                return "";
                            }
                        }
                    }
                // パーティからx番目のフレーバー/デフォルトフレーバー
                case GameContentParser.ContentType.cct_partyidx_flavor:
                case GameContentParser.ContentType.cct_party_flavor:
                    {
                        // Both flavor types share this body. GetDescParams is always called with
                        // the partyidx type and fills castIndex, descriptionType and
                        // needCheckIndex. Those outputs, rather than direct reads of attrs or
                        // index, drive the rest of the case.
                        GetDescParams(GameContentParser.ContentType.cct_partyidx_flavor, out int castIndex, out int descriptionType, out bool needCheckIndex);
                        if (isPreview == true)
                        {
                            string desc = null;
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            if (filteredCasts.Count > 0)
                            {
                                // The Count > 0 guard keeps the range given to Util.Clamp, 0 to
                                // Count - 1, from being empty before the cast is fetched.
                                castIndex = Util.Clamp(castIndex, 0, filteredCasts.Count - 1);
                                var cast = filteredCasts[castIndex] as Mellero.Common.Rom.Cast;
                                // cast?. turns a non-Cast entry into a null description, which
                                // then leads to the placeholder.
                                desc = cast?.GetFlavorText(descriptionType);
                            }
                            if (desc == null)
                            {
                                // needCheckIndex chooses between the one-letter and two-letter
                                // placeholder suffix.
                                if (needCheckIndex == false)
                                    return "PartyDescX";
                                else
                                    return "PartyDescXY";
                            }
                            return desc;
                        }
                        else
                        {
                            // At runtime the flavor text is not returned. It is handed to
                            // CreateMessageEntry, and the case still returns an empty string.
                            // Nothing is created when the position is invalid or the text is null.
                            var casts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(casts, castIndex) == true)
                            {
                                var desc = casts[castIndex].rom.GetFlavorText(descriptionType);
                                if (desc != null)
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                    CreateMessageEntry(desc);
                                }
                            }
                        }
                        return "";
                    }
                //状態アイコン
                case GameContentParser.ContentType.cct_partyidx_state_icon:
                    {
                        // Preview state icon: attrs[1] picks a condition from the catalog list,
                        // range-checked. The icon goes onto result, and control continues to
                        // break.
                        if (isPreview == true)
                        {
                            List<RomItem> filteredConditions = catalog.getFilteredItemList(typeof(Condition), true);

                            if (0 <= content.attrs[1] && content.attrs[1] < filteredConditions.Count)
                                owner.SetConditionIconThumbnail(result, filteredConditions[content.attrs[1]] as Mellero.Common.Rom.Condition);
                            else
                                return "PartyConIconXY";
                        }
                        else
                        {
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];

                            if (Misc.IsValidIndex(filteredPartyCasts, partyIndex))
                            {
                                var hero = filteredPartyCasts[partyIndex];
                                // The runtime icon is chosen by SetConditionIconThumbnail from the
                                // hero's condition dictionary and the selector attrs[1].
                                owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, content.attrs[1]);
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                        }
                    }
                    break;
                // パーティからx番目の状態アイコン
                case GameContentParser.ContentType.cct_party_state_icon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredConditions = catalog.getFilteredItemList(typeof(Condition), true);

                            // Index-based variant: attrs[0] is the condition selector in preview,
                            // and the party position is index at runtime.
                            if (0 <= content.attrs[0] && content.attrs[0] < filteredConditions.Count)
                                owner.SetConditionIconThumbnail(result, filteredConditions[content.attrs[0]] as Mellero.Common.Rom.Condition);
                            else
                                return "PartyConIconX";
                        }
                        else
                        {
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();

                            if (Misc.IsValidIndex(filteredPartyCasts, index))
                            {
                                var hero = filteredPartyCasts[index];
                                // Same owner call as the partyidx form, with attrs[0] as the
                                // selector.
                                owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, content.attrs[0]);
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                        }
                    }
                    break;
                // パーティからx番目の状態アイコン（すべて表示）
                case GameContentParser.ContentType.cct_party_total_state_icon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredConditions = catalog.getFilteredItemList(typeof(Condition), true);

                            // Preview of the all-conditions icon uses the first catalog condition
                            // as a sample.
                            if (filteredConditions.Count > 0)
                                owner.SetConditionIconThumbnail(result, filteredConditions[0] as Mellero.Common.Rom.Condition);
                            else
                                return "PartyConIcon";
                        }
                        else
                        {
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();

                            // 最大人数溢れ対処
                            index = Math.Min(index, filteredPartyCasts.Count - 1);
                            // Unlike most runtime branches, this one clamps index into the
                            // filtered list before checking it. With 3 heroes, index 7 becomes
                            // Min(7, 2) = 2 and shows the last hero's icons. An empty list clamps
                            // to 0, which the validity check then rejects.
                            index = Math.Max(0, index);

                            if (Misc.IsValidIndex(filteredPartyCasts, index))
                            {
                                var hero = filteredPartyCasts[index];
                                // -1 asks SetConditionIconThumbnail for the hero's conditions
                                // without a specific selector.
                                owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, -1);
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                        }
                    }
                    break;
                // パーティからx番目の種族/追加兵種
                case GameContentParser.ContentType.cct_partyidx_race:
                case GameContentParser.ContentType.cct_partyidx_extra_class:
                    {
                        // isSubClass is the only thing that differs between the two types. The
                        // extra-class type reads sideJob or sideJobCast, and the race type reads
                        // job or jobCast.
                        bool isSubClass = content.type == GameContentParser.ContentType.cct_partyidx_extra_class;

                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIndex = content.attrs[0];

                            partyIndex = Math.Min(partyIndex, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            if (filteredCasts.Count > partyIndex)
                            {
                                var party = filteredCasts[partyIndex] as Mellero.Common.Rom.Cast;
                                // getItemFromGuid resolves the stored job guid. A job that cannot
                                // be found shows as an empty string through ?. and ??.
                                var job = catalog.getItemFromGuid(isSubClass ? party.sideJob : party.job);
                                return job?.name ?? "";
                            }
                            else
                            {
                                return isSubClass ? "PartySubClassX" : "PartyClassX";
                            }
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, partyIndex) == true)
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                // At runtime the hero's own jobCast or sideJobCast is used.
                                // ElementType is marked Party even when that job is null and the
                                // text ends up empty.
                                var castJob = isSubClass ? filteredCasts[partyIndex].sideJobCast : filteredCasts[partyIndex].jobCast;
                                return castJob?.rom?.name ?? "";
                            }
                            return "";
                        }
                    }
                // パーティからx番目の種族/追加兵種(パーティからx番目)
                case GameContentParser.ContentType.cct_party_race:
                case GameContentParser.ContentType.cct_party_extra_class:
                    {
                        bool isSubClass = content.type == GameContentParser.ContentType.cct_party_extra_class;

                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            // Index-based variant: the inherited index is clamped into a local,
                            // and the placeholder words drop the trailing X.
                            int partyIndex = Math.Min(index, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            if (filteredCasts.Count > partyIndex)
                            {
                                var party = filteredCasts[partyIndex] as Mellero.Common.Rom.Cast;
                                var job = catalog.getItemFromGuid(isSubClass ? party.sideJob : party.job);
                                return job?.name ?? "";
                            }
                            else
                            {
                                return isSubClass ? "PartySubClass" : "PartyClass";
                            }
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                var castJob = isSubClass ? filteredCasts[index].sideJobCast : filteredCasts[index].jobCast;
                                return castJob?.rom?.name ?? "";
                            }
                            return "";
                        }
                    }
                // パーティからx番目の職アイコン/追加職アイコン
                case GameContentParser.ContentType.cct_partyidx_classicon:
                case GameContentParser.ContentType.cct_partyidx_subclass:
                    {
                        // Preview class icon takes the party position from the inherited index,
                        // while the runtime branch below takes it from attrs[0].
                        bool isSubClass = content.type == GameContentParser.ContentType.cct_partyidx_subclass;

                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIndex = Math.Min(index, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            if (filteredCasts.Count > partyIndex)
                            {
                                var party = filteredCasts[partyIndex] as Mellero.Common.Rom.Cast;
                                // The as Job conversion yields null for a non-Job item, and that
                                // null is passed on to SetJobIcon unchanged.
                                var job = catalog.getItemFromGuid(isSubClass ? party.sideJob : party.job) as Job;
                                owner.SetJobIcon(result, job);
                            }
                            else
                            {
                                return isSubClass ? "PartySubClassIconX" : "PartyClassIconX";
                            }
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, partyIndex) == true)
                            {
                                var party = filteredCasts[partyIndex];
                                // ElementType becomes Party only when SetHeroJobIcon reports that
                                // it set an icon.
                                if (owner.SetHeroJobIcon(result, party, isSubClass) == true)
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                }
                            }
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                    }
                    break;
                // パーティからx番目の職アイコン/追加兵種アイコン(パーティからx番目)
                case GameContentParser.ContentType.cct_partyidx_classicon_fromidx:
                case GameContentParser.ContentType.cct_party_subclass_icon:
                    {
                        bool isSubClass = content.type == GameContentParser.ContentType.cct_party_subclass_icon;

                        if (isPreview == true)
                        {
                            // Preview icon for the index-based variant ignores casts. It picks a
                            // Job from the catalog's job list at index, clamped in one nested Max
                            // and Min expression.
                            List<RomItem> filteredJobs = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Job), true);

                            if (filteredJobs.Count > 0)
                            {
                                int idx = Math.Max(0, Math.Min(index, filteredJobs.Count - 1));
                                owner.SetJobIcon(result, filteredJobs[idx] as Mellero.Common.Rom.Job);
                            }
                            else
                            {
                                return isSubClass ? "PartySubClassIcon" : "PartyClassIcon";
                            }
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            // Runtime party position is index, checked rather than clamped.
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                var party = filteredCasts[index];
                                if (owner.SetHeroJobIcon(result, party, isSubClass) == true)
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                }
                            }
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                    }
                    break;
                // パーティからx番目のレベル/追加兵種のレベル
                case GameContentParser.ContentType.cct_partyidx_classlevel:
                case GameContentParser.ContentType.cct_partyidx_subclasslevel:
                    {
                        bool isSubClass = content.type == GameContentParser.ContentType.cct_partyidx_subclasslevel;

                        if (isPreview == true)
                        {
                            // Preview level reads a Job record's level from the catalog's job list
                            // at the clamped attrs[0], not the level of any cast's job.
                            List<RomItem> filteredJobs = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Job), true);
                            if (filteredJobs.Count > 0)
                            {
                                int partyIndex = Math.Max(0, Math.Min(content.attrs[0], filteredJobs.Count - 1));
                                return (filteredJobs[partyIndex] as Mellero.Common.Rom.Job).level.ToString();
                            }
                            else
                            {
                                return isSubClass ? "PartySubClassLevelX" : "PartyClassLevelX";
                            }
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, partyIndex) == true)
                            {
                                var party = filteredCasts[partyIndex];
                                // The selected job comes from the hero. GetJobStatus with selector
                                // 0 supplies the text, and a missing job yields empty text.
                                var job = isSubClass ? party.sideJobCast : party.jobCast;
                                if (job != null)
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                    return owner.GetJobStatus(job, 0);
                                }
                            }
                            return "";
                        }
                    }
                // パーティからx番目のレベル/追加兵種のレベル(パーティからx番目)
                case GameContentParser.ContentType.cct_party_classlevel:
                case GameContentParser.ContentType.cct_party_sublevel:
                    {
                        bool subClassLevel = content.type == GameContentParser.ContentType.cct_party_sublevel;

                        if (isPreview == true)
                        {
                            List<RomItem> filteredJobs = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Job), true);
                            if (filteredJobs.Count > 0)
                            {
                                // This preview writes the clamped value back into index before
                                // reading the job's level.
                                index = Math.Max(0, Math.Min(index, filteredJobs.Count - 1));
                                return (filteredJobs[index] as Mellero.Common.Rom.Job).level.ToString();
                            }
                            else
                            {
                                return subClassLevel ? "PartySubClassLevel" : "PartyClassLevel";
                            }
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            // Runtime level for the index-based variant takes jobCast or
                            // sideJobCast from the hero at index and passes it to GetJobStatus
                            // with selector 0.
                            if (Misc.IsValidIndex(filteredCasts, index))
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                var job = subClassLevel ? filteredCasts[index].sideJobCast : filteredCasts[index].jobCast;
                                return owner.GetJobStatus(job, 0);
                            }
                            return "";
                        }
                    }
                //属性アイコン
                case GameContentParser.ContentType.cct_partyidx_elementicon:
                    {
                        if (isPreview == true)
                        {
                            // Preview attribute icon always shows the first catalog attribute, or
                            // the placeholder when there are none.
                            List<RomItem> filteredAttributes = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);

                            if (filteredAttributes.Count > 0)
                                owner.SetAttributeIconThumbnail(result, filteredAttributes[0] as Mellero.Common.Rom.Attribute);
                            else
                                return "PartyAttrIconX";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, partyIndex) == true)
                            {
                                var party = filteredCasts[partyIndex];
                                // SetHeroAttributeIconThumbnail decides which icon the hero gets.
                                // ElementType is marked only when it reports success.
                                if (owner.SetHeroAttributeIconThumbnail(result, party) == true)
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                }
                            }
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                    }
                    break;
                // パーティからx番目の属性アイコン
                case GameContentParser.ContentType.cct_party_elementicon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredAttributes = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);

                            if (filteredAttributes.Count > 0)
                                owner.SetAttributeIconThumbnail(result, filteredAttributes[0] as Mellero.Common.Rom.Attribute);
                            else
                                return "PartyAttrIcon";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            // 最大人数溢れ対処
                            index = Math.Min(index, filteredCasts.Count - 1);
                            // Clamped like the total state icon case, so a position past the end
                            // shows the last hero's attribute icon.
                            index = Math.Max(0, index);
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                var party = filteredCasts[index];
                                if (owner.SetHeroAttributeIconThumbnail(result, party) == true)
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                }
                            }
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                    }
                    break;
                //耐性アイコン
                case GameContentParser.ContentType.cct_partyidx_resisticon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredAttributes = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);

                            // Preview resistance icon: attrs[1] picks the catalog attribute,
                            // range-checked, so a bad selector gives the placeholder word.
                            if (0 <= content.attrs[1] && content.attrs[1] < filteredAttributes.Count)
                                owner.SetAttributeIconThumbnail(result, filteredAttributes[content.attrs[1]] as Mellero.Common.Rom.Attribute);
                            else
                                return "PartyResIconXY";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, partyIndex) == true)
                            {
                                var party = filteredCasts[partyIndex];
                                // attrs[1] is handed to SetHeroResistanceIconThumbnail together
                                // with the hero.
                                if (owner.SetHeroResistanceIconThumbnail(result, party, content.attrs[1]) == true)
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                }
                            }
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                    }
                    break;
                //パーティからx番目の耐性アイコン
                case GameContentParser.ContentType.cct_party_resisticon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredAttributes = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);

                            // Index-based variant: attrs[0] is the attribute selector in both
                            // preview and runtime.
                            if (0 <= content.attrs[0] && content.attrs[0] < filteredAttributes.Count)
                                owner.SetAttributeIconThumbnail(result, filteredAttributes[content.attrs[0]] as Mellero.Common.Rom.Attribute);
                            else
                                return "PartyResIconX";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                var party = filteredCasts[index];
                                if (owner.SetHeroResistanceIconThumbnail(result, party, content.attrs[0]) == true)
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                }
                            }
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                    }
                    break;
                //耐性
                case GameContentParser.ContentType.cct_partyidx_resist:
                    {
                        if (isPreview == true)
                        {
                            // Preview resistance text is always the fixed string "0", whatever the
                            // arguments.
                            return "0";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, partyIndex) == true)
                            {
                                var party = filteredCasts[partyIndex];
                                // GetHeroResistance returns the text directly. This case sets no
                                // ElementType.
                                return owner.GetHeroResistance(party, content.attrs[1]);
                            }
                            return "";
                        }
                    }
                //パーティからx番目の耐性
                case GameContentParser.ContentType.cct_party_resist:
                    {
                        if (isPreview == true)
                        {
                            return "0";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                var party = filteredCasts[index];
                                // Same as the partyidx form, but the party position is index and
                                // the attribute selector is attrs[0].
                                return owner.GetHeroResistance(party, content.attrs[0]);
                            }
                            return "";
                        }
                    }
                //スキル
                case GameContentParser.ContentType.cct_partyidx_skill_name:
                    {
                        if (isPreview == true)
                        {
                            // Preview skill name clamps twice. attrs[0] picks a cast, and attrs[1]
                            // picks one of its FiltererdavailableSkills. With 4 skills, attrs[1] =
                            // 10 becomes 3. With no skills, it becomes 0, fails IsValidIndex, and
                            // the placeholder is shown.
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            int castIndex = content.attrs[0];
                            castIndex = Math.Min(castIndex, filteredCasts.Count - 1);
                            castIndex = Math.Max(0, castIndex);

                            if (filteredCasts.Count > castIndex)
                            {
                                var cast = filteredCasts[castIndex] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int index = content.attrs[1];

                                index = Math.Min(index, skills.Count - 1);
                                index = Math.Max(0, index);

                                if (Misc.IsValidIndex(skills, index))
                                {
                                    // Entries of FiltererdavailableSkills hold a skill guid, so
                                    // the NSkill record is fetched from the catalog to read its
                                    // name.
                                    return (catalog.getItemFromGuid(skills[index].skill) as NSkill).name;
                                }
                            }
                            return "PartySkillNameXY";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int castIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, castIndex) == true)
                            {
                                // At runtime the hero's skills list holds skill objects directly,
                                // and both positions are range-checked rather than clamped.
                                var skills = filteredCasts[castIndex].skills;
                                int idx = content.attrs[1];
                                if (Misc.IsValidIndex(skills, idx) == true)
                                    return skills[idx].name;
                            }
                            return "";
                        }
                    }
                // パーティからx番目の〇〇番目のスキル
                case GameContentParser.ContentType.cct_party_skill_name:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            // index is clamped in place as the cast position. attrs[0] is the
                            // skill position, clamped into a local.
                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (filteredCasts.Count > index)
                            {
                                var cast = filteredCasts[index] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[0];

                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);

                                if (Misc.IsValidIndex(skills, skillIndex))
                                {
                                    return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).name;
                                }
                            }
                            return "PartySkillNameX";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                // Runtime variant: the hero at index, then attrs[0] within its
                                // skills.
                                var skills = filteredCasts[index].skills;
                                int skillIndex = content.attrs[0];
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                    return skills[skillIndex].name;
                            }
                            return "";
                        }
                    }
                //スキルアイコン
                case GameContentParser.ContentType.cct_partyidx_skill_icon:
                    {
                        if (isPreview == true)
                        {
                            // Preview skill icon clamps the cast position attrs[0] and the skill
                            // position attrs[1] the same way as the skill name case.
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIndex = content.attrs[0];
                            partyIndex = Math.Min(partyIndex, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);
                            if (filteredCasts.Count > partyIndex)
                            {
                                var cast = filteredCasts[partyIndex] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int index = content.attrs[1];
                                index = Math.Min(index, skills.Count - 1);
                                index = Math.Max(0, index);
                                if (Misc.IsValidIndex(skills, index) == true)
                                {
                                    // The NSkill's Icon supplies a guid, and that guid is looked
                                    // up again as a Texture. Both the icon reference and the
                                    // texture are stored on result.
                                    result.PartySkillIcon = (catalog.getItemFromGuid(skills[index].skill) as NSkill).Icon;

                                    result.PartySkillIconImageId = catalog.getItemFromGuid(result.PartySkillIcon.guId) as Texture;
                                    if (result.PartySkillIconImageId != null)
                                    {
                                        Graphics.LoadImage(result.PartySkillIconImageId);
                                        // LoadImage runs before getTexture, and the texture then
                                        // gets CLAMP wrapping. Preview returns an empty string
                                        // only when the Texture was found. Otherwise it falls
                                        // through to the placeholder.
                                        result.PartySkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                        return "";
                                    }
                                }
                            }

                            return "PartySkillImageXY";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, partyIndex) == true)
                            {
                                var skills = filteredCasts[partyIndex].skills;
                                int skillIndex = content.attrs[1];
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                {
                                    var skill = skills[skillIndex];
                                    result.PartySkillIcon = skill.Icon;
                                    // The runtime path performs the same icon-to-texture lookup as
                                    // preview, using the hero's skill directly. It ends with break
                                    // whether or not a texture was found.
                                    result.PartySkillIconImageId = catalog.getItemFromGuid(result.PartySkillIcon.guId) as Texture;
                                    if (result.PartySkillIconImageId != null)
                                    {
                                        Graphics.LoadImage(result.PartySkillIconImageId);
                                        result.PartySkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                    }
                                }
                            }

                            // If no texture was attached, DrawText is emptied, as in the other
                            // image cases.
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                    }
                    break;
                // パーティからx番目のスキルアイコン
                case GameContentParser.ContentType.cct_party_skill_icon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            // Index-based variant: index is the cast position, clamped in place,
                            // and attrs[0] is the skill position.
                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);
                            if (filteredCasts.Count > index)
                            {
                                var cast = filteredCasts[index] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[0];
                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                {
                                    result.PartySkillIcon = (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).Icon;

                                    result.PartySkillIconImageId = catalog.getItemFromGuid(result.PartySkillIcon.guId) as Texture;
                                    if (result.PartySkillIconImageId != null)
                                    {
                                        Graphics.LoadImage(result.PartySkillIconImageId);
                                        result.PartySkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                        return "";
                                    }
                                }
                            }
                            return "PartySkillImageX";
                        }
                        else
                        {
                            // Runtime index-based skill icon: the hero at index, then attrs[0]
                            // within its skills. Texture loading is the same as above.
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                var skills = filteredCasts[index].skills;
                                int skillIndex = content.attrs[0];
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                {
                                    var skill = skills[skillIndex];
                                    result.PartySkillIcon = skill.Icon;
                                    result.PartySkillIconImageId = catalog.getItemFromGuid(result.PartySkillIcon.guId) as Texture;
                                    if (result.PartySkillIconImageId != null)
                                    {
                                        Graphics.LoadImage(result.PartySkillIconImageId);
                                        result.PartySkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                    }
                                }
                            }

                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                        }
                    }
                    break;
                // パーティからx番目スキル時の説明
                case GameContentParser.ContentType.cct_partyidx_skill_dec:
                    {
                        if (isPreview == true)
                        {
                            // Preview skill description follows the skill name case, returning the
                            // catalog NSkill's description instead of its name.
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            int castIndex = content.attrs[0];
                            castIndex = Math.Min(castIndex, filteredCasts.Count - 1);
                            castIndex = Math.Max(0, castIndex);

                            if (filteredCasts.Count > castIndex)
                            {
                                var cast = filteredCasts[castIndex] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[1];

                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);

                                if (Misc.IsValidIndex(skills, skillIndex))
                                {
                                    return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).description;
                                }
                            }
                            return "PartySkillDesXY";
                        }
                        else
                        {
                            // Runtime description is read from the hero's skill object, with both
                            // positions checked rather than clamped.
                            var filteredCasts = GetFilteredPartyCasts();
                            int castIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, castIndex) == true)
                            {
                                var skills = filteredCasts[castIndex].skills;
                                int idx = content.attrs[1];
                                if (Misc.IsValidIndex(skills, idx) == true)
                                    return skills[idx].description;
                            }
                            return "";
                        }
                    }
                // パーティからx番目の〇〇番目スキル時の説明
                case GameContentParser.ContentType.cct_party_skill_dec:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            // Index-based variant: index is clamped in place as the cast position,
                            // and attrs[0] is the skill position.
                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (filteredCasts.Count > index)
                            {
                                var cast = filteredCasts[index] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[0];

                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);

                                if (Misc.IsValidIndex(skills, skillIndex))
                                {
                                    return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).description;
                                }
                            }

                            return "PartySkillDesX";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                var skills = filteredCasts[index].skills;
                                int skillIndex = content.attrs[0];
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                    return skills[skillIndex].description;
                            }
                            return "";
                        }
                    }
                // パーティからx番目のスキルのフレーバー/デフォルトフレーバー
                case GameContentParser.ContentType.cct_partyidx_skill_flavor:
                case GameContentParser.ContentType.cct_party_skill_flavor:
                    {
                        // This GetDescParams overload also fills skillIndex. As in the cast flavor
                        // case, it is called with the partyidx type for both types of this pair.
                        GetDescParams(GameContentParser.ContentType.cct_partyidx_skill_flavor, out int castIndex, out int skillIndex, out int descriptionType, out bool needCheckIndex);
                        if (isPreview == true)
                        {
                            string desc = null;
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            if (filteredCasts.Count > 0)
                            {
                                // Both indices are clamped only after their lists are known to be
                                // non-empty, so Util.Clamp never receives a range ending at -1.
                                castIndex = Util.Clamp(castIndex, 0, filteredCasts.Count - 1);
                                var cast = filteredCasts[castIndex] as Mellero.Common.Rom.Cast;
                                var skills = cast?.FiltererdavailableSkills;
                                // When skills is null, the lifted comparison skills?.Count > 0 is
                                // false, so a null list is skipped like an empty one.
                                if(skills?.Count > 0)
                                {
                                    skillIndex = Util.Clamp(skillIndex, 0, skills.Count - 1);
                                    desc = (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill)?.GetFlavorText(descriptionType);
                                }
                            }
                            // needCheckIndex picks between the XY and XYZ placeholder suffix.
                            if (desc == null)
                            {
                                if (needCheckIndex == false)
                                    return "PartySkillDescXY";
                                else
                                    return "PartySkillDescXYZ";
                            }
                            return desc;
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, castIndex) == true)
                            {
                                var skills = filteredCasts[castIndex]?.skills;
                                if (skills != null && Misc.IsValidIndex(skills, skillIndex) == true)
                                {
                                    // At runtime the skill flavor goes to CreateMessageEntry, and
                                    // the returned text stays empty. Unlike the cast flavor case,
                                    // no ElementType is set here.
                                    var desc = skills[skillIndex].GetFlavorText(descriptionType);
                                    if (desc != null)
                                        CreateMessageEntry(desc);
                                }
                            }
                        }
                        return "";
                    }
                // パーティからx番目スキル時の消費SP
                case GameContentParser.ContentType.cct_partyidx_skill_consumptionsp:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            int castIndex = content.attrs[0];
                            castIndex = Math.Min(castIndex, filteredCasts.Count - 1);
                            castIndex = Math.Max(0, castIndex);

                            // attrs needs more than two entries because attrs[2] is passed on to
                            // GetConsumptionSPText. Fewer entries go straight to the placeholder.
                            if (content.attrs.Count > 2 && filteredCasts.Count > castIndex)
                            {
                                var cast = filteredCasts[castIndex] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[1];

                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);

                                if (Misc.IsValidIndex(skills, skillIndex))
                                {
                                    // The catalog skill resolves its own SP text from the extra
                                    // argument attrs[2].
                                    return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).GetConsumptionSPText(content.attrs[2]);
                                }
                            }

                            return "PartySkillConsumptionHPXY";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int castIndex = content.attrs[0];

                            // The same attrs length guard protects the runtime branch before
                            // attrs[2] is read.
                            if (content.attrs.Count > 2 && Misc.IsValidIndex(filteredCasts, castIndex) == true)
                            {
                                var skills = filteredCasts[castIndex].skills;
                                int skillIndex = content.attrs[1];
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                    return skills[skillIndex].GetConsumptionSPText(content.attrs[2]);
                            }
                            return "";
                        }
                    }
                // パーティからx番目の〇〇番目スキル時の消費SP
                case GameContentParser.ContentType.cct_party_skillidx_consumptionsp:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);

                            // Index-based variant: attrs[0] is the skill position and attrs[1] the
                            // SP text argument, hence the Count > 1 guard.
                            if(content.attrs.Count > 1 && filteredCasts.Count > index)
                            {
                                var cast = filteredCasts[index] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[0];

                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);

                                if (Misc.IsValidIndex(skills, skillIndex))
                                {
                                    return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).GetConsumptionSPText(content.attrs[1]);
                                }
                            }

                            return "PartySkillConsumptionHPX";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            // At runtime the length guard and the hero position are checked
                            // together before the skill is looked up.
                            if (content.attrs.Count > 1 && Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                var skills = filteredCasts[index].skills;
                                int skillIndex = content.attrs[0];
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                    return skills[skillIndex].GetConsumptionSPText(content.attrs[1]);
                            }
                            return "";
                        }
                    }
                // パーティからx番目スキル時の消費HP
                case GameContentParser.ContentType.cct_partyidx_skill_consumptionhp:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            int castIndex = content.attrs[0];
                            castIndex = Math.Min(castIndex, filteredCasts.Count - 1);
                            castIndex = Math.Max(0, castIndex);

                            if (filteredCasts.Count > castIndex)
                            {
                                var cast = filteredCasts[castIndex] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[1];

                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);

                                if (Misc.IsValidIndex(skills, skillIndex))
                                {
                                    // HP cost is the NSkill's ConsumptionHitpoint converted with
                                    // ToString. No extra argument is needed, so no attrs length
                                    // check.
                                    return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).ConsumptionHitpoint.ToString();
                                }
                            }
                            return "PartySkillConsumptionHPXY";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int castIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, castIndex) == true)
                            {
                                var skills = filteredCasts[castIndex].skills;
                                int skillIndex = content.attrs[1];
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                    return skills[skillIndex].ConsumptionHitpoint.ToString();
                            }
                            return "";
                        }
                    }
                // パーティからx番目スキル時の消費HP
                case GameContentParser.ContentType.cct_party_skill_consumptionhp:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            // 最大人数溢れ対処
                            index = Math.Min(index, filteredCasts.Count - 1);
                            // Existing clamp for the index-based HP cost. attrs[0] is the skill
                            // position.
                            index = Math.Max(0, index);

                            if (filteredCasts.Count > index)
                            {
                                var cast = filteredCasts[index] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[0];

                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);

                                if (Misc.IsValidIndex(skills, skillIndex))
                                {
                                    return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).ConsumptionHitpoint.ToString();
                                }
                            }

                            return "PartySkillConsumptionHPX";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                var skills = filteredCasts[index].skills;
                                int skillIndex = content.attrs[0];
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                    return skills[skillIndex].ConsumptionHitpoint.ToString();
                            }
                            return "";
                        }
                    }
                // パーティからx番目スキル時の消費MP
                case GameContentParser.ContentType.cct_partyidx_skill_consumptionmp:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            int castIndex = content.attrs[0];
                            castIndex = Math.Min(castIndex, filteredCasts.Count - 1);
                            castIndex = Math.Max(0, castIndex);

                            if (filteredCasts.Count > castIndex)
                            {
                                var cast = filteredCasts[castIndex] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[1];

                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);

                                if (Misc.IsValidIndex(skills, skillIndex))
                                {
                                    // MP cost mirrors the HP case, reading ConsumptionMagicpoint
                                    // instead.
                                    return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).ConsumptionMagicpoint.ToString();
                                }
                            }
                            return "PartySkillConsumptionMPXY";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int castIndex = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, castIndex) == true)
                            {
                                var skills = filteredCasts[castIndex].skills;
                                int skillIndex = content.attrs[1];
                                // Runtime MP cost reads the field from the hero's skill object,
                                // after both positions are range-checked.
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                    return skills[skillIndex].ConsumptionMagicpoint.ToString();
                            }
                            return "";
                        }
                    }
                // パーティからx番目スキル時の消費MP
                case GameContentParser.ContentType.cct_party_skill_consumptionmp:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            // 最大人数溢れ対処
                            index = Math.Min(index, filteredCasts.Count - 1);
                            // Index-based MP variant: index is the cast position and attrs[0] the
                            // skill position.
                            index = Math.Max(0, index);

                            if (filteredCasts.Count > index)
                            {
                                var cast = filteredCasts[index] as Mellero.Common.Rom.Cast;
                                var skills = cast.FiltererdavailableSkills;
                                int skillIndex = content.attrs[0];

                                skillIndex = Math.Min(skillIndex, skills.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);

                                if (Misc.IsValidIndex(skills, skillIndex))
                                {
                                    return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).ConsumptionMagicpoint.ToString();
                                }
                            }
                            return "PartySkillConsumptionMPX";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                var skills = filteredCasts[index].skills;
                                int skillIndex = content.attrs[0];
                                if (Misc.IsValidIndex(skills, skillIndex) == true)
                                    return skills[skillIndex].ConsumptionMagicpoint.ToString();
                            }
                            return "";
                        }
                    }
                //装備
                case GameContentParser.ContentType.cct_partyidx_equip_name:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            int partyIndex = content.attrs[0];
                            partyIndex = Math.Min(partyIndex, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            if (filteredCasts.Count > partyIndex)
                            {
                                int index = content.attrs[1];
                                // Preview equipment: the game settings' EquipParamInfoList defines
                                // the slots. attrs[1] picks a slot, and that slot's guId is looked
                                // up in the Cast's EquipParam to find the ItemId.
                                var equipParams = catalog.getGameSettings().EquipParamInfoList;
                                // The upper bound here is Count, not Count - 1. With 4 slots,
                                // attrs[1] = 9 becomes Min(9, 4) = 4, fails the 4 > 4 test, and
                                // the placeholder is returned. A negative slot becomes 0.
                                index = Math.Min(index, equipParams.Count);
                                index = Math.Max(0, index);

                                if (equipParams.Count > index)
                                {
                                    var itemId = ((filteredCasts[partyIndex] as Cast).EquipParam.GetParam(equipParams[index].guId)).ItemId;
                                    // Only an item that resolves to NItem shows its name. Anything
                                    // else shows the glossary's nothing text.
                                    if (catalog.getItemFromGuid(itemId) is NItem item)
                                    {
                                        return item.name;
                                    }
                                    else
                                    {
                                        return catalog.getGameSettings().glossary.nothing;
                                    }
                                }
                            }

                            return "PartyEquipNameXY";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            // Local index from attrs[0] hides the inherited one and is the party
                            // position.
                            int index = content.attrs[0];
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                // Elements of a List<Hero> only give null through as when the
                                // entry itself is null. Such an entry falls through to an empty
                                // string.
                                var cast = filteredCasts[index] as Hero;
                                if (cast != null)
                                {
                                    EquipmentItemArray item = cast.equipments;
                                    int itemIndex = content.attrs[1];
                                    // attrs[1] must fall within the hero's equipments array. An
                                    // out-of-range slot and an empty slot both show the glossary's
                                    // nothing text.
                                    if ((0 <= itemIndex) && (itemIndex < item.Length))
                                    {
                                        NItem item1 = item[itemIndex] as NItem;
                                        if (item1 != null)
                                        {
                                            return item1.name;
                                        }
                                        return this.catalog.getGameSettings().glossary.nothing;
                                    }
                                    return this.catalog.getGameSettings().glossary.nothing;
                                }
                            }
                            return "";
                        }
                    }
                // パーティからx番目の〇〇番目アイテム
                case GameContentParser.ContentType.cct_party_equip_name:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (filteredCasts.Count > index)
                            {
                                int itemPos = content.attrs[0];
                                var equipParams = catalog.getGameSettings().EquipParamInfoList;
                                // Same Count upper bound as the partyidx form. Here index is
                                // clamped in place as the cast position and attrs[0] is the slot.
                                itemPos = Math.Min(itemPos, equipParams.Count);
                                itemPos = Math.Max(0, itemPos);

                                if (equipParams.Count > itemPos)
                                {
                                    var itemId = ((filteredCasts[index] as Cast).EquipParam.GetParam(equipParams[itemPos].guId)).ItemId;
                                    if (catalog.getItemFromGuid(itemId) is NItem item)
                                    {
                                        return item.name;
                                    }
                                    else
                                    {
                                        return catalog.getGameSettings().glossary.nothing;
                                    }
                                }
                            }

                            return "PartyEquipNameX";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if(Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                // A null hero entry at a valid position shows the nothing text
                                // rather than an empty string.
                                if(filteredCasts[index] is Hero cast)
                                {
                                    EquipmentItemArray item = cast.equipments;
                                    int itemPos = content.attrs[0];
                                    if ((0 <= itemPos) && (itemPos < item.Length))
                                    {
                                        NItem item2 = item[itemPos];
                                        if (item2 != null)
                                        {
                                            return item2.name;
                                        }
                                        return this.catalog.getGameSettings().glossary.nothing;
                                    }
                                    return this.catalog.getGameSettings().glossary.nothing;
                                }
                                return this.catalog.getGameSettings().glossary.nothing;
                            }
                            return "";
                        }
                    }
                //装備アイコン
                case GameContentParser.ContentType.cct_partyidx_equip_icon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIndex = content.attrs[0];
                            partyIndex = Math.Min(partyIndex, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            if (filteredCasts.Count > partyIndex)
                            {
                                int itemPos = content.attrs[1];
                                var equip = catalog.getGameSettings().EquipParamInfoList;
                                itemPos = Math.Min(itemPos, equip.Count);
                                itemPos = Math.Max(0, itemPos);

                                if (equip.Count > itemPos)
                                {
                                    var itemId = ((filteredCasts[partyIndex] as Cast).EquipParam.GetParam(equip[itemPos].guId)).ItemId;
                                    // Preview equipment icon passes the resolved item to
                                    // SetEquipmentItemIconThumbnail even when the as NItem
                                    // conversion gave null, then returns an empty string.
                                    owner.SetEquipmentItemIconThumbnail(result, catalog.getItemFromGuid(itemId) as NItem);
                                    return "";
                                }
                            }

                            return "PartyEquipImageXY";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            int index = content.attrs[0];
                            if(Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                if (filteredCasts[index] is Hero cast)
                                {
                                    EquipmentItemArray item = cast.equipments;
                                    int itemIndex = content.attrs[1];
                                    if ((0 <= itemIndex) && (itemIndex < item.Length))
                                    {
                                        // The runtime icon is taken from the hero's equipments
                                        // array at attrs[1] after a bounds check.
                                        owner.SetEquipmentItemIconThumbnail(result, item[itemIndex]);
                                    }
                                }
                            }
                            // This case returns an empty string directly instead of breaking,
                            // after the usual DrawText check.
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                            return "";
                        }
                    }
                // パーティからx番目の装備アイコン
                case GameContentParser.ContentType.cct_party_equip_icon:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);
                            if (filteredCasts.Count > index)
                            {
                                int itemPos = content.attrs[0];
                                var equip = catalog.getGameSettings().EquipParamInfoList;
                                itemPos = Math.Min(itemPos, equip.Count);
                                itemPos = Math.Max(0, itemPos);

                                if (equip.Count > itemPos)
                                {
                                    var itemId = ((filteredCasts[index] as Cast).EquipParam.GetParam(equip[itemPos].guId)).ItemId;
                                    owner.SetEquipmentItemIconThumbnail(result, catalog.getItemFromGuid(itemId) as NItem);
                                    return "";
                                }
                            }

                            return "PartyEquipImageX";
                        }
                        else
                        {
                            var filteredCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredCasts, index) == true)
                            {
                                if(filteredCasts[index] is Hero cast)
                                {
                                    EquipmentItemArray item = cast.equipments;
                                    int itemPos = content.attrs[0];
                                    if ((0 <= itemPos) && (itemPos < item.Length))
                                    {
                                        // A bounds-checked slot sets the icon and returns at once,
                                        // skipping the DrawText check below.
                                        owner.SetEquipmentItemIconThumbnail(result, item[itemPos]);
                                        return "";
                                    }
                                }
                                else
                                {
                                    // A null hero entry at a valid position returns the glossary's
                                    // nothing text instead of drawing an icon.
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                            }
                            if (result.IsContentIncluded() == false)
                                result.DrawText = "";
                            return "";
                        }
                    }
                // 追加ステータス
                case GameContentParser.ContentType.cct_partyidx_extra_param:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);
                            int partyIndex = content.attrs[0];

                            partyIndex = Math.Min(partyIndex, filteredCasts.Count - 1);
                            partyIndex = Math.Max(0, partyIndex);

                            // Preview extra parameter needs at least two options, because
                            // options[1] names the parameter for GetCastExtraParameter.
                            if (filteredCasts.Count > partyIndex && content.options.Count > 1)
                            {
                                var cast = filteredCasts[partyIndex] as Mellero.Common.Rom.Cast;
                                return owner.GetCastExtraParameter(cast, content.options[1]);
                            }
                            else
                            {
                                return "PartyExtraParamXY";
                            }
                        }
                        else
                        {
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();
                            int partyIndex = content.attrs[0];

                            // Runtime uses the same options[1] with GetHeroExtraParameter. A short
                            // options list gives empty text.
                            if (Misc.IsValidIndex(filteredPartyCasts, partyIndex) && content.options.Count > 1)
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                return owner.GetHeroExtraParameter(filteredPartyCasts[partyIndex], content.options[1]);
                            }
                            else
                            {
                                return "";
                            }
                        }
                    }
                // パーティからx番目の追加ステータス
                case GameContentParser.ContentType.cct_party_extra_param:
                    {
                        if (isPreview == true)
                        {
                            List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                            index = Math.Min(index, filteredCasts.Count - 1);
                            index = Math.Max(0, index);

                            if (filteredCasts.Count > index)
                            {
                                var cast = filteredCasts[index] as Mellero.Common.Rom.Cast;
                                // The index-based form passes content.option rather than an
                                // element of content.options.
                                return owner.GetCastExtraParameter(cast, content.option);
                            }
                            else
                            {
                                return "PartyExtraParamX";
                            }
                        }
                        else
                        {
                            if (content.options.Count > 0 && content.options[0] == "ErrorTest")
                                throw new Exception();

                            // Runtime index-based extra parameter: the hero at index with
                            // content.option, checked rather than clamped.
                            List<Hero> filteredPartyCasts = GetFilteredPartyCasts();
                            if (Misc.IsValidIndex(filteredPartyCasts, index))
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                return owner.GetHeroExtraParameter(filteredPartyCasts[index], content.option);
                            }
                            else
                            {
                                return "";
                            }
                        }
                    }
                // パーティからx番目の◯◯の現在経験値/次のレベルまで/次の経験
                case GameContentParser.ContentType.cct_partyidx_classstatus:
                case GameContentParser.ContentType.cct_partyidx_substatus:
                case GameContentParser.ContentType.cct_party_classstatus:
                case GameContentParser.ContentType.cct_party_substatus:
                    {
                        // These four types share one body. The inner switch fills the party
                        // position, the status selector, the subclass flag and the placeholder
                        // suffix for each type.
                        bool isSubClass = false;
                        int idNum = -1;
                        int typeNum = -1;
                        string postfix = "";

                        switch (content.type)
                        {
                            // partyidx forms read the position from attrs[0] and the selector from
                            // attrs[1]. Their placeholder suffix is XY.
                            case GameContentParser.ContentType.cct_partyidx_classstatus:
                                idNum = content.attrs[0];
                                typeNum = content.attrs[1];
                                isSubClass = false;
                                postfix = "XY";
                                break;
                            case GameContentParser.ContentType.cct_partyidx_substatus:
                                idNum = content.attrs[0];
                                typeNum = content.attrs[1];
                                isSubClass = true;
                                postfix = "XY";
                                break;
                            // party forms take the position from index and the selector from
                            // attrs[0]. Their placeholder suffix is X.
                            case GameContentParser.ContentType.cct_party_classstatus:
                                idNum = index;
                                typeNum = content.attrs[0];
                                isSubClass = false;
                                postfix = "X";
                                break;
                            case GameContentParser.ContentType.cct_party_substatus:
                                idNum = index;
                                typeNum = content.attrs[0];
                                isSubClass = true;
                                postfix = "X";
                                break;
                        }

                        // A negative position or selector skips both branches and returns an empty
                        // string.
                        if (idNum >= 0 && typeNum >= 0)
                        {
                            if (isPreview == true)
                            {
                                List<RomItem> filteredCasts = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Cast), true);

                                // Clamp is given the range 0 to Count - 1. The next test rejects
                                // the result when the cast list is empty.
                                idNum = Clamp(idNum, 0, filteredCasts.Count - 1);
                                if (idNum < filteredCasts.Count)
                                {
                                    var cast = filteredCasts[idNum] as Mellero.Common.Rom.Cast;
                                    if (cast != null)
                                    {
                                        // sideJob or job holds a guid that is resolved to a Job
                                        // record. That record, possibly null, goes to
                                        // GameContentCreator.GetJobExpStatus with the selector.
                                        var job = isSubClass ? cast.sideJob : cast.job;
                                        var rom = catalog.getItemFromGuid(job) as Mellero.Common.Rom.Job;
                                        return GameContentCreator.GetJobExpStatus(rom, typeNum);
                                    }
                                }

                                // The placeholder is built from the class or subclass word plus
                                // the suffix chosen above, for example PartySubClassStatusX.
                                if (isSubClass == false)
                                    return "PartyClassStatus" + postfix;
                                else
                                    return "PartySubClassStatus" + postfix;
                            }
                            else
                            {
                                var filteredCasts = GetFilteredPartyCasts();

                                // Only the upper bound is tested here, because the outer test
                                // already guaranteed idNum >= 0.
                                if (idNum < filteredCasts.Count)
                                {
                                    var job = isSubClass ? filteredCasts[idNum].sideJobCast : filteredCasts[idNum].jobCast;
                                    if (job != null)
                                    {
                                        result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                        // The runtime branch passes the hero's jobCast or
                                        // sideJobCast itself to the same GetJobExpStatus helper.
                                        return GameContentCreator.GetJobExpStatus(job, typeNum);
                                    }
                                }

                                return "";
                            }
                        }
                        else
                            return "";
                    }
            }

            // Image cases that break, and types not handled by the switch, end here with an empty
            // string.
            return "";
        }

        /// <summary>
        /// 参照するindex番号のCastが現在の抽出で有効ならばそのindex。無効ならば-1。
        /// </summary>
        /// <param name="partyIndex">判定元になる配置IDのint値</param>
        /// <returns>GameData.Party.PlayersInMenuのindex</returns>
        private int GetPartyIndexFromFilteredList(int partyIndex)
        {
            // Maps a position in the filtered hero list to that hero's position in PlayersInMenu.
            // For example, with filtered heroes [B, D] and PlayersInMenu [A, B, C, D], partyIndex
            // 1 picks D and returns 3.
            var filteredPartyCasts = GetFilteredPartyCasts();

            // A negative position or one past the filtered list returns -1 before any lookup.
            if (partyIndex < 0 || partyIndex >= filteredPartyCasts.Count)
                return -1;

            Hero hero = filteredPartyCasts[partyIndex];

            // List.IndexOf returns -1 when the hero is not in PlayersInMenu, so callers treat -1
            // as "nothing to draw".
            return gameMain.data.party.PlayersInMenu.IndexOf(hero);
        }

        /// <summary>
        /// Supplies the heroes that every runtime branch indexes into. The result is never null, so
        /// callers only need a bounds check.
        /// </summary>
        private System.Collections.Generic.List<Hero> GetFilteredPartyCasts()
        {
            // The current layout state's FilteredHeros list is preferred. PlayersInMenu is used
            // only when there is no layout state or that list is null.
            var casts = gameContent.LayoutState?.items.FilteredHeros ?? gameMain.data.party.PlayersInMenu;
            // The list is returned as it is only when it is non-empty and its first entry is
            // non-null.
            if (casts != null && casts.Count > 0 && casts[0] != null)
                return casts;

            // Any other case gets a new empty list, so Misc.IsValidIndex rejects every position
            // and the callers fall back to their empty or glossary text.
            return new System.Collections.Generic.List<Hero>(0);
        }
    }
}

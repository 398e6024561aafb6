/*
 * Turns one parsed content tag about a reserve member into either display text or icon and graphic
 * data stored on the shared result object. GetContent switches on content.type, and nearly every
 * case has two branches. The preview branch reads Cast, Condition, Job or Attribute entries from
 * the catalog and returns a literal placeholder when nothing fits. The live branch reads
 * gameMain.data.party.Reserves. Tags ending in X take the reserve slot from attrs[0]; the shorter
 * variants use the inherited index member and read each remaining argument one attrs position
 * earlier. Picture cases return an empty string and leave what to draw in result.
 */
using System;
using System.Linq;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Derives from AbstractContentGetter and overrides only GetContent. The members content,
    /// result, owner, catalog, gameMain, isPreview and index used below are not declared in this
    /// class, so they are inherited from the base class. They carry the parsed tag, the output
    /// object and the mode flag into every case.
    /// </summary>
    class ReserveContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Passes every argument unchanged to the base constructor and adds no state of its own, so
        /// the preview and thumbnail flags read later are the ones the base class stored.
        /// </summary>
        internal
        ReserveContentGetter(GameMain gameMain, Common.Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail) : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// The return value is the text to draw. An empty string means either that nothing is shown
        /// or that the case put its output on result instead. forceEmptyText is set to true only by
        /// the status and condition-name cases, and only when the reserve slot holds no member.
        /// needChangeSize and refStatusUpDown are never written in this method. Any case that
        /// leaves with break instead of return ends at the empty string at the bottom.
        /// </summary>
        protected override String GetContent(ref Boolean needChangeSize, ref Boolean forceEmptyText, ref Common.Rom.GameContentParser.StatusUpDown refStatusUpDown)
        {
            // Dispatches on the tag type parsed earlier. A type with no case here skips the switch
            // and gets the empty string at the end of the method.
            switch (content.type)
            {
                // Reserve member name, with the reserve slot given explicitly in attrs[0]. Preview
                // shows a catalog cast name; live shows the name of the member in that reserve
                // slot.
                case Common.Rom.GameContentParser.ContentType.アクションReserveNameX:
                    {
                        if (isPreview)
                        {
                            // Preview has no running game, so it shows entries from the catalog
                            // Cast list in place of reserve members. Cases that read casts start
                            // from this same call.
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            // Two-step clamp into the list range. With 3 casts and attrs[0] = 5,
                            // Min(5, 2) gives 2 and Max(0, 2) keeps 2, so the last cast is shown.
                            // With attrs[0] = -1, Min gives -1 and Max raises it to 0.
                            itemIndex = Math.Min(itemIndex, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            // With an empty cast list the clamp yields Max(0, -1) = 0, and 0 > 0
                            // fails here. The placeholder is then returned without indexing the
                            // empty list.
                            if (castList.Count > itemIndex)
                                return castList[itemIndex].Name;
                            return "ReserveNameX";
                        }

                        // Live data is the reserve list of the running game, not the catalog, so
                        // the slot numbers refer to current reserve positions.
                        var party = gameMain.data.party.Reserves;
                        var index = content.attrs[0];

                        // ElementType is set to Reserve before the slot is checked. Because of
                        // this order, the glossary fallback below is tagged as reserve content as
                        // well.
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        if (party.IsValidIndex(index))
                        {
                            // The name is fetched through party.getHeroName with the member's rom
                            // guId rather than read from rom.Name, so the text comes from whatever
                            // the party data holds for that guid.
                            return gameMain.data.party.getHeroName(party[index].rom.guId);
                        }
                        // An empty or out-of-range slot shows the glossary entry
                        // change_member_reserve_to_party instead of an empty string, so this tag
                        // never renders blank in live mode.
                        return catalog.getGameSettings().glossary.change_member_reserve_to_party;
                    }
                    break;

                // Same behaviour as the X name case, but the slot comes from the inherited index
                // member rather than from attrs.
                case Common.Rom.GameContentParser.ContentType.アクションReserveName:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // Clamps into a new local, so the inherited index is left unchanged
                            // here. Several later preview branches write the clamped value back
                            // into index instead.
                            var itemIndex = Math.Min(index, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (castList.Count > itemIndex)
                                return castList[itemIndex].Name;
                            return "ReserveName";
                        }

                        var party = gameMain.data.party.Reserves;

                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        if (party.IsValidIndex(index))
                        {
                            return gameMain.data.party.getHeroName(party[index].rom.guId);
                        }
                        return catalog.getGameSettings().glossary.change_member_reserve_to_party;
                    }
                    break;

                // Reserve face icon for the slot in attrs[0]. The output is placed on result
                // instead of being returned as text.
                case Common.Rom.GameContentParser.ContentType.アクションReserveImageIconX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            itemIndex = Math.Min(itemIndex, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (castList.Count > itemIndex)
                            {
                                // SetReserveIconThumbnail receives the catalog Cast and returns a
                                // flag. When the flag is false, the placeholder text is returned,
                                // so the tag stays visible in preview.
                                if (!owner.SetReserveIconThumbnail(result, castList[itemIndex] as Common.Rom.Cast))
                                    return "ReserveImageIconX";
                            }
                            else
                            {
                                return "ReserveImageIconX";
                            }
                            // If result holds no drawable content after the call, DrawText is
                            // blanked. The case then breaks, and the method returns the empty
                            // string, leaving any picture to be drawn from result.
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                        else
                        {
                            // The live path uses a different SetReserveIconThumbnail overload that
                            // takes the whole game data and the slot. An invalid slot calls
                            // nothing, and the IsContentIncluded check below then blanks DrawText.
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            if (reserveList.IsValidIndex(index))
                                owner.SetReserveIconThumbnail(result, gameMain.data, index);

                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Face icon variant whose slot comes from the inherited index member.
                case Common.Rom.GameContentParser.ContentType.アクションReserveImageIcon:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // Writes the clamped value back into the inherited index member, not
                            // into a local. With 3 casts and index 7, index becomes 2, and every
                            // later read of index on this getter sees 2.
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                if (!owner.SetReserveIconThumbnail(result, castList[index] as Common.Rom.Cast))
                                    return "ReserveImageIcon";
                            }
                            else
                            {
                                return "ReserveImageIcon";
                            }
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            if (reserveList.IsValidIndex(index))
                                owner.SetReserveIconThumbnail(result, gameMain.data, index);

                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Reserve image for the slot in attrs[0], drawn through SetReserveImageThumbnail.
                case Common.Rom.GameContentParser.ContentType.アクションReserveImageX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            itemIndex = Math.Min(itemIndex, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (castList.Count > itemIndex)
                                owner.SetReserveImageThumbnail(result, itemIndex);
                            else
                                return "ReserveImageX";
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            if (reserveList.IsValidIndex(index))
                                owner.SetReserveImageThumbnail(result, index);

                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Reserve image variant whose slot comes from the inherited index member.
                case Common.Rom.GameContentParser.ContentType.アクションReserveImage:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // Clamps and stores the result back into index, as the other preview
                            // branches of the short variants do.
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                // In this preview, ElementType is tagged Reserve and the Cast
                                // object is passed, whereas the X variant passes the list position
                                // and leaves ElementType untouched in preview.
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                                owner.SetReserveImageThumbnail(result, castList[index] as Common.Rom.Cast);
                            }
                            else
                                return "ReserveImage";
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            if (reserveList.IsValidIndex(index))
                                owner.SetReserveImageThumbnail(result, index);

                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Reserve graphic for the slot in attrs[0], drawn through SetReserveThumbnail.
                // Otherwise it follows the same pattern as the image cases.
                case Common.Rom.GameContentParser.ContentType.アクションReserveGraphicX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            itemIndex = Math.Min(itemIndex, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            // The clamped position, not a Cast, is passed in preview. An empty
                            // cast list fails this test and shows the placeholder.
                            if (castList.Count > itemIndex)
                                owner.SetReserveThumbnail(result, itemIndex);
                            else
                                return "ReserveGraphicX";
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            if (reserveList.IsValidIndex(index))
                                owner.SetReserveThumbnail(result, index);

                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Reserve graphic variant whose slot comes from the inherited index member.
                case Common.Rom.GameContentParser.ContentType.アクションReserveGraphic:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                                // The Cast object overload of SetReserveThumbnail is used here.
                                // The live branch below uses the int-slot overload.
                                owner.SetReserveThumbnail(result, castList[index] as Common.Rom.Cast);
                            }
                            else
                                return "ReserveGraphic";
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;

                            result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            if (reserveList.IsValidIndex(index))
                                owner.SetReserveThumbnail(result, index);

                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Status value for a reserve member. attrs[0] picks the member and attrs[1] picks
                // which status is shown; content.growthFactor is passed along in both modes.
                case Common.Rom.GameContentParser.ContentType.アクションReserveStatusXY:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            var status = content.attrs[1];
                            itemIndex = Math.Min(itemIndex, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            // GetCastStatus takes the clamped cast position, not a Cast object. A
                            // null or empty string from it makes the case show its placeholder
                            // instead.
                            var str = owner.GetCastStatus(itemIndex, status, content.growthFactor);
                            if (String.IsNullOrEmpty(str))
                                return "ReserveStatusXY";
                            return str;
                        }
                        var reserveList = gameMain.data.party.Reserves;
                        var index = content.attrs[0];
                        // attrs[1] is passed to GetHeroStatus as its status argument, the same
                        // role it has in the preview branch above.
                        var graphicIndex = content.attrs[1];

                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // Bounds check written out by hand instead of IsValidIndex. For example,
                        // with 2 reserves, slots 0 and 1 pass, while -1 or 2 go to the forced
                        // empty text below.
                        if (index > -1 && reserveList.Count > index)
                        {
                            var hero = reserveList[index];
                            return owner.GetHeroStatus(hero, graphicIndex, content.growthFactor);
                        }
                        // Sets forceEmptyText before returning an empty string, so the caller
                        // receives both signals when the slot holds no member.
                        forceEmptyText = true;
                        return "";
                    }
                    break;

                // Status variant with the slot taken from index. Its single argument, the status
                // selector, moves to attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveStatusX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // The clamped slot is written back into the inherited index member
                            // before GetCastStatus reads it.
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            var str = owner.GetCastStatus(index, content.attrs[0], content.growthFactor);
                            if (String.IsNullOrEmpty(str))
                                return "ReserveStatusX";
                            return str;
                        }
                        var reserveList = gameMain.data.party.Reserves;

                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // An invalid slot sets forceEmptyText, matching the XY variant. The status
                        // text comes from GetHeroStatus with attrs[0] as the selector.
                        if (reserveList.IsValidIndex(index))
                        {
                            var hero = reserveList[index];
                            return owner.GetHeroStatus(hero, content.attrs[0], content.growthFactor);
                        }
                        forceEmptyText = true;
                        return "";
                    }
                    break;

                // Both description tag types share one body. Their parameters are unpacked by
                // GetDescParams rather than read from attrs directly.
                case Common.Rom.GameContentParser.ContentType.アクションReserveDescX:
                case Common.Rom.GameContentParser.ContentType.アクションReserveDescXY:
                    {
                        // GetDescParams is always given the DescX type here. It yields the reserve
                        // slot, the flavor text number and isUseCharIndex; below, isUseCharIndex
                        // only chooses which placeholder string to show.
                        GetDescParams(Common.Rom.GameContentParser.ContentType.アクションReserveDescX, out var party_index, out var flavor_index, out var isUseCharIndex);
                        if (isPreview)
                        {
                            // This local named result exists only inside the preview block. The
                            // live branch below writes this.result to reach the inherited member
                            // explicitly.
                            String result = null;

                            var list = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            if (list.Count > 0)
                            {
                                // Clamp keeps the slot inside the cast list. For example,
                                // party_index 9 with 4 casts becomes 3, and -2 becomes 0.
                                party_index = Common.Util.Clamp(party_index, 0, list.Count - 1);
                                // The ?. returns null when the entry is not a Cast. That null, or
                                // a null from GetFlavorText, falls through to the placeholder
                                // chosen by the ?? below.
                                result = (list[party_index] as Common.Rom.Cast)?.GetFlavorText(flavor_index);
                            }
                            return result ??
                                (isUseCharIndex ? "ReserveDescXY" :
                                                  "ReserveDescX");
                        }

                        this.result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        var reserves = gameMain.data.party.Reserves;
                        if (reserves.IsValidIndex(party_index))
                        {
                            // The ?. chain tolerates a null member or a null rom. A null text adds
                            // no message entry at all.
                            var source = reserves[party_index]?.rom?.GetFlavorText(flavor_index);
                            if (source != null)
                                CreateMessageEntry(source);
                        }
                        return "";
                    }
                    break;

                // Description of the reserve member in the slot given by attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveDesX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            itemIndex = Math.Min(itemIndex, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            // Preview shows the Description of the clamped catalog Cast. Live
                            // shows rom.Description of the reserve member.
                            if (castList.Count > itemIndex)
                                return (castList[itemIndex] as Common.Rom.Cast).Description;
                            return "ReserveDesX";
                        }
                        var reserveList = gameMain.data.party.Reserves;
                        var index = content.attrs[0];

                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        // An invalid slot returns an empty string without setting forceEmptyText,
                        // unlike the status and condition-name cases.
                        if (reserveList.IsValidIndex(index))
                            return reserveList[index].rom.Description;
                        return "";
                    }
                    break;

                // Description variant with the slot taken from index. The clamp goes into a local,
                // so index keeps its value.
                case Common.Rom.GameContentParser.ContentType.アクションReserveDes:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = Math.Min(index, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (castList.Count > itemIndex)
                                return (castList[itemIndex] as Common.Rom.Cast).Description;
                            return "ReserveDes";
                        }
                        var reserveList = gameMain.data.party.Reserves;

                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        if (reserveList.IsValidIndex(index))
                            return reserveList[index].rom.Description;
                        return "";
                    }
                    break;

                // Condition icon for the member in attrs[0], with attrs[1] picking which of its
                // conditions to show.
                case Common.Rom.GameContentParser.ContentType.アクションReserveConIconXY:
                    {
                        if (isPreview)
                        {
                            var conditionList = catalog.getFilteredItemList(typeof(Common.Rom.Condition), true);
                            // Preview ignores the reserve slot. attrs[1] indexes the catalog
                            // Condition list directly, and a value outside 0 to Count-1 shows the
                            // placeholder.
                            if (0 <= content.attrs[1] && content.attrs[1] < conditionList.Count)
                                owner.SetConditionIconThumbnail(result, conditionList[content.attrs[1]] as Common.Rom.Condition);
                            else
                                return "ReserveConIconXY";
                            // Break rather than return, because the icon lives on result. The
                            // method then returns the empty string, and DrawText is not blanked on
                            // this path.
                            break;
                        }

                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        var reserveList = gameMain.data.party.Reserves;
                        var index = content.attrs[0];
                        if (reserveList.IsValidIndex(index))
                        {
                            var target = reserveList[index];
                            // Passes the member's conditionInfoDic together with the condition
                            // position attrs[1] to SetConditionIconThumbnail.
                            owner.SetConditionIconThumbnail(result, target.conditionInfoDic, content.attrs[1]);
                        }
                        // Runs for both a valid and an invalid slot. When no icon was placed, the
                        // draw text is cleared.
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;

                // Condition icon variant: the slot comes from index and the condition position is
                // attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveConIconX:
                    {
                        if (isPreview)
                        {
                            var conditionList = catalog.getFilteredItemList(typeof(Common.Rom.Condition), true);
                            if (0 <= content.attrs[0] && content.attrs[0] < conditionList.Count)
                                owner.SetConditionIconThumbnail(result, conditionList[content.attrs[0]] as Common.Rom.Condition);
                            else
                                return "ReserveConIconX";
                            break;
                        }

                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        var reserveList = gameMain.data.party.Reserves;
                        if (reserveList.IsValidIndex(index))
                        {
                            var target = reserveList[index];
                            owner.SetConditionIconThumbnail(result, target.conditionInfoDic, content.attrs[0]);
                        }
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;

                // Condition icon with no position argument; both branches show a single condition.
                case Common.Rom.GameContentParser.ContentType.アクションReserveConIcon:
                    {
                        if (isPreview)
                        {
                            var conditionList = catalog.getFilteredItemList(typeof(Common.Rom.Condition), true);
                            // Preview shows the first catalog condition whenever the list is not
                            // empty.
                            if (conditionList.Count > 0)
                                owner.SetConditionIconThumbnail(result, conditionList[0] as Common.Rom.Condition);
                            else
                                return "ReserveConIcon";
                            break;
                        }
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        var reserveList = gameMain.data.party.Reserves;
                        // Unlike most live branches, this one clamps the inherited index into the
                        // reserve range and writes it back. For example, index 5 with 2 reserves
                        // becomes 1; with no reserves it becomes 0, and IsValidIndex then decides
                        // whether a member is read.
                        index = Math.Min(index, reserveList.Count - 1);
                        index = Math.Max(0, index);
                        if (reserveList.IsValidIndex(index))
                        {
                            var target = reserveList[index];
                            // Passes -1 in place of a position from attrs. The Con text case
                            // passes the same -1 to SetConditionName.
                            owner.SetConditionIconThumbnail(result, target.conditionInfoDic, -1);
                        }
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;

                // Condition name for the member in attrs[0], at the condition position attrs[1].
                case Common.Rom.GameContentParser.ContentType.アクションReserveConXY:
                    {
                        if (isPreview)
                        {
                            var conditionList = catalog.getFilteredItemList(typeof(Common.Rom.Condition), true);
                            if (0 <= content.attrs[1] && content.attrs[1] < conditionList.Count)
                                return ((conditionList[content.attrs[1]] as Common.Rom.Condition) as Common.Rom.RomItem).name;
                            return "ReserveConXY";
                        }

                        var reserveList = gameMain.data.party.Reserves;
                        var index = content.attrs[0];
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        if (reserveList.IsValidIndex(index))
                        {
                            var hero = reserveList[index];
                            // When the member has no active conditions, position 0 shows the
                            // glossary word normal. Any other position, or any member with
                            // conditions, goes on to SetConditionName.
                            if (hero.conditionInfoDic.Count == 0 && content.attrs[1] == 0)
                                return catalog.getGameSettings().glossary.normal;
                            var condition = owner.SetConditionName(hero.conditionInfoDic, content.attrs[1]);
                            // An empty name breaks out of the switch. The method then returns the
                            // empty string at the bottom without setting forceEmptyText; only an
                            // invalid slot sets that flag.
                            if (String.IsNullOrEmpty(condition))
                                break;
                            return condition;
                        }
                        forceEmptyText = true;
                        return "";
                    }
                    break;

                // Condition name variant: the slot comes from index and the position from
                // attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveConX:
                    {
                        if (isPreview)
                        {
                            var conditionList = catalog.getFilteredItemList(typeof(Common.Rom.Condition), true);
                            if (0 <= content.attrs[0] && content.attrs[0] < conditionList.Count)
                                return ((conditionList[content.attrs[0]] as Common.Rom.Condition) as Common.Rom.RomItem).name;
                            return "ReserveConX";
                        }

                        var reserveList = gameMain.data.party.Reserves;
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        if (reserveList.IsValidIndex(index))
                        {
                            var hero = reserveList[index];
                            // The normal word appears only for position 0 when the member has no
                            // conditions. For example, attrs[0] = 1 on a member with no conditions
                            // reaches SetConditionName instead.
                            if (hero.conditionInfoDic.Count == 0 && content.attrs[0] == 0)
                                return catalog.getGameSettings().glossary.normal;
                            var condition = owner.SetConditionName(hero.conditionInfoDic, content.attrs[0]);
                            if (String.IsNullOrEmpty(condition))
                                break;
                            return condition;
                        }
                        forceEmptyText = true;
                        return "";
                    }
                    break;

                // Condition name with no position argument.
                case Common.Rom.GameContentParser.ContentType.アクションReserveCon:
                    {
                        if (isPreview)
                        {
                            var conditionList = catalog.getFilteredItemList(typeof(Common.Rom.Condition), true);
                            // Preview shows the first catalog condition's name, or the placeholder
                            // when the list is empty.
                            if (conditionList.Count > 0)
                                return ((conditionList[0] as Common.Rom.Condition) as Common.Rom.RomItem).name;
                            return "ReserveCon";
                        }

                        var reserveList = gameMain.data.party.Reserves;
                        result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                        if (reserveList.IsValidIndex(index))
                        {
                            var hero = reserveList[index];
                            // With no conditions the normal word is returned, since this variant
                            // has no position to check. Otherwise -1 is passed to
                            // SetConditionName.
                            if (hero.conditionInfoDic.Count == 0)
                                return catalog.getGameSettings().glossary.normal;
                            var condition = owner.SetConditionName(hero.conditionInfoDic, -1);
                            if (String.IsNullOrEmpty(condition))
                                break;
                            return condition;
                        }
                        forceEmptyText = true;
                        return "";
                    }
                    break;

                // Class and sub class icons share one body. In the live branch, isSubClass tells
                // SetHeroJobIcon which job to use.
                case Common.Rom.GameContentParser.ContentType.アクションReserveClassIconX:
                case Common.Rom.GameContentParser.ContentType.アクションReserveSubClassIconX:
                    {
                        var isSubClass = (content.type == Common.Rom.GameContentParser.ContentType.アクションReserveSubClassIconX);
                        if (isPreview)
                        {
                            var job_list = catalog.getFilteredItemList(typeof(Common.Rom.Job), true);
                            if (job_list.Count > 0)
                            {
                                // Clamp in one expression, the inner Min first. For example,
                                // attrs[0] = 4 with 2 jobs gives Min(4, 1) = 1, then Max(0, 1) =
                                // 1.
                                var job_index = Math.Max(0, Math.Min(content.attrs[0], job_list.Count - 1));
                                // Preview shows a Job from the catalog job list, not the job of a
                                // cast. Here isSubClass only affects which placeholder text is
                                // returned.
                                owner.SetJobIcon(result, job_list[job_index] as Common.Rom.Job);
                            }
                            else
                                return isSubClass ? "ReserveSubClassIconX" : "ReserveClassIconX";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                var hero = reserveList[index];
                                // ElementType becomes Reserve only when SetHeroJobIcon reports
                                // success. An invalid slot or a false result leaves it unchanged,
                                // and DrawText is then cleared if result holds nothing.
                                if (owner.SetHeroJobIcon(result, hero, isSubClass))
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            }
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Class and sub class icon variants with the slot taken from index.
                case Common.Rom.GameContentParser.ContentType.アクションReserveClassIcon:
                case Common.Rom.GameContentParser.ContentType.アクションReserveSubClassIcon:
                    {
                        var isSubClass = (content.type == Common.Rom.GameContentParser.ContentType.アクションReserveSubClassIcon);
                        if (isPreview)
                        {
                            var job_list = catalog.getFilteredItemList(typeof(Common.Rom.Job), true);
                            if (job_list.Count > 0)
                            {
                                // Clamps into a local job position, so the inherited index is not
                                // changed by this preview.
                                var job_index = Math.Max(0, Math.Min(index, job_list.Count - 1));
                                owner.SetJobIcon(result, job_list[job_index] as Common.Rom.Job);
                            }
                            else
                                return isSubClass ? "ReserveSubClassIcon" : "ReserveClassIcon";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            if (reserveList.IsValidIndex(index))
                            {
                                var hero = reserveList[index];
                                if (owner.SetHeroJobIcon(result, hero, isSubClass))
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            }
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Class and sub class level for the member in attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveClassLevelX:
                case Common.Rom.GameContentParser.ContentType.アクションReserveSubClassLevelX:
                    {
                        var isSubClass = (content.type == Common.Rom.GameContentParser.ContentType.アクションReserveSubClassLevelX);
                        if (isPreview)
                        {
                            var job_list = catalog.getFilteredItemList(typeof(Common.Rom.Job), true);
                            if (job_list.Count > 0)
                            {
                                var job_index = Math.Max(0, Math.Min(content.attrs[0], job_list.Count - 1));
                                // Preview shows the level field of a catalog Job picked by the
                                // clamped attrs[0].
                                return (job_list[job_index] as Common.Rom.Job).level.ToString();
                            }
                            else
                                return isSubClass ? "ReserveSubClassLevelX" : "ReserveClassLevelX";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                // Uses sideJobCast for the sub class tag and jobCast otherwise. A
                                // null value skips to the empty string without tagging
                                // ElementType.
                                var cast_job = (isSubClass) ? reserveList[index].sideJobCast : reserveList[index].jobCast;
                                if (cast_job != null)
                                {
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                                    // GetJobStatus is called with 0 as its second argument, the
                                    // same value the non-X level case passes.
                                    return owner.GetJobStatus(cast_job, 0);
                                }
                            }
                            return "";
                        }
                    }
                    break;

                // Class and sub class level variants with the slot taken from index.
                case Common.Rom.GameContentParser.ContentType.アクションReserveClassLevel:
                case Common.Rom.GameContentParser.ContentType.アクションReserveSubClassLevel:
                    {
                        var isSubClass = (content.type == Common.Rom.GameContentParser.ContentType.アクションReserveSubClassLevel);
                        if (isPreview)
                        {
                            var job_list = catalog.getFilteredItemList(typeof(Common.Rom.Job), true);
                            if (job_list.Count > 0)
                            {
                                // The clamped job position is written back into the inherited
                                // index member before it is used to index the job list.
                                index = Math.Max(0, Math.Min(index, job_list.Count - 1));
                                return (job_list[index] as Common.Rom.Job).level.ToString();
                            }
                            else
                                return isSubClass ? "ReserveSubClassLevel" : "ReserveClassLevel";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            if (reserveList.IsValidIndex(index))
                            {
                                // ElementType is set as soon as the slot is valid, before the job
                                // object is read.
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                                var cast_job = (isSubClass) ? reserveList[index].sideJobCast : reserveList[index].jobCast;
                                return owner.GetJobStatus(cast_job, 0);
                            }
                            return "";
                        }
                    }
                    break;

                // Class name for the member in attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveClassX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            itemIndex = Math.Min(itemIndex, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (castList.Count > itemIndex)
                            {
                                var cast = castList[itemIndex] as Common.Rom.Cast;
                                // Preview resolves the cast's job guid through the catalog. A guid
                                // with no entry shows an empty string, not the placeholder.
                                return catalog.getItemFromGuid(cast.job)?.name ?? "";
                            }
                            return "ReserveClassX";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                                // Live reads the name from the member's jobCast rom. A null at
                                // either step gives an empty string.
                                return reserveList[index].jobCast?.rom?.name ?? "";
                            }
                            return "";
                        }
                    }
                    break;

                // Class name variant with the slot taken from index. The clamp goes into a local.
                case Common.Rom.GameContentParser.ContentType.アクションReserveClass:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = Math.Min(index, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (castList.Count > itemIndex)
                            {
                                var cast = castList[itemIndex] as Common.Rom.Cast;
                                return catalog.getItemFromGuid(cast.job)?.name ?? "";
                            }
                            return "ReserveClass";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            if (reserveList.IsValidIndex(index))
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                                return reserveList[index].jobCast?.rom?.name ?? "";
                            }
                            return "";
                        }
                    }
                    break;

                // Sub class name for the member in attrs[0]. Preview reads the cast's sideJob guid
                // instead of job.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSubClassX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            itemIndex = Math.Min(itemIndex, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (castList.Count > itemIndex)
                            {
                                var cast = castList[itemIndex] as Common.Rom.Cast;
                                // Resolves the sideJob guid through the catalog. An unknown guid
                                // shows an empty string.
                                return catalog.getItemFromGuid(cast.sideJob)?.name ?? "";
                            }
                            return "ReserveSubClassX";
                        }
                        else
                        {
                            var party = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (party.IsValidIndex(index))
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Party;
                                return party[index].sideJobCast?.rom?.name ?? "";
                            }
                            return "";
                        }
                    }
                    break;

                // Sub class name variant with the slot taken from index.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSubClass:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = Math.Min(index, castList.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (castList.Count > itemIndex)
                            {
                                var cast = castList[itemIndex] as Common.Rom.Cast;
                                return catalog.getItemFromGuid(cast.sideJob)?.name ?? "";
                            }
                            return "ReserveSubClass";
                        }
                        else
                        {
                            var party = gameMain.data.party.Reserves;
                            if (party.IsValidIndex(index))
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                                // Reads sideJobCast and its rom through ?., so a member without a
                                // sub class shows an empty string.
                                return party[index].sideJobCast?.rom?.name ?? "";
                            }
                            return "";
                        }
                    }
                    break;

                // Attribute icon for the member in attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveAttrIconX:
                    {
                        if (isPreview)
                        {
                            var attributeList = catalog.getFilteredItemList(typeof(Common.Rom.Attribute), true);
                            // Preview shows the first catalog Attribute whenever one exists;
                            // attrs[0] plays no part here.
                            if (attributeList.Count > 0)
                                owner.SetAttributeIconThumbnail(result, attributeList[0] as Common.Rom.Attribute);
                            else
                                return "ReserveAttrIconX";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                var target = reserveList[index];
                                // SetHeroAttributeIconThumbnail receives the member, and
                                // ElementType is tagged only when it returns true.
                                if (owner.SetHeroAttributeIconThumbnail(result, target))
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            }
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Attribute icon variant with the slot taken from index.
                case Common.Rom.GameContentParser.ContentType.アクションReserveAttrIcon:
                    {
                        if (isPreview)
                        {
                            var attributeList = catalog.getFilteredItemList(typeof(Common.Rom.Attribute), true);
                            if (attributeList.Count > 0)
                                owner.SetAttributeIconThumbnail(result, attributeList[0] as Common.Rom.Attribute);
                            else
                                return "ReserveAttrIcon";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            // Clamps the inherited index into the reserve range and writes it
                            // back, as the ConIcon case does. For example, index 3 with 1 reserve
                            // becomes 0.
                            index = Math.Min(index, reserveList.Count - 1);
                            index = Math.Max(0, index);
                            if (reserveList.IsValidIndex(index))
                            {
                                var target = reserveList[index];
                                if (owner.SetHeroAttributeIconThumbnail(result, target))
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            }
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Resistance icon case: attrs[0] picks the member and attrs[1] picks the
                // attribute.
                case Common.Rom.GameContentParser.ContentType.アクションReserveAttrIconXY:
                    {
                        if (isPreview)
                        {
                            var attributeList = catalog.getFilteredItemList(typeof(Common.Rom.Attribute), true);
                            // Preview shows the catalog Attribute at attrs[1] when it lies within
                            // 0 to Count-1.
                            if (0 <= content.attrs[1] && content.attrs[1] < attributeList.Count)
                                owner.SetAttributeIconThumbnail(result, attributeList[content.attrs[1]] as Common.Rom.Attribute);
                            else
                                return "ReserveAttrIconXY";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                var target = reserveList[index];
                                // The live path calls the resistance icon method with attrs[1],
                                // while the preview above shows a plain attribute icon.
                                if (owner.SetHeroResistanceIconThumbnail(result, target, content.attrs[1]))
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            }
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Resistance icon variant: the slot comes from index and the attribute position
                // from attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveResistanceIconX:
                    {
                        if (isPreview)
                        {
                            var attributeList = catalog.getFilteredItemList(typeof(Common.Rom.Attribute), true);
                            // A value outside the attribute list returns the placeholder string
                            // written below.
                            if (0 <= content.attrs[0] && content.attrs[0] < attributeList.Count)
                                owner.SetAttributeIconThumbnail(result, attributeList[content.attrs[0]] as Common.Rom.Attribute);
                            else
                                return "ReserveAttrIconX";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            if (reserveList.IsValidIndex(index))
                            {
                                var target = reserveList[index];
                                // ElementType is set only when SetHeroResistanceIconThumbnail
                                // returns true.
                                if (owner.SetHeroResistanceIconThumbnail(result, target, content.attrs[0]))
                                    result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                            }
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Resistance value as text for the member in attrs[0] and the attribute in
                // attrs[1].
                case Common.Rom.GameContentParser.ContentType.アクションReserveAttrXY:
                    {
                        if (isPreview)
                        {
                            // Preview returns the constant text 0 without reading any catalog
                            // data.
                            return "0";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                var target = reserveList[index];
                                // The string from GetHeroResistance is returned as is. An invalid
                                // slot gives an empty string, and ElementType is not touched in
                                // this case.
                                return owner.GetHeroResistance(target, content.attrs[1]);
                            }
                            return "";
                        }
                    }
                    break;

                // Resistance value variant: the slot comes from index and the attribute from
                // attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveAttrX:
                    {
                        if (isPreview)
                        {
                            return "0";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            if (reserveList.IsValidIndex(index))
                            {
                                var target = reserveList[index];
                                return owner.GetHeroResistance(target, content.attrs[0]);
                            }
                            return "";
                        }
                    }
                    break;

                // Skill name: attrs[0] picks the member and attrs[1] picks the skill in that
                // member's list.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillNameXY:
                    {
                        if (isPreview)
                        {
                            var list = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            itemIndex = Math.Min(itemIndex, list.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (list.Count > itemIndex)
                            {
                                // In preview, the skill list comes from the catalog Cast's
                                // FiltererdavailableSkills. Each entry holds a skill guid that is
                                // resolved through the catalog below.
                                var skillList = (list[itemIndex] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[1];
                                // The same two-step clamp is applied to the skill position. For
                                // example, 6 with 2 skills becomes 1; with no skills it becomes 0,
                                // and IsValidIndex decides.
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                    return (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).name;
                            }
                            return "ReserveSkillNameXY";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                // Live reads the member's skills list, whose entries carry name
                                // directly. The live branch does not clamp, so an out-of-range
                                // skill position gives an empty string.
                                var skillList = reserveList[index].skills;
                                var skillIndex = content.attrs[1];
                                if (skillList.IsValidIndex(skillIndex))
                                    return skillList[skillIndex].name;
                            }
                            return "";
                        }
                    }
                    break;

                // Skill name variant: the slot comes from index and the skill position from
                // attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillNameX:
                    {
                        if (isPreview)
                        {
                            var list = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // The clamped slot is written back into the inherited index member.
                            index = Math.Min(index, list.Count - 1);
                            index = Math.Max(0, index);
                            if (list.Count > index)
                            {
                                var skillList = (list[index] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[0];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                    return (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).name;
                            }
                            return "ReserveSkillNameX";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            if (reserveList.IsValidIndex(index))
                            {
                                var skillList = reserveList[index].skills;
                                var skillIndex = content.attrs[0];
                                if (skillList.IsValidIndex(skillIndex))
                                    return skillList[skillIndex].name;
                            }
                            return "";
                        }
                    }
                    break;

                // Skill icon: attrs[0] picks the member and attrs[1] picks the skill. The icon and
                // texture are stored on result, not returned as text.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillImageXY:
                    {
                        if (isPreview)
                        {
                            var list = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var itemIndex = content.attrs[0];
                            itemIndex = Math.Min(itemIndex, list.Count - 1);
                            itemIndex = Math.Max(0, itemIndex);
                            if (list.Count > itemIndex)
                            {
                                var skillList = (list[itemIndex] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[1];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    var nskill = catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill;

                                    // Stores the skill's Icon on result, then looks up its texture
                                    // by the icon's guId. A guid that is not a Texture leaves
                                    // ReserveSkillIconImageId null.
                                    result.ReserveSkillIcon = nskill.Icon;
                                    result.ReserveSkillIconImageId = catalog.getItemFromGuid(result.ReserveSkillIcon.guId) as Common.Resource.Texture;
                                    if (result.ReserveSkillIconImageId != null)
                                    {
                                        // The texture is loaded and set to CLAMP wrapping before
                                        // it is drawn. Preview returns empty text only when a
                                        // texture was found; otherwise it falls through to the
                                        // placeholder.
                                        Graphics.LoadImage(result.ReserveSkillIconImageId);
                                        result.ReserveSkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                        return "";
                                    }
                                }
                            }
                            return "ReserveSkillImageXY";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                var skillList = reserveList[index].skills;
                                var skillIndex = content.attrs[1];
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    // Live skill entries are skill objects already, so only the
                                    // icon texture needs a catalog lookup.
                                    var nskill = skillList[skillIndex];

                                    result.ReserveSkillIcon = nskill.Icon;
                                    result.ReserveSkillIconImageId = catalog.getItemFromGuid(result.ReserveSkillIcon.guId) as Common.Resource.Texture;
                                    if (result.ReserveSkillIconImageId != null)
                                    {
                                        Graphics.LoadImage(result.ReserveSkillIconImageId);
                                        result.ReserveSkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                    }
                                }
                            }
                            // The draw text is cleared when result holds no content, which covers
                            // an invalid slot, an invalid skill position or a missing texture.
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Skill icon variant: the slot comes from index and the skill position from
                // attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillImageX:
                    {
                        if (isPreview)
                        {
                            var list = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // The clamped slot is written back into index before the cast list is
                            // indexed.
                            index = Math.Min(index, list.Count - 1);
                            index = Math.Max(0, index);
                            if (list.Count > index)
                            {
                                var skillList = (list[index] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[0];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    var nskill = catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill;

                                    result.ReserveSkillIcon = nskill.Icon;
                                    result.ReserveSkillIconImageId = catalog.getItemFromGuid(result.ReserveSkillIcon.guId) as Common.Resource.Texture;
                                    if (result.ReserveSkillIconImageId != null)
                                    {
                                        Graphics.LoadImage(result.ReserveSkillIconImageId);
                                        result.ReserveSkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                        return "";
                                    }
                                }
                            }
                            return "ReserveSkillImageX";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            if (reserveList.IsValidIndex(index))
                            {
                                var skillList = reserveList[index].skills;
                                var skillIndex = content.attrs[0];
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    var nskill = skillList[skillIndex];

                                    result.ReserveSkillIcon = nskill.Icon;
                                    result.ReserveSkillIconImageId = catalog.getItemFromGuid(result.ReserveSkillIcon.guId) as Common.Resource.Texture;
                                    if (result.ReserveSkillIconImageId != null)
                                    {
                                        Graphics.LoadImage(result.ReserveSkillIconImageId);
                                        result.ReserveSkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                    }
                                }
                            }
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Skill flavor text, shared by two tag types. GetDescParams is always called with
                // the XY type.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillDescXY:
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillDescXYZ:
                    {
                        // Yields the reserve slot, the skill position, the flavor text number and
                        // enableCharIndex. Below, enableCharIndex only chooses which placeholder
                        // is returned.
                        GetDescParams(Common.Rom.GameContentParser.ContentType.アクションReserveSkillDescXY, out var party_idx, out var nskill_idx, out var flavor_idx, out var enableCharIndex);
                        if (isPreview)
                        {
                            String str = null;
                            var catList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            if (catList.Count > 0)
                            {
                                // Clamps both positions. For example, party_idx 5 with 3 casts
                                // becomes 2, and nskill_idx -1 becomes 0 when that cast has at
                                // least one skill.
                                party_idx = Common.Util.Clamp(party_idx, 0, catList.Count - 1);
                                var skillList = (catList[party_idx] as Common.Rom.Cast)?.FiltererdavailableSkills;
                                if (skillList != null && skillList.Count > 0)
                                {
                                    nskill_idx = Common.Util.Clamp(nskill_idx, 0, skillList.Count - 1);
                                    // A non-Cast entry, an unresolved skill or a missing flavor
                                    // text leaves str null, so the placeholder is returned.
                                    str = (catalog.getItemFromGuid(skillList[nskill_idx].skill) as Common.Rom.NSkill)?.GetFlavorText(flavor_idx);
                                }
                            }
                            return str ??
                                (enableCharIndex ? "ReserveSkillDescXYZ" :
                                                   "ReserveSkillDescXY");
                        }

                        var chara = gameMain.data.party.Reserves;
                        if (chara.IsValidIndex(party_idx))
                        {
                            var skill = chara[party_idx].skills;
                            if (skill.IsValidIndex(nskill_idx))
                            {
                                // Live sends the flavor text to CreateMessageEntry and returns
                                // empty text. An invalid slot, an invalid skill position or a null
                                // text adds nothing.
                                var str = skill[nskill_idx].GetFlavorText(flavor_idx);
                                if (str != null)
                                    CreateMessageEntry(str);
                            }
                        }
                        return "";
                    }
                    break;

                // Skill description: attrs[0] picks the member and attrs[1] picks the skill.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillDesXY:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var charIndex = content.attrs[0];
                            charIndex = Math.Min(charIndex, castList.Count - 1);
                            charIndex = Math.Max(0, charIndex);
                            if (castList.Count > charIndex)
                            {
                                var skillList = (castList[charIndex] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[1];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                    return (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).description;
                            }
                            return "ReserveSkillDesXY";
                        }
                        var reserveList = gameMain.data.party.Reserves;
                        var index = content.attrs[0];
                        if (reserveList.IsValidIndex(index))
                        {
                            var skillList = reserveList[index].skills;
                            var skillIndex = content.attrs[1];
                            if (skillList.IsValidIndex(skillIndex))
                                return skillList[skillIndex].description;
                        }
                        return "";
                    }
                    break;

                // Skill description variant: the slot comes from index and the skill position from
                // attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillDesX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // The clamped slot is written back into the inherited index member.
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                var skillList = (castList[index] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[0];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                    return (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).description;
                            }
                            return "ReserveSkillDesX";
                        }
                        var reserveList = gameMain.data.party.Reserves;
                        if (reserveList.IsValidIndex(index))
                        {
                            var skillList = reserveList[index].skills;
                            var skillIndex = content.attrs[0];
                            if (skillList.IsValidIndex(skillIndex))
                                return skillList[skillIndex].description;
                        }
                        return "";
                    }
                    break;

                // SP cost text: attrs[0] picks the member, attrs[1] picks the skill and attrs[2]
                // is passed to GetConsumptionSPText.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillConsumptionSPXYZ:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var charIndex = content.attrs[0];
                            charIndex = Math.Min(charIndex, castList.Count - 1);
                            charIndex = Math.Max(0, charIndex);
                            // The Count > 2 test guards the read of attrs[2]. With fewer
                            // attributes, the placeholder is shown.
                            if (content.attrs.Count > 2 && castList.Count > charIndex)
                            {
                                var skillList = (castList[charIndex] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[1];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                    return (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).GetConsumptionSPText(content.attrs[2]);
                            }
                            return "ReserveSkillConsumptionSPXYZ";
                        }
                        var reserveList = gameMain.data.party.Reserves;
                        var index = content.attrs[0];
                        // Live applies the same argument-count test before reading the reserve
                        // list, and with fewer attributes it returns an empty string.
                        if (content.attrs.Count > 2 && reserveList.IsValidIndex(index))
                        {
                            var skillList = reserveList[index].skills;
                            var skillIndex = content.attrs[1];
                            if (skillList.IsValidIndex(skillIndex))
                                return skillList[skillIndex].GetConsumptionSPText(content.attrs[2]);
                        }
                        return "";
                    }
                    break;

                // SP cost variant with the slot taken from index.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillConsumptionSPXY:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            // Because the slot comes from index, only two attributes are needed:
                            // attrs[0] is the skill and attrs[1] goes to GetConsumptionSPText.
                            if (content.attrs.Count > 1 && castList.Count > index)
                            {
                                var skillList = (castList[index] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[0];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                    return (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).GetConsumptionSPText(content.attrs[1]);
                            }
                            return "ReserveSkillConsumptionSPXY";
                        }
                        var reserveList = gameMain.data.party.Reserves;
                        if (content.attrs.Count > 1 && reserveList.IsValidIndex(index))
                        {
                            var skillList = reserveList[index].skills;
                            var skillIndex = content.attrs[0];
                            if (skillList.IsValidIndex(skillIndex))
                                return skillList[skillIndex].GetConsumptionSPText(content.attrs[1]);
                        }
                        return "";
                    }
                    break;

                // HP cost: attrs[0] picks the member and attrs[1] picks the skill.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillConsumptionHPXY:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var charIndex = content.attrs[0];
                            charIndex = Math.Min(charIndex, castList.Count - 1);
                            charIndex = Math.Max(0, charIndex);
                            if (castList.Count > charIndex)
                            {
                                var skillList = (castList[charIndex] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[1];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    // The ConsumptionHitpoint value is shown through plain
                                    // ToString with no formatting.
                                    var consumption = (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).ConsumptionHitpoint;
                                    return consumption.ToString();
                                }
                            }
                            return "ReserveSkillConsumptionHPXY";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                var skillList = reserveList[index].skills;
                                var skillIndex = content.attrs[1];
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    // Live reads ConsumptionHitpoint straight from the member's
                                    // skill entry.
                                    var consumption = skillList[skillIndex].ConsumptionHitpoint;
                                    return consumption.ToString();
                                }
                            }
                            return "";
                        }
                    }
                    break;

                // HP cost variant: the slot comes from index and the skill position from attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillConsumptionHPX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // The clamped slot is written back into the inherited index member.
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                var skillList = (castList[index] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[0];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    var consumption = (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).ConsumptionHitpoint;
                                    return consumption.ToString();
                                }
                            }
                            return "ReserveSkillConsumptionHPX";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            if (reserveList.IsValidIndex(index))
                            {
                                var skillList = reserveList[index].skills;
                                var skillIndex = content.attrs[0];
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    var consumption = skillList[skillIndex].ConsumptionHitpoint;
                                    return consumption.ToString();
                                }
                            }
                            return "";
                        }
                    }
                    break;

                // MP cost: attrs[0] picks the member and attrs[1] picks the skill, read from
                // ConsumptionMagicpoint.
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillConsumptionMPXY:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var charIndex = content.attrs[0];
                            charIndex = Math.Min(charIndex, castList.Count - 1);
                            charIndex = Math.Max(0, charIndex);
                            if (castList.Count > charIndex)
                            {
                                var skillList = (castList[charIndex] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[1];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    // The value is converted with ToString, the same way as the HP
                                    // cost cases.
                                    var consumption = (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).ConsumptionMagicpoint;
                                    return consumption.ToString();
                                }
                            }
                            return "ReserveSkillConsumptionMPXY";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (reserveList.IsValidIndex(index))
                            {
                                var skillList = reserveList[index].skills;
                                var skillIndex = content.attrs[1];
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    var consumption = skillList[skillIndex].ConsumptionMagicpoint;
                                    return consumption.ToString();
                                }
                            }
                            return "";
                        }
                    }
                    break;

                // MP cost variant: the slot comes from index and the skill position from attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveSkillConsumptionMPX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // The clamped slot is written back into the inherited index member.
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                var skillList = (castList[index] as Common.Rom.Cast).FiltererdavailableSkills;
                                var skillIndex = content.attrs[0];
                                skillIndex = Math.Min(skillIndex, skillList.Count - 1);
                                skillIndex = Math.Max(0, skillIndex);
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    var consumption = (catalog.getItemFromGuid(skillList[skillIndex].skill) as Common.Rom.NSkill).ConsumptionMagicpoint;
                                    return consumption.ToString();
                                }
                            }
                            return "ReserveSkillConsumptionMPX";
                        }
                        else
                        {
                            var reserveList = gameMain.data.party.Reserves;
                            if (reserveList.IsValidIndex(index))
                            {
                                var skillList = reserveList[index].skills;
                                var skillIndex = content.attrs[0];
                                if (skillList.IsValidIndex(skillIndex))
                                {
                                    var consumption = skillList[skillIndex].ConsumptionMagicpoint;
                                    return consumption.ToString();
                                }
                            }
                            return "";
                        }
                    }
                    break;

                // Equipment name: attrs[0] picks the member and attrs[1] picks the equipment slot.
                case Common.Rom.GameContentParser.ContentType.アクションReserveEquipNameXY:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var index = content.attrs[0];
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                var equipIndex = content.attrs[1];
                                // Preview takes equipment slots from the game settings'
                                // EquipParamInfoList. The guId of each slot selects a parameter in
                                // the cast's EquipParam.
                                var equipParamInfoList = catalog.getGameSettings().EquipParamInfoList;
                                // The upper bound here is Count, not Count-1. For example, 7 with
                                // 4 slots becomes 4 and fails the Count > equipIndex test, so the
                                // placeholder is shown rather than the last slot.
                                equipIndex = Math.Min(equipIndex, equipParamInfoList.Count);
                                equipIndex = Math.Max(0, equipIndex);
                                if (equipParamInfoList.Count > equipIndex)
                                {
                                    // The item id is read from the first catalog Cast, at position
                                    // 0. The clamped member position only decides whether this
                                    // block runs.
                                    var itemId = (castList[0] as Common.Rom.Cast).EquipParam.GetParam(equipParamInfoList[equipIndex].guId).ItemId;
                                    var item = catalog.getItemFromGuid(itemId) as Common.Rom.NItem;
                                    // An id that does not resolve to an NItem shows the glossary
                                    // word nothing.
                                    if (item != null)
                                        return item.name;
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                            }
                            return "ReserveEquipNameXY";
                        }
                        else
                        {
                            var party = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (party.IsValidIndex(index))
                            {
                                var characters = party[index];
                                if (characters != null)
                                {
                                    var equipments = characters.equipments;
                                    var equipIndex = content.attrs[1];
                                    // Bounds check against the equipments array Length. An
                                    // out-of-range slot shows the glossary word nothing rather
                                    // than an empty string.
                                    if (0 <= equipIndex && equipIndex < equipments.Length)
                                    {
                                        var item = equipments[equipIndex];
                                        // An empty equipment slot holds null and also shows the
                                        // nothing word.
                                        if (item != null)
                                            return item.name;
                                        return catalog.getGameSettings().glossary.nothing;
                                    }
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                                // A null member in a valid slot shows nothing as well, while an
                                // invalid slot gives an empty string.
                                return catalog.getGameSettings().glossary.nothing;
                            }
                            return "";
                        }
                    }
                    break;

                // Equipment name variant: the member comes from index and the equipment slot from
                // attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveEquipNameX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // The clamped member position is written back into the inherited index
                            // member.
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                var equipIndex = content.attrs[0];
                                var equipParamInfoList = catalog.getGameSettings().EquipParamInfoList;
                                equipIndex = Math.Min(equipIndex, equipParamInfoList.Count);
                                equipIndex = Math.Max(0, equipIndex);
                                if (equipParamInfoList.Count > equipIndex)
                                {
                                    var itemId = (castList[0] as Common.Rom.Cast).EquipParam.GetParam(equipParamInfoList[equipIndex].guId).ItemId;
                                    var item = catalog.getItemFromGuid(itemId) as Common.Rom.NItem;
                                    if (item != null)
                                        return item.name;
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                            }
                            return "ReserveEquipNameX";
                        }
                        else
                        {
                            var party = gameMain.data.party.Reserves;
                            if (party.IsValidIndex(index))
                            {
                                var characters = party[index];
                                if (characters != null)
                                {
                                    var equipments = characters.equipments;
                                    var equipIndex = content.attrs[0];
                                    if (0 <= equipIndex && equipIndex < equipments.Length)
                                    {
                                        var item = equipments[equipIndex];
                                        if (item != null)
                                            return item.name;
                                        return catalog.getGameSettings().glossary.nothing;
                                    }
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                                return catalog.getGameSettings().glossary.nothing;
                            }
                            return "";
                        }
                    }
                    break;

                // Equipment icon: attrs[0] picks the member and attrs[1] picks the equipment slot.
                case Common.Rom.GameContentParser.ContentType.アクションReserveEquipImageXY:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var index = content.attrs[0];
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                var equipIndex = content.attrs[1];
                                var equipParamInfoList = catalog.getGameSettings().EquipParamInfoList;
                                equipIndex = Math.Min(equipIndex, equipParamInfoList.Count);
                                equipIndex = Math.Max(0, equipIndex);
                                if (equipParamInfoList.Count > equipIndex)
                                {
                                    var itemId = (castList[0] as Common.Rom.Cast).EquipParam.GetParam(equipParamInfoList[equipIndex].guId).ItemId;
                                    // The item from the catalog lookup is passed through an as
                                    // cast, so it is null when the id does not resolve. Preview
                                    // returns empty text after this call.
                                    owner.SetEquipmentItemIconThumbnail(result, catalog.getItemFromGuid(itemId) as Common.Rom.NItem);
                                    return "";
                                }
                            }
                            return "ReserveEquipImageXY";
                        }
                        else
                        {
                            var party = gameMain.data.party.Reserves;
                            var index = content.attrs[0];
                            if (party.IsValidIndex(index))
                            {
                                var characters = party[index];
                                if (characters != null)
                                {
                                    var equipments = characters.equipments;
                                    var equipIndex = content.attrs[1];
                                    if (0 <= equipIndex && equipIndex < equipments.Length)
                                    {
                                        // The break exits the switch directly, so the DrawText
                                        // clearing below is skipped on this path and the method
                                        // returns the empty string.
                                        owner.SetEquipmentItemIconThumbnail(result, equipments[equipIndex] as Common.Rom.NItem);
                                        break;
                                    }
                                }
                            }
                            // Reached for an invalid slot, a null member or an out-of-range
                            // equipment slot; the draw text is cleared when result holds nothing.
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Equipment icon variant: the member comes from index and the equipment slot from
                // attrs[0].
                case Common.Rom.GameContentParser.ContentType.アクションReserveEquipImageX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            // The clamped member position is written back into index.
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                var equipIndex = content.attrs[0];
                                var equipParamInfoList = catalog.getGameSettings().EquipParamInfoList;
                                equipIndex = Math.Min(equipIndex, equipParamInfoList.Count);
                                equipIndex = Math.Max(0, equipIndex);
                                if (equipParamInfoList.Count > equipIndex)
                                {
                                    var itemId = (castList[0] as Common.Rom.Cast).EquipParam.GetParam(equipParamInfoList[equipIndex].guId).ItemId;
                                    owner.SetEquipmentItemIconThumbnail(result, catalog.getItemFromGuid(itemId) as Common.Rom.NItem);
                                    return "";
                                }
                            }
                            return "ReserveEquipImageX";
                        }
                        else
                        {
                            var party = gameMain.data.party.Reserves;
                            if (party.IsValidIndex(index))
                            {
                                var characters = party[index];
                                if (characters != null)
                                {
                                    var equipments = characters.equipments;
                                    var equipIndex = content.attrs[0];
                                    if (0 <= equipIndex && equipIndex < equipments.Length)
                                    {
                                        // The array element is passed directly here, without the
                                        // as cast that the XY variant applies.
                                        owner.SetEquipmentItemIconThumbnail(result, equipments[equipIndex]);
                                        break;
                                    }
                                }
                                else
                                {
                                    // A null member in a valid slot returns the nothing word as
                                    // text, whereas the XY variant shows no text for it.
                                    return catalog.getGameSettings().glossary.nothing;
                                }
                            }
                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                    }
                    break;

                // Extra parameter: attrs[0] picks the member and content.options[1] is passed on
                // to the parameter lookup.
                case Common.Rom.GameContentParser.ContentType.アクションReserveExtraParamXY:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            var index = content.attrs[0];
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            // The lookup needs at least two entries in options. With fewer
                            // entries, preview shows the placeholder and live returns an empty
                            // string.
                            if (castList.Count > index && content.options.Count > 1)
                            {
                                var cast = castList[index] as Common.Rom.Cast;
                                return owner.GetCastExtraParameter(cast, content.options[1]);
                            }
                            return "ReserveExtraParamXY";
                        }
                        else
                        {
                            var party = gameMain.data.party.Reserves;
                            var index = content.attrs[0];

                            if (party.IsValidIndex(index) && content.options.Count > 1)
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                                // ElementType is set only on this successful path, just before
                                // GetHeroExtraParameter is called.
                                return owner.GetHeroExtraParameter(party[index], content.options[1]);
                            }
                            return "";
                        }
                    }
                    break;

                // Extra parameter variant: the member comes from index.
                case Common.Rom.GameContentParser.ContentType.アクションReserveExtraParamX:
                    {
                        if (isPreview)
                        {
                            var castList = catalog.getFilteredItemList(typeof(Common.Rom.Cast), true);
                            index = Math.Min(index, castList.Count - 1);
                            index = Math.Max(0, index);
                            if (castList.Count > index)
                            {
                                var cast = castList[index] as Common.Rom.Cast;
                                // This variant passes content.option, whereas the XY variant reads
                                // options[1].
                                return owner.GetCastExtraParameter(cast, content.option);
                            }
                            return "ReserveExtraParamX";
                        }
                        else
                        {
                            var party = gameMain.data.party.Reserves;

                            if (party.IsValidIndex(index))
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.Reserve;
                                return owner.GetHeroExtraParameter(party[index], content.option);
                            }
                            return "";
                        }
                    }
                    break;
            }

            // Reached by every case that breaks instead of returning: the icon and graphic cases
            // whose output lives on result, the condition-name cases with an empty name, and tag
            // types with no case.
            return "";
        }
    }
}

/*
 * Produces the text or image for one display element that shows the party's current reserve
 * member, by switching on the element's content type. Each case has two paths. When isPreview is
 * set, it takes sample data from the catalog: the first matching Cast, Condition, Job or Attribute
 * entry, or one picked by content.attrs. If the catalog has none, it returns a fixed placeholder
 * label instead. Otherwise it reads the reserve Hero from gameContent and the party data in
 * gameMain. Image cases fill the inherited result object through owner helpers and end with an
 * empty string, and many live paths flag result.HasReserveElement once a reserve hero is found.
 */
using System.Collections.Generic;
using SharpBrimeTix;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Content getter for the reserve-member elements; content, result, owner, catalog,
    /// gameContent, index and isPreview are inherited, so this class only supplies the per-type
    /// lookup in GetContent.
    /// </summary>
    class CurrentReserveContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Forwards every argument unchanged to the base constructor; isPreview is the flag
        /// GetContent later branches on.
        /// </summary>
        internal CurrentReserveContentGetter(GameMain gameMain, Catalog catalog, List<Cast> dictionaryCasts, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog, dictionaryCasts, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// Returns the text to draw for content.type. An empty return with image fields filled on
        /// result means the element is an image; an empty return with nothing filled means there is
        /// nothing to show. None of the cases reads or writes the three ref parameters. Every
        /// preview branch returns or breaks from inside itself, so the bare braced blocks that
        /// follow several of them run only for live data.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
        {
            switch (content.type)
            {
                case ContentType.CurrentReserveName:
                    if (isPreview)
                    {
                        // Preview name is the first Cast of the catalog's filtered Cast list; the
                        // same call with the same second argument supplies the sample data in
                        // every Cast-based preview below.
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            return dataList[0].Name;
                        }
                        return "CurrentReserveName";
                    }
                    {
                        // Bare block, reached only when not previewing. The null-conditional makes
                        // a missing gameContent behave the same as having no reserve hero.
                        Hero h = gameContent?.Reserve;
                        if(h != null)
                        {
                            result.HasReserveElement = true;
                            // The name is looked up through the party by the hero's rom guId
                            // rather than read from the rom entry.
                            return gameMain.data.party.getHeroName(h.rom.guId);
                        }
                    }
                    // No reserve hero: break leads to the final empty return.
                    break;
                case ContentType.CurrentReserveIconThumbnail:
                    if(isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        // Clamps the inherited index field into 0..Count-1 and stores it back in
                        // the field. With 3 casts and index 5, Min gives 2. With an empty list,
                        // Min gives -1 and Max lifts it to 0, so the Count > index test below
                        // fails and the placeholder label is returned.
                        index = System.Math.Min(index, dataList.Count - 1);
                        index = System.Math.Max(0, index);
                        if (dataList.Count > index)
                        {
                            // A successfully set thumbnail carries the element; otherwise the
                            // placeholder label is returned as text.
                            if (owner.SetReserveIconThumbnail(result, dataList[index] as Cast))
                            {
                                // The break below leaves the switch directly and skips the shared
                                // DrawText check at the end of this case, so the check is repeated
                                // here.
                                if (!result.IsContentIncluded())
                                    result.DrawText = "";
                                break;
                            }
                            return "ReserveImageIcon";
                        }
                        return "ReserveImageIcon";
                    }
                    else
                    {
                        // reserve player
                        Hero h = gameContent?.Reserve;
                        // Linear search for the reserve hero's position in party.Reserves using
                        // ==; playerIndex stays -1 when no entry matches.
                        int playerIndex = -1;
                        for (int i = 0; i < gameMain.data.party.Reserves.Count; i++)
                        {
                            if (h == gameMain.data.party.Reserves[i])
                            {
                                playerIndex = i;
                                break;
                            }
                        }
                        // The search above runs even when h is null; only this test stops the
                        // thumbnail call for a missing hero.
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            // The live path identifies the hero to the helper by party data plus
                            // position, not by the Hero object.
                            owner.SetReserveIconThumbnail(result, gameMain.data, playerIndex);
                        }
                    }
                    // Only the live path reaches this check. When the owner helper put nothing
                    // into result, DrawText is blanked so the element draws empty rather than
                    // showing text.
                    if (!result.IsContentIncluded())
                        result.DrawText = "";
                    break;
                case ContentType.CurrentReserveImage:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if(dataList.Count > 0)
                        {
                            // After setting the image from the first Cast, the preview path falls
                            // through to the shared DrawText check below.
                            owner.SetReserveImageThumbnail(result, dataList[0] as Cast);
                        } else
                        {
                            return "CurrentReserveImage";
                        }
                    }
                    else
                    {
                        Hero h = gameContent?.Reserve;
                        // Same position search as in the icon case; SetReserveImageThumbnail then
                        // receives only the index, without gameMain.data.
                        int playerIndex = -1;
                        for (int i = 0; i < gameMain.data.party.Reserves.Count; i++)
                        {
                            if (h == gameMain.data.party.Reserves[i])
                            {
                                playerIndex = i;
                                break;
                            }
                        }
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            // Only a found hero is passed on; a hero missing from Reserves still
                            // calls the helper, with playerIndex -1.
                            owner.SetReserveImageThumbnail(result, playerIndex);
                        }
                    }
                    if (!result.IsContentIncluded())
                        result.DrawText = "";
                    break;
                case ContentType.CurrentReserveThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            // Preview thumbnail uses the first Cast; an empty catalog returns the
                            // placeholder label instead of an image.
                            owner.SetReserveThumbnail(result, dataList[0] as Cast);
                        } else
                        {
                            return "CurrentReserveGraphic";
                        }
                    }
                    else
                    {
                        // reserve player
                        Hero h = gameContent?.Reserve;
                        // Same search as above; -1 reaches SetReserveThumbnail if the hero object
                        // is not in party.Reserves.
                        int playerIndex = -1;
                        for (int i = 0; i < gameMain.data.party.Reserves.Count; i++)
                        {
                            if (h == gameMain.data.party.Reserves[i])
                            {
                                playerIndex = i;
                                break;
                            }
                        }
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            owner.SetReserveThumbnail(result, playerIndex);
                        }
                    }
                    if (!result.IsContentIncluded())
                        result.DrawText = "";
                    break;
                case ContentType.CurrentReserveStatus:
                    if (isPreview)
                    {
                        // Preview status comes from the cast at position 0, with attrs[0]
                        // selecting which status is shown; a null or empty result becomes the
                        // placeholder.
                        string status = owner.GetCastStatus(0, content.attrs[0]);
                        if (string.IsNullOrEmpty(status))
                        {
                            return "CurReserveStatusX";
                        }
                        return status;
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            // The same attrs[0] selector is applied to the live hero.
                            return owner.GetHeroStatus(h, content.attrs[0]);
                        }
                    }
                    break;
                case ContentType.CurrentReserveDescription:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            // The list was filtered by typeof(Cast), which is what the as Cast
                            // conversion relies on.
                            return (dataList[0] as Cast).Description;
                        } else
                        {
                            return "CurrentReserveDes";
                        }
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            // Live description comes from the hero's rom entry.
                            return h.rom.Description;
                        }
                    }
                    break;
                case ContentType.CurrentReserveConditionIconThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Condition), true);
                        // attrs[0] picks which Condition to sample, and Count > attrs[0] guards
                        // the upper end: with 4 conditions and attrs[0] = 4, the placeholder is
                        // returned.
                        if (dataList.Count > 0 && dataList.Count > content.attrs[0])
                        {
                            owner.SetConditionIconThumbnail(result, dataList[content.attrs[0]] as Condition);
                        } else
                        {
                            return "CurrentReserveConIconX";
                        }
                    }
                    else
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            // The helper receives the hero's whole condition dictionary together
                            // with the attrs[0] position.
                            owner.SetConditionIconThumbnail(result, h.conditionInfoDic, content.attrs[0]);
                        }
                        // In the condition cases the DrawText check sits inside the live branch,
                        // so the preview result is left as set.
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;
                case ContentType.CurrentReserveConditionIcon:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Condition), true);
                        if (dataList.Count > 0)
                        {
                            // The unindexed icon's preview uses the first Condition whatever attrs
                            // holds.
                            owner.SetConditionIconThumbnail(result, dataList[0] as Condition);
                        } else
                        {
                            return "CurrentReserveConIcon";
                        }
                    }
                    else
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            // -1 is passed in place of a position; this case uses that value
                            // instead of attrs[0].
                            owner.SetConditionIconThumbnail(result, h.conditionInfoDic, -1);
                        }
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;
                case ContentType.CurrentReserveConditionName:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Condition), true);
                        if (dataList.Count > 0 && dataList.Count > content.attrs[0])
                        {
                            // Preview returns the sampled Condition's name field directly.
                            return (dataList[content.attrs[0]] as Condition).name;
                        } else
                        {
                            return "CurrentReserveConX";
                        }
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            // A hero with no conditions shows the glossary's normal text only for
                            // slot 0; other slots fall to the empty return. HasReserveElement is
                            // not set on this path.
                            if (h.conditionInfoDic.Count == 0 && content.attrs[0] == 0)
                                return catalog.getGameSettings().glossary.normal;
                            string ret = owner.SetConditionName(h.conditionInfoDic, content.attrs[0]);
                            // An empty name from the owner helper means nothing is at that slot,
                            // and the case breaks to the empty return.
                            if (!string.IsNullOrEmpty(ret))
                            {
                                result.HasReserveElement = true;
                                return ret;
                            }
                        }
                    }
                    break;
                case ContentType.CurrentReserveAllConditionName:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Condition), true);
                        if (dataList.Count > 0)
                        {
                            return (dataList[0] as Condition).name;
                        } else
                        {
                            return "CurrentReserveCon";
                        }
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            // Any hero with no conditions shows the glossary's normal text,
                            // whatever attrs holds.
                            if (h.conditionInfoDic.Count == 0)
                                return catalog.getGameSettings().glossary.normal;

                            // -1 again stands in for a position, matching the unindexed icon case.
                            string ret = owner.SetConditionName(h.conditionInfoDic, -1);
                            if (!string.IsNullOrEmpty(ret))
                            {
                                result.HasReserveElement = true;
                                return ret;
                            }
                        }
                    }
                    break;
                case ContentType.CurrentReserveClassIcon:
                case ContentType.CurrentReserveSubClassIcon:
                    // isSideJob is declared in this switch section, but all sections of a switch
                    // share one scope. The level cases below reuse this variable and must assign
                    // it themselves.
                    bool isSideJob = content.type == ContentType.CurrentReserveSubClassIcon;
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Job), true);
                        if (dataList.Count > 0)
                        {
                            // Preview uses the first Job for both class and subclass icons; only
                            // the placeholder label differs between them.
                            owner.SetJobIcon(result, dataList[0] as Job);
                        } else
                        {
                            if (!isSideJob)
                                return "CurrentReserveClassIcon";
                            else
                                return "CurrentReserveSubClassIcon";
                        }
                    }
                    else
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            // HasReserveElement is set only when the helper reports that it placed
                            // an icon.
                            if (owner.SetHeroJobIcon(result, h, isSideJob))
                                result.HasReserveElement = true;
                        }
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;
                case ContentType.CurrentReserveClassLevel:
                case ContentType.CurrentReserveSubClassLevel:
                    // This assignment is required: on this path the declaration's initializer in
                    // the icon section never runs.
                    isSideJob = content.type == ContentType.CurrentReserveSubClassLevel;
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Job), true);
                        if (dataList.Count > 0)
                        {
                            // Preview level is the first Job's level field formatted as text.
                            return (dataList[0] as Job).level.ToString();
                        } else
                        {
                            if (!isSideJob)
                                return "CurrentReserveClassLevel";
                            else
                                return "CurrentReserveSubClassLevel";
                        }
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            // Picks the hero's side job or main job object and passes it to
                            // GetJobStatus with a fixed 0 argument.
                            CastJob job = isSideJob ? h.sideJobCast : h.jobCast;
                            return owner.GetJobStatus(job, 0);
                        }
                    }
                    break;
                case ContentType.CurrentReserveClass:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if(dataList.Count > 0)
                        {
                            Cast c = dataList[0] as Cast;
                            // Preview resolves the first cast's job guid through the catalog. An
                            // unknown guid gives an empty string rather than the placeholder.
                            return catalog.getItemFromGuid(c.job)?.name ?? "";
                        } else
                        {
                            return "CurrentReserveClass";
                        }
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            // The null-conditionals turn a missing job or rom entry into an empty
                            // string; the hero is still flagged.
                            return h.jobCast?.rom?.name ?? "";
                        }
                    }
                    break;
                case ContentType.CurrentReserveSubClass:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            Cast c = dataList[0] as Cast;
                            // Same as the class preview, using the cast's sideJob guid.
                            return catalog.getItemFromGuid(c.sideJob)?.name ?? "";
                        } else
                        {
                            return "CurrentReserveSubClass";
                        }
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            result.HasReserveElement = true;
                            // A hero without a side job yields an empty string here.
                            return h.sideJobCast?.rom?.name ?? "";
                        }
                    }
                    break;
                case ContentType.CurrentReserveResistanceIconThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Attribute), true);
                        if (dataList.Count > 0)
                        {
                            // The hero-wide resistance icon's preview uses the first Attribute.
                            owner.SetAttributeIconThumbnail(result, dataList[0] as Attribute);
                        }
                        else
                        {
                            return "CurrentReserveAttrIcon";
                        }
                    }
                    else
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            // The helper returns whether it placed an icon, and only then is the
                            // hero flagged.
                            if (owner.SetHeroAttributeIconThumbnail(result, h))
                                result.HasReserveElement = true;
                        }
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;
                case ContentType.CurrentReserveResistanceIconThumbnailSpec:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Attribute), true);
                        // attrs[0] selects the Attribute for preview and the resistance slot for
                        // live data; an out-of-range preview index returns the placeholder.
                        if (dataList.Count > 0 && dataList.Count > content.attrs[0])
                        {
                            owner.SetAttributeIconThumbnail(result, dataList[content.attrs[0]] as Attribute);
                        } else
                        {
                            return "CurrentReserveResIconX";
                        }
                    }
                    else
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            if (owner.SetHeroResistanceIconThumbnail(result, h, content.attrs[0]))
                                result.HasReserveElement = true;
                        }
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;
                case ContentType.CurReserveResistRates:
                    if (isPreview)
                    {
                        // The preview rate is always the literal "0".
                        return "0";
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if(h != null)
                        {
                            // Returns the owner's text for resistance slot attrs[0]; this case
                            // does not set HasReserveElement.
                            return owner.GetHeroResistance(h, content.attrs[0]);
                        }
                    }
                    break;
                case ContentType.CurReserveSkillName:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            // Preview skills come from the first cast's availableSkills, each
                            // resolved through the catalog by its skill guid.
                            List<SkillInfo> skills = (dataList[0] as Cast).availableSkills;
                            int skillIndex = content.attrs[0];
                            // The index is clamped into 0..dataList.Count-1, the bounds of the
                            // cast list, and then tested against the skill count. With 2 casts and
                            // attrs[0] = 5, Min gives 1; if that cast has only 1 skill, 1 < 1
                            // fails and the placeholder label is returned.
                            skillIndex = System.Math.Min(skillIndex, dataList.Count - 1);
                            skillIndex = System.Math.Max(0, skillIndex);
                            if (skills.Count > skillIndex)
                            {
                                return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).name;
                            }
                        }
                        return "CurrentReserveSkillNameX";
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            List<NSkill> skills = h.skills;
                            int skillIndex = content.attrs[0];
                            // The live path uses attrs[0] directly, checked only against
                            // skills.Count; NSkill objects are read from the hero with no catalog
                            // lookup.
                            if (skills.Count > skillIndex)
                            {
                                return skills[skillIndex].name;
                            }
                        }
                    }
                    break;
                case ContentType.CurReserveSkillImage:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            List<SkillInfo> skills = (dataList[0] as Cast).availableSkills;
                            int skillIndex = content.attrs[0];
                            skillIndex = System.Math.Min(skillIndex, dataList.Count - 1);
                            skillIndex = System.Math.Max(0, skillIndex);
                            if (skills.Count > skillIndex)
                            {
                                NSkill skill = catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill;
                                // Stores the skill's icon reference on result, then resolves its
                                // guId to a Texture entry; only a texture that is found gets
                                // loaded.
                                result.ReserveSkillIcon = skill.Icon;
                                result.ReserveSkillIconImageId = catalog.getItemFromGuid(result.ReserveSkillIcon.guId) as Texture;
                                if (result.ReserveSkillIconImageId != null)
                                {
                                    // Loads the texture image and sets clamp wrapping on it. The
                                    // preview then returns empty text so the icon stands in for
                                    // the label.
                                    Graphics.LoadImage(result.ReserveSkillIconImageId);
                                    result.ReserveSkillIconImageId.getTexture().setWrap(WRAPTYPE.kCLAMP);
                                    return "";
                                }
                            }
                        }
                        return "CurrentReserveSkillImageX";
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            List<NSkill> skills = h.skills;
                            int skillIndex = content.attrs[0];
                            if (skills.Count > skillIndex)
                            {
                                NSkill skill = skills[skillIndex];
                                result.ReserveSkillIcon = skill.Icon;
                                // The live path resolves the icon the same way as the preview but
                                // does not return early, so it reaches the DrawText check.
                                result.ReserveSkillIconImageId = catalog.getItemFromGuid(result.ReserveSkillIcon.guId) as Texture;
                                if (result.ReserveSkillIconImageId != null)
                                {
                                    Graphics.LoadImage(result.ReserveSkillIconImageId);
                                    result.ReserveSkillIconImageId.getTexture().setWrap(WRAPTYPE.kCLAMP);
                                }
                            }
                        }
                        // If the texture lookup fails, ReserveSkillIcon stays set but nothing is
                        // loaded, and this check decides whether DrawText is blanked.
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;
                case ContentType.CurReserveSkillDes:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            List<SkillInfo> skills = (dataList[0] as Cast).availableSkills;
                            int skillIndex = content.attrs[0];
                            skillIndex = System.Math.Min(skillIndex, dataList.Count - 1);
                            skillIndex = System.Math.Max(0, skillIndex);
                            if (skills.Count > skillIndex)
                            {
                                // Preview description uses the same clamped index as the skill
                                // name.
                                return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).description;
                            }
                        }
                        return "CurrentReserveSkillDesX";
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            List<NSkill> skills = h.skills;
                            int skillIndex = content.attrs[0];
                            if (skills.Count > skillIndex)
                            {
                                // The live description is read from the hero's own NSkill at
                                // attrs[0].
                                return skills[skillIndex].description;
                            }
                        }
                    }
                    break;
                case ContentType.CurReserveSkillConsumptionHP:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            List<SkillInfo> skills = (dataList[0] as Cast).availableSkills;
                            int skillIndex = content.attrs[0];
                            skillIndex = System.Math.Min(skillIndex, dataList.Count - 1);
                            skillIndex = System.Math.Max(0, skillIndex);
                            if (skills.Count > skillIndex)
                            {
                                // The sampled skill's hit-point cost is formatted with ToString.
                                return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).ConsumptionHitpoint.ToString();
                            }
                        }
                        return "CurrentReserveSkillConsumptionHPX";
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            List<NSkill> skills = h.skills;
                            int skillIndex = content.attrs[0];
                            if (skills.Count > skillIndex)
                            {
                                // The live hit-point cost comes from the hero's skill at attrs[0];
                                // an index past the list falls to the empty return.
                                return skills[skillIndex].ConsumptionHitpoint.ToString();
                            }
                        }
                    }
                    break;
                case ContentType.CurReserveSkillConsumptionMP:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            List<SkillInfo> skills = (dataList[0] as Cast).availableSkills;
                            int skillIndex = content.attrs[0];
                            skillIndex = System.Math.Min(skillIndex, dataList.Count - 1);
                            skillIndex = System.Math.Max(0, skillIndex);
                            if (skills.Count > skillIndex)
                            {
                                // Same lookup as the hit-point case, reading ConsumptionMagicpoint
                                // instead.
                                return (catalog.getItemFromGuid(skills[skillIndex].skill) as NSkill).ConsumptionMagicpoint.ToString();
                            }
                        }
                        return "CurrentReserveSkillConsumptionMPX";
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            List<NSkill> skills = h.skills;
                            int skillIndex = content.attrs[0];
                            if (skills.Count > skillIndex)
                            {
                                return skills[skillIndex].ConsumptionMagicpoint.ToString();
                            }
                        }
                    }
                    break;
                case ContentType.CurReserveEquipName:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            int equipIndex = content.attrs[0];
                            Cast c = dataList[0] as Cast;
                            // Fixed slot order used by the preview: weapon, arm, head, body, first
                            // accessory, second accessory. The position in this array is what
                            // attrs[0] selects.
                            System.Guid[] equips = new System.Guid[]
                            {
                                c.EquipWeapon,
                                c.EquipArm,
                                c.equipHead,
                                c.EquipBody,
                                c.EquipAccessory[0],
                                c.EquipAccessory[1],
                            };
                            // Clamps into 0..6, not 0..5. attrs[0] = 9 becomes 6, the Length >
                            // index test fails, and the placeholder label is returned; attrs[0] =
                            // -2 becomes 0, the weapon.
                            equipIndex = System.Math.Min(equipIndex, equips.Length);
                            equipIndex = System.Math.Max(0, equipIndex);
                            if (equips.Length > equipIndex)
                            {
                                NItem item = catalog.getItemFromGuid(equips[equipIndex]) as NItem;
                                // An empty slot, or a guid that does not resolve to an NItem,
                                // shows the glossary's nothing text.
                                if (item != null)
                                    return item.name;
                                return catalog.getGameSettings().glossary.nothing;
                            }
                        }
                        return "CurrentReserveEquipNameX";
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            NItem[] equipments = h.equipments;
                            // The live path reads the slot from attrs[1] and indexes h.equipments.
                            // An empty slot and an out-of-range slot both show the glossary's
                            // nothing text.
                            int equipIndex = content.attrs[1];
                            if (equipments.Length > equipIndex)
                            {
                                NItem item = equipments[equipIndex];
                                if (item != null)
                                    return item.name;
                                return catalog.getGameSettings().glossary.nothing;
                            }
                            return catalog.getGameSettings().glossary.nothing;
                        }
                    }
                    break;
                case ContentType.CurReserveEquipImgThumbnail:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            int equipIndex = content.attrs[0];
                            Cast c = dataList[0] as Cast;
                            // Same six-slot array and clamping as the name case.
                            System.Guid[] equips = new System.Guid[]
                            {
                                c.EquipWeapon,
                                c.EquipArm,
                                c.equipHead,
                                c.EquipBody,
                                c.EquipAccessory[0],
                                c.EquipAccessory[1],
                            };
                            equipIndex = System.Math.Min(equipIndex, equips.Length);
                            equipIndex = System.Math.Max(0, equipIndex);
                            if (equips.Length > equipIndex)
                            {
                                // The equipment thumbnail's preview returns the item name as text,
                                // like the name case, and sets no icon.
                                NItem item = catalog.getItemFromGuid(equips[equipIndex]) as NItem;
                                if (item != null)
                                    return item.name;
                                return catalog.getGameSettings().glossary.nothing;
                            }
                        }
                        return "CurrentReserveEquipImageX";
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            NItem[] equipments = h.equipments;
                            // The live path also takes the slot from attrs[1].
                            int equipIndex = content.attrs[1];
                            if (equipments.Length > equipIndex)
                            {
                                // Sets the item icon through the owner; a null entry is passed to
                                // the helper as it is, and an out-of-range slot sets nothing.
                                owner.SetEquipmentItemIconThumbnail(result, equipments[equipIndex]);
                            }
                        }
                        if (!result.IsContentIncluded())
                            result.DrawText = "";
                    }
                    break;
                case ContentType.CurrentReserveExtraParameter:
                    if (isPreview)
                    {
                        List<RomItem> dataList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (dataList.Count > 0)
                        {
                            // content.option selects the extra parameter for both the preview cast
                            // and the live hero.
                            return owner.GetCastExtraParameter(dataList[0] as Cast, content.option);
                        }
                        return "CurrentReserveExtraParam";
                    }
                    {
                        Hero h = gameContent?.Reserve;
                        if (h != null)
                        {
                            result.HasPartyElement = true;
                            // The live extra parameter is formatted by the owner from the hero and
                            // content.option.
                            return owner.GetHeroExtraParameter(h, content.option);
                        }
                    }
                    break;
            }
            // Common result for image cases, and for live cases with no reserve hero or nothing to
            // show.
            return "";
        }
    }
}

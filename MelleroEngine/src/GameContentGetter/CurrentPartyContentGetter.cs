/*
 * Produces the text, or fills in the image data, for content elements that describe the current
 * party member (the Hero held by gameContent). GetContent switches on content.type and has two
 * modes. In preview mode it uses catalog data instead, usually the first Cast, Condition, Job or
 * Attribute, and falls back to a placeholder string named after the content type when that data is
 * missing. In live mode it reads the hero, the hero's skills, conditions and equipment, and the
 * party list in gameMain.data. Image cases hand off to helpers on owner that fill the shared
 * result object and then return an empty string; the helpers' effect on result, not the returned
 * text, is what gets drawn.
 */
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.GameContentParser;
using static Mellero.Engine.SpecialTextRenderer;

namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// Every case is handled inside GetContent, and the class keeps no fields of its own.
    /// </summary>
    internal class CurrentPartyContentGetter : AbstractContentGetter
    {
        /// <summary>
        /// Only forwards its arguments to the base constructor and adds no state.
        /// </summary>
        internal CurrentPartyContentGetter(GameMain gameMain,
                                           Catalog _catalog,
                                           DictionaryProperty _dictionaryProperty,
                                           bool _isPreview,
                                           bool _isThumbnail) : base(gameMain, _catalog, _dictionaryProperty, _isPreview, _isThumbnail)
        {
        }

        /// <summary>
        /// Returns the string to draw for content, and may also set fields on result or create a
        /// message entry. This override never assigns needChangeSize, forceEmptyText or
        /// refStatusUpDown, so they keep the values the caller passed in. Cases that break instead
        /// of returning end at the final return "" below.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
        {
            // Each case first checks isPreview. Preview branches never touch gameContent. Live
            // branches handle a null Hero by falling back to an empty string or to a cleared
            // result.
            switch (content.type)
            {
            //現在のパーティー名
            case ContentType.CurrentPartyName:
                // The editor preview has no running party, so the first Cast in the catalog stands
                // in for the hero. If the catalog has no casts, the content type name is shown
                // instead.
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    return (allCastList.Count > 0) ? allCastList[0].name : "CurrentPartyName";
                }
                else if (null != gameContent?.Hero)
                {
                    result.ElementType = SpecialTexts.Party;
                    // The name comes from the party data, looked up by the guId of the hero's rom
                    // entry, rather than from the rom's own name field.
                    return gameMain.data.party.getHeroName(gameContent.Hero.rom.guId);
                }

                // Reached only in live mode when there is no hero, so the final return yields an
                // empty string.
                break;

            //現在のパーティー画像
            case ContentType.CurrentPartyImage:
                //プレビュー用
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    //プレビュー用なので、とりあえず0番目のキャストを指定する
                    if (allCastList.Count > 0)
                    {
                        // Only result is filled here. The case then breaks and returns "", so the
                        // image itself is carried by result.
                        owner.SetPartyImageThumbnail(result, allCastList[0] as Cast);
                    }
                    else
                    {
                        return "CurrentPartyImage";
                    }

                    // If the thumbnail helper put no content into result, DrawText is cleared so
                    // nothing is drawn for this element.
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }
                else
                {
                    // The thumbnail helpers take a position in PlayersInMenu rather than a Hero,
                    // so the loop finds that position by reference equality. For example, if the
                    // hero is the second menu entry, i is 1. If no entry matches, result is left
                    // untouched and is then cleared below.
                    Hero hero = gameContent?.Hero;
                    for (int i = 0; i < gameMain.data.party.PlayersInMenu.Count; i++)
                    {
                        if (hero == gameMain.data.party.PlayersInMenu[i])
                        {
                            // ElementType is set only when a matching party position is found.
                            owner.SetPartyImageThumbnail(result, i);
                            result.ElementType = SpecialTexts.Party;
                            break;
                        }
                    }

                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }

                break;

            //現在のパーティー画像アイコン
            case ContentType.CurrentPartyImageIcon:
                //プレビュー用
                if (isPreview)
                {
                    // Unlike the image and graphic cases, the icon preview uses the index value
                    // rather than always taking the first cast.
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    // These two lines clamp index into the cast list and store the result back
                    // into index. For example, index 5 with 3 casts gives Min(5, 2) = 2. With no
                    // casts, Min gives -1 and Max raises it to 0, and the check below then fails,
                    // so the placeholder is returned.
                    index = System.Math.Min(index, allCastList.Count - 1);
                    index = System.Math.Max(0, index);
                    if (allCastList.Count > index)
                    {
                        // This overload reports success. When it returns false the placeholder
                        // text is used, even though a cast exists.
                        if (!owner.SetPartyIconThumbnail(result, allCastList[index] as Cast))
                        {
                            return "PartyImageIcon";
                        }
                    }
                    else
                    {
                        return "PartyImageIcon";
                    }

                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }
                else
                {
                    // Uses the same menu-position search as the image case, but this icon helper
                    // also needs gameMain.data together with the position.
                    Hero hero = gameContent?.Hero;
                    for (int i = 0; i < gameMain.data.party.PlayersInMenu.Count; i++)
                    {
                        if (hero == gameMain.data.party.PlayersInMenu[i])
                        {
                            // The bool returned by this overload is ignored here. Whether anything
                            // was set is judged only by IsContentIncluded below.
                            owner.SetPartyIconThumbnail(result, gameMain.data, i);
                            result.ElementType = SpecialTexts.Party;
                            break;
                        }
                    }

                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }

                    // Unlike the other image cases, the icon case marks ElementType as Party even
                    // when no menu entry matched the hero.
                    result.ElementType = SpecialTexts.Party;
                }

                break;

            //現在のパーティーグラフィック
            case ContentType.CurrentPartyGraphic:
                //プレビュー用
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    //プレビュー用なので、とりあえず0番目のキャストを指定する
                    if (allCastList.Count > 0)
                    {
                        // The full party graphic uses the same preview choice as the image case:
                        // the first cast stands in for the hero.
                        owner.SetPartyThumbnail(result, allCastList[0] as Cast);
                    }
                    else
                    {
                        return "CurrentPartyGraphic";
                    }

                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }
                else
                {
                    // Matches the hero to its PlayersInMenu position in the same way as the image
                    // and icon cases.
                    Hero hero = gameContent?.Hero;
                    for (int i = 0; i < gameMain.data.party.PlayersInMenu.Count; i++)
                    {
                        if (hero == gameMain.data.party.PlayersInMenu[i])
                        {
                            owner.SetPartyThumbnail(result, i);
                            result.ElementType = SpecialTexts.Party;
                            break;
                        }
                    }
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }

                break;

            //現在のパーティーステータス
            case ContentType.CurrentPartyStatus:
                if (isPreview)
                {
                    // The preview status is taken from cast 0 through owner.GetCastStatus.
                    // attrs[0] selects the status and growthFactor is passed along. An empty
                    // result falls back to the placeholder.
                    string value = owner.GetCastStatus(0, content.attrs[0], content.growthFactor);
                    return (string.IsNullOrEmpty(value)) ? "CurrentPartyStatusX" : value;
                }
                else
                {
                    // hero may be null here. It is passed to GetHeroStatus without a check, and
                    // only a non-empty return value marks the element as Party.
                    Hero hero = gameContent?.Hero;
                    string tmp = owner.GetHeroStatus(hero, content.attrs[0], content.growthFactor);
                    if (!string.IsNullOrEmpty(tmp))
                    {
                        result.ElementType = SpecialTexts.Party;
                    }

                    return tmp;
                }

            //パーティー現在の状態異常X
            case ContentType.CurrentPartyConX:
                if (isPreview)
                {
                    // In preview, attrs[0] selects a condition from the catalog by position. For
                    // example, with 2 conditions, attrs[0] = 1 shows the second name, while 2 or
                    // -1 gives the placeholder.
                    List<RomItem> allConditionList = catalog.getFilteredItemList(typeof(Condition), true);
                    if (0 <= content.attrs[0] && content.attrs[0] < allConditionList.Count)
                    {
                        return allConditionList[content.attrs[0]].name;
                    }
                    else
                    {
                        return "CurrentPartyConX";
                    }
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        // A hero with no conditions shows the glossary's normal-state word, but
                        // only for slot 0. Higher slots with no conditions go on to
                        // SetConditionName, whose empty return gives an empty string.
                        if (hero.conditionInfoDic.Count == 0 && content.attrs[0] == 0)
                        {
                            return catalog.getGameSettings().glossary.normal;
                        }
                        else
                        {
                            // attrs[0] is passed as the slot in the hero's condition dictionary.
                            // Only a non-empty name marks the element as Party.
                            string tmp = owner.SetConditionName(hero.conditionInfoDic, content.attrs[0]);
                            if (!string.IsNullOrEmpty(tmp))
                            {
                                result.ElementType = SpecialTexts.Party;
                                return tmp;
                            }
                            else
                            {
                                return "";
                            }
                        }
                    }
                }

                // Live mode with no hero breaks out and returns "".
                break;

            //パーティー現在の状態異常
            case ContentType.CurrentPartyCon:
                if (isPreview)
                {
                    List<RomItem> allConditionList = catalog.getFilteredItemList(typeof(Condition), true);
                    // Without a slot index, the preview simply shows the first catalog condition's
                    // name.
                    return (allConditionList.Count > 0) ? allConditionList[0].name : "CurrentPartyCon";
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        // With no conditions at all, the glossary's normal-state word is returned.
                        // A non-empty dictionary goes to SetConditionName.
                        if (hero.conditionInfoDic.Count == 0)
                        {
                            return catalog.getGameSettings().glossary.normal;
                        }
                        else
                        {
                            // -1 is passed instead of a slot index, which sets this case apart
                            // from the slot-based CurrentPartyConX case above.
                            string tmp = owner.SetConditionName(hero.conditionInfoDic, -1);
                            if (!string.IsNullOrEmpty(tmp))
                            {
                                result.ElementType = SpecialTexts.Party;
                                return tmp;
                            }
                        }
                    }

                    // Also reached when conditions exist but SetConditionName returned null or
                    // empty.
                    return "";
                }

            //キャラクターの説明文
            case ContentType.CurrentPartyDescription:
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    // The preview shows the Description of the first catalog cast.
                    return (allCastList.Count > 0) ? (allCastList[0] as Cast).Description : "CurrentPartyDes";
                }
                else if (null != gameContent?.Hero)
                {
                    result.ElementType = SpecialTexts.Party;
                    // In live mode the description comes from the hero's rom entry.
                    return gameContent.Hero.rom.Description;
                }
                return "";
            //現在のパーティーフレーバー
            case ContentType.CurrentPartyDescX:
                {
                    // The flavor id is read with GetAttrValue(0), not by indexing attrs directly.
                    int flavorId = content.GetAttrValue(0);
                    if (isPreview)
                    {
                        string text = null;
                        List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (allCastList.Count > 0)
                        {
                            // A null cast or a missing flavor text leaves text null, which selects
                            // the placeholder on the next line.
                            text = (allCastList[0] as Cast)?.GetFlavorText(flavorId);
                        }

                        return text ?? "CurrentPartyDescX";
                    }
                    else
                    {
                        // Each link in this chain is null-checked, so a missing hero, rom or
                        // flavor text gives a null text, and then nothing is created.
                        string text = gameContent?.Hero?.rom?.GetFlavorText(flavorId);
                        if (null != text)
                        {
                            result.ElementType = SpecialTexts.Party;
                            // The flavor text is delivered through a message entry, not as the
                            // return value, so this case returns "" even on success.
                            CreateMessageEntry(text);
                        }
                    }
                    return "";
                }

            //現在のパーティー状態異常アイコンX
            case ContentType.CurrentPartyConIconX:
                //プレビュー用
                if (isPreview)
                {
                    // attrs[0] selects the preview condition icon. The check requires a non-empty
                    // list and a position below its count.
                    List<RomItem> allConditionList = catalog.getFilteredItemList(typeof(Condition), true);
                    if (0 < allConditionList.Count &&
                        allConditionList.Count > content.attrs[0])
                    {
                        owner.SetConditionIconThumbnail(result, allConditionList[content.attrs[0]] as Condition);
                    }
                    else
                    {
                        return "CurrentPartyConIconX";
                    }
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    // Because of short-circuit evaluation, the icon helper runs only when a hero
                    // exists. Its bool result decides whether the element is marked Party.
                    if (hero != null &&
                        owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, content.attrs[0]))
                    {
                        result.ElementType = SpecialTexts.Party;
                    }

                    // If the helper set nothing usable, DrawText is cleared so no stray text
                    // appears.
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }

                break;

            //パーティー現在の状態異常アイコン
            case ContentType.CurrentPartyConIcon:
                //プレビュー用
                if (isPreview)
                {
                    // Without a slot index, the preview icon is that of the first catalog
                    // condition.
                    List<RomItem> allConditionList = catalog.getFilteredItemList(typeof(Condition), true);
                    //プレビュー用なので、とりあえず0番目の条件異常を指定する
                    if (allConditionList.Count > 0)
                    {
                        owner.SetConditionIconThumbnail(result, allConditionList[0] as Condition);
                    }
                    else
                    {
                        return "CurrentPartyConIcon";
                    }
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    // -1 is passed as the slot, in the same way as the CurrentPartyCon text case.
                    if (hero != null &&
                        owner.SetConditionIconThumbnail(result, hero.conditionInfoDic, -1))
                    {
                        result.ElementType = SpecialTexts.Party;
                    }

                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }

                break;

            //現在のパーティーのクラス名,subJob
            case ContentType.CurrentPartyClass:
            // Main and side class share one body. isSideJob chooses which job field is read.
            case ContentType.CurrentSidePartyClass:
                bool isSideJob = content.type == ContentType.CurrentSidePartyClass;
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    if (allCastList.Count > 0)
                    {
                        Cast cast = allCastList[0] as Cast;
                        // The preview resolves the first cast's job or sideJob guid through the
                        // catalog. If the guid resolves to nothing, an empty string is returned
                        // instead of the placeholder.
                        return catalog.getItemFromGuid(isSideJob ? cast.sideJob : cast.job)?.name ?? "";
                    }

                    return isSideJob ? "CurrentPartySubClass" : "CurrentPartyClass";
                }
                else if (null != gameContent?.Hero)
                {
                    result.ElementType = SpecialTexts.Party;
                    // Either job cast, or its rom, may be null, and then an empty string is
                    // returned. ElementType is already set to Party in that case.
                    return (isSideJob ? gameContent.Hero.sideJobCast : gameContent.Hero.jobCast)?.rom?.name ?? "";
                }
                else if (!result.IsContentIncluded())
                {
                    result.DrawText = "";
                }
                break;

            //現在のパーティーのクラスのアイコン,subJob
            case ContentType.CurrentPartyClassIcon:
            // Main and side class icons share one body, switched by isIconSideJob.
            case ContentType.CurrentSidePartyClassIcon:
                bool isIconSideJob = content.type == ContentType.CurrentSidePartyClassIcon;
                //プレビュー用
                if (isPreview)
                {
                    // The preview always shows the first catalog Job's icon, whether the main or
                    // side class was asked for.
                    List<RomItem> allJobList = catalog.getFilteredItemList(typeof(Job), true);
                    if (allJobList.Count > 0)
                    {
                        owner.SetJobIcon(result, allJobList[0] as Job);
                    }
                    else
                    {
                        return isIconSideJob ? "CurrentPartySubClassIcon" : "CurrentPartyClassIcon";
                    }
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    // SetHeroJobIcon receives the side-job flag and reports whether it set an
                    // icon. Only success marks the element as Party.
                    if (hero != null &&
                        owner.SetHeroJobIcon(result, hero, isIconSideJob))
                    {
                        result.ElementType = SpecialTexts.Party;
                    }

                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }

                break;

            //現在のパーティーのクラスレベル
            case ContentType.CurrentPartyClassLevel:
            case ContentType.CurrentPartySubClassLevel:
                // Main and sub class level share one body. The flag chooses which of the hero's
                // job casts is read.
                bool isLevelSideJob = content.type == ContentType.CurrentPartySubClassLevel;
                if (isPreview)
                {
                    List<RomItem> allJobList = catalog.getFilteredItemList(typeof(Job), true);
                    // The preview shows the level field of the first catalog Job, converted to a
                    // string.
                    return (allJobList.Count > 0) ? (allJobList[0] as Job).level.ToString() :
                           (isLevelSideJob ? "CurrentPartySubClassLevel" : "CurrentPartyClassLevel");
                }
                else if (null != gameContent?.Hero)
                {
                    result.ElementType = SpecialTexts.Party;
                    // The chosen CastJob is handed to owner.GetJobStatus as it is, with 0 as the
                    // second argument.
                    CastJob cj = isLevelSideJob ? gameContent.Hero.sideJobCast : gameContent.Hero.jobCast;
                    return owner.GetJobStatus(cj, 0);
                }

                // Live mode with no hero returns "".
                break;

            //現在のパーティー属性アイコンX
            case ContentType.CurrentPartyAttrIconX:
                if (isPreview)
                {
                    // The preview uses the first catalog Attribute. attrs[0] is not consulted in
                    // this case.
                    List<RomItem> allAttributeList = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);
                    if (allAttributeList.Count > 0)
                    {
                        owner.SetAttributeIconThumbnail(result, allAttributeList[0] as Attribute);
                    }
                    else
                    {
                        return "CurrentPartyAttrIcon";
                    }
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    // The helper is called only when the hero exists and its rom has a non-empty
                    // AttrDefenceList. This order of checks keeps the helper from running on a
                    // null hero.
                    if (hero != null &&
                        hero.rom.AttrDefenceList.Count > 0 &&
                        owner.SetHeroAttributeIconThumbnail(result, hero))
                    {
                        result.ElementType = SpecialTexts.Party;
                    }

                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }

                break;

            //現在のパーティー耐性アイコンX
            case ContentType.CurrentPartyResIconX:
                if (isPreview)
                {
                    // Here attrs[0] does select the preview attribute by position, and the list
                    // must be longer than attrs[0].
                    List<RomItem> allAttributeList = catalog.getFilteredItemList(typeof(Mellero.Common.Rom.Attribute), true);
                    if (allAttributeList.Count > 0 &&
                        allAttributeList.Count > content.attrs[0])
                    {
                        owner.SetAttributeIconThumbnail(result, allAttributeList[content.attrs[0]] as Attribute);
                    }
                    else
                    {
                        return "CurrentPartyResIconX";
                    }
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    // The resistance icon helper gets the hero and attrs[0], and its bool result
                    // decides whether the element is marked Party.
                    if (hero != null &&
                        owner.SetHeroResistanceIconThumbnail(result, hero, content.attrs[0]))
                    {
                        result.ElementType = SpecialTexts.Party;
                    }

                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }

                break;

            //現在のパーティー耐性X
            case ContentType.CurrentPartyResX:
                //プレビュー用
                if (isPreview)
                {
                    // The preview always shows "0" for a resistance value.
                    return "0";
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        // Returns the owner-formatted resistance for slot attrs[0] directly,
                        // without setting ElementType.
                        return owner.GetHeroResistance(hero, content.attrs[0]);
                    }
                }

                // Reached only in live mode with no hero, because both other paths return.
                if (!result.IsContentIncluded())
                {
                    result.DrawText = "";
                }

                break;

            //現在のパーティーlearnedSkillName
            case ContentType.CurrentPartySkillNameX:
                if (isPreview)
                {
                    // The skill cases from here to the equipment cases follow one pattern. The
                    // preview reads FiltererdavailableSkills of the first cast and clamps the
                    // index; live mode reads hero.skills with the raw index.
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    if (allCastList.Count > 0)
                    {
                        var tmp = (allCastList[0] as Cast).FiltererdavailableSkills;
                        // Clamping example: attrs[0] = 4 with 2 skills gives Min(4, 1) = 1. An
                        // empty skill list gives Max(0, -1) = 0, and the Count check then sends
                        // control to the placeholder.
                        int tmpIndex = content.attrs[0];
                        tmpIndex = System.Math.Min(tmpIndex, tmp.Count - 1);
                        tmpIndex = System.Math.Max(0, tmpIndex);
                        if (tmp.Count > tmpIndex)
                        {
                            // Each SkillInfo holds only a skill guid, so the NSkill is looked up
                            // in the catalog to read its name.
                            return (catalog.getItemFromGuid(tmp[tmpIndex].skill) as NSkill).name;
                        }
                    }

                    return "CurrentPartySkillNameX";
                }
                else
                {
                    var hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        // Live mode uses the hero's skill list as it is. The index is not clamped,
                        // and only an index past the end is turned into an empty string.
                        List<NSkill> tmp = hero.skills;
                        int tmpIndex = content.attrs[0];
                        if (tmp.Count > tmpIndex)
                        {
                            return tmp[tmpIndex].name;
                        }
                    }
                    return "";
                }

            //現在のパーティーlearnedSkill イメージ
            case ContentType.CurrentPartySkillImageX:
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    //プレビュー用なので、とりあえず0番目のキャラクターのSkillimageIDを指定する
                    if (allCastList.Count > 0)
                    {
                        var tmp = (allCastList[0] as Cast).FiltererdavailableSkills;
                        int tmpIndex = content.attrs[0];
                        tmpIndex = System.Math.Min(tmpIndex, tmp.Count - 1);
                        tmpIndex = System.Math.Max(0, tmpIndex);
                        if (tmp.Count > tmpIndex)
                        {
                            NSkill tmp2 = (catalog.getItemFromGuid(tmp[tmpIndex].skill) as NSkill);
                            // PartySkillIcon keeps the skill's Icon, and its guId is used to look
                            // up the matching Texture in the catalog.
                            result.PartySkillIcon = tmp2.Icon;
                            result.PartySkillIconImageId = catalog.getItemFromGuid(result.PartySkillIcon.guId) as Common.Resource.Texture;
                            if (null != result.PartySkillIconImageId)
                            {
                                // The texture is loaded and set to clamp wrapping before it is
                                // drawn. Preview returns "" at once, so the icon is carried by
                                // result.
                                Graphics.LoadImage(result.PartySkillIconImageId);
                                result.PartySkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                                return "";
                            }
                        }
                    }

                    // Reached when there are no casts, no skills, or no texture for the icon's
                    // guId.
                    return "CurrentPartySkillImageX";
                }
                else
                {
                    var hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        List<NSkill> tmp = hero.skills;
                        int tmpIndex = content.attrs[0];
                        if (tmp.Count > tmpIndex)
                        {
                            // Live mode fills the same result fields as the preview, but without
                            // early returns. It always goes on to the DrawText check and the final
                            // "".
                            NSkill tmp2 = tmp[tmpIndex];
                            result.PartySkillIcon = tmp2.Icon;
                            result.PartySkillIconImageId = catalog.getItemFromGuid(result.PartySkillIcon.guId) as Common.Resource.Texture;
                            if (null != result.PartySkillIconImageId)
                            {
                                Graphics.LoadImage(result.PartySkillIconImageId);
                                result.PartySkillIconImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                            }
                        }
                    }

                    // If no icon content ended up in result, for example because the texture
                    // lookup failed, DrawText is cleared.
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                }

                break;

            //現在のパーティーlearnedSkillDescription
            case ContentType.CurrentPartySkillDescriptionX:
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    if (allCastList.Count > 0)
                    {
                        var tmp = (allCastList[0] as Cast).FiltererdavailableSkills;
                        int tmpIndex = content.attrs[0];
                        tmpIndex = System.Math.Min(tmpIndex, tmp.Count - 1);
                        tmpIndex = System.Math.Max(0, tmpIndex);
                        if (tmp.Count > tmpIndex)
                        {
                            // The preview uses the same clamped lookup as the skill name case, but
                            // returns the skill's description.
                            return (catalog.getItemFromGuid(tmp[tmpIndex].skill) as NSkill).description;
                        }
                    }

                    return "CurrentPartySkillDesX";
                }
                else
                {
                    var hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        // An index past the end of the hero's skills gives an empty description
                        // string.
                        List<NSkill> tmp = hero.skills;
                        int tmpIndex = content.attrs[0];
                        if (tmp.Count > tmpIndex)
                        {
                            return tmp[tmpIndex].description;
                        }
                    }

                    return "";
                }

            //スキル説明文,フレーバー
            case ContentType.SkillDescriptionX:
                {
                    // Attribute 0 is the skill position and attribute 1 is the flavor id, both
                    // read through GetAttrValue.
                    int skillIndex = content.GetAttrValue(0);
                    int flavorId = content.GetAttrValue(1);
                    if (isPreview)
                    {
                        string IDString = null;
                        List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (allCastList.Count > 0)
                        {
                            List<SkillInfo> skillInfoList = (allCastList[0] as Cast)?.FiltererdavailableSkills;
                            if (skillInfoList?.Count > 0)
                            {
                                // Common.Util.Clamp limits the index to the available skills. For
                                // example, skillIndex 9 with 3 skills becomes 2.
                                skillIndex = Common.Util.Clamp(skillIndex, 0, skillInfoList.Count - 1);
                                // A missing skill or flavor text leaves IDString null, so the
                                // placeholder is returned.
                                IDString = (catalog.getItemFromGuid(skillInfoList[skillIndex].skill) as NSkill)?.GetFlavorText(flavorId);
                            }
                        }

                        return IDString ?? "CurrentPartySkillDescXY";
                    }
                    else
                    {
                        // skills is null when there is no hero, and the index check is applied to
                        // that possibly null list.
                        List<NSkill> skills = gameContent?.Hero?.skills;
                        if (Common.Misc.IsValidIndex(skills, skillIndex))
                        {
                            string text = skills[skillIndex]?.GetFlavorText(flavorId);
                            if (null != text)
                            {
                                // As in CurrentPartyDescX, the text goes out through a message
                                // entry and the case returns "". This case does not set
                                // ElementType.
                                CreateMessageEntry(text);
                            }
                        }

                        return "";
                    }
                }

            //現在のパーティーlearnedSkillConsumption
            case ContentType.CurrentPartySkillConsumptionSPX:
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    if (allCastList.Count > 0)
                    {
                        var tmp = (allCastList[0] as Cast).FiltererdavailableSkills;
                        int tmpIndex = content.attrs[0];
                        tmpIndex = System.Math.Min(tmpIndex, tmp.Count - 1);
                        tmpIndex = System.Math.Max(0, tmpIndex);
                        // attrs[1] is passed to GetConsumptionSPText, so at least two attributes
                        // are required. With one attribute, the preview falls through to its
                        // fallback string.
                        if (content.attrs.Count > 1 && tmp.Count > tmpIndex)
                        {
                            return (catalog.getItemFromGuid(tmp[tmpIndex].skill) as NSkill).GetConsumptionSPText(content.attrs[1]);
                        }
                    }

                    return "CurrentPartySkillConsumptionHPX";
                }
                else
                {
                    var hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        List<NSkill> tmp = hero.skills;
                        int tmpIndex = content.attrs[0];
                        // Live mode has the same two-attribute requirement. Without it, or with an
                        // index past the end, an empty string is returned.
                        if (content.attrs.Count > 1 && tmp.Count > tmpIndex)
                        {
                            return tmp[tmpIndex].GetConsumptionSPText(content.attrs[1]);
                        }
                    }
                    return "";
                }

            //現在のパーティー必要HPX
            case ContentType.CurrentPartySkillConsumptionHPX:
                {
                    //プレビュー用
                    if (isPreview)
                    {
                        List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (allCastList.Count > 0)
                        {
                            var tmp = (allCastList[0] as Cast).FiltererdavailableSkills;
                            int tmpIndex = content.attrs[0];
                            tmpIndex = System.Math.Min(tmpIndex, tmp.Count - 1);
                            tmpIndex = System.Math.Max(0, tmpIndex);
                            if (tmp.Count > tmpIndex)
                            {
                                // The HP cost is an int read from the skill and returned as
                                // decimal text.
                                int tmp2 = (catalog.getItemFromGuid(tmp[tmpIndex].skill) as NSkill).ConsumptionHitpoint;
                                return tmp2.ToString();
                            }
                        }

                        return "CurrentPartySkillConsumptionHPX";
                    }
                    else
                    {
                        Hero hero = gameContent?.Hero;
                        if (hero != null)
                        {
                            List<NSkill> tmp = hero.skills;
                            int tmpIndex = content.attrs[0];
                            if (tmp.Count > tmpIndex)
                            {
                                // The same HP cost is read from the hero's own skill list with an
                                // unclamped index.
                                int tmp2 = tmp[tmpIndex].ConsumptionHitpoint;
                                return tmp2.ToString();
                            }
                        }
                        return "";
                    }
                }

            //現在のパーティー必要MPX
            case ContentType.CurrentPartySkillConsumptionMPX:
                {
                    //プレビュー用
                    if (isPreview)
                    {
                        List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (allCastList.Count > 0)
                        {
                            var tmp = (allCastList[0] as Cast).FiltererdavailableSkills;
                            int tmpIndex = content.attrs[0];
                            tmpIndex = System.Math.Min(tmpIndex, tmp.Count - 1);
                            tmpIndex = System.Math.Max(0, tmpIndex);
                            if (tmp.Count > tmpIndex)
                            {
                                // Same flow as the HP case, but it reads ConsumptionMagicpoint.
                                int tmp2 = (catalog.getItemFromGuid(tmp[tmpIndex].skill) as NSkill).ConsumptionMagicpoint;
                                return tmp2.ToString();
                            }
                        }

                        return "CurrentPartySkillConsumptionMPX";
                    }
                    else
                    {
                        Hero hero = gameContent?.Hero;
                        if (hero != null)
                        {
                            List<NSkill> tmp = hero.skills;
                            int tmpIndex = content.attrs[0];
                            if (tmp.Count > tmpIndex)
                            {
                                // An index past the end of the hero's skills gives an empty string
                                // below.
                                int tmp2 = tmp[tmpIndex].ConsumptionMagicpoint;
                                return tmp2.ToString();
                            }
                        }

                        return "";
                    }
                }

            //現在のパーティー装備X　名前
            case ContentType.CurrentPartyEquipNameX:
                {
                    if (isPreview)
                    {
                        List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                        if (allCastList.Count > 0)
                        {
                            // attrs[0] is an equipment slot position in EquipParamInfoList from
                            // the game settings. The slot's guId finds the first cast's equipped
                            // ItemId.
                            int param = content.attrs[0];
                            List<EquipParamInfo> EquipParamInfoList = catalog.getGameSettings().EquipParamInfoList;
                            param = System.Math.Min(param, EquipParamInfoList.Count);
                            // The slot index is kept non-negative, and the following check rejects
                            // any index not below the slot count.
                            param = System.Math.Max(0, param);
                            if (EquipParamInfoList.Count > param)
                            {
                                System.Guid item = (allCastList[0] as Cast).EquipParam.GetParam(EquipParamInfoList[param].guId).ItemId;
                                NItem temp = catalog.getItemFromGuid(item) as NItem;
                                // If the guid does not resolve to an NItem, as with an empty slot,
                                // the glossary's word for nothing is shown.
                                return (null != temp) ? temp.name : catalog.getGameSettings().glossary.nothing;
                            }
                        }

                        return "CurrentPartyEquipNameX";
                    }
                    else
                    {
                        Hero hero = gameContent?.Hero;
                        if (hero != null)
                        {
                            var equipments = hero.equipments;
                            int param = content.attrs[0];
                            // Live mode indexes the hero's equipments array directly. An index
                            // past its length, or an empty slot, shows the nothing word, while a
                            // missing hero gives an empty string.
                            if (equipments.Length > param)
                            {
                                NItem temp = equipments[param];
                                return (null != temp) ? temp.name : catalog.getGameSettings().glossary.nothing;
                            }

                            return catalog.getGameSettings().glossary.nothing;
                        }

                        return "";
                    }
                }

            //現在のパーティー画像装備X
            case ContentType.CurrentPartyEquipImageX:
                //プレビュー用
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    if (allCastList.Count > 0)
                    {
                        int param = content.attrs[0];
                        List<EquipParamInfo> EquipParamInfoList = catalog.getGameSettings().EquipParamInfoList;
                        // Same slot selection as the equipment name preview.
                        param = System.Math.Min(param, EquipParamInfoList.Count);
                        param = System.Math.Max(0, param);
                        if (EquipParamInfoList.Count > param)
                        {
                            System.Guid item = (allCastList[0] as Cast).EquipParam.GetParam(EquipParamInfoList[param].guId).ItemId;
                            // The catalog lookup may yield null, which is passed to the icon
                            // helper as it is. The case returns "" because the icon is carried by
                            // result.
                            owner.SetEquipmentItemIconThumbnail(result, catalog.getItemFromGuid(item) as NItem);

                            return "";
                        }
                    }

                    return "CurrentPartyEquipImageX";
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        var equipments = hero.equipments;
                        int param = content.attrs[0];
                        if (equipments.Length > param)
                        {
                            // The helper gets the equipped item, which may be null for an empty
                            // slot.
                            owner.SetEquipmentItemIconThumbnail(result, equipments[param]);
                        }
                    }

                    // With no hero, an out-of-range slot, or no icon set, DrawText is cleared
                    // before "" is returned.
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }

                    return "";
                }

            //現在のパーティー　追加パラメーター
            case ContentType.CurrentPartyExtraParameter:
                if (isPreview)
                {
                    List<RomItem> allCastList = catalog.getFilteredItemList(typeof(Cast), true);
                    if (allCastList.Count > 0)
                    {
                        Cast cast = allCastList[0] as Cast;
                        // This case selects the parameter with content.option rather than attrs.
                        return owner.GetCastExtraParameter(cast, content.option);
                    }

                    return "CurrentPartyExtraParam";
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        result.ElementType = SpecialTexts.Party;
                        // The extra parameter is formatted by owner for the live hero, with
                        // content.option passed as in the preview.
                        return owner.GetHeroExtraParameter(hero, content.option);
                    }

                    return "";
                }

            //(ドット付きボキャブラリー)現在のパーティーexpStatus
            case ContentType.CurrentPartyClassExpStatus:
            case ContentType.CurrentPartySubClassExpStatus:
                // Main and sub class experience share one body, and isExpSideJob selects the job
                // cast.
                bool isExpSideJob = content.type == ContentType.CurrentPartySubClassExpStatus;
                if (isPreview)
                {
                    List<RomItem> allJobList = catalog.getFilteredItemList(typeof(Job), true);
                    // The preview passes the first catalog Job, while the live path passes the
                    // hero's CastJob to GetJobExpStatus. attrs[0] goes to both calls.
                    return (allJobList.Count > 0)
                    ? GameContentCreator.GetJobExpStatus(allJobList[0] as Job, content.attrs[0])
                    : (isExpSideJob) ? "CurrentPartySubClassStatus" : "CurrentPartyClassStatus";
                }
                else
                {
                    Hero hero = gameContent?.Hero;
                    if (hero != null)
                    {
                        result.ElementType = SpecialTexts.Party;
                        return GameContentCreator.GetJobExpStatus(isExpSideJob ? hero.sideJobCast : hero.jobCast, content.attrs[0]);
                    }
                }

                // Live mode with no hero breaks out to the empty return.
                break;
            }

            // Common exit for every case that breaks. It is also the result for content types not
            // listed in the switch.
            return "";
        }
    }
}

/*
 * Supplies skill dictionary elements with one skill's name, description, flavor text, SP, HP or MP
 * cost, or icon, taken from a filtered skill list. Each GetContent call refilters the dictionary's
 * skills with the element's tag filters. It then picks a skill by the element's own index (plain
 * variants) or by its first attribute (X variants). In preview the position is clamped into the
 * list, and a placeholder label appears only when nothing can be shown. In the game an
 * out-of-range position clears the draw text, and ShouldShowSkill hides skills the party has not
 * found when the game settings ask for that. Icons are delivered through result fields rather than
 * as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SharpZalvabexMath;
using SharpBrimeTix;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Mellero.Common;
using Mellero.Common.Resource;
using Texture = Mellero.Common.Resource.Texture;
using static Mellero.Common.Rom.GameContentParser.CachedResult;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine
{
    namespace GameContentGetter
    {
        // 見つけたスキル表示の取得クラス
        internal class SkillDictionaryContentGetter : AbstractContentGetter
        {
            /// <summary>
            /// Holds the filtered skills for the current call. Positions from index or attributes
            /// count within this filtered order, not within the whole dictionary.
            /// </summary>
            List<NSkill> skills;
            internal SkillDictionaryContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
                : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail)
            {
                skills = new List<NSkill>();
            }

            protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
            {
                // FilterCategoryTagset内で変更される可能性があるので都度リストを生成する
                skills.Clear();
                // FilterSkills receives the dictionary's skills, the element's FilterTagProperties
                // and the just-cleared list. Whatever it returns becomes the list every case below
                // indexes.
                skills = ItemFilter.FilterSkills(gameMain, dictionaryProperty.DictionarySkills, gameContent.FilterTagProperties, skills);

                // -1 stands for "no attribute". The X variants use this value as the skill
                // position, and in preview it is clamped up to 0.
                var attr = -1;
                if (content.attrs.Count > 0)
                {
                    attr = content.attrs[0];
                }

                // GUIDs of the skills the party has found, consulted by ShouldShowSkill.
                var foundSkills = gameMain.data.party.FoundSkills;

                switch (content.type)
                {
                    case ContentType.ShowSkillDictionaryName:
                        if (isPreview)
                        {
                            // Clamping example: with 3 skills, an index of 7 becomes 2 and shows
                            // the third name. With an empty list, Min gives -1 and Max lifts it to
                            // 0, and because 0 is not below Count 0 the placeholder is returned.
                            index = Math.Min(index, skills.Count - 1);
                            index = Math.Max(0, index);
                            if (skills.Count <= index)
                            {
                                // Since clamping already pulls the index down to Count - 1, this
                                // branch is reached only when the list is empty.
                                return "SkillDicName";
                            }
                            else
                            {
                                return skills[index].name;
                            }
                        }
                        else
                        {
                            // In the game the element type is set before any check, so it holds
                            // even when the draw text is cleared below.
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            if (skills.IsValidIndex(index))
                            {
                                if (ShouldShowSkill(skills[index], catalog, foundSkills))
                                {
                                    return skills[index].name;
                                }
                                else
                                {
                                    // A listed but hidden skill shows the glossary's not-found
                                    // text in place of its name.
                                    return catalog.getGameSettings().glossary.notFoundSkill;
                                }
                            }
                            else
                            {
                                // A position outside the filtered list (for example 4 with 4
                                // skills) clears the draw text and ends with an empty string.
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryNameX:
                        if (isPreview)
                        {
                            // Same clamping as the plain name case, applied to the attribute
                            // instead of the element index.
                            attr = Math.Min(attr, skills.Count - 1);
                            attr = Math.Max(0, attr);
                            if (skills.Count <= attr)
                            {
                                return "SkillDicNameX";
                            }
                            else
                            {
                                return skills[attr].name;
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            if (skills.IsValidIndex(attr) )
                            {
                                // Unlike the plain name case, a hidden skill here yields an empty
                                // string rather than the not-found text, and DrawText is left as
                                // it is.
                                if (ShouldShowSkill(skills[attr], catalog, foundSkills))
                                {
                                    return skills[attr].name;
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryImage:
                        if (isPreview)
                        {
                            index = Math.Min(index, skills.Count - 1);
                            index = Math.Max(0, index);
                            // An in-range skill gets its icon set and the method then returns an
                            // empty string after the switch. So in preview only the empty-list
                            // case produces the placeholder text.
                            if (skills.Count > index)
                            {
                                NSkill skill = skills[index];
                                result.SkillIcon = skills[index].Icon;
                                result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                                if (result.SkillIconImageId != null)
                                {
                                    // Resolves the icon's GUID through the catalog, loads that
                                    // texture and sets mirrored-repeat wrapping on it. A GUID that
                                    // does not resolve to a Texture leaves SkillIconImageId null
                                    // and skips both steps.
                                    Graphics.LoadImage(result.SkillIconImageId);
                                    result.SkillIconImageId.getTexture().setWrap(WRAPTYPE.WRAP_MIRROR_REPEAT);
                                }
                            }
                            else
                            {
                                return "SkillDicImage";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            // Out-of-range and hidden skills get no icon. The check after this
                            // block then clears the draw text when result holds no content.
                            if (skills.IsValidIndex(index) && ShouldShowSkill(skills[index], catalog, foundSkills))
                            {
                                NSkill skill = skills[index];
                                result.SkillIcon = skills[index].Icon;
                                result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                                if (result.SkillIconImageId != null)
                                {
                                    Graphics.LoadImage(result.SkillIconImageId);
                                    result.SkillIconImageId.getTexture().setWrap(WRAPTYPE.WRAP_MIRROR_REPEAT);
                                }
                            }

                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                        break;

                    case ContentType.ShowSkillDictionaryImageX:
                        if (isPreview)
                        {
                            attr = Math.Min(attr, skills.Count - 1);
                            // With an empty list attr ends at 0, which fails Count > attr and
                            // returns the placeholder.
                            attr = Math.Max(0, attr);
                            if (skills.Count > attr)
                            {
                                result.SkillIcon = skills[attr].Icon;
                                result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                                if (result.SkillIconImageId != null)
                                {
                                    Graphics.LoadImage(result.SkillIconImageId);
                                    result.SkillIconImageId.getTexture().setWrap(WRAPTYPE.WRAP_MIRROR_REPEAT);
                                }
                            }
                            else
                            {
                                return "SkillDicImageX";
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            // Same icon steps as the plain image case, with the skill chosen by
                            // the first attribute.
                            if (skills.IsValidIndex(attr) && ShouldShowSkill(skills[attr], catalog, foundSkills))
                            {
                                result.SkillIcon = skills[attr].Icon;
                                result.SkillIconImageId = catalog.getItemFromGuid(result.SkillIcon.guId) as Texture;
                                if (result.SkillIconImageId != null)
                                {
                                    Graphics.LoadImage(result.SkillIconImageId);
                                    result.SkillIconImageId.getTexture().setWrap(WRAPTYPE.WRAP_MIRROR_REPEAT);
                                }
                            }

                            if (!result.IsContentIncluded())
                                result.DrawText = "";
                        }
                        break;

                    case ContentType.ShowSkillDictionaryDescription:
                        if (isPreview)
                        {
                            index = Math.Min(index, skills.Count - 1);
                            index = Math.Max(0, index);
                            if (skills.Count <= index)
                            {
                                return "SkillDicDes";
                            }
                            else
                            {
                                return skills[index].description;
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            if (skills.IsValidIndex(index))
                            {
                                // A null entry or a hidden skill falls to the break and returns an
                                // empty string without clearing DrawText. Only an invalid position
                                // clears it, here and in the X description case.
                                if (skills[index] != null)
                                {
                                    if (ShouldShowSkill(skills[index], catalog, foundSkills))
                                    {
                                        return skills[index].description;
                                    }
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryDescriptionX:
                        if (isPreview)
                        {
                            attr = Math.Min(attr, skills.Count - 1);
                            attr = Math.Max(0, attr);
                            if (skills.Count <= attr)
                            {
                                return "SkillDicDesX";
                            }
                            else
                            {
                                return skills[attr].description;
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            if (skills.IsValidIndex(attr))
                            {
                                if (skills[attr] != null)
                                {
                                    if (ShouldShowSkill(skills[attr], catalog, foundSkills))
                                    {
                                        return skills[attr].description;
                                    }
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryFlavorText:
                    case ContentType.ShowSkillDictionaryFlavorTextWithDefault:
                        {
                            // ゲームスキル定義から取得するテキストで、説明を除く残りのテキスト類を取得する
                            // 本体が空文字な時に返す処理のみ追加
                            attr = 0;
                            int index = 0;
                            bool hasDefault;
                            // The attr reset and the local index are overwritten here.
                            // GetDescParams fills in the skill position, the flavor text number
                            // and whether a default is wanted. It is always asked with the plain
                            // FlavorText type, so both content types of this case read their
                            // parameters the same way.
                            GetDescParams(ContentType.ShowSkillDictionaryFlavorText, out attr, out index, out hasDefault);
                            if (isPreview)
                            {
                                string text = null;
                                if (skills.Count > 0)
                                {
                                    // Clamp keeps the position inside a non-empty list. An empty
                                    // list, or a null skill or flavor text, leaves text null, and
                                    // the placeholder then depends only on hasDefault:
                                    // SkillDicDescXY with a default, SkillDicDescX without.
                                    attr = attr.Clamp(0, skills.Count - 1);
                                    text = skills[attr]?.GetFlavorText(index);
                                }
                                return text ?? (hasDefault ? "SkillDicDescXY" : "SkillDicDescX");
                            }
                            else
                            {
                                result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                                if (skills.IsValidIndex(attr))
                                {
                                    var skill = skills[attr];
                                    if (skill != null)
                                    {
                                        if (ShouldShowSkill(skill, catalog, foundSkills))
                                        {
                                            // Non-null text is passed to CreateMessageEntry and an
                                            // empty string is returned, so the text reaches the
                                            // element through that call rather than through the
                                            // return value.
                                            string text = skill.GetFlavorText(index);
                                            // 中身がある場合
                                            if (text != null)
                                            {
                                                // バックログが無効の時は内部で空文字に変換されて帰ってくるので処理は不要
                                                CreateMessageEntry(text);
                                                return "";
                                            }
                                        }
                                    }
                                }
                                // Reached for an invalid position, a null or hidden skill, or a
                                // missing flavor text. In this case, unlike the others, every
                                // outcome without text clears DrawText.
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryConsumptionSPValue:
                        if (isPreview)
                        {
                            index = Math.Min(index, skills.Count - 1);
                            index = Math.Max(0, index);
                            // The plain SP variant takes its skill from the element index. Its one
                            // attribute is the argument for GetConsumptionSPText, not a position,
                            // so with no attributes the placeholder shows even when the list has
                            // skills.
                            if ((content.attrs.Count <= 0) || (skills.Count <= index))
                            {
                                return "SkillDicConsumptionSPX";
                            }
                            else
                            {
                                return skills[index].GetConsumptionSPText(content.attrs[0]);
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            // A missing attribute or an invalid position clears DrawText, while a
                            // null or hidden skill only yields an empty string.
                            if (content.attrs.Count > 0 && skills.IsValidIndex(index))
                            {
                                if (skills[index] != null)
                                {
                                    if (ShouldShowSkill(skills[index], catalog, foundSkills))
                                    {
                                        return skills[index].GetConsumptionSPText(content.attrs[0]);
                                    }
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryConsumptionSPValueX:
                        if (isPreview)
                        {
                            attr = Math.Min(attr, skills.Count - 1);
                            attr = Math.Max(0, attr);
                            // Here attrs[0] is the skill position (already in attr) and attrs[1]
                            // is the value for GetConsumptionSPText, so two attributes are
                            // required.
                            if ((content.attrs.Count <= 1) || (skills.Count <= attr))
                            {
                                return "SkillDicConsumptionSPXY";
                            }
                            else
                            {
                                return skills[attr].GetConsumptionSPText(content.attrs[1]);
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            if ((content.attrs.Count > 1) && skills.IsValidIndex(attr))
                            {
                                if (skills[attr] != null)
                                {
                                    if (ShouldShowSkill(skills[attr], catalog, foundSkills))
                                    {
                                        return skills[attr].GetConsumptionSPText(content.attrs[1]);
                                    }
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryConsumptionHPValue:
                        if (isPreview)
                        {
                            index = Math.Min(index, skills.Count - 1);
                            index = Math.Max(0, index);
                            if (skills.Count <= index)
                            {
                                return "SkillDicConsumptionHP";
                            }
                            else
                            {
                                return skills[index].ConsumptionHitpoint.ToString();
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            // The HP and MP cases, plain and X, follow the description pattern. An
                            // invalid position clears DrawText; a null or hidden skill returns an
                            // empty string with DrawText untouched. Costs are printed with default
                            // ToString formatting.
                            if (skills.IsValidIndex(index))
                            {
                                if (skills[index] != null)
                                {
                                    if (ShouldShowSkill(skills[index], catalog, foundSkills))
                                    {
                                        return skills[index].ConsumptionHitpoint.ToString();
                                    }
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryConsumptionHPValueX:
                        if (isPreview)
                        {
                            attr = Math.Min(attr, skills.Count - 1);
                            attr = Math.Max(0, attr);
                            if (skills.Count <= attr)
                            {
                                return "SkillDicConsumptionHPX";
                            }
                            else
                            {
                                return skills[attr].ConsumptionHitpoint.ToString();
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            if (skills.IsValidIndex(attr))
                            {
                                if (skills[attr] != null)
                                {
                                    if (ShouldShowSkill(skills[attr], catalog, foundSkills))
                                    {
                                        return skills[attr].ConsumptionHitpoint.ToString();
                                    }
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryConsumptionMPValue:
                        if (isPreview)
                        {
                            index = Math.Min(index, skills.Count - 1);
                            index = Math.Max(0, index);
                            if (skills.Count <= index)
                            {
                                return "SkillDicConsumptionMP";
                            }
                            else
                            {
                                return skills[index].ConsumptionMagicpoint.ToString();
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            if (skills.IsValidIndex(index))
                            {
                                if (skills[index] != null)
                                {
                                    if (ShouldShowSkill(skills[index], catalog, foundSkills))
                                    {
                                        return skills[index].ConsumptionMagicpoint.ToString();
                                    }
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        break;

                    case ContentType.ShowSkillDictionaryConsumptionMPValueX:
                        if (isPreview)
                        {
                            attr = Math.Min(attr, skills.Count - 1);
                            attr = Math.Max(0, attr);
                            if (skills.Count <= attr)
                            {
                                return "SkillDicConsumptionMPX";
                            }
                            else
                            {
                                return skills[attr].ConsumptionMagicpoint.ToString();
                            }
                        }
                        else
                        {
                            result.ElementType = SpecialTextRenderer.SpecialTexts.SkillDictionary;
                            if (skills.IsValidIndex(attr))
                            {
                                if (skills[attr] != null)
                                {
                                    if (ShouldShowSkill(skills[attr], catalog, foundSkills))
                                    {
                                        return skills[attr].ConsumptionMagicpoint.ToString();
                                    }
                                }
                            }
                            else
                            {
                                result.DrawText = "";
                            }
                        }
                        break;
                }
                // Reached after every break and for content types this class does not handle,
                // always returning an empty string.
                return "";

            }

            // 表示状態に応じてスキルを表示するか判定する
            bool ShouldShowSkill(NSkill skill, Catalog catalog, List<Guid> foundSkills)
            {
                // A null skill is never shown, whatever the setting.
                if (skill == null)
                {
                    return false;
                }

                // With showOnlyFoundSkill off every non-null skill is shown. With it on, only
                // skills whose GUID is in the party's found list are shown.
                if (!catalog.getGameSettings().showOnlyFoundSkill)
                {
                    return true;
                }

                if (foundSkills.Contains(skill.guId))
                {
                    return true;
                }

                return false;
            }
        }
    }
}

/*
 * Resolves the text and side settings for event-related content tags: dialogue, choices, messages,
 * character images, telop, inn price, string input and output, the name plate and string
 * variables. GetContent switches on content.type and returns the string to draw. It also writes
 * extra output into the inherited result object (margin, message entry, image, renderer, flags)
 * and into the ref flag needChangeSize. In preview mode most cases return a fixed placeholder
 * label instead of reading gameContent, so a layout can be shown without live game data.
 */
using Microsoft.Xna.Framework;
using System;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Mellero.Engine;


namespace Mellero.Engine.GameContentGetter
{
    /// <summary>
    /// イベントコンテントのコンテンツ取得クラス
    /// </summary>
    internal class EventContentGetter: AbstractContentGetter
    {
        /// <summary>
        /// Hands every argument straight to the base constructor; this getter keeps no state of its
        /// own.
        /// </summary>
        internal EventContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail) : base(gameMain,  catalog , dictionaryProperty , isPreview, isThumbnail)
        {

        }
        /// <summary>
        /// An empty return does not mean nothing happened, because several cases only set fields on
        /// result. needChangeSize is only ever set to true here and never reset, so the caller's
        /// starting value survives in any case that does not set it.
        /// </summary>
        protected override string GetContent(ref bool needChangeSize , ref bool forceEmptyText, ref GameContentParser.StatusUpDown refStatusUpDown)
        {
            // val1 and val2 stay 0 unless attrs holds at least two values. For example, attrs [4]
            // gives a margin of Vector2(0, 0), while attrs [4, 8] gives Vector2(4, 8).
            int val1 = 0;
            int val2 = 0;

            if (content.attrs.Count >= 2)
            {
                val1 = content.attrs[0];
                val2 = content.attrs[1];
            }


            switch (content.type)
            {
                case GameContentParser.ContentType.DialogueChar:
                    // In preview, an empty message still sets needChangeSize but leaves the margin
                    // unset, and a non-empty one sets the margin and returns the text. Outside
                    // preview, the margin is set first whether or not a message exists.
                    if (isPreview)
                    {
                        if (string.IsNullOrEmpty(gameContent.Message))
                        {
                            needChangeSize = true;
                        }
                        else
                        {
                            result.AutoSizeMargin = new Vector2(val1, val2);
                            if (!string.IsNullOrEmpty(gameContent.Message))
                            {
                                needChangeSize = true;
                                return gameContent.Message;
                            }
                        }

                    }
                    else
                    {
                        result.AutoSizeMargin = new Vector2(val1, val2);
                        if (!string.IsNullOrEmpty(gameContent.Message))
                        {
                            needChangeSize = true;
                            return gameContent.Message;
                        }
                    }
                    break;
                // Works like DialogueChar but sets no margin. Both modes return a non-empty
                // message, and only preview requests a size change when the message is empty.
                case GameContentParser.ContentType.DialogueNoChar:
                    if (isPreview)
                    {
                        if (string.IsNullOrEmpty(gameContent.Message))
                        {
                            needChangeSize = true;
                        }
                        else if (!string.IsNullOrEmpty(gameContent.Message))
                        {
                            needChangeSize = true;
                            return gameContent.Message;
                        }
                    }
                    else if (!string.IsNullOrEmpty(gameContent.Message))
                    {
                        needChangeSize = true;
                        return gameContent.Message;
                    }
                    break;
                // The choice text goes into result.MessageEntry rather than the returned string,
                // so a found choice returns the final empty string. The inherited index picks the
                // entry in ChoicesString. In preview, a missing choice returns a label built from
                // both attrs, e.g. attrs [2, 3] gives "Selection 2 3".
                case GameContentParser.ContentType.EventSelection1:
                    {
                        if (isPreview)
                        {
                            if(Misc.IsValidIndex( gameContent.ChoicesString , index))
                            {
                                result.AutoSizeMargin = new Vector2(val1, val2);
                                result.MessageEntry = gameContent.ChoicesString[index];
                            }
                            else
                            {
                                return "Selection " + val1.ToString() + " " + val2.ToString();
                            }

                        }
                        else
                        {
                            result.AutoSizeMargin = new Vector2(val1, val2);
                            if (Misc.IsValidIndex( gameContent.ChoicesString , index))
                            {
                                result.MessageEntry = gameContent.ChoicesString[index];
                            }
                        }
                    }
                   
                    break;
                // Same lookup as EventSelection1, but with no margin and a plain preview label
                // when the index is out of range.
                case GameContentParser.ContentType.EventSelection2:
                    if (isPreview)
                    {
                        if (Misc.IsValidIndex(gameContent.ChoicesString, index))
                        {
                            result.MessageEntry = gameContent.ChoicesString[index];
                        }
                        else
                        {
                            return "Selection";
                        }
                    }
                    else
                    {
                        if (Misc.IsValidIndex(gameContent.ChoicesString, index))
                        {
                            result.MessageEntry = gameContent.ChoicesString[index];
                        }
                    }
                    break;
                // A prepared MessageEntry takes precedence over the plain Message string. When the
                // entry is used, DrawText is cleared unless result.IsContentIncluded() returns
                // true.
                case GameContentParser.ContentType.Message:
                    if (gameContent.MessageEntry != null)
                    {
                        result.MessageEntry = gameContent.MessageEntry;
                        if (!result.IsContentIncluded())
                        {
                            result.DrawText = "";
                        }
                    }
                    else
                    {
                        // Without an entry, preview shows a fixed label, and runtime returns
                        // Message only when it is non-empty.
                        if (isPreview)
                        {
                            return "Message";
                        }
                        else if (!string.IsNullOrEmpty(gameContent.Message))
                        {
                            return gameContent?.Message;
                        }
                    }
                    break;
                // Preview returns its label before any flag is set. At runtime the only output is
                // the flag on result, with DrawText blanked unless IsContentIncluded() is true.
                case GameContentParser.ContentType.DialogueCharRight:
                    if (isPreview)
                    {
                        return "RightCharacterImage";
                    }
                    result.HasRightDialogueCharacter = true;
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                    break;
                // Mirror of DialogueCharRight for the left character image.
                case GameContentParser.ContentType.DialogueCharLeft:
                    if (isPreview)
                    {
                        return "LeftCharacterImage";
                    }
                    result.HasLeftDialogueCharacter = true;
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                    break;
                // The telop image is looked up in catalog by ImageGuid. It is loaded through
                // Graphics.LoadImage before being stored on result, and its wrap mode is set to
                // clamp. A missing item, or one that is not a Texture, leaves TelopImageId
                // unchanged.
                case GameContentParser.ContentType.Telop:
                    if (isPreview)
                    {
                        return "TelopImage";
                    }
                    if (gameContent.RenderTelopProperty != null)
                    {
                        Texture texture = catalog.getItemFromGuid(gameContent.RenderTelopProperty.ImageGuid, false) as Texture;
                        if (texture != null)
                        {
                            Graphics.LoadImage(texture);
                            result.TelopImageId = texture;
                            result.TelopImageId.getTexture().setWrap(SharpBrimeTix.WRAPTYPE.CLAMP);
                        }
                    }
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                    break;
                // Both branches return, so this case needs no break. Preview shows a fixed sample
                // price.
                case GameContentParser.ContentType.INN_PRICE:
                    if (isPreview)
                    {
                        return "100";
                    }
                    else
                    {
                        return gameContent?.InnPrice.ToString();
                    }
                // OUTPUT_STRINGS and INPUT_STRINGS read the same InputStringLayoutWindow but store
                // it on different renderer fields of result.
                case GameContentParser.ContentType.OUTPUT_STRINGS:
                    if (isPreview)
                    {
                        return "OutputStrings";
                    }
                    if (gameContent.InputStringLayoutWindow != null)
                    {
                        result.outputStringRenderer = gameContent.InputStringLayoutWindow;
                    }
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                    break;
                // Only the input case sets needChangeSize when a window is present.
                case GameContentParser.ContentType.INPUT_STRINGS:
                    if (isPreview)
                    {
                        return "InputStrings";
                    }
                    if (gameContent.InputStringLayoutWindow != null)
                    {
                        result.inputStringRenderer = gameContent.InputStringLayoutWindow;
                        needChangeSize = true;
                    }
                    if (!result.IsContentIncluded())
                    {
                        result.DrawText = "";
                    }
                    break;
                // HasNamePlate is set before any preview check, so even preview marks the plate.
                // The name comes from the current or last part of the MessageEntry. If that part
                // is not a MessageParts, the case falls through to the empty string.
                case GameContentParser.ContentType.Name:
                    result.HasNamePlate = true;
                    if (gameContent.MessageEntry != null)
                    {
                        MessageReader.MessageEntry.MessageParts messageParts = gameContent.MessageEntry.getCurrentPartOrLastPart() as MessageReader.MessageEntry.MessageParts;
                        if (messageParts != null)
                        {
                            return messageParts.namePlateString;
                        }
                    }
                    else
                    {
                        if (isPreview)
                        {
                            return "Name";
                        }
                    }
                    break;
                // content.option identifies the variable. HasVariable is set only when a reference
                // is found, but the string is still fetched and passed through
                // owner.ReplaceVariableString either way.
                case GameContentParser.ContentType.StrVariable:
                    {
                        //4.  文字列表記を表示（変数名、文字列配列と対応）

                        if (isPreview)
                        {
                            return "0";
                        }

                        var variable = gameMain.data.system.GetVariableReference(content.option, Guid.Empty, false);
                        if (variable != null)
                        {
                            result.HasVariable = true;
                        }

                        string str = gameMain.data.system.GetStrVariable(content.option, Guid.Empty, false);
                        return owner.ReplaceVariableString(str);
                    }
                // Outside preview, HasVariable is set whether or not a value is found.
                // content.option selects the array and attrs[0] the element, e.g. attrs [3] reads
                // element 3, while attrs [-1] or no attrs gives an empty string.
                case GameContentParser.ContentType.StrArray:
                    if (isPreview)
                    {
                        return "0";
                    }
                    result.HasVariable = true;
                    // attrsが空の場合や負数のインデックスは除外する
                    if (content.attrs.Count > 0)
                    {
                        int index = content.attrs[0];
                        if (index >= 0)
                        {
                            string str = gameMain.data.system.GetStrFromArray(content.option, index);
                            return owner.ReplaceVariableString(str);
                        }
                    }

                    // 値が取得できなかった場合は空文字
                    return "";
            }

            // Reached by every case that breaks and by any content type not handled here.
            return "";
        }
    }
}

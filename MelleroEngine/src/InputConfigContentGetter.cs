/*
 * Resolves the text for input-binding elements: the name of the key or pad input bound to an
 * action. GetContent picks a category and device from the content type and passes them to GetVal.
 * GetVal reads the binding slot and the action from the element's first two attributes and asks
 * GetBindName for the name stored in the system input bindings. Pad bindings are turned into
 * display names when their code is recognized. When no name is found, preview shows a generated
 * label and the game shows an empty string.
 */
using System;

using SharpZalvabexMath;
using SharpBrimeTix;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Mellero.Common;
using Mellero.Common.Resource;
using static Mellero.Common.Rom.GameContentParser.CachedResult;
using static Mellero.Common.Rom.GameContentParser;

namespace Mellero.Engine
{
    namespace GameContentGetter
    {
        internal class InputConfigContentGetter : AbstractContentGetter
        {
            internal InputConfigContentGetter(GameMain gameMain, Catalog catalog, DictionaryProperty dictionaryProperty, bool isPreview, bool isThumbnail)
                : base(gameMain, catalog, dictionaryProperty, isPreview, isThumbnail) { }

            private String GetBindName(InputBindings.Category category, InputBindings.Device device, int actionIndex, int index)
            {
                // Any missing link in the chain (instance, data, system or bindings) yields null.
                // A null from GetInputName itself is treated the same way, and both lead to the
                // fallback in GetVal.
                string bindName = GameMain.instance?.data?.system?.inputBindings?.GetInputName(category, device, actionIndex, index);
                if (bindName != null)
                {
                    // Both pad devices, including PAD_HOLD, store a pad code string. It is
                    // replaced with InputIdToName's text only when it converts to an id other than
                    // NONE and that text is non-empty; otherwise the raw string is kept.
                    if (device == InputBindings.Device.Pad || device == InputBindings.Device.PAD_HOLD)
                    {
                        BindProperty.InputIds id = BindPropertyGenerator.ConvertString2PadCode(bindName);
                        if (id != BindProperty.InputIds.NONE)
                        {
                            String name = BindProperty.InputIdToName(id);
                            if (!String.IsNullOrEmpty(name))
                            {
                                bindName = name;
                            }
                        }
                    }
                }

                return bindName;
            }

            private string GetVal(CachedResult.Content content, InputBindings.Category category, InputBindings.Device device)
            {
                // 操作情報変数
                result.ElementType = SpecialTextRenderer.SpecialTexts.InputBinding;
                // attrs[0] is the slot and attrs[1] the action, and they are passed to GetBindName
                // in the reverse order. Each element handled here therefore needs at least two
                // attributes.
                var index = content.attrs[0];
                var actionIndex = content.attrs[1];
                var bindName = GetBindName(category, device, actionIndex, index);
                if (bindName == null)
                {
                    // Example: device Pad, category BUTTON, slot 0 and action 3 give PadBUTTON_0_3
                    // in preview, because enums print their member names.
                    bindName = isPreview ? $"{device}{category}_{index}_{actionIndex}" : "";
                }

                return bindName;
            }

            protected override string GetContent(ref bool needChangeSize, ref bool forceEmptyText, ref StatusUpDown refStatusUpDown)
            {
                switch (content.type)
                {
                    case ContentType.KeyBindName:       // キー操作情報変数
                        return GetVal(content, InputBindings.Category.BUTTON, InputBindings.Device.Key);
                    case ContentType.PadBindName:       // パッド操作情報変数
                        return GetVal(content, InputBindings.Category.BUTTON, InputBindings.Device.Pad);
                    case ContentType.DirectionKeyBindName:      // 方向キー操作情報変数
                        return GetVal(content, InputBindings.Category.DIRECTION, InputBindings.Device.Key);
                    case ContentType.DirectionPadBindName:      // 方向パッド操作情報変数
                        return GetVal(content, InputBindings.Category.DIRECTION, InputBindings.Device.Pad);
                    // The captions of LayoutStateInputBinding's rows show what their own category binds.
                    case ContentType.PARENT_ATTACK_CAPTION:
                        return GetVal(content, InputBindings.Category.KEYBOARD, InputBindings.Device.Key);
                    case ContentType.PARENT_ATTACK_PAD_CAPTION:
                        return GetVal(content, InputBindings.Category.KEYBOARD, InputBindings.Device.Pad);
                    case ContentType.SYSTEM_BINDINGS_CAPTION:
                        return GetVal(content, InputBindings.Category.SYSTEM, InputBindings.Device.Key);
                    case ContentType.SYSTEM_BINDINGS_PAD_CAPTION:
                        return GetVal(content, InputBindings.Category.SYSTEM, InputBindings.Device.Pad);
                    default:
                        return "";
                }
            }
        }
    }
}

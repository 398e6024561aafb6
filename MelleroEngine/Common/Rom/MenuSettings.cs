/*
 * Holds one layout's menu as a tree: items holds the top-level MenuItems, and each MenuItem keeps
 * its children in subItems along with its drawing, input, scroll-bar, slider and spin settings as
 * public fields. ParseAllItems walks the tree depth first, parents before children. Each
 * conversion runs through convert, which selects items with a predicate and rewrites them in
 * place. The shown conversions change field values only, never the tree's shape, so none of them
 * makes a walk skip items. MenuItem's copy constructor and Release handle copying an item and
 * dropping its change handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Resource;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// The contents of one layout: a tree of menu items (containers, texts, images, sliders...).
    /// </summary>
    public class MenuSettings : RomItem
    {
        /// <summary>
        /// One node of the layout tree, with its children in subItems. Every setting is a public
        /// instance field, which lets the copy constructor copy them all with a single reflection
        /// loop.
        /// </summary>
        public class MenuItem
        {
            public enum ActionType
            {
                None, Item, Skill, Equipment, Save, Config, Quit, Member, Cast, Close, UseItem, EquipmentCategory, EquipItem,
                UseSkillSelect, UseSkill, SaveAsk, Shop, ShopBuy, ShopBuyQuantity, ShopSell, ShopSellQuantity, Load, Status,
                MemberJob, MemberEquipItem, ControlMenuItem, Save2, EnhanceItem, TrashItem, TrashItemAsk, Item2, Skill2,
                ReturnTitle, SelectRaceClass, Binding, Decision, Cancel,
                AdjustAutoDash, AdjustBgm, AdjustCameraSpeed, AdjustCursor, AdjustHorizontalRotateingDirection, AdjustMessageSpeed,
                AdjustSe, AdjustVerticalRotateingDirection, AdjustVibration, GetDefaultConfig,
                BIND_INPUTS, CANCEL_BINDINGS, DEFAULT_BINDINGS, CLOSE_WINDOW, NEWGAME, ENABLE_NEWGAME, DISABLE_NEWGAME, OPEN_SAVE_LIST,
                OPEN_CONFIRM_SAVE, OPEN_CONFIRM_SAVE_YES, OPEN_CONFIRM_SAVE_NO, EXIT_TO_DESKTOP, EXIT_TO_TITLE, KEY_CONFIG,
                MESSAGE_SPEED, MESSAGE_AUTO_FORWARDING, SOUND_CONFIG, QUALITY_OF_LIFE, OPEN_TOAST_NOTICE_TYPE, RESERVE, PARTY,
                CHANGE_MEMBER, SELECT_MULTI, SORT, SortItem, SortSkill, ItemTrashSceneSortItem,
                InnStayYesAction, InnStayNoAction, UseItemStandAlone, StackMax, Constant, QuickSelect,
                DecisionCancel_Decide, DecisionCancel_Cancel, ItemTrashSceneYes, ItemTrashSceneNo, TitleSceneReturnYes, TitleSceneReturnNo,
                SaveSelectYesAction, SelectTarget, SelectTargetEnd, CharaSelect, EquipSlotSelect, OpenPreviousLayout,
                OpenPreviousLayoutAfterSkillEffect, OpenSelectLayout, UseSkillOnDirect, ShopSelect, ShopBack, ShopExit,
                ShopSelectQuantity, ShopPaymentSelectYesNo, ShopPaymentAndReturn, ShopSelectBuyingNumberAction,
                ShopSelectBuyingNumberYesAction, ShopCheckBuyingNoAction, CommonEvent, ExecCommonAndExit, Exit, CancelAndBack,
                AttackCommand, CalledCommand, UnlockedAttackCommand, UnlockedAttackCommandReverse, GuardCommand, FleeCommand,
                UsedWeaponItem, OriginalCommand,
            }
            /// <summary>
            /// The kind of element the item is. The conversions below select items by it, such as
            /// Avatar for face images, Text for text panels and MenuContainer for lists.
            /// </summary>
            public enum LayoutType { MenuContainer, MenuSubContainer, RenderContainer, Text, Image, Slider, Spin, Video, Voice, Avatar, Picture, Animation, Movie }
            public enum Origin { TopLeft, TopCenter, TopRight, Left, Center, Right, BottomLeft, BottomCenter, BottomRight }
            public enum SubItemsLayoutType { Vertical, Horizontal }
            public enum SliderDirections { Horizontal, Vertical }
            public enum OpenLayoutBehavior { CLOSE = 1 }
            public enum ActionInputs { NONE, ACTION1, ACTION2, ACTION3 }
            public enum SortTypes { }

            public class VisibilitySwitch
            {
                public List<Event.Condition> condList = new List<Event.Condition>();

                /// <summary>
                /// Reports true when at least one condition is set, and false for an empty list.
                /// </summary>
                public bool HasEntry() => condList.Count > 0;
            }

            // A next sub container left empty follows the computed order.
            public static readonly Guid AutoNextSubMenuContainer = Guid.Empty;
            /// <summary>
            /// Kept apart from AutoNextSubMenuContainer, which is Guid.Empty, by being all ones, so
            /// the two values can never match.
            /// </summary>
            public static readonly Guid NoneNextSubMenuContainer = new Guid("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");

            /// <summary>
            /// The event's backing field is private, so the copy constructor's public-field copy
            /// leaves a copy with no handlers. Release clears this one.
            /// </summary>
            public event Action PropertyChanged;

            /// <summary>
            /// Each new item gets a fresh id, and the copy constructor keeps src's id only when
            /// keepGuid is true.
            /// </summary>
            public Guid guid = Guid.NewGuid();
            public LayoutType layoutType;
            public string text = "";
            public bool drawable = true;
            public Vector2 pos, size, offset, variableOffset;
            public Vector2 scale = Vector2.One;
            public Vector3 rotate;
            public float angle;
            public Origin origin;
            /// <summary>
            /// Children, which ParseAllItems visits in list order right after their parent. The
            /// copy constructor shares this list with src rather than duplicating it.
            /// </summary>
            public List<MenuItem> subItems = new List<MenuItem>();
            public ActionType actionTypes;
            public ActionInputs actionInput;
            public Guid openMenuGuid;
            public OpenLayoutBehavior openLayoutBehavior;
            public Guid commonEventId;
            public SortTypes sortType;
            public string positionAnchorTag = "";
            public VisibilitySwitch visibilitySwitch = new VisibilitySwitch();
            public int containerIndex;
            public bool disableAutoContainerIndex;
            public bool useClipping, clippingWithParent, use3d, autoResize, useAsRect;
            public bool hidMyselfWhenChildrenHasEmptyText, hidMyselfWhenOhterMenuOpen;
            public Guid font;
            public float textScale = 1;
            public bool useOutline, useShadow, useBold, useItalic, useMultiLineText, useEllipsis;
            /// <summary>
            /// Colours are stored as System.Drawing colours, and the Get...Color methods below turn
            /// them into XNA Color.
            /// </summary>
            public System.Drawing.Color textColor = System.Drawing.Color.White, textDisableColor = System.Drawing.Color.Gray;
            public Guid window, maskTexture, movie, patternAnimation;
            public bool movieLoop;
            public int patternAnimationMotionIndex;
            public int iconCellX, iconCellY;
            public bool useAddWindowColor, useAddSelectWindowColor, useAddBackgroundWindowColor;
            public System.Drawing.Color windowColor = System.Drawing.Color.White, selectWindowColor = System.Drawing.Color.White, backgroundWindowColor = System.Drawing.Color.White;
            public Guid animationSpriteId, appearAnimationMotionId, disappearAnimationMotionId, drawAnimationMotionId, decisionAnimationMotionId;
            public Guid cursorAnimationSpriteId, cursorAppearAnimationMotionId, cursorDisappearAnimationMotionId, cursorDrawAnimationMotionId, cursorDrawAnimationWhenNotFocusingMotionId;

            // sub items (MenuContainer)
            public SubItemsLayoutType subItemsLayoutType;
            public int sizeOfSubItemRowOrColumn = 1;
            public float subItemsBaseWidth, subItemsBaseHeight;
            public Vector2 subItemMergin, subItemCursorOffset;
            public Origin subItemOrigin;
            public Guid subItemSelectedBackground, subItemBaseBackground;
            public NSprite.InterpolateType subItemCursorEasingType;
            public float subItemCursorEasingTime;
            public bool useBlinker, visibleCursor = true, visibleSelectedBackground = true, singleClickDecision;
            /// <summary>
            /// Each field holds a container's guid or one of the two values declared above.
            /// </summary>
            public Guid nextSubMenuContainerUp, nextSubMenuContainerDown, nextSubMenuContainerLeft, nextSubMenuContainerRight;
            public bool usePageMark, hidePageMarkWhenOnlyOnePage;
            public Guid pageMarkOn, pageMarkOff;
            public float pageMarkOffsetX, pageMarkOffsetY;

            // scroll bar
            public bool UseScrollBar, scrollBarAutoExpand, scrollBarIsHideWhenFitsInPage, scrollBarThumbFlexibleSize;
            public SliderDirections scrollBarDirection = SliderDirections.Vertical;
            public int scrollBarPositionX, scrollBarPositionY, scrollBarWidth, scrollBarHeight;
            public int scrollBarWindowX, scrollBarWindowY, scrollBarWindowW, scrollBarWindowH;
            public Guid scrollBarBackgroundImage, scrollBarThumbImage;
            public System.Drawing.Color scrollBarBackgroundColor = System.Drawing.Color.Gray, scrollBarBackgroundOutLineColor = System.Drawing.Color.White, scrollBarThumbColor = System.Drawing.Color.White;
            public int scrollBarBackgroundOutLineThickness, scrollBarThumbMinSize, scrollBarThumbMovementMargin;

            // slider and spin
            public SliderDirections sliderDirection;
            public string sliderVariable = "", spinVariable = "";
            /// <summary>
            /// The default slider range runs from 0 to 100, and the initial value is 0.
            /// </summary>
            public int sliderInitialValue, sliderMinimumValue, sliderMaximumValue = 100;
            public Guid sliderBackgroundImage, sliderImage, sliderThumbImage;
            public System.Drawing.Color sliderColor = System.Drawing.Color.White, sliderColorMid = System.Drawing.Color.Yellow, sliderColorLow = System.Drawing.Color.Red;
            public System.Drawing.Color sliderBackgroundColor = System.Drawing.Color.Gray, sliderBackgroundOutLineColor = System.Drawing.Color.White, sliderTextColor = System.Drawing.Color.White;
            public bool changeSliderColorMid, changeSliderColorLow, drawSliderValue;
            public int changeSliderColorMidRatio = 50, changeSliderColorLowRatio = 25;    // percent of the range
            public int sliderBackgroundOutLineThickness;
            public Vector2 expandedColliderSize;
            public int spinInitialValue;
            public Guid spinBackgroundImage, spinLeftButtonImage, spinRightButtonImage;

            /// <summary>
            /// Each channel is copied across, alpha included, so White comes out as (255, 255, 255,
            /// 255) and Gray as (128, 128, 128, 255).
            /// </summary>
            public Color GetColor(System.Drawing.Color color) => new Color(color.R, color.G, color.B, color.A);
            public Color GetTextColor() => GetColor(textColor);
            public Color GetTextDisableColor() => GetColor(textDisableColor);
            public Color GetWindowColor() => GetColor(windowColor);
            public Color GetSelectWindowColor() => GetColor(selectWindowColor);
            public Color GetBackgroundWindowColor() => GetColor(backgroundWindowColor);
            public Color GetSliderColor() => GetColor(sliderColor);
            public Color GetSliderColorMid() => GetColor(sliderColorMid);
            public Color GetSliderColorLow() => GetColor(sliderColorLow);
            public Color GetSliderBackgroundColor() => GetColor(sliderBackgroundColor);
            public Color GetSliderBackgroundOutLineColor() => GetColor(sliderBackgroundOutLineColor);
            public Color GetSliderTextColor() => GetColor(sliderTextColor);

            /// <summary>
            /// Drops every PropertyChanged subscriber so the item stops holding references to them.
            /// Fields are left unchanged, and sub items keep their own handlers.
            /// </summary>
            public void Release()
            {
                PropertyChanged = null;
            }

            public MenuItem()
            {
            }

            // A copy of src's settings (lists shared, no handlers), under a new guid unless keepGuid.
            public MenuItem(MenuItem src, bool keepGuid)
            {
                // Public | Instance selects every public field, including fields added later, and
                // no private ones. Reference fields such as subItems and visibilitySwitch end up
                // shared with src, while Vector2 and Color structs are copied by value.
                foreach (var field in typeof(MenuItem).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                {
                    field.SetValue(this, field.GetValue(src));
                }
                // The new guid is set after the loop, since the loop would otherwise have
                // overwritten it with src's guid.
                if (!keepGuid)
                {
                    guid = Guid.NewGuid();
                }
            }
        }

        public List<MenuItem> items = new List<MenuItem>();
        public float fov = 30;
        public int maxLineNum;
        public int lineOffset;

        // Conversions of layouts saved by older versions (DataConverter).
        void convert(Func<MenuItem, bool> match, Action<MenuItem> change)
        {
            // Where is lazy, so change runs on each item before ParseAllItems pushes that item's
            // sub items. A change that edited subItems would therefore alter which children get
            // visited.
            foreach (var item in ParseAllItems().Where(match))
                change(item);
        }

        // Face images were placed for a 1280x720 screen.
        public void ConvertDialogueFacePosition(int screenWidth, int screenHeight)
        {
            // Scales by the ratio of the new screen to 1280x720. For example, on a 1920x1080
            // screen the factor is (1.5, 1.5), so pos (100, 200) becomes (150, 300).
            convert(x => x.layoutType == MenuItem.LayoutType.Avatar, x => x.pos *= new Vector2(screenWidth / 1280f, screenHeight / 720f));
        }

        public void DisableAction(MenuItem.ActionType action)
        {
            // Every item in the tree with that action is switched off, at any depth, and its other
            // settings stay as they were.
            convert(x => x.actionTypes == action, x => x.actionTypes = MenuItem.ActionType.None);
        }

        // Trashing an item now goes through the item variation layout.
        public void ConvertItemTrashAction(LayoutProperties.LayoutNode itemVariationLayout)
        {
            // Only openMenuGuid is rewritten, and actionTypes stays TrashItem.
            convert(x => x.actionTypes == MenuItem.ActionType.TrashItem, x => x.openMenuGuid = itemVariationLayout.Guid);
        }

        // Quitting now asks first.
        public void convertExitGameAction()
        {
            // Only the action changes, and any openMenuGuid on the item is left as it is.
            convert(x => x.actionTypes == MenuItem.ActionType.EXIT_TO_DESKTOP, x => x.actionTypes = MenuItem.ActionType.Quit);
        }

        // A choice row takes the size its container gives its sub items.
        public void convertChoicesSubContainerSize()
        {
            // Only direct MenuSubContainer children are resized, but nested containers are visited
            // too, so each container sizes its own children. For example, with base 200x40, every
            // such child becomes (200, 40).
            foreach (var container in ParseAllItems().Where(x => x.layoutType == MenuItem.LayoutType.MenuContainer))
                foreach (var sub in container.subItems.Where(x => x.layoutType == MenuItem.LayoutType.MenuSubContainer))
                    sub.size = new Vector2(container.subItemsBaseWidth, container.subItemsBaseHeight);
        }

        // A choice container is as wide as its rows plus its margins.
        public void convertChoicesMenuContainerSize()
        {
            // For example, subItemsBaseWidth 200 and offset.X 16 give a width of 232. The height
            // is left unchanged.
            convert(x => x.layoutType == MenuItem.LayoutType.MenuContainer, x => x.size.X = x.subItemsBaseWidth + x.offset.X * 2);
        }

        public void convertTextPanelEffect()
        {
            // An outlined text also gets a shadow, useOutline itself stays on, and a text that
            // already had a shadow keeps it.
            convert(x => x.layoutType == MenuItem.LayoutType.Text, x => x.useShadow |= x.useOutline);
        }

        // A text placed by a position tag no longer adds its own position.
        public void convertPositionWithPositionTag()
        {
            // Any item with a non-empty tag, of any layout type, has its position zeroed, while
            // items with a null or empty tag are left alone.
            convert(x => !string.IsNullOrEmpty(x.positionAnchorTag), x => x.pos = Vector2.Zero);
        }

        public void convertHideSettingsForBattleCommand()
        {
            // Every MenuContainer in this layout gets the flag, whatever screen the layout serves.
            convert(x => x.layoutType == MenuItem.LayoutType.MenuContainer, x => x.hidMyselfWhenOhterMenuOpen = true);
        }

        public void convertTextPanelWordWrap()
        {
            // Every text item is switched to multi-line, whatever its previous setting.
            convert(x => x.layoutType == MenuItem.LayoutType.Text, x => x.useMultiLineText = true);
        }

        public void convertLayoutUseClipping()
        {
            // Only the two container types gain clipping, and other items keep their useClipping
            // value.
            convert(x => x.layoutType == MenuItem.LayoutType.MenuContainer || x.layoutType == MenuItem.LayoutType.RenderContainer, x => x.useClipping = true);
        }

        // A zero window makes the scroll bar take its shape from its container again.
        public void convertLayoutScrollBarInitialValue()
        {
            // The chained assignment zeroes both the width and the height, while scrollBarWindowX
            // and scrollBarWindowY keep their values.
            convert(x => x.UseScrollBar, x => x.scrollBarWindowW = x.scrollBarWindowH = 0);
        }

        // Every item of the tree, parents before their sub items.
        public IEnumerable<MenuItem> ParseAllItems()
        {
            // The Stack constructor pushes in sequence order, so reversing the list first puts
            // items[0] on top and top-level items come out in list order. An empty list yields
            // nothing.
            var stack = new Stack<MenuItem>(Enumerable.Reverse(items));
            while (stack.Count > 0)
            {
                var item = stack.Pop();
                yield return item;
                // Sub items are pushed last to first for the same reason, giving a depth-first
                // walk. For example, a tree of A with children A1 and A2, followed by B, yields A,
                // A1, A2, B.
                for (int i = item.subItems.Count - 1; i >= 0; i--)
                    stack.Push(item.subItems[i]);
            }
        }
    }
}

/*
 * Builds a tree of layout render objects and derives each object's screen rectangle, scale and
 * alpha by walking up through its parents. Each object holds a local position, size, scale and
 * alpha, a parent and an ordered child list. Update on a root refreshes touch colliders, runs the
 * optional controller and the subclass UpdateCallback, copies visibility down and then recurses.
 * Draw passes the drawable, canUse, battle-vote and hierarchical flag gates before DrawAll renders
 * the object, pushes an optional clip and draws the children. Most virtual queries and commands
 * only recurse into children and return the first answer that is not a sentinel, so subclasses
 * override them to give real answers. Masks use a static stack shared by every object, so pushes
 * and pops must pair across the whole tree.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Mellero.Engine.GameContentCreatorSub;
using Mellero.Engine.Layout;

namespace Mellero.Engine
{
    /// <summary>
    /// Base class for every node in a layout tree: subclasses supply UpdateCallback and
    /// DrawCallback and override whichever recursive queries apply to them.
    /// </summary>
    public abstract class AbstractRenderObject
    {
        /// <summary>
        /// Bit flags combined per object; CheckRenderFlagHierarchy ANDs them up the parent chain,
        /// so a bit counts only if the object and every ancestor have it.
        /// </summary>
        [Flags]
        protected internal enum RenderObjectFlags
        {
            None        =  0,
            Drawable    =  1,
            Updatable   =  2,
            InputLocked =  4,
            HideBySwitch=  8,
            Last        = 16,
            /// <summary>
            /// All covers the four working bits (value 15) and leaves out Last, so the hierarchy
            /// AND, which starts from All, can never report Last.
            /// </summary>
            All         = Drawable | Updatable | InputLocked | HideBySwitch,
            /// <summary>
            /// Initial is Drawable | Updatable (value 3), the value every object starts with, so
            /// InputLocked and HideBySwitch begin cleared.
            /// </summary>
            Initial     = Drawable | Updatable,
        }

        /// <summary>
        /// Plain settings bag used to pass a full set of render values into a constructor in one
        /// argument and to read them back through CreateRenderProperty.
        /// </summary>
        public class RenderProperty
        {
            public bool Drawable { get; set; }
            public Vector2 Position { get; set; }
            public Vector2 Offset { get; set; }
            public Vector2 Size { get; set; }
            public Vector2 Scale { get; set; }
            public Color Color { get; set; }
            public Color DisableColor { get; set; }
            public float Alpha { get; set; }

            /// <summary>
            /// Defaults give a visible object at the origin with zero size, unit scale, white tint,
            /// gray disabled tint and full opacity.
            /// </summary>
            public RenderProperty()
            {
                Drawable = true;
                Position = Vector2.Zero;
                Offset = Vector2.Zero;
                Size = Vector2.Zero;
                Scale = Vector2.One;
                Color = Color.White;
                DisableColor = Color.Gray;
                Alpha = 1f;
            }

            public RenderProperty(bool drawable, Vector2 position, Vector2 offset, Vector2 size, Vector2 scale, Color color, Color disableColor, float alpha)
            {
                Drawable = drawable;
                Position = position;
                Offset = offset;
                Size = size;
                Scale = scale;
                Color = color;
                DisableColor = disableColor;
                Alpha = alpha;
            }

            /// <summary>
            /// Shorter overload that fills DisableColor with gray, the same value the parameterless
            /// constructor uses.
            /// </summary>
            public RenderProperty(bool drawable, Vector2 position, Vector2 offset, Vector2 size, Vector2 scale, Color color, float alpha): this(drawable, position, offset, size, scale, color, Color.Gray, alpha) { }
        }

        /// <summary>
        /// Per-call display settings handed to ChangeSubMenuContainerRenderStatus, where disable
        /// wins over color when both are set.
        /// </summary>
        public class RenderStatus
        {
            public bool disable;
            public Color color;
            public List<int> indices;
            /// <summary>
            /// None of the constructors set alwaysShowCursor, so it starts false unless a caller
            /// assigns it.
            /// </summary>
            public bool alwaysShowCursor;

            public RenderStatus()
            {
                disable = false;
                color = Color.White;
                indices = new List<int>();
            }

            public RenderStatus(bool disable) : this()
            {
                this.disable = disable;
            }

            public RenderStatus(Color color) : this()
            {
                this.color = color;
            }
        }

        /// <summary>
        /// Directions used by GetNextRenderObject; AMOUNT equals 4, the number of real directions,
        /// and NONE is -1 so it falls outside that range.
        /// </summary>
        public enum NextInputTypes
        {
            NONE = -1,
            UP = 0,
            DOWN,
            RIGHT,
            LEFT,

            AMOUNT,
        }

        /// <summary>
        /// Kind reported by GetRenderObjectType; the base class reports None, and IsContainer
        /// treats only the three container kinds as containers.
        /// </summary>
        public enum LayoutObjectType
        {
            None = -1,
            MenuContainer,
            MenuSubContainer,
            RenderContainer,
            SliderPanel,
            SpinPanel,
            TextPanel,
            ImagePanel,
            PicturePanel,
            PatternAnimationPanel,
            MoviePanel,
            TabContainer,

            Amount,
        }

        /// <summary>
        /// Shared bag of game data that UpdateGameContent carries down the tree; each field is read
        /// only by the render objects that need it.
        /// </summary>
        public class GameContent
        {
            /// <summary>
            /// Describes one save slot as shown in a menu: a display date string, the loaded game
            /// data and the parsed timestamp.
            /// </summary>
            public class SaveProperty
            {
                public string Date { get; set; }
                public GameDataManager SaveData { get; set; }
                public DateTime DateTime { get; set; }

                public SaveProperty()
                {
                    Date = null;
                    SaveData = null;
                    DateTime = new DateTime();
                }

                public SaveProperty(string date, GameDataManager saveData, DateTime dateTime)
                {
                    Date = date;
                    SaveData = saveData;
                    DateTime = dateTime;
                }
            }

            /// <summary>
            /// One shop row: an item, its price and an optional stock limit that caps how many can
            /// be bought.
            /// </summary>
            public class ShopItemProperty
            {
                public NItem Item { get; set; }
                public int Price { get; set; }
                /// <summary>
                /// Caps the item's own maximum by the stock when stock is known; for example maxNum
                /// 99 and stock 5 gives 5, while the base Stock of -1 counts as unlimited and gives
                /// 99.
                /// </summary>
                public int MaxNum
                {
                    get
                    {
                        var stock = Stock;
                        return stock >= 0 ? Math.Min(Item.maxNum, stock) : Item.maxNum;
                    }
                }
                /// <summary>
                /// Starts true, so by default a row whose stock reaches zero is meant to be hidden.
                /// </summary>
                public bool HideWhenZeroStock { get; set; } = true;
                /// <summary>
                /// Base getter returns -1, meaning no stock limit, and the setter discards the
                /// value; a subclass must override both to track real stock.
                /// </summary>
                public virtual int Stock
                {
                    get => -1;
                    set { }
                }

                public ShopItemProperty() { }
                public ShopItemProperty(NItem item, int price)
                {
                    Item = item;
                    Price = price;
                }
            }

            /// <summary>
            /// Settings for a telop display: whether the text scrolls, whether a background is
            /// drawn and which image resource the background uses.
            /// </summary>
            public class TelopProperty
            {
                public bool ScrollText { get; set; }
                public bool UseBackGround { get; set; }
                public Guid ImageGuid { get; set; }

                public TelopProperty()
                {
                    ScrollText = false;
                    UseBackGround = false;
                    ImageGuid = Guid.Empty;
                }

                public TelopProperty(bool scrollText, bool useBackGround, Guid imageGuid)
                {
                    ScrollText = scrollText;
                    UseBackGround = useBackGround;
                    ImageGuid = imageGuid;
                }
            }

            /// <summary>
            /// The fields below are filled by menu code before a redraw; the constructor only sets
            /// defaults, and most stay null until some caller assigns them.
            /// </summary>
            public Party.ItemStack ItemStack { get; set; }
            public ItemType ItemType { get; set; }
            public EquipParamInfo EquipParamInfo { get; set; }
            public bool AddEmpty { get; set; }
            public List<ItemFilter.FilterTagProperty> FilterTagProperties { get; set; }
            public int SelectEquipmentCategoryIndex { get; set; }
            public Hero FilteredSkillUser;
            public Hero Hero { get; set; }
            public List<NSkill> FilteredSkills { get; set; }
            public AbstractLayoutState LayoutState { get; set; }
            public NSkill Skill { get; set; }
            public SaveProperty SaveData { get; set; }
            public Cast Cast { get; set; }
            public Hero Reserve { get; set; }

            public Dictionary<int, List<string>> LearnSkillNames { get; set; }
            public List<NSkill> ForgetSkills { get; set; }
            public NSkill LearnSkill { get; set; }
            public List<ShopItemProperty> ShopItemProperties { get; set; }
            public ShopItemProperty SelectShopItemProperty { get; set; }
            /// <summary>
            /// Wraps the selected shop row; setting an item builds a fresh row priced at the item's
            /// own price, and setting null clears the selection.
            /// </summary>
            public NItem ShopItem
            {
                get => SelectShopItemProperty?.Item;
                set
                {
                    // A new ShopItemProperty is created on each assignment, so the row's Stock
                    // falls back to the base -1 even if the previously selected row was a
                    // subclass.
                    SelectShopItemProperty = value == null ? null : new ShopItemProperty(value, value.price);
                }
            }
            public int ShopItemPrice { get; set; }
            public int ShopQuantity { get; set; }
            public string Message { get; set; }
            public TelopProperty RenderTelopProperty { get; set; }
            internal MessageReader.MessageEntry MessageEntry { get; set; }
            internal InputStringLayoutWindow InputStringLayoutWindow { get; set; }
            public int InnPrice { get; set; }
            public List<BattleEnum.CharacterLevelUpData> CharacterLevelUpData { get; set; }
            public List<MessageReader.MessageEntry> ChoicesString { get; set; }
            public ChoiceWindowDrawer.ChoiceItemData? ChoiceItemData { get; set; }
            public Party.ItemStack TrashItemStack { get; set; }

            /// <summary>
            /// Save slot caches keyed by slot index, filled lazily by GetGameDataCache.
            /// </summary>
            internal Dictionary<int, GameDataCache> GameDataCache { get; set; }
            /// <summary>
            /// Reusable cache for equip previews, so repeated stat comparisons for the same hero,
            /// item and category skip recomputation.
            /// </summary>
            internal ItemEffectCache ItemEffect { get; set; }

            /// <summary>
            /// Collections start empty rather than null, so callers can add to them at once;
            /// ShopItem = null also leaves SelectShopItemProperty null.
            /// </summary>
            public GameContent()
            {
                ItemStack = null;

                ItemType = ItemType.WEAPON;
                AddEmpty = true;
                FilterTagProperties = null;
                SelectEquipmentCategoryIndex = 0;

                Hero = null;
                Skill = null;

                SaveData = null;

                Cast = null;

                LearnSkillNames = new Dictionary<int, List<string>>();
                ForgetSkills = new List<NSkill>();
                LearnSkill = null;

                ShopItemProperties = new List<ShopItemProperty>();
                ShopItem = null;
                ShopItemPrice = 0;
                ShopQuantity = 0;

                Message = string.Empty;

                RenderTelopProperty = null;

                MessageEntry = null;
                InputStringLayoutWindow = null;

                CharacterLevelUpData = new List<BattleEnum.CharacterLevelUpData>();
                ChoicesString = new List<MessageReader.MessageEntry>();

                GameDataCache = new Dictionary<int, GameDataCache>();

                ItemEffect = new ItemEffectCache();
            }

            /// <summary>
            /// Loads a save slot on the first request for its index and stores the result,
            /// including a slot with no data, so later calls for that index reuse the same entry
            /// for the life of this GameContent.
            /// </summary>
            internal GameDataCache GetGameDataCache(Catalog catalog, int index)
            {
                if (!GameDataCache.ContainsKey(index))
                {
                    GameDataCache.Add(index, new GameDataCache(catalog, index));
                }
                var cache = GameDataCache[index];
                // A cached entry whose save was missing or failed to load yields null, so callers
                // must check for null before reading data or dates.
                return cache.isGameDataExists ? cache : null;
            }
        }

        public enum Events
        {
            None = -1,
            Message = 0,
            Dialogue,
            DialogueImage,
            TelopText,
            TelopImage,
            Inn,
            Selection,
            InputStrings,
        }

        public enum TagTelop
        {
            None = -1,
            TelopBackgroung,
            TelopBackgroungImage,
            TelopText,
            TelopScrollText,
        }

        /// <summary>
        /// Anchor position for a message; None (-2) is the sentinel GetTagPosition uses for not
        /// found, and ALL is -1.
        /// </summary>
        public enum TagPositions
        {
            None = -2,
            ALL = -1,
            TopLeft = 0,
            Top,
            TopRight,
            Left,
            Center,
            Right,
            BottomLeft,
            Bottom,
            BottomRight,
            Balloon,
            FixedBalloon,
        }

        /// <summary>
        /// Names matched as substrings of a MenuItem's positionAnchorTag by the anchor lookups; the
        /// enum name itself is the text searched for.
        /// </summary>
        public enum PositionAnchorTags
        {
            TopLeft,
            Top,
            TopRight,
            Left,
            Center,
            Right,
            BottomLeft,
            Bottom,
            BottomRight,
            Balloon,
            FixedBalloon,
            MessageSprite,
            ArrowSprite,
            TelopBackgroung,
            TelopBackgroungImage,
            TelopText,
            TelopScrollText,
            Player,
            Enemy,
            DamagePosition,
        }

        public enum TextContentType
        {
            NONE = -1,
            EMPTY_TEXT = 0,
            TEXT_OR_SPECIAL_TEXT,
        }

        public enum Nav
        {
            NONE = -1,
            UP,
            DOWN,
            LEFT,
            RIGHT,
            PREVIOUS,
            NEXT,
        }

        /// <summary>
        /// One entry on the shared mask stack: either a texture with its rectangle, or a handler
        /// that applies a mask relative to a parent's origin.
        /// </summary>
        public class MaskSettings
        {
            public Texture tex = null;
            public Rectangle rect;
            public Action<Vector2> handler = null;
            public AbstractRenderObject parent = null;
            public MaskSettings(Action<Vector2> handler, AbstractRenderObject parent)
            {
                this.handler = handler;
                this.parent = parent;
            }
            public MaskSettings(Texture tex, Rectangle rect)
            {
                this.tex = tex;
                this.rect = rect;
            }
            /// <summary>
            /// Two texture masks match when the textures are the same and, for a non-null texture,
            /// the rectangles match; with both textures null the rectangle is ignored.
            /// </summary>
            public bool IsEqual(Texture tex, Rectangle rect)
            {
                return this.tex == tex && (this.tex == null || this.rect == rect);
            }
        }

        protected Guid guid;
        /// <summary>
        /// When false, Update, Draw, Show, Hide, Lock and UnLock return at once, so this whole
        /// subtree stops receiving those calls.
        /// </summary>
        protected bool canUse;
        /// <summary>
        /// Local draw switch read by IsDrawable and IsDrawableWithParents; it is separate from
        /// canUse and from the Drawable render flag.
        /// </summary>
        protected bool drawable;
        protected bool locked;
        protected Vector2 scale;
        protected float alpha;
        /// <summary>
        /// Hit-test rectangle kept in screen coordinates; it is refreshed in Update and
        /// UpdateTouchCollider, so hit tests reflect the last refresh rather than the current
        /// position.
        /// </summary>
        protected TouchRectCollider touchRectCollider;
        protected bool isPreview;
        protected bool isThumbnail;
        /// <summary>
        /// Set and cleared by the sub-menu render status methods for subclasses to read when
        /// drawing.
        /// </summary>
        protected bool disable;
        protected Color? overrideRenderColor;
        /// <summary>
        /// Set when the anchor tag held a Variable[...][...] pair; the two names are kept in
        /// variableNames.
        /// </summary>
        protected bool useVariablePosition;
        protected Tuple<string, string> variableNames;
        /// <summary>
        /// Kept only when parsing the anchor tag found a scene variable; null otherwise.
        /// </summary>
        protected GameContentParser.CachedResult variableParserResult;
        protected bool usePlayerPosition;
        /// <summary>
        /// Optional per-object controller run from Update before UpdateCallback; the constructor
        /// creates one for the ScrollBar tag, and preview objects drop it.
        /// </summary>
        protected AbstractController controller;

        /// <summary>
        /// Votes for drawing during battle, holding at most one true and one false; Update clears
        /// it and Draw consults it.
        /// </summary>
        private List<bool> drawableInBattle;

        internal LayoutDrawer owner;
        /// <summary>
        /// Static, so a single mask stack is shared by every render object; each push must be
        /// matched by a pop or later draws inherit the wrong mask.
        /// </summary>
        internal static Stack<MaskSettings> maskStack = new Stack<MaskSettings>();

        public AbstractRenderObject Parent { get; set; }
        public List<AbstractRenderObject> Children { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 DefaultPosition { get; protected set; }
        public Vector2 Size { get; set; }
        public int Depth { get; set; }
        /// <summary>
        /// Position of this object inside its parent's Children when the parent is a MenuContainer,
        /// else -1; IndexOf makes this a linear search.
        /// </summary>
        public int Index => (Parent is MenuContainer) ? ((MenuContainer)Parent).Children.IndexOf(this) : -1;
        public bool DrawableSizeRect { get; private set; }

        public Color? SizeRectColor { get; set; }
        public int MenuIndex { get; set; }

        /// <summary>
        /// Edges are truncated to int; Bottom and Right also truncate the scaled size separately,
        /// so Y 10.7 with height 20.9 gives Top 10 and Bottom (int)(10.7 + 20) = 30.
        /// </summary>
        public int Top { get { return (int)GetRenderPosition().Y; } private set { } }
        public int Bottom { get { return (int)(GetRenderPosition().Y + (int)GetScaledSize().Y); } private set { } }
        public int Left { get { return (int)GetRenderPosition().X; } private set { } }
        public int Right { get { return (int)(GetRenderPosition().X + (int)GetScaledSize().X); } private set { } }

        public bool CanUse
        {
            get
            {
                return canUse;
            }
        }

        /// <summary>
        /// Walks from this object up to the root and stops at the first object the checker rejects,
        /// so an answer is true only when this object and every ancestor pass.
        /// </summary>
        private bool ForEachParents(Func<AbstractRenderObject, bool> checker)
        {
            for (var obj = this; obj != null; obj = obj.Parent) {
                if (!checker(obj)) return false;
            }
            return true;
        }

        /// <summary>
        /// False as soon as any object on the chain has canUse false, which lets anchor lookups
        /// skip whole unusable subtrees.
        /// </summary>
        public bool CanUseWithParents => ForEachParents(obj => obj.CanUse);

        /// <summary>
        /// Visibility-switch conditions are evaluated for every object on the chain, so each call
        /// may run the map engine's condition check several times.
        /// </summary>
        public bool IsVisibleBySwitchWithParents => ForEachParents(obj => obj.IsVisibleBySwitch);

        public bool IsVisibleAndUsableWithParents => CanUseWithParents && IsVisibleBySwitchWithParents;

        public bool IsDrawableWithParents() => ForEachParents(obj => obj.drawable);

        public MenuSettings.MenuItem MenuItem { get; set; }
        public bool SkipDrawMySelf { get; set; }
        public bool IsVisible { get; set; }
        /// <summary>
        /// When true, Update keeps this object's IsVisible instead of copying the parent's value.
        /// </summary>
        public bool SkipUpdateVisibleFromParent { get; set; }
        public virtual bool IsInOutAnimating { get { return false; } }

        public AbstractRenderObject Previous { get; set; }
        public AbstractRenderObject Next { get; set; }
        public AbstractRenderObject RightNext { get; set; }
        public AbstractRenderObject LeftNext { get; set; }
        public AbstractRenderObject UpNext { get; set; }
        public AbstractRenderObject DownNext { get; set; }

        /// <summary>
        /// Preview objects count as visible without evaluating conditions; otherwise CheckCondition
        /// decides.
        /// </summary>
        public bool IsVisibleBySwitch => isPreview || CheckCondition();

        /// <summary>
        /// Virtual so subclasses can add their own conditions; Draw and DrawTouchCollider return
        /// early when this is false.
        /// </summary>
        protected virtual bool IsDrawable => drawable;

        /// <summary>
        /// -1 means no touch is focused; ResetFocusedTouchId restores that value.
        /// </summary>
        protected int focusedTouchId = -1;
        /// <summary>
        /// When true, this object's render position includes the parent's renderPositionOffset;
        /// setting it false keeps the child at its unshifted place.
        /// </summary>
        public bool UseRenderPositionOffset = true;
        /// <summary>
        /// Shift applied to this object's children, not to the object itself;
        /// GetParentRenderPositionOffset reads it from the parent.
        /// </summary>
        public Vector2 renderPositionOffset = Vector2.Zero;

        /// <summary>
        /// Starts at Initial; changed only through SetRenderFlag and ClearRenderFlag.
        /// </summary>
        private RenderObjectFlags renderObjectFlags = RenderObjectFlags.Initial;

        /// <summary>
        /// Builds a detached, visible and usable node with zero position and size, unit scale and
        /// full alpha; the touch collider starts as an empty rectangle at the origin.
        /// </summary>
        public AbstractRenderObject()
        {
            this.MenuItem = null;
            this.guid = Guid.Empty;
            this.Parent = null;
            this.Children = new List<AbstractRenderObject>();
            this.drawable = true;
            this.canUse = true;
            // MenuIndex -1 means the object is not tied to a menu slot, so anchor lookups that
            // pass a menuIndex of 0 or more never match it.
            this.MenuIndex = -1;
            this.SkipDrawMySelf = false;
            this.locked = false;
            this.IsVisible = false;
            this.SkipUpdateVisibleFromParent = false;
            this.Position = new Vector2(0, 0);
            this.Size = new Vector2(0, 0);
            this.scale = new Vector2(1.0f, 1.0f);
            this.alpha = 1.0f;
            this.Depth = 0;
            this.touchRectCollider = new TouchRectCollider(this.Position, this.Size, 0);
            this.Previous = null;
            this.Next = null;
            this.RightNext = null;
            this.LeftNext = null;
            this.UpNext = null;
            this.DownNext = null;
            DrawableSizeRect = false;
            isPreview = false;
            drawableInBattle = new List<bool>();
            useVariablePosition = false;
            variableNames = new Tuple<string, string>(string.Empty, string.Empty);
            variableParserResult = null;
        }

        /// <summary>
        /// Attaches the menu item and reads its positionAnchorTag for three optional behaviours: a
        /// variable-driven position, a scene-variable expression and the player anchor.
        /// </summary>
        public AbstractRenderObject(MenuSettings.MenuItem menuItem, bool isThumbnail) : this()
        {
            this.MenuItem = menuItem;
            this.isThumbnail = isThumbnail;
            if (this.MenuItem != null)
            {
                if (!isThumbnail)
                {
                    // Thumbnails do not subscribe, so editing the menu item later only resets
                    // layout for full objects; Release also leaves the item alone for thumbnails.
                    this.MenuItem.PropertyChanged += ResetLayoutProperties;
                }
                var change = MenuItem.positionAnchorTag;
                if (!string.IsNullOrEmpty(change))
                {
                    // 参照要素変数指定タグ
                    var match = Regex.Match(change, @"Variable\[.+?\]\[.+?\]", RegexOptions.IgnoreCase);
                    // The match is case-insensitive and lazy, so only the first Variable[..][..]
                    // group is used when the tag contains several.
                    if (match.Success)
                    {
                        // Splitting on both brackets leaves empty pieces between groups; for
                        // Variable[Hero1][hp] the parts are Variable, Hero1, empty, hp, empty, and
                        // the loop from index 1 takes Hero1 as the hero name and hp as the status
                        // name.
                        var temp = match.Value.Split(new[] { '[', ']' });
                        string variableHeroName = string.Empty, variableStatusName = string.Empty;
                        if (temp.Length > 1)
                        {
                            for (int i = 1; i < temp.Length; i++)
                            {
                                var name = temp[i];
                                if (!string.IsNullOrEmpty(name))
                                {
                                    if (string.IsNullOrEmpty(variableHeroName))
                                    {
                                        variableHeroName = name;
                                        continue;
                                    }
                                    else
                                    {
                                        variableStatusName = name;
                                    }
                                }
                                // The pair is recorded only once both names are non-empty, so a
                                // tag with a single bracket group leaves useVariablePosition
                                // false.
                                if (!string.IsNullOrEmpty(variableHeroName) && !string.IsNullOrEmpty(variableStatusName))
                                {
                                    useVariablePosition = true;
                                    variableNames = new Tuple<string, string>(variableHeroName, variableStatusName);
                                }
                            }
                        }

                    }

                    // インタプリタ変数指定タグ
                    var parserResult = GameContentParser.Parse(change);
                    // The parser runs on every non-empty tag, but its result is kept only when it
                    // contains a scene variable.
                    if (parserResult.GetContent(GameContentParser.ContentType.SceneVariable) != null)
                    {
                        this.variableParserResult = parserResult;
                    }

                    // This is a whole-string comparison that ignores case, unlike the anchor
                    // lookups, which test for a case-sensitive substring.
                    if (string.Equals(change, PositionAnchorTags.Player.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        usePlayerPosition = true;
                    }

                    // 縦バー
                    if ((controller == null) && (change == "ScrollBar"))
                    {
                        // Created only when the tag is exactly ScrollBar with matching case; the
                        // preview constructors later set controller back to null.
                        controller = new ScrollBarController(this);
                    }
                }
            }
        }

        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, bool isThumbnail) : this(menuItem, isThumbnail)
        {
            this.guid = guid;
        }

        /// <summary>
        /// Registers the new object with its parent: a negative insertIndex appends and any other
        /// value inserts at that position, which must lie within the parent's child count.
        /// </summary>
        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, AbstractRenderObject parent, int insertIndex, bool isThumbnail) : this(menuItem, guid, isThumbnail)
        {
            this.Parent = parent;
            if (parent != null)
            {
                if (insertIndex < 0)
                {
                    parent.AddChild(this);
                }
                else
                {
                    parent.InsertChild(this, insertIndex);
                }
                // Depth is one more than the parent's depth at construction time; it is not
                // updated if the parent is later moved.
                this.Depth = parent.Depth + 1;
            }
        }

        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, AbstractRenderObject parent, int insertIndex, bool drawable, bool isThumbnail) : this(menuItem, guid, parent, insertIndex, isThumbnail)
        {
            // The drawable argument sets canUse, not the drawable field, so passing false makes
            // the object skip update, draw and input.
            this.canUse = drawable;
        }

        /// <summary>
        /// Records the starting position as DefaultPosition, which SetOffsetMyPosition adds offsets
        /// to.
        /// </summary>
        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, AbstractRenderObject parent, int insertIndex, bool drawable, Vector2 position, bool isThumbnail) : this(menuItem, guid, parent, insertIndex, drawable, isThumbnail)
        {
            this.Position = position;
            this.DefaultPosition = position;
            // The collider is sized with the current Size, which is still zero here; the overload
            // that takes a size rebuilds it once Size is known.
            this.touchRectCollider = new TouchRectCollider(position, Size, 0);
            this.touchRectCollider.SetPositinAndLength(this.GetRenderPosition(), this.GetScaledSize());
        }

        /// <summary>
        /// Rebuilds the collider so that its rectangle uses the real size scaled by the parent
        /// chain.
        /// </summary>
        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, AbstractRenderObject parent, int insertIndex, bool drawable, Vector2 position, Vector2 size, bool isThumbnail) : this(menuItem, guid, parent, insertIndex, drawable, position, isThumbnail)
        {
            this.Size = size;
            this.touchRectCollider = new TouchRectCollider(position, size, 0);
            this.touchRectCollider.SetPositinAndLength(this.GetRenderPosition(), this.GetScaledSize());
        }

        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, AbstractRenderObject parent, int insertIndex, bool drawable, Vector2 position, Vector2 size, Vector2 scale, bool isThumbnail) : this(menuItem, guid, parent, insertIndex, drawable, position, size, isThumbnail)
        {
            this.scale = scale;
        }

        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, AbstractRenderObject parent, int insertIndex, bool drawable, Vector2 position, Vector2 size, Vector2 scale, float alpha, bool isThumbnail) : this(menuItem, guid, parent, insertIndex, drawable, position, size, scale, isThumbnail)
        {
            this.alpha = alpha;
        }

        /// <summary>
        /// Preview objects skip visibility conditions and clip their touch rectangle differently,
        /// and they get no controller.
        /// </summary>
        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, AbstractRenderObject parent, int insertIndex, bool drawable, Vector2 position, Vector2 size, Vector2 scale, float alpha, bool isPreview, bool isThumbnail) : this(menuItem, guid, parent, insertIndex, drawable, position, size, scale, alpha, isThumbnail)
        {
            this.isPreview = isPreview;
            if (isPreview)
            {
                // コントローラを破棄
                controller = null;
            }
        }

        /// <summary>
        /// Only Drawable, Position, Size, Scale and Alpha are taken from the RenderProperty;
        /// Offset, Color and DisableColor are not used by this base constructor.
        /// </summary>
        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, AbstractRenderObject parent, int insertIndex, RenderProperty renderProperty, bool isThumbnail) : this(menuItem, guid, parent, insertIndex, renderProperty.Drawable, renderProperty.Position, renderProperty.Size, renderProperty.Scale, renderProperty.Alpha, isThumbnail) { }

        public AbstractRenderObject(MenuSettings.MenuItem menuItem, Guid guid, AbstractRenderObject parent, int insertIndex, RenderProperty renderProperty, bool isPreview, bool isThumbnail) : this(menuItem, guid, parent, insertIndex, renderProperty, isThumbnail)
        {
            this.isPreview = isPreview;
            if (isPreview)
            {
                // コントローラを破棄
                controller = null;
            }
        }

        /// <summary>
        /// Multiplies the local size by the accumulated scale; for example a size of 100x40 under
        /// scales of 2 and 0.5 on each axis stays 100x40.
        /// </summary>
        public virtual Vector2 GetScaledSize()
        {
            Vector2 workScale = GetRenderScale();
            return new Vector2(this.Size.X * workScale.X, this.Size.Y * workScale.Y);
        }

        /// <summary>
        /// Adds the local position to the parent's render position, plus the parent's
        /// renderPositionOffset; for example a root at (10,10) with offset (0,-20) and a child at
        /// (5,0) puts the child at (15,-10).
        /// </summary>
        public virtual Vector2 GetRenderPosition()
        {
            Vector2 result = new Vector2(this.Position.X, this.Position.Y);
            if (Parent != null)
            {
                result += Parent.GetRenderPosition();
            }
            result += GetParentRenderPositionOffset();
            return result;
        }

        /// <summary>
        /// Returns the parent's shift unless this object opted out through UseRenderPositionOffset;
        /// the root always returns zero.
        /// </summary>
        public virtual Vector2 GetParentRenderPositionOffset()
        {
            if (Parent != null && UseRenderPositionOffset)
            {
                return Parent.renderPositionOffset;
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// Sums the same per-level offsets that GetRenderPosition added along the chain, so
        /// subtracting the result gives the position with every offset removed.
        /// </summary>
        public Vector2 GetAllParentRenderPositionOffset()
        {
            Vector2 offset = Vector2.Zero;
            for (var parent = this; parent != null; parent = parent.Parent) {
                offset += parent.GetParentRenderPositionOffset();
            }
            return offset;
        }

        /// <summary>
        /// Takes the accumulated parent offsets off a rectangle's corner; width and height are left
        /// unchanged.
        /// </summary>
        public  System.Drawing.RectangleF RemoveParentOffsetF(System.Drawing.RectangleF rect)
        {
            var offset = GetAllParentRenderPositionOffset();
            rect.X -= offset.X;
            rect.Y -= offset.Y;
            return rect;
        }

        /// <summary>
        /// Local position only; neither parent positions nor offsets are included.
        /// </summary>
        public virtual Vector2 GetRenderPositionWithoutParent()
        {
            return new Vector2(Position.X, Position.Y);
        }

        /// <summary>
        /// Scales multiply down the tree, so a child with scale 0.5 under a parent with scale 2
        /// renders at 1.
        /// </summary>
        public virtual Vector2 GetRenderScale()
        {
            Vector2 result = new Vector2(this.scale.X, this.scale.Y);
            if (Parent != null)
            {
                result *= Parent.GetRenderScale();
            }
            return result;
        }
        public virtual Vector2 GetRenderScaleWithoutParent()
        {
            return new Vector2(this.scale.X, this.scale.Y);
        }
        protected virtual Vector2 GetScaleWithoutInOutAnimation()
        {
            return new Vector2(this.scale.X, this.scale.Y);
        }
        /// <summary>
        /// Same product as GetRenderScale, but each level reports its scale through
        /// GetScaleWithoutInOutAnimation, which subclasses can override to drop any in/out
        /// animation factor.
        /// </summary>
        public virtual Vector2 GetRenderScaleWithoutInOutAnimation()
        {
            Vector2 result = GetScaleWithoutInOutAnimation();
            if(Parent != null)
            {
                result *= Parent.GetRenderScaleWithoutInOutAnimation();
            }
            return result;
        }
        /// <summary>
        /// Converts to the collider's vector type and checks the collider rectangle as of the last
        /// refresh.
        /// </summary>
        public bool IsTouching(Vector2 position)
        {
            return (IsTouching(new SharpZalvabexMath.Vector2(position.X, position.Y)));
        }
       
        /// <summary>
        /// Any collider result other than RESULT_OUT_OF_RANGE counts as a hit.
        /// </summary>
        public bool IsTouching(SharpZalvabexMath.Vector2 position)
        {
            if (touchRectCollider.IsTouching(position) != TouchCollider.RESULT_OUT_OF_RANGE)
            {
                return true;
            }
            return false;
        }
        public bool IsTouchingCenter(Vector2 position, float centerLength)
        {
            return IsTouchingCenter(new SharpZalvabexMath.Vector2(position.X, position.Y), centerLength);
        }

        /// <summary>
        /// Hit test limited to a central area of the collider whose extent is set by centerLength.
        /// </summary>
        public bool IsTouchingCenter(SharpZalvabexMath.Vector2 position, float centerLength)
        {
            if (touchRectCollider.IsTouchingCenter(position, centerLength) != TouchCollider.RESULT_OUT_OF_RANGE)
            {
                return true;
            }
            return false;
        }
        public Tuple<bool, TouchCollider.EdgePosition>  IsTouchingEdge(Vector2 position, float edgeLength)
        {
            return IsTouchingEdge(new SharpZalvabexMath.Vector2(position.X, position.Y), edgeLength);
        }
        /// <summary>
        /// Always returns the edge reported by the collider, even on a miss, so callers should read
        /// Item2 only when Item1 is true.
        /// </summary>
        public Tuple<bool, TouchCollider.EdgePosition> IsTouchingEdge(SharpZalvabexMath.Vector2 position, float edgeLength)
        {
            Tuple<int, TouchCollider.EdgePosition> edge = touchRectCollider.IsTouchingEdge(position, edgeLength);
            if (edge.Item1 != TouchCollider.RESULT_OUT_OF_RANGE)
            {
                return new Tuple<bool, TouchCollider.EdgePosition>(true, edge.Item2);
            }
            return new Tuple<bool, TouchCollider.EdgePosition>(false, edge.Item2);
        }
        public bool IsTouchingAnything(Vector2 position)
        {
            return IsTouchingAnything(new SharpZalvabexMath.Vector2(position.X, position.Y));
        }

        /// <summary>
        /// Depth-first; returns on the first hit, checking this object before its children.
        /// </summary>
        public bool IsTouchingAnything(SharpZalvabexMath.Vector2 position)
        {
            if (IsTouching(position))
            {
                return true;
            }

            foreach (AbstractRenderObject obj in Children)
            {
                if (obj.IsTouchingAnything(position))
                {
                    return true;
                }
            }
            return false;
        }

        public List<AbstractRenderObject> GetTouchingObjects(Vector2 position)
        {
            return GetTouchingObjects(new SharpZalvabexMath.Vector2(position.X, position.Y));
        }

        /// <summary>
        /// Collects every hit in pre-order, parents before their children, sharing one list through
        /// the private overload so no intermediate lists are built.
        /// </summary>
        public List<AbstractRenderObject> GetTouchingObjects(SharpZalvabexMath.Vector2 position)
        {
            List<AbstractRenderObject> result = new List<AbstractRenderObject>();
            if (IsTouching(position))
            {
                result.Add(this);
            }

            foreach (AbstractRenderObject obj in Children)
            {
                obj.GetTouchingObjects(position, result);
            }

            return result;
        }

        private void GetTouchingObjects(SharpZalvabexMath.Vector2 position, List<AbstractRenderObject> result)
        {
            if (IsTouching(position))
            {
                result.Add(this);
            }

            foreach (AbstractRenderObject obj in Children)
            {
                obj.GetTouchingObjects(position, result);
            }
        }

        public bool CollideRectangle(Rectangle rectangle)
        {
            return CollideRectangle(new SharpZalvabexMath.Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
        }

        /// <summary>
        /// Overlap test against the collider rectangle; the Xna overload converts its argument and
        /// forwards here.
        /// </summary>
        public bool CollideRectangle(SharpZalvabexMath.Rectangle rectangle)
        {
            if (touchRectCollider.CollideRectangele(rectangle) != TouchCollider.RESULT_OUT_OF_RANGE)
            {
                return true;
            }
            return false;

        }

        public bool CoverRectangle(Rectangle rectangle)
        {
            return CoverRectangle(new SharpZalvabexMath.Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
        }

        /// <summary>
        /// Cover test against the collider rectangle; the collider decides what counts as covering.
        /// </summary>
        public bool CoverRectangle(SharpZalvabexMath.Rectangle rectangle)
        {
            if (touchRectCollider.CoverRectangle(rectangle) != TouchCollider.RESULT_OUT_OF_RANGE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the object directly in local coordinates; subclasses can override how preview
        /// placement works.
        /// </summary>
        public virtual void SetPositionForPreview(Vector2 position)
        {
            Position = position;
        }

        public virtual Vector2 GetPositionForPreview()
        {
            return Position;
        }
        /// <summary>
        /// Shifts the local position by the gap between the requested and current screen positions,
        /// so the render position becomes globalPosition; for example render (15,10) to (20,10)
        /// moves the local position 5 to the right.
        /// </summary>
        public virtual Vector2 SetRenderPosition(Vector2 globalPosition)
        {
            Vector2 globalCurrentPosition = GetRenderPosition();
            Vector2 differenceVector = globalPosition - globalCurrentPosition;
            Position += differenceVector;
            return Position;
        }
        /// <summary>
        /// Places the object relative to DefaultPosition, so repeated calls do not accumulate
        /// offsets.
        /// </summary>
        public void SetOffsetMyPosition(Vector2 position)
        {
            Position = DefaultPosition + position;
        }
        public virtual Vector2 GetOriginPosition()
        {
            return GetRenderPosition();
        }
        public virtual void ReCalculatePostion()
        {
        }

        /// <summary>
        /// Called by Update after the touch collider and controller are refreshed, and before
        /// IsVisible is copied from the parent and the children are updated.
        /// </summary>
        protected abstract void UpdateCallback();

        /// <summary>
        /// サイズを指定します
        /// </summary>
        /// <param name="size"></param>
        public virtual void SetSize(Vector2 size) { Size = size; }
        /// <summary>
        /// 角度を指定します
        /// </summary>
        /// <param name="angle"></param>
        public virtual void SetAngle(float angle) { }

        public virtual void SetFlip(int flip) { }

        /// <summary>
        /// Depth-first search of the subtree; the object itself is not counted as its own
        /// descendant.
        /// </summary>
        public bool IsDescendants(AbstractRenderObject obj)
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child == obj)
                {
                    return true;
                }
                if (child.IsDescendants(obj))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks each object above this one; passing this object returns false unless the tree
        /// contains a cycle.
        /// </summary>
        public bool IsAncestor(AbstractRenderObject obj)
        {
            for (AbstractRenderObject parent = this; parent.Parent != null; parent = parent.Parent)
            {
                if (parent.Parent == obj)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual LayoutObjectType GetRenderObjectType()
        {
            return LayoutObjectType.None;
        }

        /// <summary>
        /// True only for the three container kinds; the base GetRenderObjectType returns None, so
        /// plain objects are not containers.
        /// </summary>
        public bool IsContainer()
        {
            var type = GetRenderObjectType();
            return ((type == LayoutObjectType.RenderContainer) ||
                    (type == LayoutObjectType.MenuContainer) ||
                    (type == LayoutObjectType.MenuSubContainer));
        }

        /// <summary>
        /// Base objects hold no content themselves and report true only if some descendant does; a
        /// leaf returns false.
        /// </summary>
        public virtual bool ContainsRenderContent()
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child.ContainsRenderContent())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void CreateBattleContent()
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.CreateBattleContent();
            }
        }

        public virtual bool NeedDrawingOrigin()
        {
            return false;
        }

        public virtual void ChangeAnimationState(SpriteRenderObject.AnimationState animationState)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ChangeAnimationState(animationState);
            }
        }

        /// <summary>
        /// Virtual hook for re-parenting; it does not touch Children lists on either side.
        /// </summary>
        public virtual void SetParent(AbstractRenderObject parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// Only adds to the list and rejects duplicates; the caller must set the child's Parent and
        /// Depth, as the constructor does.
        /// </summary>
        public bool AddChild(AbstractRenderObject child)
        {
            if (Children.Contains(child))
            {
                return false;
            }
            Children.Add(child);
            return true;
        }

        /// <summary>
        /// Like AddChild, but inserts at a position; List.Insert throws if insertIndex is past the
        /// end.
        /// </summary>
        public bool InsertChild(AbstractRenderObject child, int insertIndex)
        {
            if (Children.Contains(child))
            {
                return false;
            }
            Children.Insert(insertIndex, child);
            return true;
        }

        /// <summary>
        /// Depth-first search for the object built from this menu item; the first match is detached
        /// from its parent and returned, and null means none was found.
        /// </summary>
        public virtual AbstractRenderObject Remove(MenuSettings.MenuItem menuItem)
        {
            if (IsSameMenuItem(menuItem))
            {
                RemoveFromParent();
                return this;
            }
            foreach (AbstractRenderObject child in Children)
            {
                var removedRenderObject = child.Remove(menuItem);
                if (removedRenderObject != null)
                {
                    return removedRenderObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the child's Parent and Depth after taking it out of the list; returns false
        /// without changes when the child is not listed.
        /// </summary>
        public bool RemoveChild(AbstractRenderObject child)
        {
            if (!Children.Contains(child))
            {
                return false;
            }
            Children.Remove(child);
            child.SetParent(null);
            child.Depth = 0;
            return true;
        }

        /// <summary>
        /// Each child takes itself out of Children during this loop, so the loop runs over a copy
        /// of the list. The Clear after the loop empties whatever is left.
        /// </summary>
        public void ClearChildren()
        {
            foreach (AbstractRenderObject child in Children.ToList())
            {
                child.RemoveFromParent();
            }
            Children.Clear();
        }

        /// <summary>
        /// Returns the former parent so callers can re-attach or inspect it; returns null when
        /// already detached or the parent did not list this object.
        /// </summary>
        public AbstractRenderObject RemoveFromParent()
        {
            if (Parent == null)
            {
                return null;
            }
            var parent = Parent;
            if (! Parent.RemoveChild(this))
            {
                return null;
            }
            SetParent(null);
            this.Depth = 0;
            return parent;
        }

        /// <summary>
        /// Captures the current basic values with a zero offset and white tint, in a form that the
        /// RenderProperty constructors accept.
        /// </summary>
        public virtual RenderProperty CreateRenderProperty()
        {
            return new RenderProperty(drawable, Position, Vector2.Zero, Size, scale, Color.White, alpha);
        }

        /// <summary>
        /// Uses the screen rectangle and, outside preview, trims it to the parent's clip area when
        /// this object clips itself, so clipped-off parts do not register touches.
        /// </summary>
        protected virtual void UpdateTouchRectCollider()
        {
            var renderRect = GetRendererRectangle();
            if (!isPreview && IsClippingSelf() && Parent != null) {
                // Rectangle.Intersect yields an empty rectangle when the two do not overlap, which
                // leaves a collider with no area.
                renderRect = Rectangle.Intersect(renderRect, Parent.GetClipAreaRectangle());
            }
            touchRectCollider.SetPositinAndLength(new Vector2(renderRect.X, renderRect.Y), new Vector2(renderRect.Width, renderRect.Height));
        }

        /// <summary>
        /// Per-tick refresh of the whole subtree; an unusable object returns before anything runs,
        /// so its descendants are not updated either.
        /// </summary>
        public void Update()
        {
            if (!canUse)
            {
                return;
            }

            // Battle votes are cleared here, so only AddDrawableInBattle calls made after this
            // Update count for the next Draw.
            drawableInBattle.Clear();

            UpdateTouchRectCollider();

            if (controller != null)
            {
                controller.Update();
            }

            UpdateCallback();

            // Visibility is copied after UpdateCallback, so the callback sees the previous value,
            // and before recursion, so children copy the value set this tick.
            if (Parent != null && !SkipUpdateVisibleFromParent)
            {
                this.IsVisible = Parent.IsVisible;
            }
 
            foreach (AbstractRenderObject child in Children)
            {
                child.Update();
            }
        }

        /// <summary>
        /// Refreshes colliders for the subtree without running controllers or callbacks; the size
        /// argument is only passed down for overrides to use.
        /// </summary>
        public virtual void UpdateTouchCollider(Vector2 addtionalContainerSize)
        {
            if (!canUse)
            {
                return;                
            }
            UpdateTouchRectCollider();
            foreach (AbstractRenderObject child in Children)
            {
                child.UpdateTouchCollider(addtionalContainerSize);
            }
        }

        /// <summary>
        /// Each gate returns before anything is drawn, including children, so a failed gate hides
        /// the whole subtree.
        /// </summary>
        public void Draw()
        {
            if (!IsDrawable)
            {
                return;
            }

            if (!canUse)
            {
                return;
            }

            // Skips drawing only when a false vote exists and no true vote does: no votes draws,
            // and any true vote wins over a false one.
            if (!drawableInBattle.Contains(true) && drawableInBattle.Contains(false))
            {
                return;
            }

            // Requires Drawable on this object and on every ancestor; see
            // GetRenderFlagHierarchyAnd.
            if (!CheckRenderFlagHierarchy(RenderObjectFlags.Drawable))
            {
                return;
            }

            DrawAll();
        }

        /// <summary>
        /// Draws this object; returning true tells DrawAll to skip the children.
        /// </summary>
        protected abstract bool DrawCallback();

        protected virtual void AfterDrawCallback()
        {

        }

        /// <summary>
        /// Draws this object and then its children, and optionally the size outline;
        /// AfterDrawCallback sits in the outer finally so it runs even when a draw throws.
        /// </summary>
        protected virtual void DrawAll()
        {
            try
            {
                var skipChildren = false;
                if (!SkipDrawMySelf)
                {
                    skipChildren = DrawCallback();
                }

                if (!skipChildren && Children.Count > 0)
                {
                    // Tracks whether a clip was really pushed, because PushClip declines empty
                    // rectangles, and popping an unpushed clip would unbalance the sprite batch
                    // stack.
                    var isPushCliped = false;
                    try
                    {
                        if (IsClipChildren())
                        {
                            isPushCliped = PushClip(GetChildClipRectangle(), IsClippingWithParent());
                        }

                        foreach (AbstractRenderObject child in Children)
                        {
                            child.Draw();
                        }
                    } finally
                    {
                        if (isPushCliped)
                        {
                            PopClip();
                        }
                    }
                }

                // Debug outline of the object's bounds; with a mask texture configured it first
                // shades the current mask rectangle when the top mask entry has a texture.
                if (DrawableSizeRect)
                {
                    if (MenuItem.maskTexture != Guid.Empty)
                    {
                        if (maskStack.Peek()?.tex != null)
                        {
                            var maskRect = maskStack.Peek().rect;
                            Graphics.DrawFillRect(maskRect.X, maskRect.Y, maskRect.Width, maskRect.Height, 32, 0, 0, 32);
                        }
                    }
                    // The mask is dropped so the outline is not masked out, and ApplyCurrentMask
                    // afterwards restores whatever is on top of the shared stack.
                    Graphics.getSpriteBatch().resetMask();
                    var rectColor = Color.Red;
                    if (SizeRectColor.HasValue)
                    {
                        rectColor = SizeRectColor.Value;
                    }
                    DrawLineRect(rectColor);
                    ApplyCurrentMask();
                }

            }finally
            {
                AfterDrawCallback();
            }
        }

        /// <summary>
        /// Outlines the scaled render rectangle with a line width of 2.
        /// </summary>
        public virtual void DrawLineRect(Color color)
        {
            var pos = GetRenderPosition();
            var scaledSize = GetScaledSize();
            Color renderColor = color;
            var colAlpha = renderColor.A / 255f;
            // Premultiplies by alpha: for (255,0,0,128) the factor is 128/255, giving R 128 with A
            // kept at 128.
            renderColor = new Color((byte)(renderColor.R * colAlpha), (byte)(renderColor.G * colAlpha), (byte)(renderColor.B * colAlpha), (int)renderColor.A);

            Graphics.DrawLineRect((int)pos.X, (int)pos.Y, (int)scaledSize.X, (int)scaledSize.Y, renderColor.R, renderColor.G, renderColor.B, renderColor.A, 2);
        }

        protected void DebugDrawTouchCollider()
        {
        }

        /// <summary>
        /// Debug view of collider rectangles for the subtree, colored by depth: depth 1 blue, depth
        /// 2 green, anything else red.
        /// </summary>
        public void DrawTouchCollider()
        {
            if (!IsDrawable)
            {
                return;
            }
            // 物によって色を変更
            {
                Color col = Color.Red;
                if (Depth == 1)
                {
                    col = Color.Blue;
                }
                if (Depth == 2)
                {
                    col = Color.Green;
                }
                touchRectCollider.Draw(col);
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.DrawTouchCollider();
            }
        }

        /// <summary>
        /// Releases the menu item except for thumbnails, then releases the subtree and empties
        /// Children; the children's Parent references are not cleared.
        /// </summary>
        public virtual void Release()
        {
            if (!isThumbnail)
            {
                MenuItem?.Release();
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.Release();
            }
            Children.Clear();
        }

        /// <summary>
        /// Show, Hide and their variants only forward to children here and stop at any object with
        /// canUse false; subclasses do the real work.
        /// </summary>
        public virtual void Show()
        {
            if (!canUse)
            {
                return;
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.Show();
            }
        }
        public virtual void ShowWithNotAnimation()
        {
            if (!canUse)
            {
                return;
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.ShowWithNotAnimation();
            }
        }

        public virtual void ShowContainer()
        {
            if (!canUse)
            {
                return;
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.ShowContainer();
            }
        }

        public virtual void Hide()
        {
            if (!canUse)
            {
                return;
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.Hide();
            }
        }

        public virtual void HideWithNotAnimation()
        {
            if (!canUse)
            {
                return;
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.HideWithNotAnimation();
            }
        }

        /// <summary>
        /// Alias for HideWithNotAnimation, which subclasses may override.
        /// </summary>
        public void HideNotUsingAnimation()
        {
            HideWithNotAnimation();
        }

        public virtual void HideContainer()
        {
            if (!canUse)
            {
                return;
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.HideContainer();
            }
        }

        /// <summary>
        /// Marks the whole usable subtree as locked; IsLockedWithChildern reports true if any
        /// object in the subtree is still locked.
        /// </summary>
        public virtual void Lock()
        {
            if (!canUse)
            {
                return;
            }

            locked = true;
            foreach (AbstractRenderObject child in Children)
            {
                child.Lock();
            }
        }

        /// <summary>
        /// This overload only forwards to children and never sets locked in the base class.
        /// </summary>
        public virtual void Lock(AbstractRenderObject menuContiner)
        {
            if (!canUse)
            {
                return;
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.Lock(menuContiner);
            }
        }

        /// <summary>
        /// Does not consult canUse, so a locked object under an unusable parent still counts.
        /// </summary>
        public bool IsLockedWithChildern()
        {
            if (locked)
            {
                return true;
            }
            foreach (AbstractRenderObject child in Children)
            {
                if (child.IsLockedWithChildern())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops at objects with canUse false, so a subtree that was locked while usable stays
        /// locked if it becomes unusable before this call.
        /// </summary>
        public virtual void UnLock()
        {
            if (!canUse)
            {
                return;
            }

            locked = false;
            foreach (AbstractRenderObject child in Children)
            {
                child.UnLock();
            }
        }

        public void EnableDrawable(bool enable)
        {
            drawable = enable;
        }

        public bool GetDrawable()
        {
            return drawable;
        }

        /// <summary>
        /// Virtual so subclasses can react; the base only stores the flag that gates update, draw
        /// and input.
        /// </summary>
        public virtual void EnableCanUse(bool enable)
        {
            canUse = enable;
        }

        /// <summary>
        /// Deduplicates, so the list holds at most one true and one false per Update cycle.
        /// </summary>
        public void AddDrawableInBattle(bool enable)
        {
            if (drawableInBattle.Contains(enable))
            {
                return;
            }
            drawableInBattle.Add(enable);
        }

        /// <summary>
        /// Delegates up to the root, which returns the given rectangle or the oversized full-screen
        /// rectangle when none is given.
        /// </summary>
        public virtual Rectangle GetClipRectangle(Rectangle? currentClipRectangle)
        {
            if (Parent != null)
            {
                return Parent.GetClipRectangle(currentClipRectangle);
            }

            return currentClipRectangle ?? GetFullScreenRectangle();
        }

        /// <summary>
        /// Base objects have no own clip rectangle: val is empty and the return value false says to
        /// ignore it.
        /// </summary>
        public virtual bool GetClipRectangleSolo(out Rectangle val)
        {
            val = new Rectangle();
            return false;
        }

        public virtual bool IsClipRecursive()
        {
            return false;
        }

        public static System.Drawing.RectangleF GetRectangleF(Rectangle rect)
        {
            return new System.Drawing.RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Floors each component separately, so (-0.5, 2.7, 10.9, 3.2) becomes (-1, 2, 10, 3);
        /// width and height are floored independently of position.
        /// </summary>
        public static Rectangle GetRectangle(System.Drawing.RectangleF rect)
        {
            int x = (int)Math.Floor(rect.X);
            int y = (int)Math.Floor(rect.Y);
            int w = (int)Math.Floor(rect.Width);
            int h = (int)Math.Floor(rect.Height);
            return new Rectangle(x, y, w, h);
        }

        public virtual System.Drawing.RectangleF GetRendererRectangleF()
        {
            var renderPos = GetRenderPosition();
            var scaledSize = GetScaledSize();
            return new System.Drawing.RectangleF(renderPos.X, renderPos.Y, scaledSize.X, scaledSize.Y);
        }

        /// <summary>
        /// Integer version of GetRendererRectangleF, floored by GetRectangle.
        /// </summary>
        public virtual Rectangle GetRendererRectangle()
        {
            return GetRectangle(GetRendererRectangleF());
        }

        /// <summary>
        /// With useOffset false, every rectangle in the tree has its own chain of offsets taken
        /// off before the union, so each offset is removed exactly once.
        /// </summary>
        public virtual System.Drawing.RectangleF GetRendererRectangleWithChildrenF(bool useOffset = true)
        {
            var myRect = GetRendererRectangleF();
            if (!useOffset)
            {
                myRect = RemoveParentOffsetF(myRect);
            }

            foreach (AbstractRenderObject child in Children)
            {
                // RectangleF.Union returns the smallest rectangle enclosing both, so gaps between
                // children are included in the result.
                var childRect = child.GetRendererRectangleWithChildrenF(useOffset);
                myRect = System.Drawing.RectangleF.Union(myRect, childRect);
            }

            return myRect;
        }

        public virtual Rectangle GetRendererRectangleWithChildren(bool useOffset = true)
        {
            return GetRectangle(GetRendererRectangleWithChildrenF(useOffset));
        }

        /// <summary>
        /// Clipping objects clip children to their own render rectangle; others give the
        /// full-screen rectangle, which in effect does not clip.
        /// </summary>
        public virtual Rectangle GetChildClipRectangle()
        {
            if (IsClipChildren())
            {
                return GetRendererRectangle();
            }

            return GetFullScreenRectangle();
        }

        /// <summary>
        /// Intersects this object's child clip with each ancestor's for as long as
        /// IsClippingWithParent holds, giving the area children can really show in.
        /// </summary>
        public virtual Rectangle GetClipAreaRectangle()
        {
            var rect = GetChildClipRectangle();
            if (IsClippingWithParent() && Parent != null) {
                rect = Rectangle.Intersect(rect, Parent.GetClipAreaRectangle());
            }

            return rect;
        }

        /// <summary>
        /// Base objects do not clip; subclasses override these three hooks to turn clipping on.
        /// </summary>
        public virtual bool IsClipChildren() { return false; }
        public virtual bool IsClippingWithParent() { return false; }
        public virtual bool IsClippingSelf() { return false; }

        /// <summary>
        /// Three screens wide and high, centred on the screen: for 1280x720 it is (-1280, -720,
        /// 3840, 2160), a margin of one full screen on every side.
        /// </summary>
        public static Rectangle GetFullScreenRectangle()
        {
            return new Rectangle(-Graphics.ScreenWidth, -Graphics.ScreenHeight, Graphics.ScreenWidth * 3, Graphics.ScreenHeight * 3);
        }

        public static void PushClip(int x, int y, int w, int h, bool isRecursive = false)
        {
            Graphics.getSpriteBatch().pushClip(SharpZalvabexMath.Matrix4.identity(), x, y, w, h, isRecursive);
        }

        /// <summary>
        /// An empty rectangle is not pushed unless isForced is set; the return value tells the
        /// caller whether a matching PopClip is owed.
        /// </summary>
        public static bool PushClip(Rectangle clipRect, bool isRecursive = false, bool isForced = false)
        {
            if (clipRect.IsEmpty && !isForced) { return false; }
            PushClip(clipRect.X, clipRect.Y, clipRect.Width, clipRect.Height, isRecursive);
            return true;
        }

        /// <summary>
        /// Forced push, so even with zero screen dimensions a clip is pushed and a pop is owed.
        /// </summary>
        public static void PushFullScreenClip() {
            PushClip(GetFullScreenRectangle(), false, true);
        }

        public static void PopClip()
        {
            Graphics.getSpriteBatch().popClip();
        }

        /// <summary>
        /// Shifts the rectangle by the current sprite offset before storing it, so the stored and
        /// applied rectangle are in the same space the sprite batch draws in.
        /// </summary>
        protected void PushMask(Rectangle clipRect, Guid mask)
        {
            var maskTexture = Catalog.sInstance.getItemFromGuid(mask) as Texture;
            var offset = Graphics.GetSpriteOffset();
            clipRect.X += (int)offset.X;
            clipRect.Y += (int)offset.Y;
            maskStack.Push(new MaskSettings(maskTexture, clipRect));
            ApplyMask(clipRect, maskTexture);
        }

        /// <summary>
        /// Handler-based mask: ApplyCurrentMask calls the handler with the parent's origin each
        /// time this entry becomes the top, so the mask follows the parent if it moves.
        /// </summary>
        protected void PushMaskUseSprite(Action<Vector2> applyMask)
        {
            maskStack.Push(new MaskSettings(applyMask, Parent));
            ApplyCurrentMask();
        }

        /// <summary>
        /// Popping an empty stack only reapplies, which resets the mask, so an extra pop does not
        /// throw.
        /// </summary>
        protected void PopMask()
        {
            if (maskStack.Count == 0)
            {
                ApplyCurrentMask();
                return;
            }
            maskStack.Pop();
            ApplyCurrentMask();
            return;
        }

        /// <summary>
        /// Reapplies whichever mask is on top of the shared stack, or clears the mask when the
        /// stack is empty; call it after anything that resets the sprite batch mask.
        /// </summary>
        public static void ApplyCurrentMask()
        {
            if (maskStack.Count == 0)
            {
                ApplyMask(Rectangle.Empty, null);
                return;
            }
            MaskSettings maskSettings = maskStack.Peek();
            if (maskSettings.handler != null)
            {
                // Without a parent the handler receives the zero vector as its origin.
                var offset = maskSettings.parent?.GetOriginPosition() ?? Vector2.Zero;
                maskSettings.handler(offset);
                return;
            }
            else
            {
                ApplyMask(maskStack.Peek().rect, maskSettings.tex);
            }
        }

        /// <summary>
        /// With a texture, sets a sprite batch mask at the rectangle's corner and size; with no
        /// texture, the mask is reset.
        /// </summary>
        private static void ApplyMask(Rectangle clipRect, Texture tex)
        {
            if (tex != null)
            {
                // Loads each mask texture once and records it in the shared cache dictionary, so
                // later masks with the same texture skip the load.
                if (!BattleContentGetterBase.CachedImageDic.ContainsKey(tex))
                {
                    Graphics.LoadImage(tex);
                    BattleContentGetterBase.CachedImageDic[tex] = true;
                }
                Graphics.getSpriteBatch().setMask(SharpBrimeTix.SpriteBatch.makeMatrix(clipRect.X, clipRect.Y, 0, 0, 0, 1, 1, 0, 0), tex.getTexture(), 0, 0, clipRect.Width, clipRect.Height, 0, 0, 1, 1, 1, 1, 1, 1);
                return;
            }
            Graphics.getSpriteBatch().resetMask();
        }

        protected virtual Rectangle CreateIntersectRectangle(Rectangle rectangleA, Rectangle rectangleB)
        {
            return Rectangle.Intersect(rectangleA, rectangleB);
        }

        public virtual Vector2 GetWindowPadding()
        {
            return Vector2.Zero;
        }

        public virtual Vector2 GetWindowRenderSize(Vector2 size) { return Vector2.Zero; }

        /// <summary>
        /// Alphas multiply down the tree, so 0.5 under a parent at 0.5 renders at 0.25.
        /// </summary>
        public virtual float GetRenderAlpha()
        {
            var parentAlpha = alpha;
            if (Parent != null)
            {
                parentAlpha *= Parent.GetRenderAlpha();
            }
            return parentAlpha;
        }

        public virtual void SetRenderAlpha(float alpha)
        {
            this.alpha = alpha;
        }

        /// <summary>
        /// Returns the first non-zero margin found depth-first in child order; zero means no
        /// descendant asked for one.
        /// </summary>
        public virtual Vector2 GetAutoSizeMargin()
        {
            foreach (AbstractRenderObject child in Children)
            {
                var margin = child.GetAutoSizeMargin();
                if (margin != Vector2.Zero)
                {
                    return margin;
                }
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// Depth-first search, checking this object before its children, for the object built from
        /// the given menu item; null when none matches.
        /// </summary>
        public AbstractRenderObject GetSameMenuItemObjectWithChildern(MenuSettings.MenuItem menuItem)
        {
            if (IsSameMenuItem(menuItem))
            {
                return this;
            }

            foreach (AbstractRenderObject child in Children)
            {
                var resultChild = child.GetSameMenuItemObjectWithChildern(menuItem);
                if (resultChild != null)
                {
                    return resultChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a direction to the linked neighbor; NONE, AMOUNT and unknown values give null, as
        /// does an unset link.
        /// </summary>
        public AbstractRenderObject GetNextRenderObject(NextInputTypes nextInputTypes)
        {
            switch (nextInputTypes)
            {
                case NextInputTypes.NONE: return null;
                case NextInputTypes.UP: return UpNext;
                case NextInputTypes.DOWN: return DownNext;
                case NextInputTypes.RIGHT: return RightNext;
                case NextInputTypes.LEFT: return LeftNext;
                case NextInputTypes.AMOUNT: return null;
                default: return null;
            }
        }

        public virtual MenuSettings.MenuItem GetMenuItem()
        {
            return null;
        }

        /// <summary>
        /// First menu item found depth-first, starting with this object; the base GetMenuItem
        /// returns null, so only overriding subclasses supply one.
        /// </summary>
        public virtual MenuSettings.MenuItem GetMenuItemWithChildren()
        {
            var item = GetMenuItem();
            if (item != null)
            {
                return item;
            }

            foreach (AbstractRenderObject child in Children)
            {
                var itemFromChild = child.GetMenuItemWithChildren();
                if (itemFromChild != null)
                {
                    return itemFromChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Zero is the no-action sentinel; the first non-zero action from a child, in child order,
        /// is returned.
        /// </summary>
        public virtual MenuSettings.MenuItem.ActionType GetActionWithChildren(AbstractRenderObject menuContiner)
        {
            foreach (AbstractRenderObject child in Children)
            {
                MenuSettings.MenuItem.ActionType action = child.GetActionWithChildren(menuContiner);
                if (action != 0)
                {
                    return action;

                }
            }
            return 0;
        }

        /// <summary>
        /// Same first-non-zero search as the container overload, keyed by an index instead.
        /// </summary>
        public virtual MenuSettings.MenuItem.ActionType GetActionWithChildern(int index)
        {
            foreach (AbstractRenderObject child in Children)
            {
                MenuSettings.MenuItem.ActionType action = child.GetActionWithChildern(index);
                if (action != 0)
                {
                    return action;

                }
            }
            return 0;
        }


        /// <summary>
        /// Returns the first child pair whose action is non-zero, or (0, null) when no descendant
        /// is handling input.
        /// </summary>
        public virtual Tuple<MenuSettings.MenuItem.ActionType, AbstractRenderObject> GetInputtingActionAndObjectWithChildern()
        {
            foreach (AbstractRenderObject child in Children)
            {
                Tuple<MenuSettings.MenuItem.ActionType, AbstractRenderObject> pair = child.GetInputtingActionAndObjectWithChildern();
                if (pair.Item1 != 0)
                {
                    return pair;
                }
            }
            return new Tuple<MenuSettings.MenuItem.ActionType, AbstractRenderObject>(0, null);
        }


        /// <summary>
        /// An unusable object reports false for its whole subtree, even when a descendant has
        /// IsVisible set.
        /// </summary>
        public bool IsVisibleWithChildern()
        {
            if (!canUse)
            {
                return false;
            }

            if (IsVisible)
            {
                return true;
            }

            foreach (AbstractRenderObject child in Children)
            {
                if (child.IsVisibleWithChildern())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same shape as IsVisibleWithChildern: unusable objects report false, otherwise any
        /// animating object in the subtree gives true.
        /// </summary>
        public bool IsInOutAnimatingWithChildern()
        {
            if (!canUse)
            {
                return false;
            }

            if (IsInOutAnimating)
            {
                return true;
            }

            foreach (AbstractRenderObject child in Children)
            {
                if (child.IsInOutAnimatingWithChildern())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recursive any-descendant query; subclasses that carry the option return true.
        /// </summary>
        public virtual bool HasHideContainerOption()
        {
            // バトルの敵名前表示のヘルプ用
            foreach (AbstractRenderObject child in Children)
            {
                if (child.HasHideContainerOption())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool HasCloseContainerOption()
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child.HasCloseContainerOption())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool HasEventObject(Events layoutEvent)
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child.HasEventObject(layoutEvent))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// In the base class a MenuContainer asked about Status answers false whatever its children
        /// hold; for other texts, or other objects, any matching descendant gives true.
        /// </summary>
        public virtual bool HasSpecialText(SpecialTextRenderer.SpecialTexts specialText)
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child.HasSpecialText(specialText))
                {
                    // メニューの隠ステータスは大丈夫とする(条件を追加)
                    if (specialText == SpecialTextRenderer.SpecialTexts.Status && this is MenuContainer)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        public virtual bool ContainLayoutType(MenuSettings.MenuItem.LayoutType layoutType)
        {
            foreach (AbstractRenderObject child in Children)
            {
                bool result = child.ContainLayoutType(layoutType);
                if (result)
                {
                    return result;
                }
            }
            return false;
        }

        public virtual void ConfigureContentProperty(int maximumContent)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ConfigureContentProperty(maximumContent);
            }
        }

        public virtual void ConfigureContentProperty(int maximumContent, AbstractRenderObject menuContiner)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ConfigureContentProperty(maximumContent, menuContiner);
            }
        }

        public virtual void ConfigureContentProperty(int maximumContent, bool updateRenderPanelIndex)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ConfigureContentProperty(maximumContent, updateRenderPanelIndex);
            }
        }

        /// <summary>
        /// Passes the same GameContent to every child in order, so objects later in the tree see
        /// changes made to it by earlier ones.
        /// </summary>
        public virtual void UpdateGameContent(GameContent gameContent, bool skipBattleReplace = false)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].UpdateGameContent(gameContent, skipBattleReplace);
            }
        }

        /// <summary>
        /// Clears the override tint and the disabled state for the whole subtree.
        /// </summary>
        public virtual void ResetSubMenuContainerRenderStatus()
        {
            overrideRenderColor = null;
            disable = false;

            foreach (AbstractRenderObject child in Children)
            {
                child.ResetSubMenuContainerRenderStatus();
            }
        }

        /// <summary>
        /// Applies to the whole subtree: without override only the tint is cleared and disable is
        /// kept; with override a disabled status sets disable and no tint, otherwise it enables and
        /// tints with renderStatus.color.
        /// </summary>
        public virtual void ChangeSubMenuContainerRenderStatus(RenderStatus renderStatus, bool overrride)
        {
            overrideRenderColor = null;

            if (overrride)
            {
                if (renderStatus.disable)
                {
                    disable = true;
                }
                else
                {
                    disable = false;
                    overrideRenderColor = renderStatus.color;
                }
            }

            foreach (AbstractRenderObject child in Children)
            {
                child.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
            }
        }


        public virtual void ChangeBattleResultVisible(GameContent gameContent)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ChangeBattleResultVisible(gameContent);
            }
        }

        /// <summary>
        /// Base objects cannot be copied and return null; subclasses that support copying override
        /// this.
        /// </summary>
        public virtual AbstractRenderObject Copy(AbstractRenderObject parent)
        {
            return null;
        }

        /// <summary>
        /// Unusable objects answer false for their subtree; otherwise any descendant that was
        /// decided by touch gives true.
        /// </summary>
        public virtual bool HaveDecidedByTouch()
        {
            if (!canUse)
            {
                return false;
            }

            foreach (AbstractRenderObject child in Children)
            {
                if (child.HaveDecidedByTouch())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first child result whose flag is true; (false, -1) means nothing was updated
        /// or the object is unusable.
        /// </summary>
        public virtual Tuple<bool, int> ForceUpdateSubContainerTouch()
        {
            if (!canUse)
            {
                return new Tuple<bool, int>(false, -1);
            }

            foreach (AbstractRenderObject child in Children)
            {
                Tuple<bool, int> result = child.ForceUpdateSubContainerTouch();
                if (result.Item1)
                {
                    return result;
                }
            }
            return new Tuple<bool, int>(false, -1);
        }

        public virtual void SkipContentRendering(bool skip)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.SkipContentRendering(skip);
            }
        }

        /// <summary>
        /// Not-found sentinel is (0, false) here but (-1, false) in the container overload and in
        /// GetHoveringIndexWithChildern, so callers must check Item2, not the index.
        /// </summary>
        public virtual Tuple<int, bool> GetSelectIndexWithChildern()
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetSelectIndexWithChildern();
                if (result.Item2)
                {
                    return result;
                }
            }
            return new Tuple<int, bool>(0, false);
        }

        public virtual Tuple<int, bool> GetHoveringIndexWithChildern()
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetHoveringIndexWithChildern();
                if (result.Item2)
                {
                    return result;
                }
            }
            return new Tuple<int, bool>(-1, false);
        }

        /// <summary>
        /// First child result with Item2 true wins; the container argument is passed down for
        /// overriding subclasses to match against.
        /// </summary>
        public virtual Tuple<int, bool> GetSelectIndexWithChildern(AbstractRenderObject menuContiner)
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetSelectIndexWithChildern(menuContiner);
                if (result.Item2)
                {
                    return result;
                }
            }
            return new Tuple<int, bool>(-1, false);
        }

        public virtual void SetSelectIndexWithChildern(int index)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.SetSelectIndexWithChildern(index);
            }
        }

        /// <summary>
        /// Page numbers follow the same first-found pattern, with (0, false) when no descendant has
        /// a page.
        /// </summary>
        public virtual Tuple<int, bool> GetMenuPageWithChildern()
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetMenuPageWithChildern();
                if (result.Item2)
                {
                    return result;
                }
            }
            return new Tuple<int, bool>(0, false);
        }

        public virtual bool IsSelectedFirstPage()
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child.IsSelectedFirstPage())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool IsSelectedLastPage()
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child.IsSelectedLastPage())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool PressNextPage()
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child.PressNextPage())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool PressPreviousPage()
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child.PressPreviousPage())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool MovedPage()
        {
            foreach (AbstractRenderObject child in Children)
            {
                if (child.MovedPage())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first positive maximum; zero means no descendant reported one, and a real
        /// maximum of zero cannot be told apart.
        /// </summary>
        public virtual int GetMaximumSelectIndexWithChildern(AbstractRenderObject menuContiner)
        {
            foreach (AbstractRenderObject child in Children)
            {
                int index = child.GetMaximumSelectIndexWithChildern(menuContiner);
                if (index > 0)
                {
                    return index;
                }
            }
            return 0;
        }

        public virtual void EnableSubContainerWithChildern(bool enable, int subContainerIndex)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.EnableSubContainerWithChildern(enable, subContainerIndex);
            }
        }

        public virtual void EnableSubContainerPageIndexWithChildern(bool enable, int subContainerPageIndex)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.EnableSubContainerPageIndexWithChildern(enable, subContainerPageIndex);
            }
        }

        public virtual void EnableLoopPage(bool enable)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.EnableLoopPage(enable);
            }
        }

        /// <summary>
        /// With drawSubContainer, only direct MenuSubContainer children get the same setting; the
        /// recursive call passes false, so deeper objects are untouched.
        /// </summary>
        public void EnableDrawSizeRect(bool drawable, bool drawSubContainer = false)
        {
            DrawableSizeRect = drawable;

            if (drawSubContainer)
            {
                foreach (AbstractRenderObject child in Children)
                {
                    if (child is MenuSubContainer)
                    {
                        child.EnableDrawSizeRect(DrawableSizeRect);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the whole tree: only the usable object whose guid matches gets its outline, and
        /// every other object has its outline cleared.
        /// </summary>
        public void SetSelectingRenderObject(Guid guid)
        {
            DrawableSizeRect = (this.guid == guid) && canUse;

            foreach (AbstractRenderObject child in Children)
            {
                child.SetSelectingRenderObject(guid);
            }
        }

        public virtual void EnableSelectAll(bool enableSelectAll)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.EnableSelectAll(enableSelectAll);
            }
        }

        public virtual void EnableSelectMulti(bool enableSelectMulti, int selectedCount)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.EnableSelectMulti(enableSelectMulti, selectedCount);
            }
        }

        public virtual void ForceBlinkSubContainer(bool forceUseBlinker, int subContainerIndex)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ForceBlinkSubContainer(forceUseBlinker, subContainerIndex);
            }
        }

        /// <summary>
        /// First non-empty guid found depth-first; Guid.Empty means none.
        /// </summary>
        public virtual Guid GetSelectOpenLayoutGuid()
        {
            foreach (AbstractRenderObject child in Children)
            {
                Guid templateGuid = child.GetSelectOpenLayoutGuid();
                if (templateGuid != Guid.Empty) return templateGuid;
            }
            return Guid.Empty;
        }

        public virtual Guid GetLayoutStateGuid()
        {
            foreach (AbstractRenderObject child in Children)
            {
                Guid stateGuid = child.GetLayoutStateGuid();
                if (stateGuid != Guid.Empty) return stateGuid;
            }
            return Guid.Empty;

        }

        public virtual void SetLayoutStateGuid(Guid guid)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.SetLayoutStateGuid(guid);
            }
        }

        /// <summary>
        /// Returns the first child result flagged as found; (false, zero) otherwise.
        /// </summary>
        public virtual Tuple<bool, Vector2> GetTextScaledSize()
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetTextScaledSize();
                if (result.Item1)
                {
                    return result;
                }
            }
            return new Tuple<bool, Vector2>(false, Vector2.Zero);

        }

        /// <summary>
        /// The not-found default carries a scale of 1, so a caller that ignores the flag still gets
        /// a neutral value.
        /// </summary>
        public virtual Tuple<bool, float> GetTextScale()
        {
            foreach (AbstractRenderObject child in Children)
            {
                var returnValue = child.GetTextScale();
                if (returnValue.Item1)
                {
                    return returnValue;
                }
            }
            return new Tuple<bool, float>(false, 1.0f);

        }

        public virtual TextDrawer GetTextDrawer()
        {
            foreach (AbstractRenderObject child in Children)
            {
                var textDrawer = child.GetTextDrawer();
                if (textDrawer != null)
                {
                    return textDrawer;
                }
            }
            return null;

        }
        /// <summary>
        /// Collects text content kinds from the whole subtree into one list; the list may hold
        /// duplicates, one entry per reporting object.
        /// </summary>
        public List<TextContentType> GetChildrenTextContentType()
        {
            List<TextContentType> contentTypes = new List<TextContentType>();
            GetTextContentType(contentTypes);
            return contentTypes;
        }

        public virtual void GetTextContentType(List<TextContentType> result)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.GetTextContentType(result);
            }
        }

        public virtual void EnableScrollText(bool enable)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.EnableScrollText(enable);
            }
        }

        public virtual bool IsTextOutOfScreen()
        {
            foreach (AbstractRenderObject child in Children)
            {
                bool result = child.IsTextOutOfScreen();
                if (result) return result;
            }
            return false;
        }
        public virtual void UpdateSpecialRenderObject()
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.UpdateSpecialRenderObject();
            }
        }

        public virtual void ShowNamePlate(int containerIndex)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ShowNamePlate(containerIndex);
            }
        }

        public virtual void HideNamePlate(int containerIndex)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.HideNamePlate(containerIndex);
            }
        }

        public virtual void ForceHideNamePlate()
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ForceHideNamePlate();
            }
        }

        /// <summary>
        /// Negative means not found; the first non-negative value from a child, in child order, is
        /// returned.
        /// </summary>
        public virtual float GetSelectSliderValueWithChildern()
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetSelectSliderValueWithChildern();
                if (result >= 0)
                {
                    return result;
                }
            }
            return -1.0f;
        }

        public virtual float GetSliderValueWithChildern(int index)
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetSliderValueWithChildern(index);
                if (result >= 0)
                {
                    return result;
                }
            }
            return -1.0f;
        }

        /// <summary>
        /// A maximum only counts when at least 1; -1 means no descendant reported one.
        /// </summary>
        public virtual float GetSliderMaximumValueWithChildern(int index)
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetSliderMaximumValueWithChildern(index);
                if (result >= 1)
                {
                    return result;
                }
            }
            return -1.0f;
        }

        public virtual void SetSliderValueWithChildern(float value, int index)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.SetSliderValueWithChildern(value, index);
            }
        }

        /// <summary>
        /// Negative means not found, so a real spin value must be zero or more to be reported.
        /// </summary>
        public virtual int GetSpinValueWithChildern(int index)
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetSpinValueWithChildern(index);
                if (result >= 0)
                {
                    return result;
                }
            }
            return -1;
        }

        public virtual void SetSpinValueWithChildern(int value, int index)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.SetSpinValueWithChildern(value, index);
            }
        }

        public virtual void ChangeMenuSubContainerAmount(int amount, Vector2 menuSubContainerSize)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ChangeMenuSubContainerAmount(amount, menuSubContainerSize);
            }
        }

        /// <summary>
        /// Returns the first anchor position that is not None, checking children in order.
        /// </summary>
        public virtual TagPositions GetTagPosition()
        {
            foreach (AbstractRenderObject child in Children)
            {
                TagPositions position = child.GetTagPosition();
                if (position != TagPositions.None)
                {
                    return position;
                }
            }
            return TagPositions.None;
        }

        public virtual TagTelop GetTagTelop()
        {
            foreach (AbstractRenderObject child in Children)
            {
                var tagTelop = child.GetTagTelop();
                if (tagTelop != TagTelop.None)
                {
                    return tagTelop;
                }
            }
            return TagTelop.None;
        }

        public virtual void EnableMessageSprite(bool enable)
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.EnableMessageSprite(enable);
            }
        }

        /// <summary>
        /// Skips objects whose chain is unusable, then tests this object's tag and then its
        /// children; with a menuIndex, only an object whose MenuIndex equals it matches.
        /// </summary>
        protected AbstractRenderObject GetRenderObjectWithPositionAnchorTagCore(string positionAnchorTag, int? menuIndex = null)
        {
            if( ! CanUseWithParents ) {
                return null;
            }
            // Contains is a case-sensitive substring test, so Top also matches tags such as
            // TopLeft and TopRight; the first match in pre-order wins.
            if (MenuItem?.positionAnchorTag?.Contains(positionAnchorTag) == true) {
                if (menuIndex is int menuIndexValue) {
                    if (MenuIndex == menuIndexValue) return this;
                } else return this;
            }
            foreach(var child in Children) {
                var anchoredRenderObject = child.GetRenderObjectWithPositionAnchorTagCore(positionAnchorTag, menuIndex);
                if (anchoredRenderObject != null) {
                    return anchoredRenderObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every usable match in pre-order; each visit rechecks CanUseWithParents by
        /// walking up the whole chain.
        /// </summary>
        protected void GetRenderObjectsWithPositionAnchorTag(List<AbstractRenderObject> result, string positionAnchorTag)
        {
            if( ! CanUseWithParents ) {
                return;
            }
            if (MenuItem?.positionAnchorTag?.Contains(positionAnchorTag) == true) {
                result.Add(this);
            }
            foreach(var child in Children) {
                child.GetRenderObjectsWithPositionAnchorTag(result, positionAnchorTag);
            }
        }

        public AbstractRenderObject GetRenderObjectWithPositionAnchorTag(string positionAnchorTag)
        {
            return GetRenderObjectWithPositionAnchorTagCore(positionAnchorTag);
        }
        public AbstractRenderObject GetRenderObjectWithPositionAnchorTag(AbstractRenderObject.PositionAnchorTags positionAnchorTag)
        {
            return GetRenderObjectWithPositionAnchorTagCore(positionAnchorTag.ToString());
        }
        public virtual AbstractRenderObject GetRenderObjectWithPositionAnchorTag(string positionAnchorTag, int menuIndex)
        {
            return GetRenderObjectWithPositionAnchorTagCore(positionAnchorTag, menuIndex);
        }
        public AbstractRenderObject GetRenderObjectWithPositionAnchorTag(AbstractRenderObject.PositionAnchorTags positionAnchorTag, int menuIndex)
        {
            return GetRenderObjectWithPositionAnchorTagCore(positionAnchorTag.ToString(), menuIndex);
        }
        public List<AbstractRenderObject> GetRenderObjectsWithPositionAnchorTag(string positionAnchorTag)
        {
            var found = new List<AbstractRenderObject>();
            GetRenderObjectsWithPositionAnchorTag(found, positionAnchorTag);
            return found;
        }
        public List<AbstractRenderObject> GetRenderObjectsWithPositionAnchorTag(AbstractRenderObject.PositionAnchorTags positionAnchorTag)
        {
            return GetRenderObjectsWithPositionAnchorTag(positionAnchorTag.ToString());
        }

        internal virtual void ResetSubMenuContainers()
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ResetSubMenuContainers();
            }
        }

        /// <summary>
        /// Returns the first child result flagged as found; (false, -1) means no descendant holds a
        /// container for that menu item.
        /// </summary>
        internal virtual Tuple<bool, int> GetContainerIndex(Guid menuItemGuid)
        {
            foreach (AbstractRenderObject child in Children)
            {
                var result = child.GetContainerIndex(menuItemGuid);
                if (result.Item1)
                {
                    return result;
                }
            }
            return new Tuple<bool, int>(false, -1);
        }

        public virtual bool IsUpdateSubContainerRenderStatus()
        {
            return false;
        }
        public virtual bool IsUpdateScrollBarProperty()
        {
            return false;
        }

        protected void ResetFocusedTouchId()
        {
            focusedTouchId = -1;
        }

        /// <summary>
        /// Reference comparison; an object without a menu item never matches, even when a null item
        /// is passed.
        /// </summary>
        private bool IsSameMenuItem(MenuSettings.MenuItem menuItem)
        {
            if (MenuItem != null)
            {
                if (MenuItem == menuItem)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reloads position, size and scale from the menu item; it is subscribed to PropertyChanged
        /// for non-thumbnail objects and requires a non-null MenuItem.
        /// </summary>
        protected virtual void ResetLayoutProperties()
        {
            Position = MenuItem.pos;
            Size = MenuItem.size;
            scale = MenuItem.scale;
        }

        /// <summary>
        /// Only direct children are reset; each child's own override decides whether to go deeper.
        /// </summary>
        protected void ResetChildLayoutProperties()
        {
            foreach (AbstractRenderObject child in Children)
            {
                child.ResetLayoutProperties();
            }
        }

        /// <summary>
        /// Lists every descendant in pre-order, leaving out this object itself.
        /// </summary>
        public List<AbstractRenderObject> ParseNodes()
        {
            var nodes = new List<AbstractRenderObject>();
            foreach (var child in Children)
            {
                nodes.Add(child);
                if (child.Children.Count > 0)
                {
                    nodes.AddRange(child.ParseNodes());
                }
            }

            return nodes;
        }

        /// <summary>
        /// True when there is no menu item, no condition, or no running map engine, so conditions
        /// take effect only once a map scene exists.
        /// </summary>
        private bool CheckCondition()
        {
            if (MenuItem == null || MenuItem.visibilitySwitch.condList.Count == 0 || GameMain.instance?.mapScene?.mapEngine == null)
            {
                return true;
            }
            return GameMain.instance.mapScene.mapEngine.CheckAllCondition(null, MenuItem.visibilitySwitch.condList);
        }

        /// <summary>
        /// SetRenderFlag ORs bits in and ClearRenderFlag masks them out; the bool overload picks
        /// between them.
        /// </summary>
        internal void SetRenderFlag(RenderObjectFlags flag)
        {
            this.renderObjectFlags |= flag;
        }

        internal void ClearRenderFlag(RenderObjectFlags flag)
        {
            this.renderObjectFlags &= ~flag;
        }

        internal void SetRenderFlag(RenderObjectFlags flag, bool sw)
        {
            if (sw) SetRenderFlag(flag); else ClearRenderFlag(flag);
        }

        /// <summary>
        /// True if any of the given bits is set on this object alone, without looking at ancestors.
        /// </summary>
        internal bool CheckRenderFlag(RenderObjectFlags flag)
        {
            return (this.renderObjectFlags & flag) != RenderObjectFlags.None;
        }

        /// <summary>
        /// Starts from All and ANDs each object's flags up to the root; for a child with Drawable |
        /// Updatable under a parent with only Updatable the result is Updatable, so Drawable fails.
        /// </summary>
        protected RenderObjectFlags GetRenderFlagHierarchyAnd()
        {
            RenderObjectFlags flags = RenderObjectFlags.All;
            for (var obj = this; obj != null; obj = obj.Parent)
            {
                flags &= obj.renderObjectFlags;
            }
            return flags;
        }

        /// <summary>
        /// ORs flags up to the root, so a bit set on any object in the chain shows up in the
        /// result.
        /// </summary>
        protected RenderObjectFlags GetRenderFlagHierarchyOr()
        {
            RenderObjectFlags flags = RenderObjectFlags.None;
            for (var obj = this; obj != null; obj = obj.Parent)
            {
                flags |= obj.renderObjectFlags;
            }
            return flags;
        }

        /// <summary>
        /// With several bits passed, any one of them surviving the AND is enough for true.
        /// </summary>
        internal bool CheckRenderFlagHierarchy(RenderObjectFlags flag)
        {
            return (GetRenderFlagHierarchyAnd() & flag) != RenderObjectFlags.None;
        }

        /// <summary>
        /// Only the four directions map across; NONE, AMOUNT and anything else become Nav.NONE.
        /// </summary>
        internal Nav NextInputTypesToNav(NextInputTypes inputType) => inputType switch
        {
            NextInputTypes.UP => Nav.UP,
            NextInputTypes.DOWN => Nav.DOWN,
            NextInputTypes.LEFT => Nav.LEFT,
            NextInputTypes.RIGHT => Nav.RIGHT,
            _ => Nav.NONE,
        };

        /// <summary>
        /// One save slot's loaded state; isGameDataExists stays false when the slot has no date or
        /// the load returns null.
        /// </summary>
        public class GameDataCache
        {
            internal bool isGameDataExists = false;
            public GameDataManager data;
            public DateTime? saveDateTime;
            public string saveDate = "";

            public GameDataCache(Catalog catalog, int index)
            {
                // The save date is checked first, so a slot without a date is never loaded.
                var date = Util.getSaveDate(index);
                if (string.IsNullOrEmpty(date)) return;

                var data = GameDataManager.Load(catalog, index, null);
                if (data != null)
                {
                    isGameDataExists = true;
                    this.data = data;
                    saveDateTime = Util.getSaveDateTime(index);
                    saveDate = date;
                }
            }
        }

        /// <summary>
        /// A hero's stat snapshot, either as a fixed ordered list or, for growth, as values keyed
        /// by status parameter index; which one is filled depends on isGrowth.
        /// </summary>
        public class ItemEffect
        {
            public List<int> effectData;
            public Dictionary<int, int> gEffectData;

            public ItemEffect() { }

            public ItemEffect(Hero hero, int equipCategory, bool isGrowth, GameSettings gs)
            {
                CreateStatusListBase(hero, isGrowth, gs);
            }

            /// <summary>
            /// Only the collection for the chosen mode is checked; the other may be null.
            /// </summary>
            public bool IsValid(bool isGrowth)
            {
                return isGrowth ? gEffectData != null : effectData != null;
            }

            /// <summary>
            /// Two snapshots match when both are null for the chosen mode, or both are present with
            /// equal contents; growth maps must have the same count and the same value for every
            /// key.
            /// </summary>
            public bool IsEqual(ItemEffect other, bool isGrowth)
            {
                if (!isGrowth)
                {
                    if (effectData == null && other.effectData == null) return true;

                    if (effectData != null && other.effectData != null)
                    {
                        return effectData.SequenceEqual(other.effectData);
                    }
                }
                else
                {
                    if (gEffectData == null && other.gEffectData == null) return true;

                    if (gEffectData != null && other.gEffectData != null && gEffectData.Count == other.gEffectData.Count)
                    {
                        return other.gEffectData.All(e => gEffectData.TryGetValue(e.Key, out var v) && v == e.Value);
                    }
                }

                return false;
            }

            /// <summary>
            /// Check this before GetValue, because GetValue indexes directly and throws on a
            /// missing key or an out-of-range index.
            /// </summary>
            public bool HasValue(int index, bool isGrowth)
            {
                if (isGrowth)
                {
                    return gEffectData?.ContainsKey(index) == true;
                }
                else
                {
                    return index >= 0 && index < (effectData?.Count ?? 0);
                }
            }

            public int GetValue(int index, bool isGrowth) => isGrowth ? gEffectData[index] : effectData[index];

            public void CreateStatusListBase(Hero hero, bool isGrowth, GameSettings gs)
            {
                if (isGrowth)
                {
                    gEffectData = CreateStatusListGrowthFactor(hero, gs);
                }
                else
                {
                    effectData = CreateStatusList(hero);
                }
            }

            /// <summary>
            /// Returns twenty values in a fixed order, so indexes into effectData depend on it;
            /// three entries are capped at 100.
            /// </summary>
            private List<int> CreateStatusList(Hero hero)
            {
                if (hero == null) return null;

                return new int[]
                {
                    hero.level,                                  // レベル
                    hero.maxHitpoint,                            // 最大HP
                    hero.hitpoint,                               // 現在HP
                    hero.maxMagicpoint,                          // 最大SP
                    hero.magicpoint,                             // 現在TP
                    hero.power,                                  // 力
                    hero.vitality,                               // 体力
                    hero.magic,                                  // 魔力
                    hero.speed,                                  // 敏捷
                    hero.exp,                                    // [獲得経験値]
                    Misc.GetExpInfo(hero)?.currentLevelRemainingExp ?? 0,   // [次のレベルまで]
                    hero.power + hero.attackBase,                // 攻撃
                    hero.elementAttack,                          // 属性
                    hero.vitality + hero.defenseBase,            // 防御
                    Math.Min(100, hero.dexterityBase),           // 技巧
                    Math.Min(100, hero.evasionBase),             // 命中
                    Math.Min(100, hero.critical),                // 必殺
                    hero.rom.money,                              // 所持G
                    hero.maxLevel,                               // 最大レベル
                    hero.CurrentExp                              // ● 経験値
                }.ToList();
            }

            /// <summary>
            /// Reads every status parameter index the game settings define; parameters that resolve
            /// to null are left out, so the map can have fewer keys than indexes.
            /// </summary>
            private Dictionary<int, int> CreateStatusListGrowthFactor(Hero hero, GameSettings gs)
            {
                if (hero == null || gs == null) return null;

                var indexes = gs.GetCastStatusParamInfoIndexes();
                Dictionary<int, int> statusValues = new Dictionary<int, int>();

                foreach (var index in indexes)
                {
                    bool useConsumption;
                    var param = gs.GetCastStatusParamInfo(index, out useConsumption);
                    if (param != null)
                    {
                        // Takes the value from the consumption set or the normal set as the
                        // settings say, then adds the base attack or defense for the atk and def
                        // keys.
                        int value = (useConsumption ? hero.consumptionStatusValue : hero.statusValue).GetStatus(param.guId);
                        switch(param.Key)
                        {
                            case "atk":
                                value += hero.attackBase;
                                break;

                            case "def":
                                value += hero.defenseBase;
                                break;
                        }
                        statusValues.Add(index, value);
                    }
                }

                return statusValues;
            }
        }

        /// <summary>
        /// Remembers one equip preview, keyed by hero, item and category, together with the stats
        /// it was computed from.
        /// </summary>
        public class ItemEffectCache
        {
            private ItemEffect baseItemEffect;
            private ItemEffect itemEffect = new ItemEffect();

            private Guid itemGuid = Guid.Empty;
            private Guid heroGuid = Guid.Empty;
            private int equipCategoryIndex = -1;

            public ItemEffectCache() { }

            /// <summary>
            /// Returns the hero's stats with the given item in the given slot, recomputing only
            /// when the key changed or the current stats differ from those cached; returns null for
            /// a null hero.
            /// </summary>
            public ItemEffect GetItemEffect(Hero hero, NItem item, int equipCategory, bool isGrowth, GameSettings gs, ItemEffect currentItemEffect)
            {
                if (hero == null) return null;

                // A change of hero, item or category starts fresh snapshots, which forces the
                // recomputation below.
                if (heroGuid != hero.rom.guId || itemGuid != (item != null ? item.guId : Guid.Empty) || equipCategoryIndex != equipCategory)
                {
                    heroGuid = hero.rom.guId;
                    itemGuid = item != null ? item.guId : Guid.Empty;
                    equipCategoryIndex = equipCategory;

                    itemEffect = new ItemEffect();
                    baseItemEffect = new ItemEffect();
                }
                else if (baseItemEffect != null && baseItemEffect.IsEqual(currentItemEffect, isGrowth))
                {
                    // Same key and unchanged starting stats: the cached preview is still valid, so
                    // it is returned without touching the hero.
                    return itemEffect;
                }

                // Stores the starting stats the preview is based on, so the next call can detect
                // that they changed.
                if (isGrowth)
                {
                    baseItemEffect.gEffectData = currentItemEffect.gEffectData;
                }
                else
                {
                    baseItemEffect.effectData = currentItemEffect.effectData;
                }

                // Temporarily equips the item and refreshes effects to read the stats, then puts
                // the old item back and refreshes again, so the hero leaves this call as it came
                // in.
                var oldItem = hero.equipments[equipCategory];
                hero.equipments[equipCategoryIndex] = item;
                hero.refreshEquipmentEffect(false, true);
                itemEffect.CreateStatusListBase(hero, isGrowth, gs);
                hero.equipments[equipCategoryIndex] = oldItem;
                hero.refreshEquipmentEffect(false, true);

                return itemEffect;
            }
        }
    }
}

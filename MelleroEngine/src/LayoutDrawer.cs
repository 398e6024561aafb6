/*
 * Builds a tree of menu render objects from a MenuSettings item list and passes drawing, input,
 * visibility, selection and value queries on to that tree. Both constructors call Initialize. It
 * releases any previous objects, makes one object per top-level item and recurses through
 * subItems. MenuContainers at any depth are also gathered into menuContainers, and the first one
 * becomes selectMenuContainer. After every structural edit (Initialize, Insert, Remove, Move,
 * ResetSubContainers), a dictionary from each object in the tree to its MenuItem is rebuilt.
 * Outside previews, Show and Hide switch background sound; through a static table keyed by layout
 * GUID and extraGuid, Hide saves the selection and the next Show restores it.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// Only top-level objects are kept in renderObjects, and nested ones are reached through each
    /// object's Children. menuContainers also holds nested containers, so a position in
    /// renderObjects and a position in menuContainers generally differ; GetMenuContainerIndex
    /// translates between the two.
    /// </summary>
    public class LayoutDrawer
    {
        /// <summary>
        /// Static, so every instance shares it. It forms the second half of the key under which
        /// selections are saved and restored, which lets one layout remember a separate selection
        /// for each extraGuid value in use when it is shown.
        /// </summary>
        public static Guid extraGuid = Guid.Empty;
        /// <summary>
        /// The second constructor copies these from the LayoutNode. The MenuSettings constructor
        /// leaves them null or false.
        /// </summary>
        public string variableName = null;
        public string selectingVariableName = null;
        public string hoveringVariableName = null;
        public bool setVariableOneOrigin = false;
        public bool setContainerNumber = false;
        /// <summary>
        /// Copied once at construction, unlike fov and maxLineNum, which read the settings object
        /// again on every call.
        /// </summary>
        public int lineOffset;
        /// <summary>
        /// Show sets this true and Hide sets it false; no other method in this class changes it.
        /// </summary>
        public bool rootVisibility;

        /// <summary>
        /// Shared by all instances. It maps (layout GUID, extraGuid) to the select index saved by
        /// the last Hide. Only ClearLastSelectedIndicies empties it, so entries outlive the drawer
        /// that wrote them.
        /// </summary>
        static Dictionary<Tuple<Guid, Guid>, int> sLastSelectedIndicies = new Dictionary<Tuple<Guid, Guid>, int>();

        /// <summary>
        /// Set from menuSettings.guId in Initialize. It is exposed through Guid and forms the first
        /// half of the saved-selection key.
        /// </summary>
        private Guid romGuid;
        public List<AbstractRenderObject> renderObjects;
        public List<MenuContainer> menuContainers;
        /// <summary>
        /// The first MenuContainer created since the last Release, in depth-first creation order,
        /// until ChangeFocusMenuContainer points it at another. Release sets it back to null so the
        /// next build can choose again.
        /// </summary>
        public MenuContainer selectMenuContainer;
        /// <summary>
        /// Both counts read 0 when their list is null. The empty private setters make any
        /// assignment a no-op.
        /// </summary>
        public int RenderObjectsCount { get { return renderObjects != null ? renderObjects.Count : 0; } private set { } }
        public int MenuContainersCount { get { return menuContainers != null ? menuContainers.Count : 0; } private set { } }
        /// <summary>
        /// These are positions in renderObjects that Draw passes over. The SkipDrawing methods fill
        /// the list. Because the entries are positions rather than objects, they describe whatever
        /// sits at those positions after Insert, Remove or Move reorder the list.
        /// </summary>
        private List<int> skipDrawIndices;

        /// <summary>
        /// Holds every object in the tree, nested ones included, paired with its MenuItem.
        /// CreateDicRenderObjects clears and refills it as a whole.
        /// </summary>
        private Dictionary<AbstractRenderObject, MenuSettings.MenuItem> dicRenderObjects;

        private bool drawGrid = false;
        private int screenFrameLineThickness = 1;
        private int distanceOfGrid = 16;
        /// <summary>
        /// Multiplies distanceOfGrid. SetGridProperty sets it to 1, 2 or 4, so grid spacing is 16,
        /// 32 or 64.
        /// </summary>
        private float distanceScale = 1;
        private Color screenFrameLineColor = new Color(255, 255, 255);
        private Color gridColor = new Color(140, 140, 140);

        public bool ShouldDrawCollider { get; set; }
        public Guid Guid { get { return romGuid; } }
        internal bool IsPreview { get; private set; }
        internal bool IsThumbnail { get; private set; }
        internal bool RestoreSelectIndex { get; set; }

        /// <summary>
        /// These hold the sounds that were playing when Show ran, so Hide can resume them. The end
        /// of Hide clears them.
        /// </summary>
        private Audio.SoundDef previousBgm;
        private Audio.SoundDef previousBgs;

        /// <summary>
        /// Empty means this layout leaves the sound alone. LayoutDrawerPreview.stopBgmGuid means
        /// Show stops the sound. Any other value is resolved through the catalog into bgm or bgs.
        /// </summary>
        private Guid bgmGuid = Guid.Empty;
        private Guid bgsGuid = Guid.Empty;
        private SoundResource bgm = null;
        private SoundResource bgs = null;

        /// <summary>
        /// Both constructors replace these defaults with lambdas that read the settings object when
        /// called.
        /// </summary>
        public Func<float> fov = () => 0.2f; // default setting
        public Func<int> maxLineNum = () => 3; // default setting
        
        /// <summary>
        /// The extraGuid value seen by the last Show. Because SaveSelectedIndex uses it, the
        /// selection is saved under the key it was restored from, even if the static extraGuid
        /// changed while the layout was open.
        /// </summary>
        Guid lastShownExtraGuid = Guid.Empty;
        /// <summary>
        /// Cache for GetMostMajorContent, keyed by position in renderObjects. Only results other
        /// than None are stored, and no method of this class removes entries, so they survive
        /// Release and Initialize.
        /// </summary>
        Dictionary<int, SpecialTextRenderer.SpecialTexts> mostMajorContent = new Dictionary<int, SpecialTextRenderer.SpecialTexts>();

        /// <summary>
        /// Builds from a bare MenuSettings. The layout variable names stay null and the variable
        /// flags stay false.
        /// </summary>
        public LayoutDrawer(GameMain gameMain, Catalog catalog, MenuSettings menuSettings, bool isPreview = false, bool isThumbnail = false)
        {
            // The collections must exist before Initialize runs, because its Release call walks
            // renderObjects and clears menuContainers.
            menuContainers = new List<MenuContainer>();
            renderObjects = new List<AbstractRenderObject>();
            dicRenderObjects = new Dictionary<AbstractRenderObject, MenuSettings.MenuItem>();

            // Initialize runs before the assignments below. None of them touch the lists or the
            // dictionary it fills, so the built tree is kept.
            Initialize(gameMain, catalog, menuSettings, isPreview, isThumbnail);

            drawGrid = false;
            screenFrameLineThickness = 1;
            distanceOfGrid = 16;
            distanceScale = 1;
            screenFrameLineColor = new Color(255, 255, 255, 255);
            gridColor = new Color(140, 140, 140, 255);
            skipDrawIndices = new List<int>();

            IsPreview = isPreview;
            IsThumbnail = isThumbnail;
            RestoreSelectIndex = true;
            bgmGuid = Guid.Empty;
            bgsGuid = Guid.Empty;

            variableName = null;
            selectingVariableName = null;
            hoveringVariableName = null;
            setVariableOneOrigin = false;
            setContainerNumber = false;
            // Each lambda captures menuSettings, so every call reads its current fov and
            // maxLineNum and later edits to that object show through. lineOffset, by contrast, is
            // a one-time copy.
            fov = () => menuSettings.fov;
            maxLineNum = () => menuSettings.maxLineNum;
            lineOffset = menuSettings.lineOffset;
            if (bgmGuid != Guid.Empty && bgmGuid != LayoutDrawerPreview.stopBgmGuid)
            { //background
                bgm = catalog.getItemFromGuid(bgmGuid) as SoundResource;
            }
            if (bgsGuid != Guid.Empty && bgsGuid != LayoutDrawerPreview.stopBgmGuid)
            { //background
                bgs = catalog.getItemFromGuid(bgsGuid) as SoundResource;
            }
        }

        /// <summary>
        /// Same build as the other constructor, but the settings, sound GUIDs and variable names
        /// come from a LayoutNode.
        /// </summary>
        public LayoutDrawer(GameMain gameMain, Catalog catalog, LayoutProperties.LayoutNode layoutNode, bool isPreview = false, bool isThumbnail = false)
        {
            menuContainers = new List<MenuContainer>();
            renderObjects = new List<AbstractRenderObject>();
            dicRenderObjects = new Dictionary<AbstractRenderObject, MenuSettings.MenuItem>();

            Initialize(gameMain, catalog, layoutNode.MenuSettings, isPreview, isThumbnail);

            drawGrid = false;
            screenFrameLineThickness = 1;
            distanceOfGrid = 16;
            distanceScale = 1;
            screenFrameLineColor = new Color(255, 255, 255, 255);
            gridColor = new Color(140, 140, 140, 255);
            skipDrawIndices = new List<int>();

            IsPreview = isPreview;
            IsThumbnail = isThumbnail;
            RestoreSelectIndex = true;
            // BGM and BGS GUIDs come from the node. Empty and the stop GUID are handled below and
            // in Show rather than resolved to a sound.
            bgmGuid = layoutNode.BGM;
            bgsGuid = layoutNode.BGS;

            variableName = layoutNode.VariableName;
            selectingVariableName = layoutNode.SelectingVariableName;
            hoveringVariableName = layoutNode.HoveringVariableName;
            setVariableOneOrigin = layoutNode.SetVariableOneOrigin;
            setContainerNumber = layoutNode.SetContainerNumber;
            fov = () => layoutNode.MenuSettings.fov;
            maxLineNum = () => layoutNode.MenuSettings.maxLineNum;
            lineOffset = layoutNode.MenuSettings.lineOffset;

            // The sound is resolved once, here. If the catalog returns an item that is not a
            // SoundResource, the as-cast gives null and Show plays nothing for that channel.
            if (bgmGuid != Guid.Empty && bgmGuid != LayoutDrawerPreview.stopBgmGuid)
            { //background
                bgm = catalog.getItemFromGuid(bgmGuid) as SoundResource;
            }
            if (bgsGuid != Guid.Empty && bgsGuid != LayoutDrawerPreview.stopBgmGuid)
            { //background
                bgs = catalog.getItemFromGuid(bgsGuid) as SoundResource;
            }
        }

        /// <summary>
        /// Clears the saved selection of every layout, because the table is static and shared.
        /// </summary>
        public static void ClearLastSelectedIndicies()
        {
            sLastSelectedIndicies.Clear();
        }

        /// <summary>
        /// Returns true at the first top-level object that reports content, and false for an empty
        /// layout.
        /// </summary>
        public bool ContainsRenderContent()
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.ContainsRenderContent()) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a new list of every object in the tree, nested ones included. This differs from
        /// renderObjects, which holds only top-level objects.
        /// </summary>
        public List<AbstractRenderObject> GetRenderObjects()
        {
            List<AbstractRenderObject> rtn = new List<AbstractRenderObject>();
            foreach (var item in dicRenderObjects)
            {
                rtn.Add(item.Key);
            }
            return rtn;
        }

        /// <summary>
        /// Returns null for an object that is not in the tree as of the last dictionary rebuild.
        /// </summary>
        public MenuSettings.MenuItem GetMenuItem(AbstractRenderObject obj)
        {
            if (dicRenderObjects.ContainsKey(obj))
            {
                return dicRenderObjects[obj];
            }
            return null;
        }

        /// <summary>
        /// ContainsValue and FirstOrDefault each scan the whole dictionary. If several objects
        /// share one MenuItem, the first one found in enumeration is returned; null means no object
        /// is bound to it.
        /// </summary>
        public AbstractRenderObject GetRednerObject(MenuSettings.MenuItem mitem)
        {
            if (dicRenderObjects.ContainsValue(mitem))
            {
                return dicRenderObjects.FirstOrDefault(x => x.Value == mitem).Key;
            }
            return null;
        }

        /// <summary>
        /// Coarsens the grid as the preview shrinks, using the larger of the width and height
        /// ratios. With a 1280×720 screen, an 800×450 preview gives 0.625, so distanceScale is 4
        /// and spacing is 64. A 1000×562 preview gives about 0.78, so the scale is 2 and spacing is
        /// 32.
        /// </summary>
        public void SetGridProperty(bool drawGrid, int previewScreenWidth, int previewScreenHeight)
        {
            this.drawGrid = drawGrid;

            // The float cast keeps the ratio from collapsing to 0 under integer division when the
            // preview is smaller than the screen.
            var xScale = (float)previewScreenWidth / Graphics.ScreenWidth;
            var yScale = (float)previewScreenHeight / Graphics.ScreenHeight;
            var scale = Math.Max(xScale, yScale);
            if (scale >= 1f)
            {
                distanceScale = 1;
            }
            else if (scale >= 0.75f)
            {
                distanceScale = 2;
            }
            else
            {
                distanceScale = 4;
            }
        }

        public void ChangeAnimationState(SpriteRenderObject.AnimationState animationState)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.ChangeAnimationState(animationState);
            }
        }

        /// <summary>
        /// Rebuilds from scratch, since Release first discards any existing tree. An item whose
        /// layout type is not listed in the switch produces no object, and its subItems are not
        /// loaded. Content is configured and the dictionary built only after the whole tree exists.
        /// </summary>
        public void Initialize(GameMain gameMain, Catalog catalog, MenuSettings menuSettings, bool isPreview, bool isThumbnail)
        {
            Release();
            ShouldDrawCollider = false;
            romGuid = menuSettings.guId;

            foreach (var menuItem in menuSettings.items)
            {
                AbstractRenderObject renderObject = null;
                switch (menuItem.layoutType)
                {
                    case MenuSettings.MenuItem.LayoutType.MenuContainer:
                        {
                            // The bool argument is true only for the first MenuContainer created
                            // since Release. LoadRenderObject applies the same test, so a nested
                            // container can be that first one. The first container also becomes
                            // selectMenuContainer.
                            renderObject = new MenuContainer(gameMain, catalog, null, -1, menuItem, selectMenuContainer == null, isPreview, isThumbnail);
                            var menuContainer = renderObject as MenuContainer;
                            menuContainers.Add(menuContainer);
                            if (selectMenuContainer == null)
                            {
                                selectMenuContainer = menuContainer;
                            }
                        }
                        break;
                    case MenuSettings.MenuItem.LayoutType.MenuSubContainer:
                        renderObject = new MenuSubContainer(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.RenderContainer:
                        renderObject = new RenderContainer(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Slider:
                        renderObject = new SliderPanel(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Spin:
                        renderObject = new SpinPanel(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Image:
                        renderObject = new ImagePanel(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Text:
                        renderObject = new TextPanel(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Video:
                    case MenuSettings.MenuItem.LayoutType.Voice:
                    case MenuSettings.MenuItem.LayoutType.Avatar:
                        renderObject = new MediaPanel(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail);
                        break;
                }
                if (renderObject != null)
                {
                    // Only top-level objects join renderObjects. LoadRenderObject hands this
                    // object to its descendants as their parent.
                    renderObjects.Add(renderObject);
                    renderObject.owner = this;
                    LoadRenderObject(gameMain, catalog, renderObject, menuItem, isPreview, isThumbnail);
                }
            }
            ConfigureContentProperty(-1);
            CreateDicRenderObjects();
        }

        /// <summary>
        /// Adds one object for one item and does not load the item's subItems, unlike Initialize.
        /// With no parent item, the object goes into renderObjects at a clamped position and is
        /// shown. With a parent item, it is only passed to its constructor as parent and is not
        /// placed in renderObjects.
        /// </summary>
        public void Insert(GameMain gameMain, Catalog catalog, MenuSettings.MenuItem addedMenuItem, MenuSettings.MenuItem parentMenuItem, int insertIndex, bool isPreview)
        {
            AbstractRenderObject parentRenderObject = null;

            if (parentMenuItem != null)
            {
                foreach (var renderObject in renderObjects)
                {
                    // Each top-level subtree is searched for an object bound to the parent item,
                    // and the first match ends the loop. If none is found, the constructor
                    // receives a null parent.
                    parentRenderObject = renderObject.GetSameMenuItemObjectWithChildern(parentMenuItem);
                    if (parentRenderObject != null) break;
                }
            }
            AbstractRenderObject renderObjectAdded = null;

            switch (addedMenuItem.layoutType)
            {
                case MenuSettings.MenuItem.LayoutType.MenuContainer:
                    {
                        // The same first-container rule as in Initialize: the new container
                        // becomes selectMenuContainer only if none was selected yet.
                        renderObjectAdded = new MenuContainer(gameMain, catalog, parentRenderObject, insertIndex, addedMenuItem, selectMenuContainer == null, isPreview, false);
                        var menuContainer = renderObjectAdded as MenuContainer;
                        menuContainers.Add(menuContainer);
                        if (selectMenuContainer == null)
                        {
                            selectMenuContainer = menuContainer;
                        }
                    }
                    break;
                case MenuSettings.MenuItem.LayoutType.MenuSubContainer:
                    renderObjectAdded = new MenuSubContainer(gameMain, catalog, parentRenderObject, insertIndex, addedMenuItem, isPreview, false);
                    break;
                case MenuSettings.MenuItem.LayoutType.RenderContainer:
                    renderObjectAdded = new RenderContainer(gameMain, catalog, parentRenderObject, insertIndex, addedMenuItem, isPreview, false);
                    break;
                case MenuSettings.MenuItem.LayoutType.Slider:
                    renderObjectAdded = new SliderPanel(gameMain, catalog, parentRenderObject, insertIndex, addedMenuItem, isPreview, false);
                    break;
                case MenuSettings.MenuItem.LayoutType.Spin:
                    renderObjectAdded = new SpinPanel(gameMain, catalog, parentRenderObject, insertIndex, addedMenuItem, isPreview, false);
                    break;
                case MenuSettings.MenuItem.LayoutType.Image:
                    renderObjectAdded = new ImagePanel(gameMain, catalog, parentRenderObject, insertIndex, addedMenuItem, isPreview, false);
                    break;
                case MenuSettings.MenuItem.LayoutType.Text:
                    renderObjectAdded = new TextPanel(gameMain, catalog, parentRenderObject, insertIndex, addedMenuItem, isPreview, false);
                    break;
                case MenuSettings.MenuItem.LayoutType.Video:
                case MenuSettings.MenuItem.LayoutType.Voice:
                case MenuSettings.MenuItem.LayoutType.Avatar:
                    renderObjectAdded = new MediaPanel(gameMain, catalog, parentRenderObject, insertIndex, addedMenuItem, isPreview, false);
                    break;
            }

            if (parentMenuItem == null)
            {
                // Clamps the position into 0..Count. With 4 top-level objects, -3 becomes 0 and 10
                // becomes 4, which appends.
                if (insertIndex < 0) insertIndex = 0;
                if (insertIndex > renderObjects.Count) insertIndex = renderObjects.Count;
                renderObjects.Insert(insertIndex, renderObjectAdded);

                // Only top-level inserts are shown here; a nested object is left to its parent's
                // handling.
                renderObjectAdded.Show();
            }
            CreateDicRenderObjects();
        }

        /// <summary>
        /// Each top-level object's Remove searches its own subtree and returns the removed object.
        /// List.Remove then drops that object if it is top-level; for a nested object it finds
        /// nothing and returns false. Only the first match is removed, and the dictionary is then
        /// rebuilt.
        /// </summary>
        public void Remove(MenuSettings.MenuItem removedMenuItem)
        {
            foreach (var renderObject in renderObjects)
            {
                var removedObject = renderObject.Remove(removedMenuItem);
                if (removedObject != null)
                {
                    renderObjects.Remove(removedObject);
                    break;
                }
            }
            CreateDicRenderObjects();
        }

        /// <summary>
        /// Detaches the object, then re-attaches it either at top level or under a new parent. The
        /// parent search runs after the detach, so the moved object and its subtree cannot be
        /// picked as their own new parent.
        /// </summary>
        public void Move(MenuSettings.MenuItem movedMenuItem, MenuSettings.MenuItem movedParentMenuItem, int insertIndex)
        {
            AbstractRenderObject removedObject = null;
            foreach (var renderObject in renderObjects)
            {
                removedObject = renderObject.Remove(movedMenuItem);
                if (removedObject != null)
                {
                    break;
                }
            }

            if (removedObject != null)
            {
                // This has no effect when the object was nested, and it removes it when it was
                // top-level, so both cases reach the reinsertion below.
                renderObjects.Remove(removedObject);
                if (movedParentMenuItem == null)
                {
                    // insertIndex counts positions after the removal: moving A to 2 in [A,B,C]
                    // gives [B,C] and then [B,C,A]. The index must lie in 0..Count, or List.Insert
                    // throws.
                    renderObjects.Insert(insertIndex, removedObject);
                    removedObject.SetParent(null);
                }
                else
                {
                    AbstractRenderObject parentRenderObject = null;
                    foreach (var renderObject in renderObjects)
                    {
                        parentRenderObject = renderObject.GetSameMenuItemObjectWithChildern(movedParentMenuItem);
                        if (parentRenderObject != null)
                        {
                            break;
                        }
                    }
                    // If no parent is found, or InsertChild returns false, the object stays
                    // detached from both the list and any parent. The rebuilt dictionary then no
                    // longer holds it.
                    if (parentRenderObject != null)
                    {
                        if (parentRenderObject.InsertChild(removedObject, insertIndex))
                        {
                            removedObject.SetParent(parentRenderObject);

                            var menuContainer = parentRenderObject as MenuContainer;
                            if (menuContainer != null)
                            {
                                // After a MenuContainer gains a child, its sub containers and
                                // special render objects are rebuilt to include it.
                                menuContainer.ResetSubContainers();
                                menuContainer.UpdateSpecialRenderObject();
                            }
                        }
                    }
                }
            }
            CreateDicRenderObjects();
        }

        /// <summary>
        /// Resets sub menu containers under each top-level object. The dictionary is then rebuilt
        /// so it matches the tree as it stands after the reset.
        /// </summary>
        internal void ResetSubContainers()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.ResetSubMenuContainers();
            }
            CreateDicRenderObjects();
        }

        /// <summary>
        /// Returns the index from the first top-level subtree that reports the GUID (Item1 true),
        /// or -1 when none does.
        /// </summary>
        internal int GetContainerIndex(Guid menuItemGuid)
        {
            foreach (var renderObject in renderObjects)
            {
                var tmp = renderObject.GetContainerIndex(menuItemGuid);
                if (tmp.Item1)
                {
                    return tmp.Item2;
                }
            }
            return -1;
        }

        /// <summary>
        /// Applies the item's drawable flag to the first object in the tree bound to that item.
        /// Later matches are left unchanged.
        /// </summary>
        public void ResetVisible(MenuSettings.MenuItem menuItem)
        {
            foreach (var renderObject in renderObjects)
            {
                var hit = renderObject.GetSameMenuItemObjectWithChildern(menuItem);
                if (hit != null)
                {
                    hit.EnableCanUse(menuItem.drawable);
                    break;
                }
            }
        }

        /// <summary>
        /// Releases each top-level object, then empties both lists and the dictionary. Clearing
        /// selectMenuContainer lets the next Initialize choose a fresh first container. The skip
        /// list, the content cache and the static selection table are not touched.
        /// </summary>
        public void Release()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.Release();
            }
            renderObjects.Clear();
            menuContainers.Clear();
            if (dicRenderObjects != null)
            {
                dicRenderObjects.Clear();
            }
            selectMenuContainer = null;
        }

        public void Update()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.Update();
            }
        }

        public void UpdateTouchCollider(Vector2 addtionalContainerSize)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.UpdateTouchCollider(addtionalContainerSize);
            }
        }

        /// <summary>
        /// Draws the top-level objects in list order, skipping the listed positions. The grid,
        /// colliders and preview frame are drawn after the content.
        /// </summary>
        public void Draw()
        {
            var renderObjectIndex = -1;
            foreach (var renderObject in renderObjects)
            {
                renderObjectIndex++;
                if (skipDrawIndices.Contains(renderObjectIndex)) continue;
                renderObject.Draw();
            }

            // The mask is reset after the objects and before the overlays, so a mask set while
            // drawing objects does not apply to the grid, colliders or frame.
            Graphics.getSpriteBatch().resetMask();

            if (drawGrid)
            {
                // Reading DrawLineRect's arguments as x, y, width, height, as the frame edges
                // below use them, each grid line has zero thickness (start is 0) and runs three
                // screens long, from -ScreenHeight or -ScreenWidth. Vertical lines cover x from 0
                // down to just above -ScreenWidth and from distance up to just under
                // 2·ScreenWidth. Horizontal lines do the same in y. Despite their names, top holds
                // an x and left holds a y.
                var start = 0;
                // Spacing in pixels, for example 16 × 2 = 32 after SetGridProperty picked a scale
                // of 2.
                var distance = (int)(distanceOfGrid * distanceScale);
                //垂直罫線(右半分)
                for (var top = distance; top < Graphics.ScreenWidth * 2 - 1; top += distance)
                {
                    Graphics.DrawLineRect(top, -Graphics.ScreenHeight, start, Graphics.ScreenHeight * 3, gridColor.R, gridColor.G, gridColor.B, gridColor.A);
                }
                //垂直罫線(左半分)
                for (var top = 0; top > -Graphics.ScreenWidth + 1; top -= distance)
                {
                    Graphics.DrawLineRect(top, -Graphics.ScreenHeight, start, Graphics.ScreenHeight * 3, gridColor.R, gridColor.G, gridColor.B, gridColor.A);
                }
                //水平罫線(右半分)
                for (var left = distance; left < Graphics.ScreenHeight * 2 - 1; left += distance)
                {
                    Graphics.DrawLineRect(-Graphics.ScreenWidth, left, Graphics.ScreenWidth * 3, start, gridColor.R, gridColor.G, gridColor.B, gridColor.A);
                }
                //水平罫線(左半分)
                for (var left = 0; left > -Graphics.ScreenHeight + 1; left -= distance)
                {
                    Graphics.DrawLineRect(-Graphics.ScreenWidth, left, Graphics.ScreenWidth * 3, start, gridColor.R, gridColor.G, gridColor.B, gridColor.A);
                }
            }

            // Collider outlines are drawn only when ShouldDrawCollider is set. Initialize resets
            // it to false.
            if (ShouldDrawCollider)
            {
                foreach (var renderObject in renderObjects)
                {
                    renderObject.DrawTouchCollider();
                }
            }

            // Draws a frame just outside the screen area. With thickness 1, width is
            // ScreenWidth+1. The left edge is at x −1 and the right edge at x ScreenWidth. The
            // bottom edge is at y ScreenHeight and the top edge at y −2. The frame encloses pixels
            // 0..ScreenWidth−1 and 0..ScreenHeight−1.
            if (IsPreview)
            {
                var width = Graphics.ScreenWidth + screenFrameLineThickness;
                var height = Graphics.ScreenHeight + screenFrameLineThickness;
                Graphics.DrawLineRect(-screenFrameLineThickness, -screenFrameLineThickness - 1, width, screenFrameLineThickness, screenFrameLineColor.R, screenFrameLineColor.G, screenFrameLineColor.B, screenFrameLineColor.A);
                Graphics.DrawLineRect(-screenFrameLineThickness, -screenFrameLineThickness, screenFrameLineThickness, height, screenFrameLineColor.R, screenFrameLineColor.G, screenFrameLineColor.B, screenFrameLineColor.A);
                Graphics.DrawLineRect(-screenFrameLineThickness, -screenFrameLineThickness + height, width, screenFrameLineThickness, screenFrameLineColor.R, screenFrameLineColor.G, screenFrameLineColor.B, screenFrameLineColor.A);
                Graphics.DrawLineRect(-screenFrameLineThickness + width, -screenFrameLineThickness, screenFrameLineThickness, height, screenFrameLineColor.R, screenFrameLineColor.G, screenFrameLineColor.B, screenFrameLineColor.A);
            }
        }

        public void ClearSkipDrawIndices()
        {
            skipDrawIndices.Clear();
        }

        /// <summary>
        /// Marks the layout visible, shows every top-level object, and then restores the saved
        /// selection. Restoring after the objects are shown makes it the last selection change in
        /// this call. Sound is switched afterward, and only outside previews.
        /// </summary>
        public void Show()
        {
            rootVisibility = true;
            foreach (var renderObject in renderObjects)
            {
                renderObject.Show();
            }
            RestoreSelectedIndex();

            // プレビュー中はBGM変更不要
            if (IsPreview)
                return;

            // BGM変更前に、現在再生中の曲を取得
            previousBgm = null;
            // The currently playing BGM is captured before any change so Hide can resume it. It is
            // captured even when this layout sets no BGM, but Hide uses it only when bgmGuid is
            // set.
            previousBgm = Audio.GetNowBgm(false);

            // The stop GUID stops the BGM and a resolved sound replaces it. With an Empty GUID, or
            // a GUID that did not resolve, the current music keeps playing.
            if (bgmGuid == LayoutDrawerPreview.stopBgmGuid)
            {
                Audio.StopBgm();
            }
            else if (bgm != null)
            { 
                Audio.PlayBgm(bgm);
            }

            // BGS変更前に、現在再生中の曲を取得
            previousBgs = null;
            previousBgs = Audio.GetNowBgs();

            // BGS follows the same rule as BGM, including the shared stop GUID.
            if (bgsGuid == LayoutDrawerPreview.stopBgmGuid)
            {
                Audio.StopBgs();
            }
            else if (bgs != null)
            { 
                Audio.PlayBgs(bgs);
            }
        }

        public void ShowContainer()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.ShowContainer();
            }
        }

        /// <summary>
        /// Saves the selection before the objects are hidden, so GetSelectIndex still reads it from
        /// the open layout. With immediate set, each object uses HideWithNotAnimation instead of
        /// its animated Hide.
        /// </summary>
        public void Hide(bool immediate = false)
        {
            rootVisibility = false;
            SaveSelectedIndex();
            foreach (var renderObject in renderObjects)
            {
                if (immediate)
                {
                    renderObject.HideWithNotAnimation();
                }
                else
                {
                    renderObject.Hide();
                }
            }

            // プレビュー中はBGM変更不要
            if (IsPreview)
                return;

            // Sound is restored only if this layout changed it, meaning bgmGuid is not Empty; the
            // stop GUID counts as a change. A saved track is replayed. If nothing was playing at
            // Show, the BGM is stopped. A saved track whose rom is null leaves the BGM as it is.
            if (bgmGuid != Guid.Empty)
            {
                if (previousBgm != null)
                {
                    var soundResource = previousBgm.rom;
                    if (soundResource != null)
                    {
                        Audio.PlayBgm(soundResource);
                    }
                }
                else
                {
                    Audio.StopBgm();
                }
            }

            // Same rule for BGS, using the track captured by Show.
            if (bgsGuid != Guid.Empty)
            {
                if (previousBgs != null)
                {
                    var soundResource = previousBgs.rom;
                    if (soundResource != null)
                    {
                        Audio.PlayBgs(soundResource);
                    }
                }
                else
                {
                    Audio.StopBgs();
                }
            }

            // After these are cleared, a second Hide without a Show in between finds null and
            // stops the sound on every channel this layout set.
            previousBgm = null;
            previousBgs = null;
        }

        public void HideContainer()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.HideContainer();
            }
        }

        /// <summary>
        /// Returns true if any top-level object reports a lock on itself or its children.
        /// </summary>
        public bool IsLocked()
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.IsLockedWithChildern()) return true;
            }
            return false;
        }

        public void Lock()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.Lock();
            }
        }

        public void UnLock()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.UnLock();
            }
        }

        /// <summary>
        /// Counting through the loop picks renderObjects[index]. A negative or out-of-range index
        /// returns Vector2.Zero.
        /// </summary>
        public Vector2 GetAutoSizeMargin(int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    return renderObject.GetAutoSizeMargin();
                }
                count++;
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// Returns true at the first top-level object that reports a touch at the position.
        /// </summary>
        public bool IsTouchingAnything(SharpZalvabexMath.Vector2 position)
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.IsTouchingAnything(position)) return true;
            }
            return false;
        }

        /// <summary>
        /// Tests only the object at the given position in renderObjects. Any other index returns
        /// false.
        /// </summary>
        public bool IsTouchingAnything(SharpZalvabexMath.Vector2 position, int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index && renderObject.IsTouchingAnything(position))
                {
                    return true;
                }
                count++;
            }
            return false;
        }

        /// <summary>
        /// Returns true if any top-level object reports a decision made by touch.
        /// </summary>
        public bool HaveDecidedByTouch()
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.HaveDecidedByTouch()) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first result whose Item1 is true. (false, -1) means no object reported a
        /// forced sub-container touch.
        /// </summary>
        public Tuple<bool, int> ForceUpdateSubContainerTouch()
        {
            foreach (var renderObject in renderObjects)
            {
                var result = renderObject.ForceUpdateSubContainerTouch();
                if (result.Item1) return result;
            }
            return new Tuple<bool, int>(false, -1);
        }

        public void CreateBattleContent()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.CreateBattleContent();
            }
        }

        /// <summary>
        /// Falls back to None when no object has a selected menu item.
        /// </summary>
        public MenuSettings.MenuItem.ActionType GetSelectAction()
        {
            return GetSelectMenuItem()?.actionTypes ?? MenuSettings.MenuItem.ActionType.None;
        }

        /// <summary>
        /// Returns the menu item from the first top-level subtree that has one, or null.
        /// </summary>
        public MenuSettings.MenuItem GetSelectMenuItem() {
            foreach (var renderObject in renderObjects)
            {
                var actionTypes = renderObject.GetMenuItemWithChildren();
                if (actionTypes != null) return actionTypes;
            }
            return null;
        }

        /// <summary>
        /// Looks only at the object at the given position, and returns None when that object has no
        /// item or its item's action is None.
        /// </summary>
        public MenuSettings.MenuItem.ActionType GetSelectAction(int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    var actionTypes = renderObject.GetMenuItemWithChildren()?.actionTypes ?? MenuSettings.MenuItem.ActionType.None;
                    if (actionTypes != MenuSettings.MenuItem.ActionType.None) return actionTypes;
                }
                count++;
            }
            return MenuSettings.MenuItem.ActionType.None;
        }

        /// <summary>
        /// Here index is passed down to every object rather than selecting one. The first action
        /// that is not None wins.
        /// </summary>
        public MenuSettings.MenuItem.ActionType GetAction(int index)
        {
            foreach (var renderObject in renderObjects)
            {
                var actionType = renderObject.GetActionWithChildern(index);
                if (actionType != MenuSettings.MenuItem.ActionType.None) return actionType;
            }
            return MenuSettings.MenuItem.ActionType.None;
        }

        /// <summary>
        /// Returns the first pair whose action is not None. (None, null) means no object is taking
        /// input.
        /// </summary>
        public Tuple<MenuSettings.MenuItem.ActionType, AbstractRenderObject> GetInputtingActionAndObject()
        {
            foreach (var renderObject in renderObjects)
            {
                var tmp = renderObject.GetInputtingActionAndObjectWithChildern();
                if (tmp.Item1 != MenuSettings.MenuItem.ActionType.None) return tmp;
            }
            return new Tuple<MenuSettings.MenuItem.ActionType, AbstractRenderObject>(MenuSettings.MenuItem.ActionType.None, null);
        }

        /// <summary>
        /// Returns true if any top-level object or one of its children is visible.
        /// </summary>
        public bool IsAnytingVisible()
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.IsVisibleWithChildern()) return true;
            }
            return false;
        }

        /// <summary>
        /// For the object at the given position, a false IsVisibleBySwitch gives false regardless
        /// of what its children report.
        /// </summary>
        public bool IsAnytingVisible(int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {

                    if (!renderObject.IsVisibleBySwitch) return false;

                    if (renderObject.IsVisibleWithChildern())
                    {
                        return true;
                    }
                }
                count++;
            }
            return false;
        }

        /// <summary>
        /// Returns true while any top-level subtree is in an in or out animation.
        /// </summary>
        public bool IsAnytingInOutAnimating()
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.IsInOutAnimatingWithChildern()) return true;
            }
            return false;
        }

        public bool IsAnytingInOutAnimating(int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    if (renderObject.IsInOutAnimatingWithChildern())
                    {
                        return true;
                    }
                }
                count++;
            }
            return false;
        }

        public bool HasHideContainerOption()
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.HasHideContainerOption()) return true;
            }
            return false;
        }

        public bool HasCloseContainerOption()
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.HasCloseContainerOption()) return true;
            }
            return false;
        }

        /// <summary>
        /// With no containers, the result is true. Otherwise only the first container's flag is
        /// consulted, even when there are several.
        /// </summary>
        public bool IsHideMyself()
        {
            if (menuContainers.Count == 0)
            {
                return true;
            }
            return menuContainers[0].MenuItem.hidMyselfWhenOhterMenuOpen;
        }

        /// <summary>
        /// Asks only the object at the given position. An out-of-range index gives false.
        /// </summary>
        public bool ContainSpecialTextType(SpecialTextRenderer.SpecialTexts specialText, int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    return renderObject.HasSpecialText(specialText);
                }
                count++;
            }
            return false;
        }
        public bool ContainLayoutType(MenuSettings.MenuItem.LayoutType layoutType, int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    return renderObject.ContainLayoutType(layoutType);
                }
                count++;
            }
            return false;
        }

        /// <summary>
        /// The default of -1 matches the value Initialize uses.
        /// </summary>
        public void ConfigureContentProperty(int maximumContent = -1)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.ConfigureContentProperty(maximumContent);
            }
        }

        /// <summary>
        /// Configures only the object at the given position, and does nothing for an out-of-range
        /// index.
        /// </summary>
        public void ConfigureContentProperty(int maximumContent, int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    renderObject.ConfigureContentProperty(maximumContent);
                }
                count++;
            }
        }

        public void ConfigureContentProperty(int maximumContent, int index, bool updateRenderPanelIndex)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    renderObject.ConfigureContentProperty(maximumContent, updateRenderPanelIndex);
                }
                count++;
            }
        }

        /// <summary>
        /// Unlike the index overloads, this one configures every top-level object that has the
        /// special text, not just the first.
        /// </summary>
        public void ConfigureContentProperty(int maximumContent, bool updateRenderPanel, SpecialTextRenderer.SpecialTexts specialText)
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.HasSpecialText(specialText))
                {
                    renderObject.ConfigureContentProperty(maximumContent, updateRenderPanel);
                }
            }
        }

        /// <summary>
        /// An index at or past the end of menuContainers does nothing. Otherwise the chosen
        /// container is passed to every top-level object.
        /// </summary>
        public void ConfigureMenuContainerContentProperty(int maximumContent, int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return;
            var node = menuContainers[menuContainerIndex];
            foreach (var renderObject in renderObjects)
            {
                renderObject.ConfigureContentProperty(maximumContent, node);
            }
        }

        /// <summary>
        /// Passes the content to every top-level object in list order.
        /// </summary>
        public void UpdateGameContent(AbstractRenderObject.GameContent gameContent, bool skipBattleReplace = false)
        {
            for(int i = 0; i < renderObjects.Count; ++i) {
                renderObjects[i].UpdateGameContent(gameContent, skipBattleReplace);
            }
        }

        public void ResetSubMenuContainerRenderStatus()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.ResetSubMenuContainerRenderStatus();
            }
        }

        /// <summary>
        /// An index at or past the end does nothing. Otherwise the call goes only to that
        /// container.
        /// </summary>
        public void ChangeSubMenuContainerRenderStatus(AbstractRenderObject.RenderStatus renderStatus, bool overrride, int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return;
            menuContainers[menuContainerIndex].ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
        }

        public void ChangeSubMenuContainerRenderStatus(AbstractRenderObject.RenderStatus renderStatus, bool overrride)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
            }
        }

        public void ChangeResultVisible(AbstractRenderObject.GameContent gameContent)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.ChangeBattleResultVisible(gameContent);
            }
        }

        public void SkipContentRendering(bool skip)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.SkipContentRendering(skip);
            }
        }

        /// <summary>
        /// Item2 marks that an object reported a selection. With no report, 0 is returned, which
        /// matches a real first-item selection.
        /// </summary>
        public int GetSelectIndex()
        {
            foreach (var renderObject in renderObjects)
            {
                var ret = renderObject.GetSelectIndexWithChildern();
                if (ret.Item2) return ret.Item1;
            }
            return 0;
        }

        /// <summary>
        /// Unlike GetSelectIndex, this returns -1 when no object reports hovering.
        /// </summary>
        public int GetHoveringIndex()
        {
            foreach (var renderObject in renderObjects)
            {
                var ret = renderObject.GetHoveringIndexWithChildern();
                if (ret.Item2) return ret.Item1;
            }
            return -1;
        }

        /// <summary>
        /// Both bounds are checked here. Out of range gives (-1, false) instead of throwing.
        /// </summary>
        public Tuple<int,bool> GetHoveringIndexIgnoringFocus(int menuContainerIndex)
        {
            if (menuContainerIndex < 0 || menuContainerIndex >= menuContainers.Count) return new Tuple<int, bool>(-1, false);

            var menuContainer = menuContainers[menuContainerIndex];
            return menuContainer.GetHoveringIndexIgnoringFocus();
        }

        /// <summary>
        /// Every top-level object is asked for the selection within the chosen container. 0 is
        /// returned for a bad index or when no object answers.
        /// </summary>
        public int GetSelectIndex(int menuContainerIndex)
        {
            if (menuContainerIndex < 0 || menuContainerIndex >= menuContainers.Count) return 0;
            var menuContainer = menuContainers[menuContainerIndex];
            foreach (var renderObject in renderObjects)
            {
                var ret = renderObject.GetSelectIndexWithChildern(menuContainer);
                if (ret.Item2) return ret.Item1;
            }
            return 0;
        }

        public bool IsUpdateSubContainerRenderStatus()
        {
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.IsUpdateSubContainerRenderStatus()) return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the same index to every top-level object and its children.
        /// </summary>
        public void SetSelectIndex(int index)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.SetSelectIndexWithChildern(index);
            }
        }

        /// <summary>
        /// Returns the page from the first object that reports one, or 0.
        /// </summary>
        public int GetMenuPage()
        {
            foreach (var renderObject in renderObjects)
            {
                var ret = renderObject.GetMenuPageWithChildern();
                if (ret.Item2) return ret.Item1;
            }
            return 0;
        }

        /// <summary>
        /// Targets one container directly. An index at or past the end is ignored.
        /// </summary>
        public void SetSelectIndex(int index, int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return;
            menuContainers[menuContainerIndex].SetSelectIndexWithChildern(index);
        }

        public bool IsSelectedFirstPage(int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return false;
            return menuContainers[menuContainerIndex].IsSelectedFirstPage();
        }

        public bool IsSelectedLastPage(int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return false;
            return menuContainers[menuContainerIndex].IsSelectedLastPage();
        }

        public bool PressNextPage(int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return false;
            return menuContainers[menuContainerIndex].PressNextPage();
        }

        public bool PressPreviousPage(int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return false;
            return menuContainers[menuContainerIndex].PressPreviousPage();
        }

        public bool MovedPage(int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return false;
            return menuContainers[menuContainerIndex].MovedPage();
        }

        /// <summary>
        /// Returns the first positive maximum found across top-level objects. 0 covers both a bad
        /// index and a container that reports nothing.
        /// </summary>
        public int GetMaximumSelectIndex(int menuContainerIndex = 0)
        {
            if (menuContainerIndex >= menuContainers.Count) return 0;
            var menuContainer = menuContainers[menuContainerIndex];
            foreach (var renderObject in renderObjects)
            {
                var maximum = renderObject.GetMaximumSelectIndexWithChildern(menuContainer);
                if (maximum > 0) return maximum;
            }
            return 0;
        }

        /// <summary>
        /// Sends the flag and sub container index to every top-level object.
        /// </summary>
        public void EnableSubContainer(bool enable, int subContainerIndex)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.EnableSubContainerWithChildern(enable, subContainerIndex);
            }
        }

        public void EnableSubContainer(bool enable, int subContainerIndex, int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return;
            menuContainers[menuContainerIndex].EnableSubContainerWithChildern(enable, subContainerIndex);
        }

        public void EnableSubContainerPageIndex(bool enable, int subContainerPageIndex, int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return;
            menuContainers[menuContainerIndex].EnableSubContainerPageIndexWithChildern(enable, subContainerPageIndex);
        }

        public void EnableLoopPage(bool enable)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.EnableLoopPage(enable);
            }
        }
        /// <summary>
        /// Every top-level object receives the GUID of the layout to mark as selecting.
        /// </summary>
        public void SetSelectingLayout(Guid guid)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.SetSelectingRenderObject(guid);
            }
        }

        public void EnableSelectAll(bool enableSelectAll)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.EnableSelectAll(enableSelectAll);
            }
        }

        public void EnableSelectMulti(bool enableSelectMulti, int selectedCount)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.EnableSelectMulti(enableSelectMulti, selectedCount);
            }
        }

        /// <summary>
        /// Only an index below the container count is forwarded.
        /// </summary>
        public void ForceBlinkSubContainer(bool forceUseBlinker, int subContianerIndex, int menuContainerIndex)
        {
            if (menuContainers.Count > menuContainerIndex)
            {
                menuContainers[menuContainerIndex].ForceBlinkSubContainer(forceUseBlinker, subContianerIndex);
            }
        }

        public Guid GetSelectOpenLayoutGuid()
        {
            foreach (var renderObject in renderObjects)
            {
                var guid = renderObject.GetSelectOpenLayoutGuid();
                if (guid != Guid.Empty)
                {
                    return guid;
                }
            }
            return Guid.Empty;
        }

        public Guid GetLayoutStateGuid()
        {
            foreach (var renderObject in renderObjects)
            {
                var guid = renderObject.GetLayoutStateGuid();
                if (guid != Guid.Empty)
                {
                    return guid;
                }
            }
            return Guid.Empty;
        }

        public void SetLayoutStateGuid(Guid guid)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.SetLayoutStateGuid(guid);
            }
        }

        /// <summary>
        /// Translates a position in renderObjects into a position in menuContainers. With [Image,
        /// MenuContainer, Text, MenuContainer] and no nested containers, position 3 maps to 1. A
        /// non-container or out-of-range position gives -1.
        /// </summary>
        public int GetMenuContainerIndex(int renderObjectIndex)
        {
            if (renderObjectIndex < 0 || renderObjects.Count <= renderObjectIndex) return -1;
            var menuContainer = renderObjects[renderObjectIndex] as MenuContainer;
            if (menuContainer != null)
            {
                return menuContainers.IndexOf(menuContainer);
            }
            return -1;
        }

        /// <summary>
        /// Every container is told its focus state, true only at menuContainerIndex.
        /// selectMenuContainer moves only when the index is in range; otherwise every container
        /// loses focus and the selection stays.
        /// </summary>
        public void ChangeFocusMenuContainer(bool forceSelected, int menuContainerIndex)
        {
            for (var i = 0; i < menuContainers.Count; ++i)
            {
                menuContainers[i].ChangeFocus(i == menuContainerIndex, forceSelected);
                if (i == menuContainerIndex)
                {
                    selectMenuContainer = menuContainers[i];
                }
            }
        }

        public bool IsFocusedMenuContainer(int menuContainerIndex)
        {
            if (menuContainerIndex >= menuContainers.Count) return false;
            return menuContainers[menuContainerIndex].IsFocused();
        }

        /// <summary>
        /// Behaves like a single call on the container at menuContainerIndex. An index outside the
        /// list changes nothing.
        /// </summary>
        public void EnableAutoInputUpdate(bool autoInputUpdate, int menuContainerIndex)
        {
            for (var i = 0; i < menuContainers.Count; ++i)
            {
                if (i == menuContainerIndex)
                {
                    menuContainers[i].EnableAutoUpdateInput(autoInputUpdate);
                    // break しない（裏で呼んでる処理(GetFocusedMenuContainerIndex() など)の都合）
                }
            }
        }

        public void GoNextSubContainer(int menuContainerIndex)
        {
            if (menuContainers.Count > menuContainerIndex)
            {
                menuContainers[menuContainerIndex].GoNextSubContainer();
            }
        }

        /// <summary>
        /// Same target as GoNextSubContainer, but the input type is passed through to decide how
        /// the move happens.
        /// </summary>
        public void GoNextSubPanel(AbstractRenderObject.NextInputTypes nextInputType, int menuContainerIndex)
        {
            if (menuContainers.Count > menuContainerIndex)
            {
                menuContainers[menuContainerIndex].GoNextSubContainer(nextInputType);
            }
        }

        /// <summary>
        /// Behaves like a single call on the chosen container. Out of range does nothing.
        /// </summary>
        public void GoPreviousSubPanel(int menuContainerIndex)
        {
            for (var i = 0; i < menuContainers.Count; ++i)
            {
                if (i == menuContainerIndex)
                {
                    menuContainers[i].GoPreviousSubContainer();
                }
            }
        }

        /// <summary>
        /// With findFromAllContainers set, the result is a position in renderObjects and only
        /// top-level containers are checked. Otherwise it is a position in menuContainers, nested
        /// ones included. 0 is also returned when no container is focused.
        /// </summary>
        public int GetFocusedMenuContainerIndex(bool findFromAllContainers = false)
        {
            if (findFromAllContainers)
            {
                for (var i = 0; i < renderObjects.Count; ++i)
                {
                    var menuContainer = renderObjects[i] as MenuContainer;
                    if (menuContainer != null && menuContainer.IsFocused())
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (var i = 0; i < menuContainers.Count; ++i)
                {
                    if (menuContainers[i].IsFocused())
                    {
                        return i;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Only top-level containers are reached here. Nested containers are not visited by this
        /// loop.
        /// </summary>
        public void SetCursorVisible(bool state)
        {
            foreach (var renderObject in renderObjects)
            {
                var menuContainer = renderObject as MenuContainer;
                if (menuContainer != null)
                {
                    menuContainer.SetCursorVisible(state);
                }
            }
        }

        /// <summary>
        /// Returns Vector2.Zero when the index is out of range or the chosen object reports no text
        /// size.
        /// </summary>
        public Vector2 GetTextScaledSize(int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    var scaledSize = renderObject.GetTextScaledSize();
                    if (scaledSize.Item1) return scaledSize.Item2;
                }
                count++;
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// Returns 1, a neutral scale, when the index is out of range or the object reports no
        /// scale.
        /// </summary>
        public float GetTextScale(int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    var ret = renderObject.GetTextScale();
                    if (ret.Item1) return ret.Item2;
                }
                count++;
            }
            return 1;
        }

        /// <summary>
        /// Returns null when the chosen object has no text drawer.
        /// </summary>
        public TextDrawer GetTextDrawer(int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    var drawer = renderObject.GetTextDrawer();
                    if (drawer != null)
                        return drawer;
                }
                count++;
            }
            return null;
        }

        /// <summary>
        /// Searches depth-first, checking each object before its children. An index below 0 matches
        /// every object, which is how the recursive call searches all children. At top level only
        /// the chosen position is searched. The first TextPanel holding the event object is
        /// returned.
        /// </summary>
        public AbstractRenderObject GetTextDrawerObject(int index, AbstractRenderObject.Events usage, List<AbstractRenderObject> items = null)
        {
            if (items == null) items = renderObjects;
            var count = 0;
            foreach (var renderObject in items)
            {
                if (index < 0 || count == index)
                {
                    var textPanel = renderObject as TextPanel;
                    if (textPanel != null) {
                        if(renderObject.HasEventObject(usage)) {
                            return renderObject;
                        }
                    }

                    var drawer = GetTextDrawerObject(-1, usage, renderObject.Children);
                    if (drawer != null)
                        return drawer;
                }
                count++;
            }
            return null;
        }

        /// <summary>
        /// Enables or disables scrolling only on the object at the given position.
        /// </summary>
        public void EnableScrollText(bool enable, int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    renderObject.EnableScrollText(enable);
                }
                count++;
            }
        }

        /// <summary>
        /// An out-of-range index counts as out of screen and returns true.
        /// </summary>
        public bool IsTextOutOfScrren(int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    return renderObject.IsTextOutOfScreen();
                }
                count++;
            }
            return true;
        }

        /// <summary>
        /// Every top-level object refreshes its special render objects.
        /// </summary>
        public void UpdateSpecialRenderObject()
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.UpdateSpecialRenderObject();
            }
        }

        /// <summary>
        /// containerIndex is passed through to the object at position index, which decides which
        /// name plate to show.
        /// </summary>
        public void ShowRenderNamePlate(int containerIndex, int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    renderObject.ShowNamePlate(containerIndex);
                }
                count++;
            }
        }

        public void HideRenderNamePlate(int containerIndex, int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    renderObject.HideNamePlate(containerIndex);
                }
                count++;
            }
        }

        public void ForceHideNamePlate(int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    renderObject.ForceHideNamePlate();
                }
                count++;
            }
        }

        /// <summary>
        /// Works on the first menu container only, and a slider at the index takes priority over a
        /// spin. v applies only to the slider. For a spin bound to a variable, a numeric variable
        /// value overwrites the display; otherwise the display value is written into the variable.
        /// </summary>
        public void SetSliderValueAllowModification(int index, bool v)
        {
            if (menuContainers.Count == 0) return;
            var panel = menuContainers[0].GetSliderPanel(index);
            if (panel != null) {
                panel.sliderRender.AllowSetVariable = v;
                return;
            }

            var spinPanel = menuContainers[0].GetSpinPanel(index);
            if((spinPanel != null) && !string.IsNullOrEmpty(spinPanel.MenuItem.spinVariable)) {
                // タイミングが変わった時点で、入力欄に表示されている値を変数に反映する
                // 数値入力中で変数を変更中だった場合、変数値が再度入力欄に反映されるので、表示値をバックアップとして保持しておく
                // 数値入力欄の値の変数反映処理をコールしないと、数値入力欄に表示されている値と変数がずれる。

                // 数値入力欄の値を変数に反映するかどうか、変数値を取得してチェック
                Variable spinVar = GameMain.instance.data.system.GetVariableReference(spinPanel.MenuItem.spinVariable);
                double spinVal = 0;
                // A missing variable reference yields false here, so the else branch writes the
                // displayed value into the variable.
                var res = spinVar?.tryParseDouble(out spinVal) ?? false;
                if(res) {
                    // The cast truncates toward zero, so 3.7 shows as 3 and -2.5 as -2.
                    spinPanel.spinRender.SetValue((int)spinVal);
                } else {
                    // 変数に値が入っていないか、または数値で解釈できない

                    // 表示を更新する前に値の取得
                    Int32 spinPanelVal      = spinPanel.spinRender.Value;

                    // 変数値を数値入力欄のもので更新
                    GameMain.instance.data.system.SetVariable(spinPanel.MenuItem.spinVariable, spinPanelVal);
                }
            }
            
        }

        /// <summary>
        /// Like SetSliderValueAllowModification, this checks the first container only, and a slider
        /// wins over a spin at the same index.
        /// </summary>
        public void ResetSliderValueFromMenuItem(int index)
        {
            if (menuContainers.Count > 0)
            {
                var panel = menuContainers[0].GetSliderPanel(index);
                if (panel != null) {
                    panel.sliderRender.ResetFromMenuItem();
                    return;
                }
                var spinPanel = menuContainers[0].GetSpinPanel(index);
                if (spinPanel != null) {
                    spinPanel.spinRender.ResetFromMenuItem();
                    return;
                }
            }
        }

        /// <summary>
        /// A negative child result means not found, and the first non-negative value wins, so a
        /// real 0 counts as found. -0 is the integer zero, so 0 is returned when nothing matches.
        /// </summary>
        public float GetSelectSliderValue()
        {
            foreach (var renderObject in renderObjects)
            {
                var value = renderObject.GetSelectSliderValueWithChildern();
                if (value >= 0) return value;
            }
            return -0;
        }

        /// <summary>
        /// Same rule: the first non-negative slider value at that index across top-level objects,
        /// else 0.
        /// </summary>
        public float GetSliderValueWithIndex(int index)
        {
            foreach (var renderObject in renderObjects)
            {
                var value = renderObject.GetSliderValueWithChildern(index);
                if (value >= 0) return value;
            }
            return 0;
        }

        /// <summary>
        /// Looks only under the object at objectIndex. 0 is returned if it has no such slider,
        /// which matches a real value of 0.
        /// </summary>
        public float GetSliderValueWithIndex(int index, int objectIndex)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == objectIndex)
                {
                    var value = renderObject.GetSliderValueWithChildern(index);
                    if (value >= 0) return value;
                }
                count++;
            }
            return 0;
        }

        /// <summary>
        /// The maximum follows the same rule as the value: negative means absent, and the fallback
        /// is 0.
        /// </summary>
        public float GetSliderMamixmumValueWithIndex(int index)
        {
            foreach (var renderObject in renderObjects)
            {
                var value = renderObject.GetSliderMaximumValueWithChildern(index);
                if (value >= 0) return value;
            }
            return 0;
        }

        public float GetSliderMamixmumValueWithIndex(int index, int objectIndex)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == objectIndex)
                {
                    var value = renderObject.GetSliderMaximumValueWithChildern(index);
                    if (value >= 0) return value;
                }
                count++;
            }
            return 0;
        }

        /// <summary>
        /// Every top-level object receives the value and applies it to its slider at that index, if
        /// any.
        /// </summary>
        public void SetSliderValueWithIndex(float value, int index)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.SetSliderValueWithChildern(value, index);
            }
        }

        public void SetSliderValueWithIndex(float value, int index, int objectIndex)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == objectIndex)
                {
                    renderObject.SetSliderValueWithChildern(value, index);
                }
                count++;
            }
        }

        /// <summary>
        /// Spin values use the same rule as sliders: the first non-negative result wins, else 0.
        /// </summary>
        public int GetSpinValueWithIndex(int index)
        {
            foreach (var renderObject in renderObjects)
            {
                var value = renderObject.GetSpinValueWithChildern(index);
                if (value >= 0) return value;
            }
            return 0;
        }

        public int GetSpinValueWithIndex(int index, int objectIndex)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == objectIndex)
                {
                    var value = renderObject.GetSpinValueWithChildern(index);
                    if (value >= 0) return value;
                }
                count++;
            }
            return 0;
        }

        /// <summary>
        /// Sends the value to every top-level object.
        /// </summary>
        public void SetSpinValueWithIndex(int value, int index)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.SetSpinValueWithChildern(value, index);
            }
        }

        public void SetSpinValueWithIndex(int value, int index, int objectIndex)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == objectIndex)
                {
                    renderObject.SetSpinValueWithChildern(value, index);
                }
                count++;
            }
        }

        /// <summary>
        /// Sends the new sub container count and size to every top-level object.
        /// </summary>
        public void ChangeMenuSubContainerAmount(int amount, Vector2 menuSubContainerSize)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.ChangeMenuSubContainerAmount(amount, menuSubContainerSize);
            }
        }

        public void ChangeMenuSubContainerAmount(int amount, Vector2 menuSubContainerSize, int index)
        {
            var count = 0;
            foreach (var renderObject in renderObjects)
            {
                if (count == index)
                {
                    renderObject.ChangeMenuSubContainerAmount(amount, menuSubContainerSize);
                }
                count++;
            }
        }

        /// <summary>
        /// Starts from an empty skip list, so earlier skips are dropped. Objects tagged None are
        /// always drawn, and objects with any other non-matching tag are skipped. For [Top, None,
        /// Bottom] and Top, position 2 is skipped.
        /// </summary>
        public void SkipDrawingWithTagPosition(AbstractRenderObject.TagPositions tagPosition, AbstractRenderObject.Events layoutEvent)
        {
            var index = 0;
            ClearSkipDrawIndices();

            foreach (var renderObject in renderObjects)
            {
                var position = renderObject.GetTagPosition();
                if (position != tagPosition && position != AbstractRenderObject.TagPositions.None)
                {
                    skipDrawIndices.Add(index);
                }
                index++;
            }
        }

        /// <summary>
        /// Three fallbacks in order: the first object whose tag matches, then the first object
        /// holding the event object, then the first container, and finally 0. With [Text,
        /// MenuContainer(Bottom)], a request for Top with no event object returns 1 from the
        /// container pass.
        /// </summary>
        public int GetIndexWithTagPosition(AbstractRenderObject.TagPositions tagPosition, AbstractRenderObject.Events layoutEvent)
        {
            var index = 0;

            foreach (var renderObject in renderObjects)
            {
                // 選択肢とインの場合は、コンテナのみに限定してタグを探す
                if (layoutEvent == AbstractRenderObject.Events.Inn || layoutEvent == AbstractRenderObject.Events.Selection)
                {
                    var menuContainer = renderObject as MenuContainer;
                    if (menuContainer == null)
                    {
                        // The index still advances for passed-over objects, so the result is
                        // always a position in renderObjects.
                        index++;
                        continue;
                    }
                }
                var position = renderObject.GetTagPosition();
                if (position == tagPosition)
                {
                    return index;
                }
                index++;
            }

            // Second pass: no tag matched, so the first object holding the event object is used.
            index = 0;
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.HasEventObject(layoutEvent))
                {
                    return index;
                }
                index++;
            }

            // Third pass: the first object that is a container.
            index = 0;
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.IsContainer())
                {
                    return index;
                }
                index++;
            }
            // Also returned for an empty list, so callers get 0 whether or not a match exists.
            return 0;
        }

        /// <summary>
        /// Builds the telop skip list in two passes. The first pass appends to any positions
        /// already listed; it does not clear first. It keeps its result when a TelopText object
        /// exists while not scrolling, or a TelopScrollText object exists while scrolling.
        /// Otherwise the second pass rebuilds by event objects, and if that finds no text either,
        /// every object is drawn.
        /// </summary>
        public void SkipDrawingWithTagTelop(bool useBacground, bool useImage, bool isScrolling)
        {
            var index = 0;
            var isSkipScrollText = false;

            foreach (var renderObject in renderObjects)
            {
                var tag = renderObject.GetTagTelop();
                // The background is skipped when not wanted. Example: [bg, TelopText,
                // TelopScrollText] with background, image and no scrolling skips only position 2.
                if (tag == AbstractRenderObject.TagTelop.TelopBackgroung && useBacground == false)
                {
                    skipDrawIndices.Add(index);
                }
                if (tag == AbstractRenderObject.TagTelop.TelopText)
                {
                    if (isScrolling)
                    {
                        skipDrawIndices.Add(index);
                    }
                    else
                    {
                        // スクロールテロップしかないパターンなので、
                        isSkipScrollText = true;
                    }
                }
                if (tag == AbstractRenderObject.TagTelop.TelopScrollText)
                {
                    if (isScrolling == false)
                    {
                        skipDrawIndices.Add(index);
                    }
                    else
                    {
                        // スクロールテロップがあるので、スクロールテロップを描画するが
                        isSkipScrollText = true;
                    }
                }
                // Image objects are skipped when images are off, independent of their tag.
                if (renderObject.HasEventObject(AbstractRenderObject.Events.TelopImage) && useImage == false)
                {
                    skipDrawIndices.Add(index);
                }
                index++;
            }

            // A tagged text matching the scroll mode was found, so the tag-based result stands.
            if (isSkipScrollText)
            {
                return;
            }
            // Second pass, by event objects instead of tags, starting from an empty list.
            ClearSkipDrawIndices();
            index = 0;

            var isSetanyText = false;
            foreach (var renderObject in renderObjects)
            {
                // With images on, image objects are always drawn and are not counted as text.
                if (useImage && renderObject.HasEventObject(AbstractRenderObject.Events.TelopImage))
                {
                    index++;
                    continue;
                }

                // The first TelopText object is drawn and every later one is skipped. Without the
                // background, all other objects are skipped as well.
                if (renderObject.HasEventObject(AbstractRenderObject.Events.TelopText))
                {
                    if (isSetanyText)
                    {
                        skipDrawIndices.Add(index);
                    }
                    isSetanyText = true;
                }
                else if (useBacground == false)
                {
                    skipDrawIndices.Add(index);
                }
                index++;
            }
            // A text object was found, so the event-based result stands.
            if (isSetanyText)
            {
                return;
            }

            // スクロールしかない状態で、背景画像と、テロップ文字欄がない
            ClearSkipDrawIndices();

        }

        /// <summary>
        /// Looks by tag first, then for the first object holding a TelopText event. -1 means
        /// neither was found.
        /// </summary>
        public int GetIndexWithTagTelop(AbstractRenderObject.TagTelop tagTelop)
        {
            var index = 0;
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.GetTagTelop() == tagTelop)
                {
                    return index;
                }
                index++;
            }

            index = 0;
            foreach (var renderObject in renderObjects)
            {
                if (renderObject.HasEventObject(AbstractRenderObject.Events.TelopText))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Every top-level object receives the message sprite flag.
        /// </summary>
        public void EnableMessageSprite(bool enable)
        {
            foreach (var renderObject in renderObjects)
            {
                renderObject.EnableMessageSprite(enable);
            }
        }

        /// <summary>
        /// Snaps toward zero, because C# % keeps the sign of the dividend. With spacing 16, X 37
        /// becomes 32 and X −37 becomes −32 (−37 % 16 is −5).
        /// </summary>
        public Vector2 GetSnapPosition(Vector2 position)
        {
            var distance = (int)(distanceOfGrid * distanceScale);
            var modX = position.X % distance;
            var modY = position.Y % distance;
            return new Vector2(position.X - modX, position.Y - modY);
        }

        /// <summary>
        /// An index below 0 searches all top-level subtrees. Otherwise only the one at that
        /// position is searched. The first match is returned, or null.
        /// </summary>
        public AbstractRenderObject GetRenderObjectWithPositionAnchorTag(string positionAnchorTag, int index = -1)
        {
            var counter = 0;
            foreach (var renderObject in renderObjects)
            {
                if (index < 0 || counter == index)
                {
                    var tmpRenderObject = renderObject.GetRenderObjectWithPositionAnchorTag(positionAnchorTag);
                    if (tmpRenderObject != null)
                    {
                        return tmpRenderObject;
                    }
                }
                counter++;
            }
            return null;
        }

        /// <summary>
        /// Uses the enum member's name as the tag string.
        /// </summary>
        public AbstractRenderObject GetRenderObjectWithPositionAnchorTag(AbstractRenderObject.PositionAnchorTags positionAnchorTag, int index)
        {
            return GetRenderObjectWithPositionAnchorTag(positionAnchorTag.ToString(), index);
        }

        /// <summary>
        /// Same search, with menuIndex passed to each object to narrow the lookup.
        /// </summary>
        public AbstractRenderObject GetRenderObjectWithPositionAnchorTag(string positionAnchorTag, int menuIndex, int index)
        {
            var counter = 0;
            foreach (var renderObject in renderObjects)
            {
                if (index < 0 || counter == index)
                {
                    var tmpRenderObject = renderObject.GetRenderObjectWithPositionAnchorTag(positionAnchorTag, menuIndex);
                    if (tmpRenderObject != null)
                    {
                        return tmpRenderObject;
                    }
                }
                counter++;
            }
            return null;
        }

        public AbstractRenderObject GetRenderObjectWithPositionAnchorTag(AbstractRenderObject.PositionAnchorTags positionAnchorTag, int menuIndex, int index)
        {
            return GetRenderObjectWithPositionAnchorTag(positionAnchorTag.ToString(), menuIndex, index);
        }

        /// <summary>
        /// Takes no -1 wildcard: only an exact position is searched. An out-of-range index returns
        /// an empty list.
        /// </summary>
        public List<AbstractRenderObject> GetRenderObjectsWithPositionAnchorTag(string positionAnchorTag, int index)
        {
            var counter = 0;
            foreach (var renderObject in renderObjects)
            {
                if (counter == index)
                {
                    return renderObject.GetRenderObjectsWithPositionAnchorTag(positionAnchorTag);
                }
                counter++;
            }
            return new List<AbstractRenderObject>();
        }

        public List<AbstractRenderObject> GetRenderObjectsWithPositionAnchorTag(AbstractRenderObject.PositionAnchorTags positionAnchorTag, int index)
        {
            return GetRenderObjectsWithPositionAnchorTag(positionAnchorTag.ToString(), index);
        }

        /// <summary>
        /// Flattens the tree in pre-order: each top-level object is followed by the list its own
        /// ParseNodes returns.
        /// </summary>
        public List<AbstractRenderObject> ParseNodes()
        {
            var ret = new List<AbstractRenderObject>();
            foreach (var renderObject in renderObjects)
            {
                ret.Add(renderObject);
                if (renderObject.Children.Count > 0)
                {
                    ret.AddRange(renderObject.ParseNodes());
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the special text type used by the most TextPanels under the object at index, and
        /// caches it. Ties go to the type seen first in ParseNodes order, because OrderByDescending
        /// is stable. For counts A:2 and B:2 with A seen first, the result is A.
        /// </summary>
        public SpecialTextRenderer.SpecialTexts GetMostMajorContent(int index)
        {
            if (mostMajorContent.ContainsKey(index))
            {
                return mostMajorContent[index];
            }

            // A negative or out-of-range index gives None and is not cached.
            if (index < 0 || index >= renderObjects.Count)
            {
                return SpecialTextRenderer.SpecialTexts.None;
            }

            var nodes = renderObjects[index].ParseNodes();
            var dicContents = new Dictionary<SpecialTextRenderer.SpecialTexts, int>();
            foreach (var node in nodes)
            {
                var textPanel = node as TextPanel;
                if (textPanel != null)
                {
                    var key = textPanel.GetContentType();
                    if (key != SpecialTextRenderer.SpecialTexts.None)
                    {
                        if (!dicContents.ContainsKey(key))
                        {
                            dicContents[key] = 0;
                        }
                        dicContents[key]++;
                    }
                }
            }
            if (dicContents.Count == 0)
            {
                return SpecialTextRenderer.SpecialTexts.None;
            }
            var max = dicContents.OrderByDescending(x => x.Value).First();
            if (max.Value == 0)
            {
                return SpecialTextRenderer.SpecialTexts.None;
            }
            else
            {
                mostMajorContent[index] = max.Key;
                return max.Key;
            }
        }

        //子コンテナの作成
        private void LoadRenderObject(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail)
        {
            // Creates one object per subItem and recurses depth-first, passing the new object as
            // parent. Children are not added to renderObjects. Nested MenuContainers still join
            // menuContainers, in creation order.
            foreach (var subMenuItem in menuItem.subItems)
            {
                AbstractRenderObject renderObject = null;
                switch (subMenuItem.layoutType)
                {
                    case MenuSettings.MenuItem.LayoutType.MenuContainer:
                        {
                            renderObject = new MenuContainer(gameMain, catalog, parent, -1, subMenuItem, selectMenuContainer == null, isPreview, isThumbnail);
                            var menuContainer = renderObject as MenuContainer;
                            menuContainers.Add(menuContainer);
                            if (selectMenuContainer == null)
                            {
                                selectMenuContainer = menuContainer;
                            }
                        }
                        break;
                    case MenuSettings.MenuItem.LayoutType.MenuSubContainer:
                        renderObject = new MenuSubContainer(gameMain, catalog, parent, -1, subMenuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.RenderContainer:
                        renderObject = new RenderContainer(gameMain, catalog, parent, -1, subMenuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Slider:
                        renderObject = new SliderPanel(gameMain, catalog, parent, -1, subMenuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Spin:
                        renderObject = new SpinPanel(gameMain, catalog, parent, -1, subMenuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Image:
                        renderObject = new ImagePanel(gameMain, catalog, parent, -1, subMenuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Text:
                        renderObject = new TextPanel(gameMain, catalog, parent, -1, subMenuItem, isPreview, isThumbnail);
                        break;
                    case MenuSettings.MenuItem.LayoutType.Video:
                    case MenuSettings.MenuItem.LayoutType.Voice:
                    case MenuSettings.MenuItem.LayoutType.Avatar:
                        renderObject = new MediaPanel(gameMain, catalog, parent, -1, subMenuItem, isPreview, isThumbnail);
                        break;
                }
                if (renderObject != null)
                {
                    // Nested objects get the same owner as top-level ones before their own subtree
                    // is loaded.
                    renderObject.owner = this;
                    LoadRenderObject(gameMain, catalog, renderObject, subMenuItem, isPreview, isThumbnail);
                }
            }
        }

        /// <summary>
        /// Clears and rebuilds the map by walking each top-level subtree.
        /// </summary>
        private void CreateDicRenderObjects()
        {
            dicRenderObjects.Clear();
            foreach (var renderObject in renderObjects)
            {
                CreateDicRenderObjects(renderObject);
            }
        }

        private void CreateDicRenderObjects(AbstractRenderObject renderObject)
        {
            // The key check lets an object that is reached twice be added once, rather than making
            // Dictionary.Add throw.
            if (!dicRenderObjects.ContainsKey(renderObject))
            {
                dicRenderObjects.Add(renderObject, renderObject.MenuItem);
            }
            foreach (var child in renderObject.Children)
            {
                CreateDicRenderObjects(child);
            }
        }

        /// <summary>
        /// Records the current extraGuid for the matching save. A selection is restored only when
        /// one was saved under (romGuid, extraGuid), the system cursor position is Cancel, and
        /// RestoreSelectIndex is set.
        /// </summary>
        private void RestoreSelectedIndex()
        {
            lastShownExtraGuid = extraGuid;
            var key = new Tuple<Guid, Guid>(romGuid, extraGuid);
            if (sLastSelectedIndicies.ContainsKey(key))
            {
                // If GameMain.instance or data is null, the lifted comparison is false and nothing
                // is restored.
                if (GameMain.instance?.data?.system.cursorPosition == SystemData.CursorPosition.Cancel && RestoreSelectIndex)
                {
                    // With exactly one container, a saved index that container reports as disabled
                    // is not applied. With zero or several containers, the saved index is applied
                    // without that check.
                    if (menuContainers.Count != 1 || !menuContainers[0].IsDisabled(sLastSelectedIndicies[key]))
                    {
                        SetSelectIndex(sLastSelectedIndicies[key]);
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by the extraGuid recorded at the last Show, not the current static value.
        /// </summary>
        private void SaveSelectedIndex()
        {
            var key = new Tuple<Guid, Guid>(romGuid, lastShownExtraGuid);
            sLastSelectedIndicies[key] = GetSelectIndex();
        }

        /// <summary>
        /// Returns the container's selecting sub container, or null when the index is past the end,
        /// nothing is selected, or the selection is flagged as changed.
        /// </summary>
        internal MenuSubContainer GetSelectedSubContainer(int menuContainerIndex = 0)
        {
            if (menuContainerIndex >= menuContainers.Count) return null;
            var menuContainer = menuContainers[menuContainerIndex];
            var selectFromCurrentMenu = menuContainer.SelectingSubContainer;
            if (selectFromCurrentMenu != null && menuContainer.IsSelectingSubContainerChanged)
            {
                selectFromCurrentMenu = null;
            }
            return selectFromCurrentMenu;
        }

        /// <summary>
        /// Searches depth-first through the renderer's descendants, not the renderer itself. The
        /// first TextPanel whose special text renderer is drawable and has a cache holding content
        /// of the given type is used; null means none was found.
        /// </summary>
        internal GameContentParser.CachedResult.Content SearchSpecialTextContent(AbstractRenderObject renderer, GameContentParser.ContentType contentType)
        {
            foreach (var child in renderer.Children) {
                var textPanel = child as TextPanel;
                if (textPanel != null)
                {
                    var st = textPanel.GetSpecialTextRenderer();
                    if (st != null && st.Drawable && st.Cache != null)
                    {
                        var gameContent = st.Cache.GetContent(contentType);
                        if (gameContent != null)
                        {
                            return gameContent;
                        }
                    }
                }
                var ret = SearchSpecialTextContent(child, contentType);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }
    }
}

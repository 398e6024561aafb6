/*
 * Runs a menu whose entries are sub-containers laid out in a grid, moved through by key input and
 * touch, and shown either in pages or through a scroll bar. Paging reuses a fixed set of
 * sub-containers: `Page` selects which slice of `maximumContent` they stand for, and an entry's
 * absolute index is its `MenuIndex` plus count times `Page`. Scroll mode can clone a base
 * sub-container and renumber the clones while the view scrolls, then relink their directional
 * neighbours. Each frame `UpdateCallback` refreshes the renderers, turns input into moves through
 * `GoNextSubContainer`, `GoNextImpl` and the page helpers, and then updates the scroll bar.
 * `ConfigureContentProperty` must set the entry count before paging or scrolling gives sensible
 * results. All moves share the current selection, its cached `MenuIndex`, the Next/Previous chain
 * from head to tail, and each entry's Up/Down/Left/Right links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common;
using static Mellero.Common.Rom.MenuSettings;
using static Mellero.Engine.ScrollBarRenderer;
using RectangleF = System.Drawing.RectangleF;
using Resource = Mellero.Common.Resource;

namespace Mellero.Engine
{
public class MenuContainer : SpriteRenderObject
{
	/// <summary>
	/// Result of one cursor or page move. OK means the selection changed within the current page.
	/// NG means nothing moved. PAGE_MOVED means `Page` changed, or from `CheckPageChange` that a
	/// page move is allowed. CONTAINER_SWITCHED means a switch to another menu container was
	/// requested through `menuContainerSwitchNav`.
	/// </summary>
	internal enum MoveResult
	{
		NONE				= -1,

		OK					= 0,
		NG					= 1,
		PAGE_MOVED			= 2,
		CONTAINER_SWITCHED	= 3,
	}

	/// <summary>
	/// Marks "no selection" or "no target" in index arithmetic. `GetNextSubContainerIndex` and
	/// `ChangeFrontBack` return it unchanged.
	/// </summary>
	internal static readonly int InvalidIndex	= -1;
	/// <summary>
	/// First index given to sub-containers left out of automatic numbering.
	/// `GetMenuIndexWithDisableAutoIndex` counts down from here, so those entries get -2, -3 and so
	/// on in list order.
	/// </summary>
	internal static readonly int DisableAutoIndex	= -2;
	/// <summary>
	/// Snapshot of the selected entry's `MenuIndex`, taken when the selection was set. In reuse
	/// mode a container can be renumbered after it is selected, and
	/// `IsSelectingSubContainerChanged` compares against this value to notice that.
	/// `ReuseSubContainerUpdate` and `MoveCursorInsideWindow` read it as the logical selected
	/// index.
	/// </summary>
	private int selectingSubContainerMenuIndex	= -1;

	/// <summary>
	/// Setting the selection never clears the old highlight; callers call
	/// `UnselectSelectingSubContainer` first. The new entry is highlighted only while this menu has
	/// focus. In multi-select mode the multi-cursor highlight is recomputed after every change.
	/// </summary>
	internal MenuSubContainer SelectingSubContainer {
		get {
			return selectingSubContainer_;
		}
		set {
			selectingSubContainer_ = value;
			if( selectingSubContainer_ != null ) {
				selectingSubContainerMenuIndex = selectingSubContainer_.MenuIndex;
				if( isFocused == true ) {
					selectingSubContainer_.Selected = true;
				}
			} else {
				selectingSubContainerMenuIndex = InvalidIndex;
			}
			ApplyMultiCursorVisuals();
		}
	}
	private MenuSubContainer selectingSubContainer_;

	/// <summary>
	/// Reads `selectingSubContainer_` without a null check, so read it only while a selection
	/// exists. It returns true when the selected container now carries a different `MenuIndex` than
	/// when it was selected.
	/// </summary>
	internal bool IsSelectingSubContainerChanged {
		get {
			if( selectingSubContainer_.MenuIndex != selectingSubContainerMenuIndex ) {
				return true;
			}
			
			return false;
		}
	}

	private AbstractRenderObject	menuRenderObject;
	private PageRenderer			pageRenderer;

	/// <summary>
	/// Prepends to the Next/Previous chain. The old head points back to the new value, the new
	/// value points forward to the old head, and the new head's Previous is cleared. `value` must
	/// be non-null because its `Next` is written before any check.
	/// </summary>
	internal MenuSubContainer HeadSubContainer {
		get {
			return headSubContainer;
		}
		set {
			if( headSubContainer != null ) {
				headSubContainer.Previous	= value;
			}
			value.Next = headSubContainer;
			headSubContainer = value;

			if( headSubContainer != null ) {
				headSubContainer.Previous	= null;
			}
		}
	}
	private MenuSubContainer headSubContainer;

	/// <summary>
	/// Appends to the chain in the same way: the old tail's `Next` becomes the value, the value's
	/// `Previous` becomes the old tail, and the new tail's `Next` is cleared. The value must be
	/// non-null.
	/// </summary>
	internal MenuSubContainer TailSubContainer {
		get {
			return tailSubContainer;
		}
		set {
			if( tailSubContainer != null ) {
				tailSubContainer.Next		= value;
			}

			value.Previous	= tailSubContainer;
			tailSubContainer = value;

			if( tailSubContainer != null ) {
				tailSubContainer.Next		= null;
			}
		}
	}
	private MenuSubContainer tailSubContainer;

	/// <summary>
	/// Order in this list defines each entry's automatic `MenuIndex`, because `GetMenuIndex`
	/// returns the list position. Paging mode also indexes it directly by position.
	/// </summary>
	private List<MenuSubContainer>	menuSubContainers;
	/// <summary>
	/// Number of logical entries to show. It can exceed the number of sub-containers: paging
	/// spreads entries across pages, and scroll reuse renumbers containers.
	/// </summary>
	private int maximumContent;
	/// <summary>
	/// Zero-based current page. It is kept between 0 and `PageSize` by `ConfigureContentProperty`
	/// and the page moves, and forced to 0 in scroll mode.
	/// </summary>
	internal int Page {
		get;
		private set;
	}
	/// <summary>
	/// Index of the last page, which is the page count minus one. With 3 auto-indexed containers
	/// and 7 entries it is 7/3 = 2, since the remainder is non-zero. With 6 entries it is 6/3 - 1 =
	/// 1.
	/// </summary>
	internal int PageSize {
		get;
		private set;
	}

	private bool selectMulti;
	private bool isFocused;
	private bool autoUpdateInput;
	private bool touchedSubContainer;
	/// <summary>
	/// Set by `HideContainer` so that `ShowContainer` knows it must re-show the renderers and clear
	/// their skip-visibility flags.
	/// </summary>
	private bool isHidding;
	/// <summary>
	/// Recomputed every frame: true when the children report empty text and no non-empty text. It
	/// can suppress input and drawing.
	/// </summary>
	private bool areChildrenEmptyText;

	/// <summary>
	/// Absolute indices (`MenuIndex` + all-container count × `Page`) that `IsEnableIndex` treats as
	/// disabled. Entries are added and removed without duplicates.
	/// </summary>
	private List<int> disableSubContainerIndex;
	private bool loopPage;
	/// <summary>
	/// Cleared at the start of every frame and set when a left/right or up/down key moved to
	/// another page, so `MovedPage` reports moves made in the current frame only.
	/// </summary>
	private bool movedPage;

	private bool singleClickDecision;

	private ScrollBarRenderer scrollBarRenderer;
	/// <summary>
	/// Both flags are set together in `ConfigureScrollBar` when the item requests scroll-bar auto
	/// expansion outside preview. Expansion clones the base sub-container; reuse then renumbers a
	/// window-sized pool of clones.
	/// </summary>
	private bool isExpandSubContainers;
	private bool isReuseSubContainers;
	/// <summary>
	/// Template and anchor for expansion: the last auto-indexed child found by
	/// `ExpandMenuSubContainer`. Entries with an index above its `MenuIndex` are positioned from
	/// its layout formula. `baseSubContainerIndex` is its slot in `Children`.
	/// </summary>
	private MenuSubContainer baseSubContainer;
	private int baseSubContainerIndex				= -1;

	/// <summary>
	/// `maximumContent` at the last expansion. A different value makes `ExpandMenuSubContainer`
	/// rebuild the clones.
	/// </summary>
	private int expandSubContainerNum;

	/// <summary>
	/// Read-and-clear flags: they are set here and returned once by
	/// `IsUpdateSubContainerRenderStatus` and `IsUpdateScrollBarProperty`.
	/// </summary>
	internal bool isUpdateSubContainerRenderStatus;
	internal bool isUpdateScrollBarProperty;

	/// <summary>
	/// First index laid out by the last reuse pass. -1 forces the next `ReuseSubContainerUpdate` to
	/// reassign containers even if the scroll position did not change.
	/// </summary>
	private int currentScrollBarMinIndex			= -1;

	/// <summary>
	/// Last index selected on the front side (`MenuIndex` &gt;= 0) and on the back side (negative
	/// `MenuIndex`). `ChangeFrontBack` uses them to return to the entry used before when input
	/// crosses sides.
	/// </summary>
	private int latestFrontMenuIndex				= InvalidIndex;
	private int latestBackMenuIndex					= InvalidIndex;

	/// <summary>
	/// Switch request for the current frame only. `UpdateCallback` resets it before input, and
	/// `PressNextPage`/`PressPreviousPage` report it rather than actual page moves.
	/// </summary>
	private AbstractRenderObject.Nav menuContainerSwitchNav = AbstractRenderObject.Nav.NONE;
	/// <summary>
	/// Zero when there is no owner, so `MenuContainerSwitchRequest` never succeeds for an ownerless
	/// menu.
	/// </summary>
	private int MenuContainerNum {
		get {
			return owner?.MenuContainersCount ?? 0;
		}
	}

	/// <summary>
	/// Value bag for the sub-item grid: size, offsets, layout direction, row/column size,
	/// background windows and cursor animation. The parameterless constructor fills neutral
	/// defaults. The `MenuItem` constructor copies the item's settings, with `Offset` being the
	/// item's fixed offset plus its variable offset.
	/// </summary>
	internal class MenuSubPanelProperty
	{
		internal Guid SelectedWindow {
			get;
			set; 
		}

		internal Color SelectedWindowColor {
			get;
			set; 
		}

		internal bool UseAddSelectedWindowColor {
			get;
			set; 
		}

		internal Guid SelectableWindow {
			get;
			set; 
		}

		internal Color SelectableWindowColor {
			get;
			set; 
		}

		internal bool UseAddSelectableWindowColor {
			get;
			set; 
		}

		internal Guid CursorSprite {
			get;
			set;
		}

		internal Guid CursorSpriteDrawAnimation {
			get;
			set;
		}

		internal Guid CursorSpriteDrawWhenNotActiveAnimation {
			get;
			set;
		}

		internal Guid CursorSpriteAppearAnimation {
			get;
			set;
		}

		internal Guid CursorSpriteDisAppearAnimation {
			get;
			set;
		}


		internal Resource.NSprite.InterpolateType CursorEasingType {
			get;
			set;
		}

		internal float CursorEasingTime {
			get;
			set;
		}

		internal Vector2 Size {
			get;
			set; 
		}

		internal Vector2 Offset {
			get;
			set; 
		}

		internal Vector2 PanelOffset {
			get;
			set; 
		}

		internal Vector2 CursorOffset {
			get;
			set; 
		}		

		internal MenuItem.SubItemsLayoutType LayoutType {
			get;
			set; 
		}

		internal MenuItem.Origin Origin {
			get;
			set; 
		}

		public bool IsHorizontal {
			get {
				return LayoutType == MenuItem.SubItemsLayoutType.Horizontal;
			}
		}

		public bool IsVertical {
			get {
				return LayoutType == MenuItem.SubItemsLayoutType.Vertical;
			}
		}

		internal bool					UseBlinker {
			get;
			set;
		}

		internal int					SizeOfRowOrColumn {
			get;
			set;
		}

		internal MenuSubPanelProperty() {
			SelectedWindow				= Guid.Empty;
			SelectedWindowColor			= Color.White;
			UseAddSelectedWindowColor	= false;
			SelectableWindow			= Guid.Empty;
			SelectableWindowColor		= Color.White;
			UseAddSelectableWindowColor	= false;

			CursorSprite							= System.Guid.Empty;
			CursorSpriteDrawAnimation				= System.Guid.Empty;
			CursorSpriteDrawWhenNotActiveAnimation	= System.Guid.Empty;
			CursorSpriteAppearAnimation				= System.Guid.Empty;
			CursorSpriteDisAppearAnimation			= System.Guid.Empty;
			CursorEasingType						= Resource.NSprite.InterpolateType.Linear; 
			CursorEasingTime						= 0.2f;

			Size						= Vector2.Zero;
			Offset						= Vector2.Zero;
			PanelOffset					= Vector2.Zero;
			CursorOffset				= Vector2.Zero;
			LayoutType					= MenuItem.SubItemsLayoutType.Vertical;
			Origin						= MenuItem.Origin.TopLeft;
			UseBlinker					= true;
			SizeOfRowOrColumn			= 1;
		}

		internal MenuSubPanelProperty(MenuItem item)
		{
			Vector2 subSize		= new Vector2(item.subItemsBaseWidth, item.subItemsBaseHeight);

			LayoutType			= item.subItemsLayoutType;
			SizeOfRowOrColumn	= item.sizeOfSubItemRowOrColumn;
			Offset				= item.offset + item.variableOffset;
			Size				= subSize;
			PanelOffset			= item.subItemMergin;
			Origin				= item.subItemOrigin;
			SelectedWindow		= item.subItemSelectedBackground;
			SelectedWindowColor = item.GetSelectWindowColor();
			UseAddSelectedWindowColor = item.useAddSelectWindowColor;
			UseBlinker			= item.useBlinker;

			SelectableWindow	= item.subItemBaseBackground;
			SelectableWindowColor = item.GetBackgroundWindowColor();
			UseAddSelectableWindowColor = item.useAddBackgroundWindowColor;
			CursorSprite							= item.cursorAnimationSpriteId;
			CursorSpriteDrawAnimation				= item.cursorDrawAnimationMotionId;
			CursorSpriteDrawWhenNotActiveAnimation	= item.cursorDrawAnimationWhenNotFocusingMotionId;
			CursorSpriteAppearAnimation				= item.cursorAppearAnimationMotionId;
			CursorSpriteDisAppearAnimation			= item.cursorDisappearAnimationMotionId;
			CursorOffset						= item.subItemCursorOffset;
			CursorEasingType					= item.subItemCursorEasingType;
			CursorEasingTime					= item.subItemCursorEasingTime;
		}
	}

	/// <summary>
	/// Entries per grid line (per row in vertical layout), never below 1 even when the setting is 0
	/// or negative.
	/// </summary>
	private int SubContainerColumnLength {
		get {
			return Math.Max( SubMenuProperty.SizeOfRowOrColumn , 1 );
		}
	}

	/// <summary>
	/// Ceiling division of the entry count by the line length. For example 7 entries with 3 per
	/// line give 7/3 = 2, plus one for the remainder, so 3 lines. With 0 entries it is 0.
	/// </summary>
	private int SubContainerRowLength {
		get {
			int column = SubContainerColumnLength;
			if( column > 0 ) {
				int row = maximumContent / column;
				if( maximumContent % column != 0 ) {
					row++;
				}
				return row;
			}
			return 0;
		}
	}

	private MenuSubPanelProperty subMenuProperty_;
	/// <summary>
	/// Built lazily from the current `MenuItem`. `ResetProperty` sets the backing field to null, so
	/// the next read picks up changed item settings.
	/// </summary>
	private MenuSubPanelProperty SubMenuProperty {
		get {
			if( subMenuProperty_ == null ) {
				subMenuProperty_ = CreateMenuSubPanelProperty();
			}
			return subMenuProperty_;
		}
	}

	/// <summary>
	/// Scroll bar and paging exclude each other: `UsePaging` is simply the negation. Without a
	/// `MenuItem` the menu pages.
	/// </summary>
	internal bool UseScrollBar {
		get {
			return MenuItem?.UseScrollBar ?? false;
		}
	}

	internal bool UsePaging {
		get {
			return !UseScrollBar;
		}
	}

	/// <summary>
	/// Only stores defaults here. `ResetProperty` then builds the window or rect renderer, the
	/// page-mark renderer in paging mode, and the scroll bar in scroll mode, so those exist before
	/// any override below uses them.
	/// </summary>
	internal MenuContainer(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex,
		MenuItem menuItem, bool isFocused, bool isPreview, bool isThumbnail)
		: base(gameMain, catalog, menuItem.guid, parent, insertIndex, menuItem.drawable, menuItem.pos,
			new Vector2(), menuItem.size, menuItem.scale, 1.0f, menuItem, isPreview, isThumbnail )
	{
		this.catalog = catalog;
		menuSubContainers	= new List<MenuSubContainer>();
		maximumContent		= 0;
		Page				= 0;
		PageSize            = 0;
		selectMulti			= false;
		this.isFocused		= isFocused;
		autoUpdateInput		= true;
		touchedSubContainer	= false;
		isHidding			= false;
		areChildrenEmptyText = false;
		disableSubContainerIndex = new List<int>();
		loopPage			= true;
		movedPage			= false;
		singleClickDecision = false;

		// ここから構築
		ResetProperty();
	}

	public override void SetPositionForPreview(Vector2 position)
	{
		base.SetPositionForPreview(position);
		// Keeps `defaultPosition` in step so later layout resets return to the previewed position.
		defaultPosition = position;
	}

    public override void SetSize(Vector2 size)
    {
        base.SetSize(size);
		// The background renderer is resized with the menu. It is assumed to exist, because
		// `ResetProperty` always creates one.
		menuRenderObject.SetSize(size);
    }

    public override bool ContainsRenderContent() {
		return menuRenderObject.ContainsRenderContent() || base.ContainsRenderContent();
	}

    public override AbstractRenderObject.LayoutObjectType GetRenderObjectType(){
		return AbstractRenderObject.LayoutObjectType.MenuContainer;
	}

	public override void ChangeAnimationState(SpriteRenderObject.AnimationState animationState)
	{
		menuRenderObject?.ChangeAnimationState( animationState );
		base.ChangeAnimationState( animationState );
	}

    /// <summary>
    /// Child renderers are released and cleared before the base release. `menuRenderObject` is
    /// dereferenced without a check because construction always creates it.
    /// </summary>
    public override void Release() {
		menuRenderObject.Release();
		menuRenderObject = null;
		pageRenderer?.Release();
		pageRenderer = null;
		scrollBarRenderer?.Release();
		scrollBarRenderer = null;
		base.Release ();
	}

	public override void UpdateTouchCollider( Vector2 addtionalContainerSize )
	{
		UpdateTouchRectCollider();
		// Only previews enlarge the hit area by the extra container size; every child then applies
		// the same extra size to itself.
		if( isPreview ) {
			touchRectCollider.Expand( addtionalContainerSize );
		}

		foreach( AbstractRenderObject child in Children ) {
			child.UpdateTouchCollider( addtionalContainerSize );
		}
	}

	/// <summary>
	/// Drops the current highlight, restarts the selection at the chain head, and moves it to the
	/// first usable entry when the head is disabled. `Page` is set to 0 only after that choice, so
	/// the enabled check uses the page that was current before showing.
	/// </summary>
	public override void Show()
	{
		if( SelectingSubContainer != null && isFocused ) {
			UnselectSelectingSubContainer();
		}

		if (selectMulti)
		{
			ApplyMultiCursorVisuals();
		}

		SelectingSubContainer = HeadSubContainer;
		SelectFirstEnabledContainer();

		menuRenderObject.Show();
		pageRenderer?.Show();
		scrollBarRenderer?.Show();
		Page = 0;
		isHidding = false;

		base.Show();
	}

	/// <summary>
	/// `IsDisabled(null)` is true because `IsUsable` rejects null first, so a null selection also
	/// triggers the search. When no entry is enabled, the selection is left unchanged.
	/// </summary>
	void SelectFirstEnabledContainer() {
		// 現在選択されているコンテナが無効だったら、操作を有効にするために、最初に見つかった有効なコンテナを選択する。
		if (IsDisabled(SelectingSubContainer) == false)
			return;
		foreach (var container in menuSubContainers) {
			if (IsDisabled(container) == false) {
				SelectingSubContainer = container;
				return;
			}
		}
	}

	// When the selected container is no longer usable, move the selection
	// to the next enabled container before input is processed.
	private void RefreshSelectingContainerWhenHidden() {
		// Runs each frame before input so a move starts from a usable entry. It does nothing in
		// multi-select mode or when the current entry is still usable.
		if (SelectingSubContainer == null) return;
		if (selectMulti) return;
		if (IsUsable(SelectingSubContainer)) return;

		int n = menuSubContainers.Count;
		if (n == 0) return;

		var current = SelectingSubContainer;
		int currentIdx = menuSubContainers.IndexOf(current);
		MenuSubContainer candidate = null;
		// Scans circularly starting after the current entry. For example with 4 entries and the
		// current one at position 2, it visits 3, 0 and 1, and stops when it comes back to 2. When
		// the current entry is not in the list, the first enabled entry in list order is taken.
		if (currentIdx >= 0) {
			for (int i = 1; i <= n; i++) {
				var c = menuSubContainers[(currentIdx + i) % n];
				if (c == current) break;
				if (!IsDisabled(c)) { candidate = c; break; }
			}
		} else {
			foreach (var c in menuSubContainers) {
				if (!IsDisabled(c)) { candidate = c; break; }
			}
		}
		if (candidate == null || candidate == current) return;

		UnselectSelectingSubContainer();
		SelectingSubContainer = candidate;
		// The new entry inherits the cursor position so the cursor animation continues from where
		// it was, and the scroll view follows the new index.
		SelectingSubContainer.CurosorPosition = current.CurosorPosition;
		AdjustViewPort(SelectingSubContainer.MenuIndex);
	}

	public override void ShowContainer() {
		// Undoes `HideContainer` only when this container hid itself. Clearing the skip flags lets
		// parent visibility drive the renderers again. `IsVisible` is restored when the background
		// renderer is visible.
		if ( isHidding == true ) { 
			isHidding = false;
			menuRenderObject.Show();
			pageRenderer?.Show();
			scrollBarRenderer?.Show();
			base.Show();
			menuRenderObject.SkipUpdateVisibleFromParent = false;
			if( pageRenderer != null ) {
				pageRenderer.SkipUpdateVisibleFromParent = false;
			}
			if( scrollBarRenderer != null ) {
				scrollBarRenderer.SkipUpdateVisibleFromParent = false;
			}

			if( IsVisible == false && menuRenderObject.IsVisible == true ) {
				IsVisible = true;
			}
		}
		base.ShowContainer();
	}

	public override void Hide() {
		menuRenderObject.Hide();
		pageRenderer?.Hide();
		scrollBarRenderer?.Hide();
		base.Hide();
	}

	public override void HideContainer() {
		// Hides only when the item asks to hide while another menu is open, and only once. The
		// skip flags keep parent visibility updates from re-showing the renderers until
		// `ShowContainer` clears them.
		if( MenuItem.hidMyselfWhenOhterMenuOpen == true && isHidding == false ) {
			isHidding = true;
			menuRenderObject.Hide();
			pageRenderer?.Hide();
			scrollBarRenderer?.Hide();
			base.Hide();
			menuRenderObject.SkipUpdateVisibleFromParent = true;
			if( pageRenderer != null ) {
				pageRenderer.SkipUpdateVisibleFromParent = true;
			}
			if( scrollBarRenderer != null ) {
				scrollBarRenderer.SkipUpdateVisibleFromParent = true;
			}
		}
		base.HideContainer();
	}

	public override void Lock(AbstractRenderObject menuContiner)
	{
		// Locks only when the request names this container; requests for other containers are
		// ignored.
		if (menuContiner != this) {
			return;
		}
		Lock();
	}

	private void UnselectAllSubContainers() {
		menuSubContainers.ForEach( c => c.Selected = false );
	}

	private void UnselectSelectingSubContainer()
	{
		// `RefreshSelectingForMovePage` runs on every entry first. If the selected container still
		// has the `MenuIndex` it had when selected, only it is unhighlighted. Otherwise it was
		// renumbered by reuse, and every entry is unhighlighted instead.
		if(selectingSubContainer_ != null)
		{ 
			menuSubContainers.ForEach(c => c.RefreshSelectingForMovePage());
			if (!IsSelectingSubContainerChanged)
			{
				SelectingSubContainer.Selected = false;
			}
            else
            {
                UnselectAllSubContainers();
            }
        }
	}

    public override Rectangle GetClipRectangle(Rectangle? currentClipRectAngle)
    {
        // Intersects any incoming clip with the window's clip. When the item clips with its
        // parent, the result is passed up so each ancestor can narrow it further.
        Rectangle rect = menuRenderObject.GetClipRectangle(null);
		if (currentClipRectAngle.HasValue == true){
			currentClipRectAngle = CreateIntersectRectangle( currentClipRectAngle.Value, rect );
		} else {
			currentClipRectAngle = rect;
		}

		if( MenuItem.clippingWithParent == true && Parent != null ) {
			return Parent.GetClipRectangle( currentClipRectAngle );
		}

		return currentClipRectAngle.Value;
	}

	public override bool GetClipRectangleSolo(out Rectangle val)
	{
		val = menuRenderObject.GetClipRectangle(null);
		return true;
	}

	public override Rectangle GetChildClipRectangle()
	{
		// Children are cut to the window's inner area and, in scroll mode, also to the scroll
		// bar's visible window.
		Rectangle rect = menuRenderObject.GetChildClipRectangle();
		if( scrollBarRenderer != null ) {
			rect = Rectangle.Intersect(rect, scrollBarRenderer.GetChildClipRectangle());
		}
		return rect;
	}

    public override bool IsClipChildren(){
        return true;
    }

	public override bool IsClippingWithParent(){
		return MenuItem?.clippingWithParent ?? false;
	}

	public override bool IsClippingSelf()
	{
		return MenuItem?.useClipping ?? false;
	}

    public override bool IsClipRecursive(){
		return MenuItem.clippingWithParent;
	}

	public override Vector2 GetWindowPadding() {
        if(menuRenderObject is WindowRenderer) {
			return (menuRenderObject as WindowRenderer).GetWindowPadding();
		}
		return base.GetWindowPadding();
	}

	public override Vector2 GetWindowRenderSize( Vector2 size ) {
        if(menuRenderObject is WindowRenderer) {
			return (menuRenderObject as WindowRenderer).GetWindowRenderSize(size);
		}
		return base.GetWindowRenderSize(size);
	}

	/// <summary>
	/// Returns the selected entry's item whatever the focus state. `GetMenuItemWithChildren` below
	/// also requires focus.
	/// </summary>
	public override MenuItem GetMenuItem() {
		MenuItem item = null;

		if( SelectingSubContainer != null ) {
			item = SelectingSubContainer.GetMenuItem();
		}

		return item;
	}

	public override MenuItem GetMenuItemWithChildren() {
		if( SelectingSubContainer == null ) {
			return null;
		}

		if( isFocused == false ) {
			return null;
		}

		return SelectingSubContainer.GetMenuItem();
	}

	public override MenuItem.ActionType GetActionWithChildren(AbstractRenderObject menuContiner)
	{
		if (SelectingSubContainer == null)
		{
			return MenuItem.ActionType.None;
		}

		if (isFocused == false)
		{
			return MenuItem.ActionType.None;
		}

		// Besides selection and focus, the request must name this container; otherwise it reports
		// no action.
		if (menuContiner != this)
		{
			return MenuItem.ActionType.None;
		}

		return SelectingSubContainer.GetMenuItem()?.actionTypes ?? MenuItem.ActionType.None;
	}

	public override MenuItem.ActionType GetActionWithChildern( int index )
	{
		// Paging indexes the list by position because the containers are never renumbered. Scroll
		// mode instead finds a visible container whose `MenuIndex` equals the index, because
		// reused containers change their indices.
		if( UsePaging == true ) {
			if( index >= menuSubContainers.Count ) {
				return MenuItem.ActionType.None;
			}
			return menuSubContainers[ index ].GetMenuItem()?.actionTypes ?? MenuItem.ActionType.None;
		}

		MenuSubContainer container = GetSubMenuContainerAt( index );
		if( container != null ) {
			return container.GetMenuItem()?.actionTypes ?? MenuItem.ActionType.None;
		}
        
        return MenuItem.ActionType.None;
	}

	public override bool NeedDrawingOrigin() {
		return true;
	}

	public override Vector2 GetOriginPosition() {
		
		// Moves from the top-left render position to the configured origin using the scaled size.
		// For example a 200×100 menu with Center origin moves by (100, 50). TopLeft and any
		// unlisted origin return the render position unchanged.
		Vector2 pos = GetRenderPosition();
		Vector2 size = GetScaledSize();
		switch ( MenuItem.origin )
		{
			case MenuItem.Origin.TopCenter:
				pos.X += size.X * 0.5f;
				break;
			case MenuItem.Origin.TopRight:
				pos.X += size.X;
				break;
			case MenuItem.Origin.Left:
				pos.Y += size.Y * 0.5f;
				break;
			case MenuItem.Origin.Center:
				pos.X += size.X * 0.5f;
				pos.Y += size.Y * 0.5f;
				break;
			case MenuItem.Origin.Right:
				pos.X += size.X;
				pos.Y += size.Y * 0.5f;
				break;
			case MenuItem.Origin.BottomLeft:
				pos.Y += size.Y;
				break;
			case MenuItem.Origin.BottomCenter:
				pos.X += size.X * 0.5f;
				pos.Y += size.Y;
				break;
			case MenuItem.Origin.BottomRight:
				pos.X += size.X;
				pos.Y += size.Y;
				break;
		}

		return pos;
	}

	public override bool HasHideContainerOption() {
		if( SelectingSubContainer == null ) {
			return false;
		}

		if( isFocused == false ) {
			return false;
		}

		return SelectingSubContainer.UseHideContainerOptionWhenOpen;
	}

	public override bool HasCloseContainerOption() {
		if( SelectingSubContainer == null ) {
			return false;
		}

		if( isFocused == false ) {
			return false;
		}

		return ( SelectingSubContainer.OpenLayoutBehavior == MenuItem.OpenLayoutBehavior.CLOSE );
	}

	public override bool HasEventObject( Events layoutEvent ) {
		// Always reports handling the Inn event, whatever the base class says.
		if( layoutEvent == Events.Inn ) {
			return true;
		}
		return base.HasEventObject( layoutEvent );
	}

	public override bool ContainLayoutType(MenuItem.LayoutType menuType) {
		if( menuType == MenuItem.LayoutType.MenuContainer ) {
			return true;
		}
		return base.ContainLayoutType(menuType);
	}

	// SubContainerの要素数を変更する(Scrollで画面外のもを表示するため)
	public override void ConfigureContentProperty(int maximumContent) {
		ConfigureContentProperty( maximumContent, false );
	}

	public override void ConfigureContentProperty(int maximumContent, AbstractRenderObject menuContiner)
	{
		if (menuContiner != this) {
			return;
		}
		ConfigureContentProperty(maximumContent);
		
    }
	
	/// <summary>
	/// SubContainerの要素数を変更する(Scrollで画面外のもを表示するため)
	/// </summary>
	public override void ConfigureContentProperty(int maximumContent, bool updateRenderPanel) {
		this.maximumContent = maximumContent;
		if( maximumContent < 0 ) {
			this.maximumContent = GetChildrenSubContainerCountWithOutDisableAutoIndex();
		}

		ConfigureScrollBar();

		if ( SelectingSubContainer != null )
		{
			if ( SelectingSubContainer.MenuIndex >= this.maximumContent )
			{
				SetSelectIndexWithChildern(this.maximumContent - 1);
			}
		}

		int count = GetChildrenSubContainerCountWithOutDisableAutoIndex();
		if( UsePaging ) {
			if( count > 0 ) {
				// Number of the last page. With count 3 and 7 entries it is 2, and with 9 entries
				// it is 9/3 - 1 = 2. `Page` is clamped into 0..`PageSize` afterwards.
				PageSize = this.maximumContent / count;
				if( this.maximumContent % count == 0 ) {
					PageSize--;
				}
			}

			if( Page > PageSize ) {
				Page = PageSize;
			}
			if( Page < 0 ) {
				Page = 0;
			}
		} else {
			PageSize = 0;
			Page = 0;
		}

		if( SelectingSubContainer != null ) {
			// Absolute index of the selection. For example count 3, `Page` 2 and `MenuIndex` 1
			// give 7. With 7 entries that is past the end, so the selection moves to index 6.
			// Entries left out of auto indexing use their own `MenuIndex` as is.
			int index = SelectingSubContainer.MenuIndex + ( count * Page );

			if( SelectingSubContainer.DisableAutoIndex ) {
				index = SelectingSubContainer.MenuIndex;
			}

			if( index >= this.maximumContent ) {
				SetSelectIndexWithChildern( this.maximumContent - 1 );
			}
		}

		// The page-mark renderer gets a page count, hence `PageSize` plus one.
		pageRenderer?.UpdatePagePropery( ( PageSize + 1 ), Page );

		menuRenderObject.Size = MenuItem.size;
		Size = MenuItem.size;
        
        base.ConfigureContentProperty( maximumContent, updateRenderPanel );
	}

	private void ConfigureScrollBar() {
		if ( UseScrollBar == false ) {
			return;
		}

		// Children with a negative index, such as back-side entries, stop following the scroll
		// offset and stay fixed while the content scrolls.
		foreach( AbstractRenderObject child in Children ) {
			if( child.MenuIndex < 0 ) {
				child.UseRenderPositionOffset	= false;
			}
		}

		// The selected index is saved before expansion, because `ExpandMenuSubContainer` clears
		// the selection.
		int selectingMenuIndex = selectingSubContainerMenuIndex;
		if ((MenuItem.scrollBarAutoExpand) && (!isPreview)) {
			isExpandSubContainers = true;
			isReuseSubContainers = true;

			ExpandMenuSubContainer();
		}

		if( scrollBarRenderer != null ) {
			RectangleF rect		= GetExpandScrollTargetRectangleF();
			// In game, when the hide-when-fits option is set, the scroll bar is disabled whenever
			// all content lies inside its window.
			if( ( MenuItem.scrollBarIsHideWhenFitsInPage ) && ( !isPreview ) ) {
				if( scrollBarRenderer.IsWindowInside( rect ) ) {
					scrollBarRenderer.EnableCanUse( false );
				} else {
					scrollBarRenderer.EnableCanUse( true );
				}
			}
			scrollBarRenderer.SetTargetRectangle( rect );
			scrollBarRenderer.SetClip( IsClippingSelf() );
			scrollBarRenderer.UpdateThumbRect();
		}

		// Restores the saved selection clamped to the new content. For example a saved index of 9
		// with 5 entries becomes 4. `GetSubContainerWithScroll` scrolls to that index and assigns
		// a reused container to it before selecting.
		if( selectingMenuIndex >= 0 && maximumContent > 0 ) {
			selectingMenuIndex = Util.Clamp( selectingMenuIndex, 0, maximumContent - 1 );
			UnselectSelectingSubContainer();
			ResetReuseSubContainerMinIndex();
			SelectingSubContainer = GetSubContainerWithScroll( selectingMenuIndex );
		}
	}

	private void ConfigureScrollBarPreview() {
		// Preview-only counterpart of `ConfigureScrollBar`. It sets the target rectangle and
		// clipping without expanding or reusing containers.
		if( isPreview == false ) {
			return;
		}

		if( scrollBarRenderer != null ) {
			RectangleF rect		= GetExpandScrollTargetRectangleF();
			scrollBarRenderer.SetTargetRectangle( rect );
			scrollBarRenderer.SetClip( IsClippingSelf() );
			scrollBarRenderer.UpdateThumbRect();
		}
	}

	public override bool HaveDecidedByTouch() {
		if( touchedSubContainer == true ) {
			return true;
		}
		return base.HaveDecidedByTouch();
	}

    public override Tuple<bool, int> ForceUpdateSubContainerTouch()
    {
		// Unlike `UpdateCallback`, this touch pass checks neither focus nor usability. Touching
		// the already selected entry counts as a decision. Touching another entry moves the
		// selection there. It returns the hit entry's `MenuIndex`. Without a hit, the first child
		// reporting a hit wins, and otherwise it returns (false, -1).
		if (Touch.IsDown())
		{
			MenuSubContainer container = headSubContainer;
			SharpZalvabexMath.Vector2 touchPosition = Touch.GetTouchPosition(0);

			while (container != null)
			{
				if (container.Enable == true)
				{
					if (container.IsTouching(touchPosition) == true)
					{
						if (SelectingSubContainer == container)
						{
							touchedSubContainer = true;
						}
						else
						{
							UnselectSelectingSubContainer();
							SelectingSubContainer = container;
						}
						return new Tuple<bool, int>(true, container.MenuIndex );
					}
				}
				container = container.Next as MenuSubContainer;
			}
		}

		foreach (AbstractRenderObject child in this.Children)
		{
			Tuple<bool, int> ret = child.ForceUpdateSubContainerTouch();
			if (ret.Item1)
			{
				return ret;
			}
		}

		return new Tuple<bool, int>(false, -1 );
    }

	public override void SkipContentRendering( bool skip ) {
		// Self drawing is skipped only for containers anchored to a tag position. Children always
		// receive the skip flag through the base call.
		if( GetTagPosition() != TagPositions.None ) {
			SkipDrawMySelf = skip;
		}
		base.SkipContentRendering( skip );
	}

	private Tuple<int, bool> GetSelectIndexWithChildrenImpl()
	{
		int searchIndex = -1;
		if ( SelectingSubContainer != null )
		{
			// Reports `PagedIndex`, not `MenuIndex`. A negative value, such as a back-side entry,
			// is reported as no selection.
			searchIndex = SelectingSubContainer.PagedIndex;
		}

		if( searchIndex >= 0 ) {
			return new Tuple<int, bool>( searchIndex, true );
		}

		return new Tuple<int, bool>( -1, false );
	}

    public override Tuple<int, bool> GetSelectIndexWithChildern()
    {
		if (isFocused == false)
		{
			return new Tuple<int, bool>(-1, false);
		}

		return GetSelectIndexWithChildrenImpl();
	}

	public override Tuple<int, bool> GetSelectIndexWithChildern(AbstractRenderObject menuContiner)
	{
		if (menuContiner != this)
		{
			return new Tuple<int, bool>(-1, false);
		}

		return GetSelectIndexWithChildrenImpl();
	}	

	public override Tuple<int, bool> GetHoveringIndexWithChildern() {
		if( isFocused == false ) {
			return new Tuple<int, bool>(-1, false);
		}

		SharpZalvabexMath.Vector2 touchPosition = Touch.GetTouchPosition(0);
		// Returns the first touched entry that is enabled, usable, not disabled by index and can
		// be used, with a non-negative paged index. The break when an entry's `Next` is itself
		// stops a self-linked entry from being checked forever.
		for (MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer)
		{
			if (container.Enable == true)
			{
				if ((IsUsable(container) == true) && (container.IsTouching(touchPosition) == true))
				{
					if ((IsEnableIndex(container) == true) && (container.CanUse==true))
					{
                        int searchIndex = container.PagedIndex;

						if( searchIndex >= 0 ) {
							return new Tuple<int, bool>( searchIndex, true );
						}
					}
				}
			}
			if (container == container.Next)
			{
				break;
			}
		}

		return new Tuple<int, bool>(-1, false);
	}

	/// <summary>
	/// Returns a currently touched sub-container index. Unlike
	/// GetHoveringIndexWithChildern(), this does NOT require the menu
	/// container itself to be focused.
	/// </summary>
	internal Tuple<int, bool> GetHoveringIndexIgnoringFocus() {
		SharpZalvabexMath.Vector2 touchPosition = Touch.GetTouchPosition(0);
		for (MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer)
		{
			if (container.Enable == true)
			{
				if ((IsUsable(container) == true) && (container.IsTouching(touchPosition) == true))
				{
					if ((IsEnableIndex(container) == true) && (container.CanUse==true))
					{
						int searchIndex = container.PagedIndex;

						if( searchIndex >= 0 ) {
							return new Tuple<int, bool>( searchIndex, true );
						}
					}
				}
			}
			if (container == container.Next)
			{
				break;
			}
		}

		return new Tuple<int, bool>(-1, false);
	}

    public override void SetSelectIndexWithChildern(int index)
    {
		// In paging mode `index` is absolute. The slot is `index % count` and the page is `index /
		// count`. For example with 3 containers, 9 entries and index 7, slot 1 is selected and
		// `Page` becomes 2. A zero count is treated as 1.
		if( UsePaging == true ) {
			MenuSubContainer container = headSubContainer;
			int count = GetChildrenSubContainerCount();
			if(count == 0) {
				count = 1;//0割回避
			}
			int selectIndex = index % count;
			if( maximumContent > 0 && selectIndex >= maximumContent ) {
				selectIndex = maximumContent - 1;
			}

			// Only `index`, which sets the page, is clamped here. The slot was computed from the
			// unclamped value and clamped separately above.
			if (maximumContent > 0 && index > maximumContent - 1)
			{
				index = maximumContent - 1;
			}

			while (container != null)
			{
				if (container.MenuIndex == selectIndex)
				{
					SelectingSubContainer = container;
					Page = index / count;
					if( Page > PageSize ) {
						Page = PageSize;
					}
				}
				else
				{
					// Every other slot is unhighlighted during the same walk, so only the matching
					// slot stays selected.
					container.Selected = false;
				}

				if (container == container.Next)
				{
					break;
				}
				container = container.Next as MenuSubContainer;
			}
		} else {
			// pagingが無効の場合は現在の選択を解除
			for( MenuSubContainer check = headSubContainer; check != null; check = ( check.Next as MenuSubContainer ) ) {
				check.Selected = false;
				if( check == check.Next ) {
					break;
				}
			}

			// スクロールバーを考慮してindexを設定
			if( index >= maximumContent ) {
				index = 0;
			}

			// Scrolls the view to the index and lets reuse assign a container to it before looking
			// it up. The selection stays cleared when no visible container carries that index.
			MenuSubContainer container = GetSubContainerWithScroll(index);
			
			if( container != null ) {
				SelectingSubContainer = container;
				Page = 0;
			}
		}

		// Children receive the clamped or wrapped index, not the original request.
		foreach (AbstractRenderObject child in this.Children)
		{
			child.SetSelectIndexWithChildern( index );
		}
	}

	public override Tuple<int, bool> GetMenuPageWithChildern() {
		return new Tuple<int, bool>( Page, true );
	}

	public override bool IsSelectedFirstPage() {
		if( Page == 0 ) {
			return true;
		}
		return false;
	}

	public override bool IsSelectedLastPage() {
		// With a single page, `PageSize` is 0, so the menu is both on its first and on its last
		// page.
		if( Page == PageSize ) {
			return true;
		}
		return false;
	}

	public override bool PressNextPage() {
		// Reports a container switch requested this frame, which is different from `movedPage`.
		return menuContainerSwitchNav == AbstractRenderObject.Nav.NEXT;
	}

	public override bool PressPreviousPage() {
		return menuContainerSwitchNav == AbstractRenderObject.Nav.PREVIOUS;
	}

	public override bool MovedPage() {
		return movedPage;
	}

	public override int GetMaximumSelectIndexWithChildern(AbstractRenderObject menuContiner)
	{
		if (SelectingSubContainer == null)
		{
			return 0;
		}
        
		if (menuContiner != this) {
			return 0;
		}

		// Returns the per-page count of auto-indexed containers, not the total entry count. It is
		// 0 without a selection or for another container.
		return GetChildrenSubContainerCountWithOutDisableAutoIndex();
	}

	public override void EnableSubContainerPageIndexWithChildern( bool enable, int subContainerIndex) {
		// `IsEnableIndex` compares these values against the absolute index, so disabling index 4
		// in a 3-slot menu affects slot 1 on page 1 only.
		if ( enable == true ) {
			if ( disableSubContainerIndex.Contains( subContainerIndex ) == true ) {
				disableSubContainerIndex.Remove( subContainerIndex );
			}

		} else {
			if ( disableSubContainerIndex.Contains( subContainerIndex ) == false ) {
				disableSubContainerIndex.Add( subContainerIndex );
			}
		}

		base.EnableSubContainerPageIndexWithChildern( enable, subContainerIndex );
	}

	public override void EnableLoopPage( bool enable ) {
		loopPage = enable;
		base.EnableLoopPage( enable );
	}

	public override void EnableSelectAll( bool enableSelectAll ) {
		selectMulti = enableSelectAll;
		// Leaving multi-select clears every highlight on a non-negative index and highlights the
		// current entry again, whether or not the menu has focus. Negative-index entries keep
		// their state. Children get the same mode.
		if( enableSelectAll ) {
			ApplyMultiCursorVisuals();
		} else {
			// multi モードから抜けるとき、選択表示をリセットし、SelectingSubContainer のみ選択状態に戻す。
			foreach( MenuSubContainer container in menuSubContainers ) {
				if( container.MenuIndex >= 0 ) {
					container.Selected = false;
				}
			}
			if( SelectingSubContainer != null ) {
				SelectingSubContainer.Selected = true;
			}
		}

		foreach( AbstractRenderObject child in Children ) {
			child.EnableSelectAll( enableSelectAll );
		}
	}

	/// <summary>キャンセル項目（actionTypes == SELECT_MULTI）かどうか</summary>
	private static bool IsCancelSubContainer( MenuSubContainer c ) {
		return c != null && c.MenuItem != null &&
			c.MenuItem.actionTypes == MenuItem.ActionType.SELECT_MULTI;
	}

	/// <summary>select_multi が true のメニューかつキャンセル項目が存在するとき、キャンセル⇔選択項目間の移動を許可する</summary>
	private bool AllowCursorMoveDuringSelectMulti() {
		if( selectMulti == false ) return false;
		return HasCancelSubContainer();
	}

	/// <summary>select_multi メニュー内にキャンセル項目が 1 つでも存在するか</summary>
	private bool HasCancelSubContainer() {
		if( menuSubContainers == null ) return false;
		foreach( var c in menuSubContainers ) {
			if( IsCancelSubContainer( c ) ) return true;
		}
		return false;
	}

	/// <summary>キャンセル項目が存在する select_multi メニューで、キャンセル⇔選択項目のジャンプを処理する。ジャンプが発生したら true を返す</summary>
	private bool TryJumpToOrFromCancelInSelectMulti() {
		if( selectMulti == false ) return false;
		if( menuSubContainers == null ) return false;
		if( SelectingSubContainer == null ) return false;
		if( !HasCancelSubContainer() ) return false;

		// 現在がキャンセルならすべての通常項目の最初に、それ以外ならすべてのキャンセル項目の最初に移動する
		MenuSubContainer target = null;
		// From a cancel entry the target is the first usable ordinary entry with a non-negative
		// index. From an ordinary entry it is the first usable cancel entry, both in list order.
		if( IsCancelSubContainer( SelectingSubContainer ) == true ) {
			foreach( var c in menuSubContainers ) {
				if( IsCancelSubContainer( c ) == false && c.MenuIndex >= 0 && IsUsable( c ) ) {
					target = c;
					break;
				}
			}
		} else {
			foreach( var c in menuSubContainers ) {
				if( IsCancelSubContainer( c ) == true && IsUsable( c ) ) {
					target = c;
					break;
				}
			}
		}

		// Returning false when no other target exists lets the caller handle the input as an
		// ordinary move.
		if( target == null || target == SelectingSubContainer ) return false;

		UnselectSelectingSubContainer();
		SelectingSubContainer = target;
		return true;
	}

	/// <summary>select_multi の見た目反映。selectMulti が true のとき呼ぶ。</summary>
	private void ApplyMultiCursorVisuals() {
		if( selectMulti == false ) return;
		if( menuSubContainers == null ) return;

		// In multi-select every ordinary entry (`MenuIndex` >= 0) is highlighted at once and
		// cancel entries are not. While the cursor is on a cancel entry, all ordinary entries are
		// dark. For example, ordinary A and B and cancel C give A and B lit while A is selected,
		// but only C while C is selected.
		bool isCancel = IsCancelSubContainer( selectingSubContainer_ );
		foreach( MenuSubContainer c in menuSubContainers ) {
			bool visible;
			if( IsCancelSubContainer( c ) ) {
				visible = false;
			} else if( isCancel ) {
				visible = false; // キャンセル選択中は通常項目を非表示
			} else {
				visible = c.MenuIndex >= 0; // MenuIndex < 0 はラベル等
			}
			c.Selected = visible;
		}
		// The selected entry itself, including a cancel entry, is lit last, and only while the
		// menu has focus.
		if( selectingSubContainer_ != null && isFocused == true ) {
			selectingSubContainer_.Selected = true;
		}
	}

	public override void ForceBlinkSubContainer( bool forceUseBlinker, int subContainerIndex )
	{
		// Paging addresses the slot by list position. Scroll mode addresses the visible container
		// that currently carries that `MenuIndex`.
		if( UsePaging ) {
			if( menuSubContainers.Count > subContainerIndex ) {
				menuSubContainers[ subContainerIndex ].ForceUseBlinker = forceUseBlinker;
			}
		} else {
			MenuSubContainer container = GetSubMenuContainerAt( subContainerIndex );
			if( container != null ) {
				container.ForceUseBlinker = forceUseBlinker;
			}
		}
		base.ForceBlinkSubContainer( forceUseBlinker, subContainerIndex );
	}

    public override Guid GetSelectOpenLayoutGuid()
    {
		if (SelectingSubContainer == null)
		{
			return Guid.Empty;
		}

		if (isFocused == false)
		{
			return Guid.Empty;
		}

		return SelectingSubContainer.OpenMenuGuid;
	}

	public override Guid GetLayoutStateGuid() {
		if( SelectingSubContainer == null ) {
			return Guid.Empty;
		}

		if( isFocused == false ) {
			return Guid.Empty;
		}

		return SelectingSubContainer.LayoutStateGuid;
	}

	public override void SetLayoutStateGuid( Guid guid ) {
		if( SelectingSubContainer != null && isFocused == true ) {
			SelectingSubContainer.LayoutStateGuid = guid;
		}
	}

	public override void GetTextContentType(List<TextContentType> result)
	{
		List<TextContentType> localResult = new  List<TextContentType>();

		base.GetTextContentType(localResult);
		// When this menu is not drawable, its text entries are reported as `EMPTY_TEXT`, so
		// empty-text checks treat hidden text as absent. The caller's list is only appended to.
		if (drawable == false) {
			for (int i = 0; i < localResult.Count; i++) {
				if (localResult[i] == TextContentType.TEXT_OR_SPECIAL_TEXT) {
					localResult[i] = TextContentType.EMPTY_TEXT;
				}
			}
		}

		result.AddRange(localResult);
	}

	public override float GetSelectSliderValueWithChildern()
	{
		// Returns -1 without a selection, without focus, or when the selected entry has no slider.
		// A child value of at least 1.0 overrides the selected slider's value.
		if ( SelectingSubContainer == null )
		{
			return -1.0f;
		}

		if ( isFocused == false )
		{
			return -1.0f;
		}

		SliderPanel sliderPanel = SelectingSubContainer.GetSliderPanelFromChildren();
		if ( sliderPanel == null )
		{
			return -1.0f;
		}
		foreach ( AbstractRenderObject child in Children )
		{
			float ret = child.GetSelectSliderValueWithChildern();
			if ( ret >= 1.0f )
			{
				return ret;
			}
		}

		return sliderPanel.GetValue();
	}

	public SliderPanel GetSliderPanel( int index ) {
		// Looks up by `MenuIndex`, not by absolute paged index. It returns the first container
		// with that index that holds a slider, or null.
		for( MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer ) {
			if( container.MenuIndex == index ) {
				SliderPanel sliderPanel = container.GetSliderPanelFromChildren();
				if( sliderPanel != null ) {
					return sliderPanel;
				}
			}
		}
		return null;
	}

	public SpinPanel GetSpinPanel( int index ) {
		for( MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer ) {
			if( container.MenuIndex == index ) {
				SpinPanel spinPanel = container.GetSpinPanelFromChildren();
				if( spinPanel != null ) {
					return spinPanel;
				}
			}
		}
		return null;
	}

	public override float GetSliderValueWithChildern(int index)
	{
		for ( MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer )
		{
			if (container.MenuIndex == index)
			{
				SliderPanel sliderPanel = container.GetSliderPanelFromChildren();
				if( sliderPanel != null )
				{
					return sliderPanel.GetValue();
				}
			}
		}

		// Falls back to children, accepting the first non-negative value. It returns -1 when no
		// slider matches.
		foreach (AbstractRenderObject child in Children)
		{
			float ret = child.GetSliderValueWithChildern( index );
			if ( ret >= 0.0f )
			{
				return ret;
			}
		}
		return -1.0f;
	}

	public override void SetSliderValueWithChildern( float value, int index ) {
		// Every container and child receives the call and decides by `index` itself; nothing stops
		// after the first match.
		for ( MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer ) {
			container.SetSliderValue(value, index);
		}

		foreach (AbstractRenderObject child in Children) {
			child.SetSliderValueWithChildern(value,index);
		}
	}

	public override float GetSliderMaximumValueWithChildern(int index)
	{
		for ( MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer )
		{
			if (container.MenuIndex == index)
			{
				SliderPanel sliderPanel = container.GetSliderPanelFromChildren();
				if( sliderPanel != null )
				{
					return sliderPanel.GetMaximumValue();
				}
			}
		}
		// Unlike the getters above, it doesn't search children and returns 0 when nothing matches.
		return 0.0f;
	}

	public override int GetSpinValueWithChildern(int index) {
		for( MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer ) {
			if( container.MenuIndex == index ) {
				SpinPanel spinPanel = container.GetSpinPanelFromChildren();
				if( spinPanel != null ) {
					return spinPanel.GetValue();
				}
			}
		}

		// Falls back to children, accepting the first non-negative value; -1 means no spin panel
		// matched.
		foreach( AbstractRenderObject child in Children ) {
			int ret = child.GetSpinValueWithChildern( index );
			if( ret >= 0 ) {
				return ret;
			}
		}
		return -1;
	}

	public override void SetSpinValueWithChildern( int value, int index ) {
		for( MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer ) {
			container.SetSpinValue( value, index );
		}

		foreach( AbstractRenderObject child in Children ) {
			child.SetSpinValueWithChildern( value, index );
		}
	}

	public override void ChangeMenuSubContainerAmount(int amount, Vector2 menuSubContainerSize)
	{
		// Only acts when a chain exists. Every listed sub-container is detached from `Children`,
		// and the former head, renumbered to 0, becomes the template. The head and tail are
		// cleared before rebuilding.
		if (headSubContainer != null)
		{
			foreach (MenuSubContainer subContainer in menuSubContainers)
			{
				Children.Remove(subContainer);
			}
			menuSubContainers.Clear();

			MenuSubContainer menuSubContainer = HeadSubContainer;
            menuSubContainer.MenuIndex = 0;
			menuSubContainer.SetCursorOffset(MenuItem.subItemCursorOffset);
			headSubContainer = null;
			tailSubContainer = null;

			// The item is swapped for a copy whose base sub-item size is enlarged by the requested
			// size. Containers built below therefore see the enlarged size, and the original item
			// is restored at the end.
			MenuItem copyMenuItem = new MenuItem(MenuItem, true);
			MenuItem org = MenuItem;
			MenuItem = copyMenuItem;
            MenuItem.subItemsBaseWidth = menuSubContainerSize.X + org.subItemsBaseWidth;
			MenuItem.subItemsBaseHeight = menuSubContainerSize.Y + org.subItemsBaseHeight;
			maximumContent = amount;
			float containerWidth = MenuItem.subItemsBaseWidth + (MenuItem.offset.X * 2.0f);
			// The window fits `amount` rows, margins between them, and the offset on both sides.
			// For example a base height of 40, amount 3, offset.Y 8 and margin.Y 4 give 120 + 16 +
			// 8 = 144.
			float containerHeight = (MenuItem.subItemsBaseHeight * amount) + (MenuItem.offset.Y * 2.0f) + (MenuItem.subItemMergin.Y * (amount - 1));

			WindowRenderer window = menuRenderObject as WindowRenderer;
			if( window != null ) {
				Vector2 padding = window.GetWindowPadding();
				// For a window frame, half the padding is added to the size and a quarter becomes
				// the variable offset.
				containerWidth	+= padding.X * 0.5f;
				containerHeight	+= padding.Y * 0.5f;

				MenuItem.variableOffset.X = (padding.X * 0.25f);
				MenuItem.variableOffset.Y = (padding.Y * 0.25f);
			}

			SetSize( new Vector2( containerWidth, containerHeight ) );

			foreach ( AbstractRenderObject child in Children ) {
				// Child render containers marked auto-resize take the new menu size.
				if ( child.GetRenderObjectType() == LayoutObjectType.RenderContainer && child.MenuItem.autoResize == true ) {
					child.SetSize( new Vector2( containerWidth, containerHeight ) );
				}
			}


			for ( int i = 0; i < amount; i++ )
			{
				MenuSubContainer newContainer = new MenuSubContainer(gameMain, catalog, this, -1, 
					menuSubContainer.MenuItem, isPreview, isThumbnail );
				// Each new container receives copies of the template's children, resized to the
				// requested sub-container size. Preview containers get the same size-rect drawing
				// setting as this menu.
				List<AbstractRenderObject> children = menuSubContainer.CopyChildren(newContainer);
				if( isPreview == true ) {
					newContainer.EnableDrawSizeRect( DrawableSizeRect, false );
				}
				foreach( AbstractRenderObject child in children )
				{
					child.SetSize( menuSubContainerSize );
				}
			}
            
            MenuItem = org;
		}

		base.ChangeMenuSubContainerAmount(amount, menuSubContainerSize);
	}

	public override TagPositions GetTagPosition() {
		// The anchor tag must equal an enum name exactly. Otherwise the base class answers.
		if ( string.IsNullOrEmpty( MenuItem.positionAnchorTag ) == false ) {
			foreach ( TagPositions pos in Enum.GetValues( typeof( TagPositions ) ) ) {
				if( MenuItem.positionAnchorTag == pos.ToString() ) {
					return pos;
				}
			}
		}
		return base.GetTagPosition();
	}

	public override TagTelop GetTagTelop() {
		if( string.IsNullOrEmpty( MenuItem.positionAnchorTag ) == false ) {
			foreach( TagTelop pos in Enum.GetValues( typeof( TagTelop ) ) ) {
				if( MenuItem.positionAnchorTag == pos.ToString() ) {
					return pos;
				}
			}
		}
		return base.GetTagTelop();
	}

	public override void EnableMessageSprite(bool enable) {
		if ( string.IsNullOrEmpty( MenuItem.positionAnchorTag ) == false ) {
			// Only a container tagged "MessageSprite" changes its own drawable flag; the call is
			// always forwarded.
			if( MenuItem.positionAnchorTag == "MessageSprite" ) {
				drawable = enable;
			}
		}
		base.EnableMessageSprite(enable);
	}

	public override void EnableCanUse(bool enable)
	{
		// Passes on `canUse` as set after the base call, rather than the raw argument.
		base.EnableCanUse(enable);
		menuRenderObject.EnableCanUse(canUse);
		pageRenderer?.EnableCanUse(canUse);
		scrollBarRenderer?.EnableCanUse(canUse);
	}

	internal override void ResetSubMenuContainers() {
		ResetSubContainers();
	}

	internal bool IsLast(MenuSubContainer menuSubContainer){
		int count = GetChildrenSubContainerCountWithOutDisableAutoIndex();
		// True for the entry holding the last absolute index. For example count 3, `Page` 1 and
		// `MenuIndex` 1 give 4, which is last when there are 5 entries.
		return maximumContent - 1 == ( menuSubContainer.MenuIndex + count * Page );
	}

	internal bool IsFocused() {
		return isFocused;
	}

	internal bool IsUsable(MenuSubContainer menuSubContainer) {
		if( menuSubContainer == null ) {
			return false;
		}

		int count = GetChildrenSubContainerCountWithOutDisableAutoIndex();
		// Slots past the end of the content on the last page are unusable. For example with count
		// 3, 7 entries and `Page` 2, slot 0 is absolute 6 and usable, while slot 1 is absolute 7
		// and not.
		if( ( menuSubContainer.MenuIndex + count * Page ) >= maximumContent ) {
			return false;
		}
		return menuSubContainer.IsVisibleBySwitch;
	}

	internal int GetChildrenSubContainerCount() {
		return menuSubContainers.Count;
	}

	internal int GetChildrenSubContainerCountWithOutDisableAutoIndex() {
		int count = 0;
		foreach( MenuSubContainer container in menuSubContainers ) {
			if( container.DisableAutoIndex == false ) {
				count++;
			}
		}
		return count;
	}

	internal int GetMenuIndex(MenuSubContainer menuSubContainer) {
		int index = 0;

		// Returns the list position. A container not in the list also gives 0, the same as the
		// first entry.
		foreach( MenuSubContainer container in menuSubContainers ) {
			if(container == menuSubContainer) {
				return index;
			}
			index ++;
		}
		return 0;
	}

	internal int GetMenuIndexWithOutDisableAutoIndex(MenuSubContainer menuSubContainer) {
		int index = 0;

		// Counts only auto-indexed containers before the given one, which is its index among
		// numbered entries.
		foreach( MenuSubContainer container in menuSubContainers ) {
			if( container == menuSubContainer ) {
				return index;
			}
			if( container.DisableAutoIndex == false ) {
				index++;
			}
		}
		return 0;
	}


	internal int GetMenuIndexWithDisableAutoIndex( MenuSubContainer menuSubContainer ) {
		int index = DisableAutoIndex;

		foreach( MenuSubContainer container in menuSubContainers ) {
			if( container == menuSubContainer ) {
				return index;
			}
			if( container.DisableAutoIndex == true ) {
				index--;
			}
		}
		return DisableAutoIndex;
	}

	internal MenuSubPanelProperty CreateMenuSubPanelProperty()
	{
		return new MenuSubPanelProperty(MenuItem);
	}

	internal bool AddMenuSubContainer(MenuSubContainer menuSubContainer)
	{
		// A duplicate is rejected. Otherwise the container gets its list position as `MenuIndex`.
		if (menuSubContainers.Contains(menuSubContainer))
		{
			return false;
		}

		menuSubContainers.Add(menuSubContainer);
		menuSubContainer.MenuIndex = GetMenuIndex(menuSubContainer);
		// Link order matters. First the link to the previous line and the wrap to the line head
		// are set, then the link within the line and the wrap to the line start. The per-item GUID
		// overrides are reapplied to every entry last, so they win. The grid size comes straight
		// from the item, so a size of 0 would make the modulo throw.
		LinkPreviousRowOrColumnMenuSubContainer(menuSubContainer);
		LinkHeadRowOrColumnMenuSubContainer(menuSubContainer);
		LinkPreviouSubContainer(menuSubContainer);
		LinkHeadSubContainerSameRowOrColumn(menuSubContainer);

		for ( int i = 0; i < menuSubContainers.Count; i++ )
		{
			LinkSpecifiedSubContainer(menuSubContainers[i]);
		}

		return true;
	}

	internal bool RemoveMenuSubContainer(MenuSubContainer menuSubContainer)
	{
		if (menuSubContainers.Contains(menuSubContainer) == false)
		{
			return false;
		}

		// Only head and tail are patched here. After that every remaining entry is renumbered by
		// position and fully relinked.
		menuSubContainers.Remove(menuSubContainer);

		if (HeadSubContainer == menuSubContainer)
		{
			headSubContainer = menuSubContainer.Next as MenuSubContainer;
			if (headSubContainer != null)
			{
				headSubContainer.Previous = null;
			}
		}

		if (TailSubContainer == menuSubContainer)
		{
			tailSubContainer = menuSubContainer.Previous as MenuSubContainer;
			if (tailSubContainer != null)
			{
				tailSubContainer.Next = null;
			}
		}

		for ( int i = 0; i < menuSubContainers.Count; i++ )
		{
			menuSubContainers[ i ].MenuIndex = GetMenuIndex(menuSubContainers[ i ]);
			LinkPreviousRowOrColumnMenuSubContainer( menuSubContainers[ i ] );
			LinkHeadRowOrColumnMenuSubContainer( menuSubContainers[ i ] );
			LinkPreviouSubContainer( menuSubContainers[ i ] );
			LinkHeadSubContainerSameRowOrColumn( menuSubContainers[ i ] );
			LinkSpecifiedSubContainer( menuSubContainers[ i ] );
		}
		// Returns false whether or not a removal happened, so the result can't be used to detect
		// removal.
		return false;
	}

	internal void CreateMenuSubContainers()
	{
		// Rebuilds the list in `Children` order, which also fixes each entry's index and links.
		menuSubContainers.Clear();
		foreach (AbstractRenderObject child in Children)
		{
			MenuSubContainer subContainer = child as MenuSubContainer;
			if (subContainer != null)
			{
				AddMenuSubContainer(subContainer);
			}
		}
	}

	internal bool SelectMenusSubContainer(AbstractRenderObject menuSubContainer)
	{
		// Selects without a focus check or a viewport adjustment. It returns true only when the
		// selection actually changed.
		for (MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer)
		{
			if (container == menuSubContainer)
			{
				if (SelectingSubContainer != menuSubContainer)
				{
					UnselectSelectingSubContainer();
					SelectingSubContainer = container;
					return true;
				}
			}
		}
		return false;
	}

	internal bool SelectSubContainer(MenuSubContainer subContainer)
	{
		// Requires focus and scrolls the view to the newly selected entry. Re-selecting the
		// current entry returns false.
		if (isFocused == false)
		{
			return false;
		}

		for (MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer)
		{
			if (subContainer == container)
			{
				if (SelectingSubContainer != subContainer)
				{
					UnselectSelectingSubContainer();
					SelectingSubContainer = subContainer;
					if (SelectingSubContainer != null)
					{
						AdjustViewPort(SelectingSubContainer.MenuIndex);
					}
					return true;
				}

                return false;
            }
		}

        return false;
    }

	internal void ChangeFocus( bool focus, bool forceSelected )
	{
		isFocused = focus;
		if( SelectingSubContainer != null ) {
			bool isSelected = isFocused;
			// `forceSelected` keeps the highlight on a menu that is losing focus.
			if( forceSelected ) {
				isSelected = true;
			}
			SelectingSubContainer.Selected = isSelected;
		}
	}

	internal void EnableAutoUpdateInput(bool autoUpdateInput)
	{
		this.autoUpdateInput = autoUpdateInput;
	}

	internal bool GoNextSubContainer() {
		// Default forward step: down in vertical layout, right in horizontal layout, and nothing
		// for other layouts.
		if ( MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Vertical ) {
			return GoNextSubContainer(NextInputTypes.DOWN);
		} else if ( MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Horizontal ) {
			return GoNextSubContainer(NextInputTypes.RIGHT);
		}
		return false;
	}
    
	/// <summary>
	/// Returns true only when `Page` changed. A plain cursor move, a jump to or from a cancel
	/// entry, or a container switch returns false even though the input had an effect.
	/// </summary>
	internal bool GoNextSubContainer(NextInputTypes nextInputType) {
		if( SelectingSubContainer == null ) {
			return false;
		}

		if( IsVisible == false ) {
			return false;
		}

		if( selectMulti && !AllowCursorMoveDuringSelectMulti() ) {
			return false;
		}

		if( TryJumpToOrFromCancelInSelectMulti() ) {
			return false;
		}

		MenuSubContainer oldContainer = SelectingSubContainer;
		MoveResult result = GoNextImpl(nextInputType);

        switch( result ) {
			case MoveResult.PAGE_MOVED:
				Audio.PlaySound( GameMain.instance.se.select, 0, 1, 1, Audio.SoundType.Normal );
				break;
			case MoveResult.OK: {
				// Keeps stepping in the same direction while landing on disabled entries. The
				// visited set catches cycles, and on a cycle or a refused step the original
				// selection is restored. A page move or container switch met while skipping ends
				// the move at once.
				var visited = new HashSet<MenuSubContainer>();
				while( IsDisabled(SelectingSubContainer) ) {
					if( visited.Contains(SelectingSubContainer) ) {
						UnselectSelectingSubContainer();
						SelectingSubContainer = oldContainer;
						return false;
					}
					visited.Add(SelectingSubContainer);
					if( oldContainer == SelectingSubContainer ) {
						return false;
					}
					result = GoNextImpl(nextInputType);
					if( result == MoveResult.PAGE_MOVED || result == MoveResult.CONTAINER_SWITCHED ) {
						Audio.PlaySound( GameMain.instance.se.select, 0, 1, 1, Audio.SoundType.Normal );
						return result == MoveResult.PAGE_MOVED;
					} else if (result == MoveResult.NG)
					{
						UnselectSelectingSubContainer();
						SelectingSubContainer = oldContainer;
						return false;
					}
				}
				if( oldContainer == SelectingSubContainer ) {
					return false;
				}
				// The cursor animation continues from the old entry's position, and the scroll
				// view follows the new index.
				SelectingSubContainer.CurosorPosition	= oldContainer.CurosorPosition;
				Audio.PlaySound( GameMain.instance.se.select, 0, 1, 1, Audio.SoundType.Normal );
				if( SelectingSubContainer != null ) {
					AdjustViewPort( SelectingSubContainer.MenuIndex );
				}
				return false;
			}
			default: {
				if( result == MoveResult.CONTAINER_SWITCHED) {
					Audio.PlaySound( GameMain.instance.se.select, 0, 1, 1, Audio.SoundType.Normal );
				}
				break;
			}
		}

		return result == MoveResult.PAGE_MOVED;
	}

	private MoveResult GoNextImpl(NextInputTypes nextInputType) {
		// Scroll mode moves by grid arithmetic. Indices up to the base come from existing
		// containers. Beyond the base, when expansion and reuse are on,
		// `GetSubContainerWithScroll` first scrolls so a reused container is renumbered to that
		// index. NG means no container carries the target index.
		if( UsePaging == false ) {
			int index = GetNextSubContainerIndex( SelectingSubContainer.MenuIndex, nextInputType );
			if( index != InvalidIndex ) {
				MenuSubContainer container = null;
				if( isExpandSubContainers == false || isReuseSubContainers == false ) {
					container = GetSubMenuContainerAt( index );
				} else {
					if( baseSubContainer == null || index <= baseSubContainer.MenuIndex ) {
						container = GetSubMenuContainerAt( index );
					} else {
						container = GetSubContainerWithScroll( index );
					}
				}
				if( container != null ) {
					UnselectSelectingSubContainer();
					SelectingSubContainer = container;
					return MoveResult.OK;
				}
			}

			return MoveResult.NG;
		}

		if (SubMenuProperty.IsVertical)
		{
			// In vertical paging, stepping right from the end of a row or from the last entry
			// turns to the next page when the entry allows it. The cursor then goes to the head of
			// the same row, which is reached by stepping right again.
			if (nextInputType == NextInputTypes.RIGHT)
			{
				if (SelectingSubContainer.TailEdge || IsLast(SelectingSubContainer))
				{
                    if ( SelectingSubContainer.IsAutoMoveDirection(NextInputTypes.RIGHT) == true ) { 
						MoveResult ret = GoNextPageSubContainer();
						if (ret != MoveResult.NG)
						{
							if(ret == MoveResult.PAGE_MOVED)
							{
								GoSameRowOrColumnHeadSubContainer(NextInputTypes.RIGHT);
							}
							return ret;
						}
					}
				}
			}
			
			// The mirror case: stepping left from a row's head goes to the previous page and then
			// to that row's tail.
			if (nextInputType == NextInputTypes.LEFT && SelectingSubContainer.HeadEdge && SelectingSubContainer.IsAutoMoveDirection(NextInputTypes.LEFT) )
			{
					MoveResult ret = GoPreviousPageSubContainer();
					if (ret != MoveResult.NG)
					{
						if(ret == MoveResult.PAGE_MOVED)
						{
							GoSameRowOrColumnTailSubContainer(NextInputTypes.LEFT);
						}
						return ret;
					}
			}
		}

		// Horizontal paging is the same with the axes swapped: up from a head goes back a page,
		// down from a tail or the last entry goes forward.
		if (SubMenuProperty.IsHorizontal)
		{
			if (nextInputType == NextInputTypes.UP && SelectingSubContainer.HeadEdge && SelectingSubContainer.IsAutoMoveDirection(NextInputTypes.UP) )
			{
					MoveResult ret = GoPreviousPageSubContainer();
					if (ret != MoveResult.NG)
					{
						if(ret == MoveResult.PAGE_MOVED)
						{
							GoSameRowOrColumnTailSubContainer(NextInputTypes.UP);
						}
						return ret;
					}
			}
			
			if (nextInputType == NextInputTypes.DOWN)
			{
				if (SelectingSubContainer.TailEdge || IsLast(SelectingSubContainer) )
				{
					if ( SelectingSubContainer.IsAutoMoveDirection( NextInputTypes.DOWN ) == true ) { 
						MoveResult ret = GoNextPageSubContainer();
						if (ret != MoveResult.NG)
						{
							if(ret == MoveResult.PAGE_MOVED)
							{
								GoSameRowOrColumnHeadSubContainer(NextInputTypes.DOWN);
							}
							return ret;
						}
					}
				}
			}
		}

		// With no page change, the entry's own directional link decides. A null link means no
		// move.
		MenuSubContainer nextContainer = SelectingSubContainer.GetNextRenderObject(nextInputType) as MenuSubContainer;
		if (nextContainer == null) {
			return MoveResult.NG;
		}

		UnselectSelectingSubContainer();
		SelectingSubContainer = nextContainer;
		return MoveResult.OK;
	}

	internal bool GoPreviousSubContainer() {
		if( SelectingSubContainer == null ) {
			return false;
		}

		if( IsVisible == false ) {
			return false;
		}

		if( selectMulti && !AllowCursorMoveDuringSelectMulti() ) {
			return false;
		}

		if( TryJumpToOrFromCancelInSelectMulti() ) {
			return true;
		}

		// Walks the Previous chain and wraps from the head to the tail, skipping disabled entries.
		// It returns false when every entry is disabled or it comes back to the start. The page
		// moves rely on it to back off from slots past the end of the content.
		UnselectSelectingSubContainer();

		MenuSubContainer old = SelectingSubContainer;
		if(SelectingSubContainer.Previous == null) {
			SelectingSubContainer = TailSubContainer;
		} else {
			SelectingSubContainer = SelectingSubContainer.Previous as MenuSubContainer;
		}
		while( IsDisabled(SelectingSubContainer) ) {
			UnselectSelectingSubContainer();
			if(SelectingSubContainer.Previous == null) {
				SelectingSubContainer = TailSubContainer;
			} else {
				SelectingSubContainer = SelectingSubContainer.Previous as MenuSubContainer;
			}

			if( SelectingSubContainer == old ) {
				return false;
			}
		}

		if( old == SelectingSubContainer ) {
			return false;
		}

		return true;
	}
    
    internal bool IsDisabled( int index ) {
        // Paging maps an absolute index to its slot with the same modulo and clamp as
        // `SetSelectIndexWithChildern`. Scroll mode finds the container by `MenuIndex`. An index
        // no container carries counts as enabled.
        if( UsePaging == true ) {
            MenuSubContainer container = headSubContainer;
            int count = GetChildrenSubContainerCount();
            if( count == 0 ) {
                count = 1;      // 0除算回避
            }
            int selectIndex = index % count;
            if( maximumContent > 0 && selectIndex >= maximumContent ) {
                selectIndex = maximumContent - 1;
            }
            while( container != null ) {
                if( container.MenuIndex == selectIndex ) {
                    return IsDisabled(container);
                }
                
                if( container == container.Next ) {
                    break;
                }
                container = container.Next as MenuSubContainer;
            }
        } else {
            for( MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer ) {
                if( container.MenuIndex == index ) {
                    return IsDisabled(container);
                }
                if( container == container.Next ) {
					break;
                }
            }
            
        }
        
        return false;
    }

    public bool IsDisabled(MenuSubContainer container) {
		// An entry is disabled if it is unusable (null, past the content, or hidden by a switch),
		// not enabled, disabled by absolute index, or unable to be used.
		if( IsUsable(container) == false || container.Enable == false || IsEnableIndex(container) == false || container.CanUse == false ) {
            return true;
        }
        return false;
    }

	private bool MenuContainerSwitchRequest( AbstractRenderObject.Nav nav ) {
		// A switch is recorded only when the owner holds more than one menu container.
		if ( MenuContainerNum > 1 ) {
			menuContainerSwitchNav = nav;
			return true;
		}
        return false;
	}

	/// <summary>
	/// Only checks; the caller changes `Page`. A single page, or being at the first or last page in
	/// the requested direction, turns into a container switch request, which is NG when there is
	/// nothing to switch to. The same happens without selection or focus-visible content.
	/// </summary>
	private MoveResult CheckPageChange( AbstractRenderObject.Nav nav ) {
		MoveResult switchRequest() {
			if( MenuContainerSwitchRequest( nav ) == true ) {
				return MoveResult.CONTAINER_SWITCHED;
			}
			return MoveResult.NG;
		}

		if( SelectingSubContainer == null ) {
			return MoveResult.NG;
		}

		if( IsVisible == false ) {
			return MoveResult.NG;
		}

		if( selectMulti == true && !AllowCursorMoveDuringSelectMulti() ) {
			return MoveResult.NG;
		}

		if( maximumContent == 0 ) {
			return MoveResult.NG;
		}

		if( PageSize == 0 ) {
			return switchRequest();
		}

		if( nav == AbstractRenderObject.Nav.NEXT ) {
			if( loopPage == false && Page == PageSize ) {
				return switchRequest();
			}

			if( ( Page + 1 ) > PageSize ) {
				return switchRequest();
			}
		}

		if( nav == AbstractRenderObject.Nav.PREVIOUS ) {
			if( loopPage == false && Page == 0 ) {
				return switchRequest();
			}

			if( ( Page - 1 ) < 0 ) {
				return switchRequest();
			}
		}

		return MoveResult.PAGE_MOVED;
	}

	internal MoveResult GoNextPageSubContainer() {
		MoveResult ret = CheckPageChange( AbstractRenderObject.Nav.NEXT );
		if( ret != MoveResult.PAGE_MOVED ) {
			return ret;
		}

		// Advances one page. If the selected slot is past the content on the new page, the cursor
		// backs off through earlier slots. For example with 3 slots, 7 entries and the cursor on
		// slot 2 moving to page 2, slot 2 (absolute 8) and slot 1 (7) are skipped and slot 0 (6)
		// is chosen. When backing off fails, another page is tried.
		if( ++Page > PageSize ) {
			Page = 0;
		}

		while( IsDisabled(SelectingSubContainer) ) {
			if (GoPreviousSubContainer() == false) {
				if( ++Page > PageSize ) {
					Page = 0;
				}
			}
		}
		
		return MoveResult.PAGE_MOVED;
	}

	internal MoveResult GoPreviousPageSubContainer() {
		MoveResult ret = CheckPageChange( AbstractRenderObject.Nav.PREVIOUS );
		if( ret != MoveResult.PAGE_MOVED ) {
			return ret;
		}

		// Mirror of the next-page step. It wraps to the last page and backs off through earlier
		// slots when the selected slot is unusable there.
		if( --Page < 0 ) {
			Page = PageSize;
		}

		while( IsDisabled(SelectingSubContainer) ) {
			if( GoPreviousSubContainer() == false ) {
				if( --Page < 0 ) {
					Page = PageSize;
				}
			}
		}

		return MoveResult.PAGE_MOVED;
	}

	/// <summary>
	/// 指定したページに移動する
	/// </summary>
	/// <param name="page">移動先のページ</param>
	/// <returns></returns>
	internal bool GoSelectPageSubContainer(int page) {
		if (SelectingSubContainer == null)
		{
			return false;
		}

		if (IsVisible == false)
		{
			return false;
		}

		if( selectMulti == true && !AllowCursorMoveDuringSelectMulti() ) {
			return false;
		}

		if (maximumContent == 0)
		{
			return false;
		}

		if (PageSize == 0)
		{
			return false;
		}

		if( Page == page ) {
			return false;
		}

		Page = page;

		while( IsUsable(SelectingSubContainer) == false ) {
			GoPreviousSubContainer();
		}

		return true;
	}

	internal void SetCursorVisible( bool state ) {
		for( MenuSubContainer container = headSubContainer; container != null; container = container.Next as MenuSubContainer ) {
			container.SetCursorVisible( state );
		}
	}

	/// <summary>
	/// Clears the list, the chain and the selection, but leaves the containers in `Children`. Each
	/// container resets itself, and in game with reuse each indexed container moves back to the
	/// position of its current index.
	/// </summary>
	internal void ResetSubContainers() {
		var before = new List<MenuSubContainer>( menuSubContainers );
		menuSubContainers.Clear();
		headSubContainer	= null;
		tailSubContainer	= null;
		SelectingSubContainer = null;
		foreach( MenuSubContainer container in before ) {
			container.Selected = false;
			container.ResetSubContainer();
			if( !isPreview && isReuseSubContainers && container.MenuIndex >= 0 ) {
				container.UpdatePositionAtMenuIndex();
			}
		}
	}

    protected override void UpdateCallback() {
		// Per-frame flags are cleared before any early return, so stale page moves, switch
		// requests and touch decisions never carry over to the next frame.
		movedPage = false;

		menuContainerSwitchNav = AbstractRenderObject.Nav.NONE;
		base.UpdateCallback();
		menuRenderObject.Update();
		// Visibility follows the background renderer. Preview page marks always show three pages
		// with the second one active.
		IsVisible = menuRenderObject.IsVisible;
		pageRenderer?.Update();
		if( isPreview ) {
			pageRenderer?.UpdatePagePropery( 3, 1 );
		} else {
			pageRenderer?.UpdatePagePropery( ( PageSize + 1 ), Page );
		}
		areChildrenEmptyText = false;
		List<TextContentType> types = GetChildrenTextContentType();
		bool indicateEmptyText = types.Contains(TextContentType.EMPTY_TEXT);
		bool indicateNotEmptyText = types.Contains(TextContentType.TEXT_OR_SPECIAL_TEXT);
		if (indicateEmptyText && !indicateNotEmptyText) {
			areChildrenEmptyText = true;
		}

		// The touch area follows the current clip rectangle each frame.
		Rectangle clip = GetClipRectangle( null );
		touchRectCollider.Rectangle = clip;
		touchedSubContainer = false;
		// Rendering updates above always run. Input is skipped when the menu is locked, animating
		// in or out, unfocused, not auto-updating, hidden, empty-text hidden, or input-locked.
		if( locked == true ) {
			return;
		}
		if (IsInOutAnimating == true)
		{
			return;
		}
		if( isFocused == false ) {
			return;
		}
		if( autoUpdateInput == false ) {
			return;
		}
		if( IsVisible == false ) {
			return;
		}
		if( MenuItem.hidMyselfWhenChildrenHasEmptyText == true && areChildrenEmptyText == true ) {
			return;
		}
		if( CheckRenderFlag(RenderObjectFlags.InputLocked) == true ) {
			return;
		}

		RefreshSelectingContainerWhenHidden();

		if ( MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Vertical ) {

			if( Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.DOWN, Input.GameState.MENU) == true ) {
				GoNextSubContainer(NextInputTypes.DOWN);
			} else if( Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.UP, Input.GameState.MENU) == true ) {
				GoNextSubContainer(NextInputTypes.UP);
			} else if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.RIGHT, Input.GameState.MENU) == true)
			{
				// In vertical layout left/right first try a page move, then also change the
				// selected entry's slider or spin value by one step. That value change applies to
				// whichever entry is selected after a move.
				if( SelectingSubContainer != null && GoNextSubContainer( NextInputTypes.RIGHT ) ) {
					movedPage = true;
				}
				AddSliderPanelValue(1.0f);
				AddSpinPanelValue(1);
			} else if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.LEFT, Input.GameState.MENU) == true)
			{
				if( SelectingSubContainer != null && GoNextSubContainer( NextInputTypes.LEFT ) ) {
					movedPage = true;
				}
				AddSliderPanelValue(-1.0f);
				AddSpinPanelValue(-1);
			}

		}
		
		// In horizontal layout the axes swap: left/right move the cursor, and up/down turn pages
		// and raise or lower slider and spin values.
		if ( MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Horizontal ) {

			if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.RIGHT, Input.GameState.MENU) == true)
			{
				GoNextSubContainer(NextInputTypes.RIGHT);
			}
			else if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.LEFT, Input.GameState.MENU) == true)
			{
				GoNextSubContainer(NextInputTypes.LEFT);
			}
			else if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.UP, Input.GameState.MENU) == true)
			{
				if ( GoNextSubContainer(NextInputTypes.UP) ) {
					movedPage = true;
				}
				AddSliderPanelValue(1.0f);
				AddSpinPanelValue(1);
			}
			else if (Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.DOWN, Input.GameState.MENU) == true)
			{
				if ( GoNextSubContainer(NextInputTypes.DOWN) ) {
					movedPage = true;
				}
				AddSliderPanelValue(-1.0f);
				AddSpinPanelValue(-1);
			}
		}

		if( Input.KeyTest(Input.StateType.REPEAT, Input.KeyStates.DECIDE, Input.GameState.MENU) == true ) {
			// The decide key only plays the window decision animation for a usable selection; the
			// decision itself is handled elsewhere.
			if(SelectingSubContainer != null && SelectingSubContainer.Enable == true && SelectingSubContainer.CanUse == true ) {
				SelectingSubContainer.PlayWindowDecisionAnimation();
			}
		}

		if (Touch.IsDown())
		{
			MenuSubContainer container = headSubContainer;
			SharpZalvabexMath.Vector2 touchPosition = Touch.GetTouchPosition(0);
			MenuSubContainer old = SelectingSubContainer;
			while (container != null)
			{
				if (container.Enable == true)
				{
					if ((IsUsable(container) == true) && (container.IsTouching(touchPosition) == true))
					{
						if ((IsEnableIndex(container) == true) && (container.CanUse==true))
						{
							// Index before the touch, used below to detect a crossing between the
							// front and back sides.
							int menuIndex = SelectingSubContainer?.MenuIndex ?? InvalidIndex;
							// With single-click decision a first touch both selects and decides.
							// Otherwise the first touch only selects with a sound, and touching
							// the selected entry again decides.
							if ( singleClickDecision == true ) {
								UnselectSelectingSubContainer();
								container.Selected				= true;
								SelectingSubContainer			= container;
								if( old != null ) {
									SelectingSubContainer.CurosorPosition = old.CurosorPosition;
								}
								touchedSubContainer = true;
								SelectingSubContainer.PlayWindowDecisionAnimation();
							} else {
								if ( SelectingSubContainer == container ) {
									touchedSubContainer = true;
									SelectingSubContainer.PlayWindowDecisionAnimation();
								} else {		
									UnselectSelectingSubContainer();
									SelectingSubContainer			= container;
									if( old != null ) {
										SelectingSubContainer.CurosorPosition = old.CurosorPosition;
									}
									Audio.PlaySound(gameMain.se.select, 0, 1, 1, Audio.SoundType.Normal);
								}
							}

							if( SelectingSubContainer == null ) {
								break;
							}

							// 選択が表側と裏側の間で切り替わった時、記録しているインデックスを更新する
							if( SelectingSubContainer.MenuIndex < 0 && menuIndex >= 0 ||
								SelectingSubContainer.MenuIndex >= 0 && menuIndex < 0 ) {
								// Called with the previous index only so it is remembered for its
								// side; the returned index isn't used.
								ChangeFrontBack(menuIndex);
							}

							// Back-side entries are outside the scroll area, so the view isn't
							// adjusted for them.
							if( SelectingSubContainer.MenuIndex < 0 ) {
								break;
							}

							AdjustViewPort( SelectingSubContainer.MenuIndex );
							break;
						}
					}
				}
				container = container.Next as MenuSubContainer;
			}
		}

		UpdateScrollBar();
	}

	private void UpdateScrollBar() {
		if( scrollBarRenderer != null ) {
			scrollBarRenderer.Update();

			if( isPreview == false ) {
				// The content is offset opposite to the scroll position. Reuse then renumbers
				// containers for the visible range, and finally the cursor is pulled back inside
				// the window if it scrolled out.
				renderPositionOffset	= -scrollBarRenderer.GetRenderOffset();
				ReuseSubContainerUpdate();

				MoveCursorInsideWindow();
			}
		}
	}

	/// <summary>
	/// Records whether `DrawCallback` pushed a mask, so `AfterDrawCallback` pops exactly once even
	/// when drawing returned early.
	/// </summary>
	bool pushedMaskThisFrame = false;
	protected override bool DrawCallback() {
		pushedMaskThisFrame = false;
		// The mask is pushed before the visibility checks, so it is pushed, and later popped, even
		// when nothing is drawn.
		if (MenuItem.maskTexture != Guid.Empty)
		{
			PushMask(GetRendererRectangle(), MenuItem.maskTexture);
			pushedMaskThisFrame = true;
		}
		if (drawable == false) {
			return false;
		}
		if (IsVisible == false) {
			return false;
		}
		// Hidden because every child's text is empty. This is the only path that returns true.
		if (MenuItem.hidMyselfWhenChildrenHasEmptyText == true && areChildrenEmptyText == true) {
			return true;
		}

        // A menu that doesn't clip itself draws its window, page marks and scroll bar inside a
        // full-screen clip, pushed and popped around them.
        bool isLockedClip = IsClippingSelf();
        if (isLockedClip == false)
        {
            PushFullScreenClip();
        }

		menuRenderObject.Draw();
		// Page marks are drawn only when the item enables them; the scroll bar always draws when
		// present.
		if( MenuItem.usePageMark == true ) {
			pageRenderer?.Draw();
		}
		scrollBarRenderer?.Draw();

        if( isLockedClip == false ) {
			PopClip();
		}

		return false;
	}

	protected override void AfterDrawCallback() {
		if (pushedMaskThisFrame) { PopMask(); pushedMaskThisFrame = false; }
	}

	protected override void ResetLayoutProperties()
	{
		// Restores base and sprite state, then rebuilds the renderers from the item and clears the
		// sub-container list and selection.
		base.ResetLayoutProperties();
		alpha = defaultAlpha;
		ResetSpriteProperty(MenuItem.origin, MenuItem.animationSpriteId,MenuItem.appearAnimationMotionId, MenuItem.disappearAnimationMotionId, MenuItem.drawAnimationMotionId, Guid.Empty, Guid.Empty);
		ResetProperty();
        ResetSubContainers();
	}

	private void LinkPreviousRowOrColumnMenuSubContainer(MenuSubContainer menuSubContainer)
	{
		// Builds the link to the entry one line back. With N entries per line in vertical layout,
		// index i links up to i - N (for example N = 3, index 4 to 1), and that entry links down
		// to i. Entries in the first line point to themselves until later entries link them.
		if (menuSubContainer.MenuIndex < MenuItem.sizeOfSubItemRowOrColumn)
		{
			if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Vertical)
			{
				menuSubContainer.DownNext = menuSubContainer;
				menuSubContainer.UpNext = menuSubContainer;
			}
			else if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Horizontal)
			{
				menuSubContainer.RightNext = menuSubContainer;
				menuSubContainer.LeftNext = menuSubContainer;
			}
			return;
		}

		int previousCount = menuSubContainer.MenuIndex - MenuItem.sizeOfSubItemRowOrColumn;
		MenuSubContainer previouSubMenuContainer = menuSubContainers[previousCount];
		if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Vertical)
		{
			previouSubMenuContainer.DownNext = menuSubContainer;
			menuSubContainer.UpNext = previouSubMenuContainer;
		}
		else if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Horizontal)
		{
			previouSubMenuContainer.RightNext = menuSubContainer;
			menuSubContainer.LeftNext = previouSubMenuContainer;
		}
	}

	private void LinkHeadRowOrColumnMenuSubContainer(MenuSubContainer menuSubContainer)
	{
		// Wraps a column from bottom to top. `index % N` is the column's first entry (for example
		// N = 3, index 7 gives 1). Since entries are added in order, the last one added in a
		// column ends up as its head's upward neighbour. Horizontal layout uses left/right
		// instead.
		int headCount = menuSubContainer.MenuIndex % MenuItem.sizeOfSubItemRowOrColumn;
		MenuSubContainer headSubMenuContainer = menuSubContainers[headCount];

		if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Vertical)
		{
			headSubMenuContainer.UpNext = menuSubContainer;
			menuSubContainer.DownNext = headSubMenuContainer;
		}
		else if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Horizontal)
		{
			headSubMenuContainer.LeftNext = menuSubContainer;
			menuSubContainer.RightNext = headSubMenuContainer;
		}
	}

	private void LinkPreviouSubContainer(MenuSubContainer menuSubContainer)
	{
		// Links neighbours within a line. The first entry of a line (index % N == 0) links
		// sideways to itself. Any later entry links back to the one before it, which then loses
		// its tail-edge mark.
		if (menuSubContainer.MenuIndex % MenuItem.sizeOfSubItemRowOrColumn == 0)
		{
			if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Vertical)
			{
				menuSubContainer.RightNext = menuSubContainer;
				menuSubContainer.LeftNext = menuSubContainer;
			}
			else if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Horizontal)
			{
				menuSubContainer.DownNext = menuSubContainer;
				menuSubContainer.UpNext = menuSubContainer;
			}
			return;
		}

		int previousCount = menuSubContainer.MenuIndex - 1;
		MenuSubContainer previouSubMenuContainer = menuSubContainers[previousCount];

		if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Vertical)
		{
			previouSubMenuContainer.RightNext = menuSubContainer;
			previouSubMenuContainer.TailEdge = false;
			menuSubContainer.LeftNext = previouSubMenuContainer;
		}
		else if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Horizontal)
		{
			previouSubMenuContainer.DownNext = menuSubContainer;
			previouSubMenuContainer.TailEdge = false;
			menuSubContainer.UpNext = previouSubMenuContainer;
		}
	}

	private void LinkHeadSubContainerSameRowOrColumn(MenuSubContainer menuSubContainer)
	{
		// Wraps the line: the line's first entry links back to this one, this one links forward to
		// the first, and this one becomes the tail edge. For example N = 3, index 5 wraps to 3.
		// When the line holds only this entry, it gets both marks, because the tail-edge
		// assignment comes last on the same object.
		int headCount = menuSubContainer.MenuIndex % MenuItem.sizeOfSubItemRowOrColumn;
		int firstCount = menuSubContainer.MenuIndex - headCount;
		MenuSubContainer firstMenuSubContainer = menuSubContainers[firstCount];

		if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Vertical)
		{
			firstMenuSubContainer.LeftNext = menuSubContainer;
			firstMenuSubContainer.TailEdge = false;
			firstMenuSubContainer.HeadEdge = true;
			menuSubContainer.RightNext = firstMenuSubContainer;
			menuSubContainer.TailEdge = true;
		}
		else if (MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Horizontal)
		{
			firstMenuSubContainer.UpNext = menuSubContainer;
			firstMenuSubContainer.HeadEdge = true;
			firstMenuSubContainer.TailEdge = false;
			menuSubContainer.DownNext = firstMenuSubContainer;
			menuSubContainer.TailEdge = true;
		}
	}

	private void LinkSpecifiedSubContainer(MenuSubContainer menuSubContainer) {
		// Per-direction override from the entry's item. The "none" GUID removes the link, the
		// "auto" GUID keeps the computed link, and any other GUID links to the sub-container with
		// that GUID, or to null when none matches.
		AbstractRenderObject SetNext(AbstractRenderObject next, Guid guid ) {
			if (guid == MenuItem.NoneNextSubMenuContainer) {
				next = null;
			} else if (guid != MenuItem.AutoNextSubMenuContainer) {
				next = GetSameGuidSubMenuContainr(guid);
			}
			return next;
		}
		menuSubContainer.UpNext = SetNext(menuSubContainer.UpNext, menuSubContainer.MenuItem.nextSubMenuContainerUp);
		menuSubContainer.DownNext = SetNext(menuSubContainer.DownNext, menuSubContainer.MenuItem.nextSubMenuContainerDown);
		menuSubContainer.LeftNext = SetNext(menuSubContainer.LeftNext, menuSubContainer.MenuItem.nextSubMenuContainerLeft);
		menuSubContainer.RightNext = SetNext(menuSubContainer.RightNext, menuSubContainer.MenuItem.nextSubMenuContainerRight);
	}

	private AbstractRenderObject GetSameGuidSubMenuContainr(Guid guid) {
		return menuSubContainers.Find(c => c.MenuItem.guid == guid);
	}

	/// <summary>
	/// Used after a page move. It keeps stepping in the given direction until it reaches an entry
	/// that is usable, enabled and marked as a line head. It gives up when it returns to the start.
	/// An entry linked to itself ends the search with the first enabled entry. Fewer than two
	/// entries means no move.
	/// </summary>
	private bool GoSameRowOrColumnHeadSubContainer(NextInputTypes nextObjectTypes)
	{
		if (SelectingSubContainer == null)
		{
			return false;
		}

		if (IsVisible == false)
		{
			return false;
		}

		if( selectMulti && !AllowCursorMoveDuringSelectMulti() ) return false;

		if (maximumContent < 2)
		{
			return false;
		}

		if( TryJumpToOrFromCancelInSelectMulti() ) {
			return true;
		}

		UnselectSelectingSubContainer();
		MenuSubContainer old = SelectingSubContainer;
		SelectingSubContainer = SelectingSubContainer.GetNextRenderObject( nextObjectTypes ) as MenuSubContainer;
		while (!IsUsable(SelectingSubContainer) || SelectingSubContainer.Enable == false || SelectingSubContainer.HeadEdge == false)
		{
			if (old == SelectingSubContainer)
			{
				return false;
			}

			UnselectSelectingSubContainer();
			MenuSubContainer next = SelectingSubContainer.GetNextRenderObject( nextObjectTypes ) as MenuSubContainer;
			if (next == SelectingSubContainer)
			{
				SelectFirstEnabledContainer();
				break;
			}
			SelectingSubContainer = next;
		}
		return true;
	}

	private bool GoSameRowOrColumnTailSubContainer(NextInputTypes nextObjectTypes)
	{
		if (SelectingSubContainer == null)
		{
			return false;
		}

		if (IsVisible == false)
		{
			return false;
		}

		if( selectMulti && !AllowCursorMoveDuringSelectMulti() ) return false;

		if (maximumContent < 2)
		{
			return false;
		}

		if( TryJumpToOrFromCancelInSelectMulti() ) {
			return true;
		}

		UnselectSelectingSubContainer();
		MenuSubContainer old = SelectingSubContainer;
		SelectingSubContainer = SelectingSubContainer.GetNextRenderObject( nextObjectTypes ) as MenuSubContainer;
		// A line's last entry counts as its tail even when the line is short, so on a partial last
		// line the search stops at the final content entry.
		bool isTail = SelectingSubContainer.TailEdge;
		if( IsLast(SelectingSubContainer) ) {
			isTail = true;
		}

		while (!IsUsable(SelectingSubContainer) || SelectingSubContainer.Enable == false || isTail == false )
		{
			if (old == SelectingSubContainer)
			{
				return false;
			}

			UnselectSelectingSubContainer();
			MenuSubContainer next = SelectingSubContainer.GetNextRenderObject( nextObjectTypes ) as MenuSubContainer;
			if (next == SelectingSubContainer)
			{
				SelectFirstEnabledContainer();
				break;
			}
			SelectingSubContainer = next;
			isTail = SelectingSubContainer.TailEdge;
			if( IsLast(SelectingSubContainer) ) {
				isTail = true;
			}
		}

		return true;
	}

	private bool IsEnableIndex(MenuSubContainer menuSubContainer) {
		// Uses the count of all sub-containers, including entries left out of auto indexing, to
		// build the absolute index checked against the disabled list.
		int idx = menuSubContainer.MenuIndex + GetChildrenSubContainerCount() * Page;
		if ( disableSubContainerIndex.Contains( idx ) == true ) { 
			return false;
		}
		return true;
	}

	private void AddSliderPanelValue(float value)
	{
		if ( SelectingSubContainer == null )
		{
			return;
		}

		SliderPanel sliderPanel = SelectingSubContainer.GetSliderPanelFromChildren();
		if ( sliderPanel == null )
		{
			return;
		}

		sliderPanel.AddValue(value);
	}

	private void AddSpinPanelValue(int value) {
		if( SelectingSubContainer == null ) {
			return;
		}
		SpinPanel spinPanel = SelectingSubContainer.GetSpinPanelFromChildren();
		if( spinPanel == null ) {
			return;
		}
		spinPanel.AddValue( value );
	}

	/// <summary>
	/// Unions the layout positions of indexed sub-containers within the content range, sized as one
	/// button each. It uses where each index is laid out, not where the container is drawn now.
	/// Other children that follow the scroll offset contribute their rendered bounds. It returns an
	/// empty rectangle when nothing qualifies.
	/// </summary>
	private RectangleF GetScrollTargetRectangleF() {
		RectangleF? rect = null;
		Vector2 buttonSize = MenuSubContainer.GetBounds(SubMenuProperty);
		RectangleF regionRect = new RectangleF();
		regionRect.Width	= buttonSize.X;
		regionRect.Height	= buttonSize.Y;
		foreach ( AbstractRenderObject child in Children ) {
			if( child.UseRenderPositionOffset == true && child.MenuIndex >= 0 ) {
				MenuSubContainer container = child as MenuSubContainer;
				if( container != null ) {
					if( container.MenuIndex < maximumContent ) {
						Vector2 pos	= container.GetPositionAtMenuIndex( container.MenuIndex );
						regionRect.X = pos.X;
						regionRect.Y = pos.Y;
						Util.UnionRectangleF( ref rect, regionRect );
					}
				} else {
					RectangleF childRect = child.GetRendererRectangleWithChildrenF();
					Util.UnionRectangleF( ref rect, childRect );
				}
			}
		}

		if( rect.HasValue ) {
			return rect.Value;
		}

		return new RectangleF();
	}

	private RectangleF GetExpandScrollTargetRectangleF() {
		RectangleF rect		= GetScrollTargetRectangleF();
		if( isExpandSubContainers == false ) {
			return rect;
		}

		Vector2 buttonSize = MenuSubContainer.GetBounds(SubMenuProperty);
		RectangleF subRect = new RectangleF();
		subRect.Width	= buttonSize.X;
		subRect.Height	= buttonSize.Y;

		if( baseSubContainer == null ) {
			return rect;
		}
		// Expanded content is only partly instantiated, so the target also covers the first line
		// after the base and the last line of content. For example base index 2, three per line
		// and 20 entries add positions 2, 3, 4 and 19, 18, 17. Indices before the base or past the
		// content are skipped.
		for( int i = 0; i < SubMenuProperty.SizeOfRowOrColumn; ++i ) {
			int posMenuIndex = baseSubContainer.MenuIndex + i;
			int sizeMenuIndex = maximumContent - i - 1;
			if( IsValid( posMenuIndex ) ) {
				Expand(baseSubContainer.GetPositionAtMenuIndex(posMenuIndex));
			}
			if( IsValid( sizeMenuIndex ) ) {
				Expand(baseSubContainer.GetPositionAtMenuIndex(sizeMenuIndex));
			}
		}

		return rect;

		void Expand(Vector2 pos) {
			subRect.X = pos.X;
			subRect.Y = pos.Y;
			// An empty start rectangle is replaced rather than unioned, so the origin doesn't
			// stretch the result.
			if( rect.Width == 0 && rect.Height == 0 ) {
				rect = subRect;
			} else {
				rect = RectangleF.Union( rect, subRect );
			}
		}

		bool IsValid(int idx) {
			return ( idx >= baseSubContainer.MenuIndex && idx < maximumContent );
		}
	}

	private int GetSubContainerCountInWindow()  {
		if( scrollBarRenderer == null ) {
			return 0;
		}

		int count = 0;
		RectangleF window		= scrollBarRenderer.GetChildClipRectangleF();
		if( SubMenuProperty.IsVertical ) {
			// Whole lines that fit the scroll window, plus 2 for partly visible lines at both
			// ends. For example a window 300 high with 64-high buttons gives 4 + 2 = 6.
			count = (int)( Math.Floor( window.Height / MenuSubContainer.GetBounds(SubMenuProperty).Y ) );
		} else {
			count = (int)( Math.Floor( window.Width / MenuSubContainer.GetBounds(SubMenuProperty).X ) );
		}
		count += 2;

		return count;
	}

	private void SetVisibleSubContainer(MenuSubContainer container, bool isVisible) {
		if( container == null ) {
			return;
		}

		container.SetRenderFlag( RenderObjectFlags.Drawable, isVisible );
	}

	private bool IsVisibleSubContainer(MenuSubContainer container) {
		return container?.CheckRenderFlagHierarchy( RenderObjectFlags.Drawable ) ?? false;
	}

	private void ResetReuseSubContainerMinIndex() {
		currentScrollBarMinIndex = -1;
	}

	private void ReuseSubContainerUpdate() {
		if( isReuseSubContainers == false ) {
			return;
		}
		if( scrollBarRenderer == null ) {
			return;
		}
		if( baseSubContainer == null ) {
			return;
		}

		Vector2 basePos = baseSubContainer.GetPositionAtMenuIndex(null);
		int baseRow		= baseSubContainer.MenuIndex / SubContainerColumnLength;
		Vector2 buttonSize = MenuSubContainer.GetBounds(SubMenuProperty);
		RectangleF rect = scrollBarRenderer.GetVisibleRectangleF();

		isUpdateSubContainerRenderStatus = false;
		int row = 0;
		if( SubMenuProperty.IsVertical ) {
			if( basePos.Y >= rect.Y ) {
				row = baseRow;
			} else {
				row = (int)( Math.Floor( ( rect.Y - basePos.Y ) / buttonSize.Y ) );
				row += baseRow;
			}
		} else {
			if( basePos.X >= rect.X ) {
				row = baseRow;
			} else {
				row = (int)( Math.Floor( ( rect.X - basePos.X ) / buttonSize.X ) );
				row += baseRow;
			}
		}

		int count		= GetSubContainerCountInWindow();
		int minIndex	= row * SubContainerColumnLength;
		int maxIndex	= minIndex + count * SubContainerColumnLength - 1;
		minIndex = Util.Clamp( minIndex, 0, maximumContent - 1 );
		maxIndex = Util.Clamp( maxIndex, 0, maximumContent - 1 );
		{
			List<MenuSubContainer> disables = new List<MenuSubContainer>();
			foreach( MenuSubContainer container in menuSubContainers ) {
				// Only containers after the base are pooled. Those outside the range are hidden
				// and collected, except the one holding the selected index, so the cursor's
				// container keeps its index.
				if ( container.MenuIndex > baseSubContainer.MenuIndex ) {
					if (container.MenuIndex != selectingSubContainerMenuIndex)
					{
						if ( container.MenuIndex < minIndex || container.MenuIndex > maxIndex ) {
							if( IsVisibleSubContainer( container ) == true ) {
								SetVisibleSubContainer( container, false );
							}
							disables.Add( container );
						}
					}
				}
			}

			// When the first visible index hasn't changed, nothing is renumbered, and the relink
			// and status flag below are skipped.
			if ( minIndex == currentScrollBarMinIndex ) {
				return;
			}
			currentScrollBarMinIndex = minIndex;

			int disableIndex = 0;
			for( int i = minIndex; i <= maxIndex; ++i ) {
				MenuSubContainer container = menuSubContainers.Find( c => c.MenuIndex == i );
				if( container != null ) {
					SetVisibleSubContainer( container, true );
					continue;
				}
				// Indices with no container take one from the pool, which gets that index, becomes
				// visible and moves to that index's position. When the pool runs out, a message
				// names the missing index.
				if( disableIndex < disables.Count ) {
					disables[ disableIndex ].MenuIndex = i;
					SetVisibleSubContainer( disables[ disableIndex ], true );
					disables[ disableIndex ].UpdatePositionAtMenuIndex();
					disableIndex++;
				} else {
					Console.WriteLine( $"MenuContainer: ReuseSubContainerUpdate: Not enough sub containers to fill the window. Missing index: {i}" );
				}
			}
		}

		// Neighbour links and the chain are rebuilt for the new numbering, and the read-once flag
		// tells observers the render status changed.
		LinkSubContainers();
		isUpdateSubContainerRenderStatus = true;
	}

	private int GetCurrentRowNum( int index) {
		int row	=  index / SubContainerColumnLength;
		int column = index % SubContainerColumnLength;
		if( ( SubContainerRowLength - 1 ) * SubContainerColumnLength + column >= maximumContent ) {
			row--;
		}
		return row;
	}

	private int GetCurrentColumnNum( int index ) {
		// Entries in the line holding `index`; the last line may be short. For example 3 per line
		// and 7 entries give min(3, 7 - 6) = 1 for index 6.
		int row	=  index / SubContainerColumnLength;
		return Math.Min( SubContainerColumnLength, ( maximumContent - SubContainerColumnLength * row ) );
	}

	private bool HasBackMenu() {
		return menuSubContainers.Any( c => c.MenuIndex < 0 );
	}

	/// <summary>
	/// Negative indices are the back side. For a front index it remembers that index and returns
	/// the last back index used, or else the back index closest to zero (for example -2). For a
	/// back index it remembers it and returns the last front index, or else the smallest front
	/// index. Without back entries, or for `InvalidIndex`, the index comes back unchanged.
	/// </summary>
	private int ChangeFrontBack( int index ) {
		if( index == InvalidIndex ) {
			return index;
		}

		if( HasBackMenu() ) {
			if( index >= 0 ) {
				latestFrontMenuIndex = index;
				index = latestBackMenuIndex;
				if( index == InvalidIndex ) {
					var container = menuSubContainers.Where( x => x.MenuIndex < 0 ).OrderByDescending(x => x.MenuIndex).FirstOrDefault();
					if( container != null ) {
						index = container.MenuIndex;
					}
				}
			} else {
				latestBackMenuIndex = index;
				index = latestFrontMenuIndex;
				if( index == InvalidIndex ) {
                    var container = menuSubContainers.Where( x => x.MenuIndex >= 0 ).OrderBy(x => x.MenuIndex).FirstOrDefault();
					if( container != null ) {
						index = container.MenuIndex;
					}
				}
			}
		}

		return index;
	}

	private int GetNextSubContainerIndex( int index, int x, int y ) {
		if( index == InvalidIndex ) {
			return index;
		}

		if( index >= 0 ) {
			int columns = SubContainerColumnLength;
			int rows = SubContainerRowLength;
			int row	= index / columns;
			int column = index % columns;
			int currentColumnNum = GetCurrentColumnNum( index );

			AbstractRenderObject.Nav nav = AbstractRenderObject.Nav.NONE;
			// Leaving a line sideways first requests a container switch. On success the index is
			// returned unchanged, so the cursor stays put. Otherwise, when back entries exist, the
			// cursor crosses to the other side.
			if( column + x < 0 ) {
				nav = AbstractRenderObject.Nav.PREVIOUS;
			}

			if( column + x >= currentColumnNum ) {
				nav = AbstractRenderObject.Nav.NEXT;
			}

			if( nav != AbstractRenderObject.Nav.NONE ) {
				if( MenuContainerSwitchRequest( nav ) == true ) {
					return index;
				}
				if( HasBackMenu() ) {
					return ChangeFrontBack( index );
				}
			}

			column += x;
			// Columns wrap within the line's real length and lines wrap over all lines, with
			// double modulo so negative steps wrap too. The result is clamped to the last entry.
			// For example 3 per line and 7 entries: down from 6 wraps to 0, and down from 4 gives
			// 7, clamped to 6.
			column = ( ( column % currentColumnNum ) + currentColumnNum ) % currentColumnNum;
			row += y;
			row = ( ( row % rows ) + rows ) % rows;
			index = row * columns + column;
			int last = maximumContent - 1;
			index = Math.Min( index, last );
		}

		return index;
	}

	private int GetNextSubContainerIndex( int index, NextInputTypes inputType ) {
		if( index == InvalidIndex ) {
			return index;
		}

		if( index >= 0 ) {
			int x = 0, y = 0;
			switch( inputType ) {
			case NextInputTypes.UP:
				x = 0;
				y = -1;
				break;
			case NextInputTypes.DOWN:
				x = 0;
				y = 1;
				break;
			case NextInputTypes.LEFT:
				x = -1;
				y = 0;
				break;
			case NextInputTypes.RIGHT:
				x = 1;
				y = 0;
				break;
			}

			// Horizontal layout swaps the step so `x` always runs along a grid line and `y` across
			// lines.
			if( x != 0 || y != 0 ) {
				if( SubMenuProperty.IsHorizontal ) {
					Util.Swap( ref x, ref y );
				}
				return GetNextSubContainerIndex( index, x, y );
			}
		} else {
			// Back-side entries move by their links. An auto-move direction crosses to the front
			// side, and a link onto a front entry crosses through `ChangeFrontBack`. It returns
			// `InvalidIndex` when nothing can be reached.
			MenuSubContainer container = GetSubMenuContainerAt( index );
			if( container != null ) {
				if( container.IsAutoMoveDirection( inputType ) == true ) {
					return ChangeFrontBack( index );
				}
				container = container.GetNextRenderObject( inputType ) as MenuSubContainer;
				if( container != null ) {
					int idx = container.MenuIndex;
					if( idx >= 0 ) {
						idx = ChangeFrontBack( index );
					}
					return idx;
				}
			}
		}

		return InvalidIndex;
	}

	private MenuSubContainer GetSubMenuContainerAt( int index ) {
		// Returns only containers that are drawable through their hierarchy and visible, so hidden
		// pooled containers are never found. The first match in list order wins.
		return menuSubContainers.FirstOrDefault( c => {
			return IsVisibleSubContainer( c ) && c.IsVisible && c.MenuIndex == index;
		} );
	}

	private void LinkSubContainers() {
		if( maximumContent <= 0 ) {
			return;
		}
		if( SubContainerColumnLength <= 0 ) {
			return;
		}
		if( SubContainerRowLength <= 0 ) {
			return;
		}
		if( SubContainerColumnLength <= 0 ) {
			return;
		}

		// The local names are reversed: `columns` holds the line count and `rows` the entries per
		// line. `currentColumnNum` is the real length of this entry's line, and `currentRowNum` is
		// one less for a column the last line doesn't reach. For example 3 per line and 7 entries:
		// index 5 has 2 lines in its column, and index 6 has a line length of 1.
		int column = baseSubContainer.MenuIndex % SubContainerColumnLength;
		int columns = SubContainerRowLength;
		int rows = SubContainerColumnLength;

		foreach( MenuSubContainer container in menuSubContainers ) {
			int menuIndex = container.MenuIndex;
			if( menuIndex < 0 ) {
				continue;
			}

			int row		= menuIndex / SubContainerColumnLength;
			int _column	= menuIndex % SubContainerColumnLength;
			int currentColumnNum	= Math.Min( rows, ( maximumContent - rows * row ) );
			int currentRowNum		= columns;

			if( ( columns - 1 ) * rows + _column >= maximumContent )
			{
				currentRowNum --;
			}
		
			int GetIndex( int tmpRow, int tmpColumn ) {
				return tmpRow * SubContainerColumnLength + tmpColumn;
			}

			int GetNext( int x, int y ) {
				int _x = _column + x;
				if( _x < 0 ) {
					_x = currentColumnNum - 1;
				}
				if( _x >= currentColumnNum ) {
					_x = 0;
				}

				int _y = row + y;
				if( _y < 0 )
				{
					_y = currentRowNum - 1;
				}
				if( _y >= currentRowNum ) {
					_y = 0;
				}

				return GetIndex( _y, _x );
			}
			
			int RightIndex	= GetNext( 1, 0 );
			int LeftIndex	= GetNext( -1, 0 );
			int UpIndex		= GetNext( 0, -1 );
			int DownIndex	= GetNext( 0, 1 );

			// Neighbours are looked up among visible containers only, so a link to an index with
			// no visible container becomes null.
			container.UpNext	= GetSubMenuContainerAt( UpIndex );
			container.DownNext	= GetSubMenuContainerAt( DownIndex );
			container.RightNext = GetSubMenuContainerAt( RightIndex );
			container.LeftNext	= GetSubMenuContainerAt( LeftIndex );
		}

		foreach( MenuSubContainer container in menuSubContainers ) {
			LinkSpecifiedSubContainer( container );
		}

		// The Next/Previous chain is rebuilt from the visible containers sorted by index, and head
		// and tail are moved to its ends, so chain walks cover only what is shown.
		var allList = new List<MenuSubContainer>();
		foreach( MenuSubContainer container in menuSubContainers ) {
			if( container.IsVisible == true ) {
				allList.Add( container );
			}
		}

		if( allList.Count > 0 ) {
			allList.Sort((MenuSubContainer a, MenuSubContainer b) => {
				return a.MenuIndex.CompareTo(b.MenuIndex);
			});

			for( int i = 0; i < allList.Count; i++ ) {
				if( i < ( allList.Count - 1 ) ) {
					allList[ i ].Next		= allList[ i + 1 ];
				}
				if( i > 0 ) {
					allList[ i ].Previous	= allList[ i - 1 ];
				}
			}
			allList[ 0 ].Previous			= null;
			allList[ allList.Count - 1 ].Next = null;

			headSubContainer = allList.First();
			tailSubContainer = allList.Last();
		}
	}

	private void MoveCursorInsideWindow() {
		// Only in scroll mode with a valid selected index. When the selected entry lies outside
		// the window on one side, the cursor steps the opposite way, at most once per line. It
		// selects the first entry found inside the window that is not disabled, without scrolling.
		// Side.Up therefore steps down.
		if( UsePaging ) {
			return;
		}
		if( scrollBarRenderer == null ) {
			return;
		}
		int index = selectingSubContainerMenuIndex;
		if( index < 0 ) {
			return;
		}

		RectangleF rect = GetSubContainerRectangleF( index );
		Side side = scrollBarRenderer.IsInsideWindow( rect );
		if( side != Side.None ) {
			NextInputTypes next = NextInputTypes.NONE;
			switch( side ) {
				case Side.Up:
					next = NextInputTypes.DOWN;
					break;
				case Side.Down:
					next = NextInputTypes.UP;
					break;
				case Side.Left:
					next = NextInputTypes.RIGHT;
					break;
				case Side.Right:
					next = NextInputTypes.LEFT;
					break;
			}

			int origIndex = index;
			int next_index = origIndex;
			if( next != NextInputTypes.NONE ) {
				bool weMoved = false;
				for( int loop = 0; loop < SubContainerRowLength; ++loop ) {
					next_index = GetNextSubContainerIndex( next_index, next );
					if( next_index == origIndex ) {
						break;
					}
					rect = GetSubContainerRectangleF( next_index );
					side = scrollBarRenderer.IsInsideWindow( rect );
					if( side == Side.None ) {
						MenuSubContainer container = GetSubMenuContainerAt( next_index );
						if( container != null && !IsDisabled( container ) ) {
							MenuSubContainer old = SelectingSubContainer;
							UnselectAllSubContainers();
							SelectingSubContainer			= container;
							if( old != null ) {
								SelectingSubContainer.CurosorPosition	= old.CurosorPosition;
							}
							weMoved = true;
							break;
						}
					}
				}
			}
		}
	}

	private void ExpandMenuSubContainer() {
		if( isPreview == true ) {
			return;
		}
		if( isExpandSubContainers == false ) {
			return;
		}

		// Runs when the base sub-container is chosen for the first time or the entry count changed
		// since the last expansion.
		bool updateBaseSubContainer = false;	// 支点となるsubContainerを更新するか？
		bool expandSubContainer = false;		// 必要な個数と実際にあるsubContainerの個数が違う時にtrue。
		if ( baseSubContainer == null ) {
			// MenuIndex = DisableAutoIndexのsubは支点にしない。
			for( int i = Children.Count - 1; i >= 0; --i ) {
				MenuSubContainer container	= Children[i] as MenuSubContainer;
				if( container != null ) {
					if( container.DisableAutoIndex == false ) {
						baseSubContainer	= container;
						baseSubContainerIndex = i;
						updateBaseSubContainer = true;
						break;
					}
				}
			}
		}

		if( baseSubContainer == null ) {
			return;
		}

		// maximumContent＝表示したい要素の個数。
		// expandSubContainerNum＝前回展開したときの個数。
		if( maximumContent != expandSubContainerNum ) {
			expandSubContainer = true;
		}

		if( updateBaseSubContainer == false && expandSubContainer == false ) {
			return;
		}

		if( baseSubContainerIndex < 0 ) {
			return;
		}

		// Clones the base's item and copies its children into the new container, which is given
		// `InvalidIndex` until it is numbered.
		MenuSubContainer NewSubContainer() {
			MenuSubContainer container = new MenuSubContainer( gameMain, catalog, this,
				MenuContainer.InvalidIndex, baseSubContainer.MenuItem, false, false );
			baseSubContainer.CopyChildren( container );

			return container;
		}

		if( updateBaseSubContainer == true ) {
			// On the first run the base's slot in `Children` gets a fresh clone carrying the
			// base's index. The clone is first removed from `Children`, so it sits only in that
			// slot.
			MenuSubContainer newBaseSubContainer	= NewSubContainer();
			newBaseSubContainer.MenuIndex = baseSubContainer.MenuIndex;

			Children.Remove( newBaseSubContainer );

			Children[ baseSubContainerIndex ]		= newBaseSubContainer;
		}

		menuSubContainers.Clear();
		headSubContainer	= null;
		tailSubContainer	= null;
		SelectingSubContainer = null;

		// 要素の個数が０のときは、以下の処理は不要なのでスキップ。
		if( maximumContent <= 0 ) {
			expandSubContainerNum = 0;
			return;
		}

		// 支点より後ろのsubContainerを取り除く。
		Children.RemoveAll(child => {
			// Everything after the base is dropped and rebuilt. The list is refilled from the
			// remaining children, and only the auto-indexed ones count as resident.
			return ( child is MenuSubContainer && child.MenuIndex > baseSubContainer.MenuIndex );
		});

		int residentSubContainerCount = 0;
		Children.ForEach(child => {
			MenuSubContainer subContainer = child as MenuSubContainer;
			if( subContainer != null ) {
				menuSubContainers.Add( subContainer );
				if( subContainer.DisableAutoIndex == false ) {
					residentSubContainerCount++;
				}
			}
		});

		expandSubContainerNum = maximumContent;

		// Without reuse, enough clones are made to cover every entry. With reuse, only one window
		// of lines times entries per line, plus one, capped at what the content needs. For example
		// 6 lines, 2 per line, 100 entries and 3 resident give min(13, 97) = 13.
		int expand = expandSubContainerNum - residentSubContainerCount;
		if( isReuseSubContainers == true ) {
			expand = GetSubContainerCountInWindow() * SubContainerColumnLength;
			expand ++;
			expand = Math.Min( expand, ( maximumContent - residentSubContainerCount ) );
		}
		for( int i = 0; i < expand; i++ ) {
			NewSubContainer();
		}
		ResetSubContainers();
	}

	private RectangleF GetSubContainerRectangleF( int index ) {
		Vector2 buttonSize		= MenuSubContainer.GetBounds(SubMenuProperty);
		Vector2 pos = Vector2.Zero;
		// Up to the base, the position comes from the container at that list position, with the
		// index clamped into the list. Beyond the base, it comes from the base's layout formula,
		// since no container may hold that index yet.
		if( baseSubContainer == null || index <= baseSubContainer.MenuIndex ) {
			if( menuSubContainers.Count > 0 ) {
				{
					index = Math.Max(0, Math.Min(menuSubContainers.Count-1, index));
				}
				pos = menuSubContainers[ index ].GetPositionAtMenuIndex(index);
			}
		} else {
			pos = baseSubContainer.GetPositionAtMenuIndex(index);
		}

		return new RectangleF( pos.X, pos.Y, buttonSize.X, buttonSize.Y );
	}

	private void AdjustViewPort(int index) {
		if( scrollBarRenderer == null ) {
			return;
		}
		// Back-side entries (negative index) and menus without a scroll bar are never scrolled.
		if( index < 0 ) {
			return;
		}
		RectangleF rect = GetSubContainerRectangleF( index );
		scrollBarRenderer.AdjustViewPort( rect );
	}

	/// <summary>
	/// Order matters: scroll first, then let reuse renumber a pooled container for the new range,
	/// and only then look up the index. It returns null without a scroll bar.
	/// </summary>
	private MenuSubContainer GetSubContainerWithScroll(int index) {
		if( scrollBarRenderer == null ) {
			return null;
		}

		AdjustViewPort( index );

		ReuseSubContainerUpdate();

		return GetSubMenuContainerAt( index );
	}

	public override bool IsUpdateSubContainerRenderStatus() {
		// Returns the flag once and clears it, so each change is reported a single time.
		bool isUpdate = isUpdateSubContainerRenderStatus;
		isUpdateSubContainerRenderStatus = false;
		return isUpdate;
	}

	public override bool IsUpdateScrollBarProperty() {
		bool isUpdate = isUpdateScrollBarProperty;
		isUpdateScrollBarProperty = false;
		return isUpdate;
	}

	private void InitialScrollBarShape() {
		// ゲーム中は上書きしない
		if( !isPreview ) {
			return;
		}
		// 初回時だけ行う
		if( MenuItem.scrollBarWindowW == 0 && MenuItem.scrollBarWindowH == 0 ) {
			Rectangle menuRect	= GetRendererRectangle();
			Rectangle orgSize	= new Rectangle(0, 0, (int)Size.X, (int)Size.Y);
			MenuItem.scrollBarWindowX	= 0;
			MenuItem.scrollBarWindowY	= 0;

			int offset			= 0;
			// A negative outline thickness insets the bar and shrinks the window by that amount on
			// each side.
			if( MenuItem.scrollBarBackgroundOutLineThickness < 0 ) {
				offset = -MenuItem.scrollBarBackgroundOutLineThickness;
			}

			if( SubMenuProperty.IsVertical ) {
				// The bar takes a tenth of the menu's extent, clamped to 1..20. For example width
				// 300 gives 20 and width 80 gives 8. The scroll window is the rest of the menu
				// beside the bar.
				int _width = Util.Clamp( orgSize.Width / 10, 1, 20 );
				MenuItem.scrollBarPositionX	= menuRect.Width - _width - offset;
				MenuItem.scrollBarPositionY	= offset;
				MenuItem.scrollBarWidth		= _width;
				MenuItem.scrollBarHeight	= orgSize.Height - offset * 2;
				MenuItem.scrollBarWindowW	= menuRect.Width - _width - offset * 2;
				MenuItem.scrollBarWindowH	= menuRect.Height;
			} else {
				int _height = Util.Clamp( orgSize.Height / 10, 1, 20 );
				MenuItem.scrollBarPositionX	= offset;
				MenuItem.scrollBarPositionY	= menuRect.Height - _height - offset;
				MenuItem.scrollBarWidth		= orgSize.Width - offset * 2;
				MenuItem.scrollBarHeight	= _height;
				MenuItem.scrollBarWindowW	= menuRect.Width;
				MenuItem.scrollBarWindowH	= menuRect.Height - _height - offset * 2;
			}

			// Negative sizes from small menus are raised to 0, and the read-once flag tells the
			// editor the geometry changed.
			MenuItem.scrollBarWidth			= Math.Max( 0, MenuItem.scrollBarWidth );
			MenuItem.scrollBarHeight			= Math.Max( 0, MenuItem.scrollBarHeight );
			MenuItem.scrollBarWindowW		= Math.Max( 0, MenuItem.scrollBarWindowW );
			MenuItem.scrollBarWindowH		= Math.Max( 0, MenuItem.scrollBarWindowH );

			isUpdateScrollBarProperty		= true;
		}
	}

	private void ResetProperty() {
		if (menuRenderObject != null)
		{
            menuRenderObject.Release();
			menuRenderObject = null;
        }
		if( pageRenderer != null ) {
			pageRenderer.Release();
			pageRenderer = null;
		}
		// Clearing the cached sub-panel property makes the next read rebuild it from the current
		// item.
		subMenuProperty_ = null;

		Microsoft.Xna.Framework.Color _color = MenuItem.GetWindowColor();
        RenderProperty renderProperty = new RenderProperty(
			drawable, Vector2.Zero, Vector2.Zero, Size, Vector2.One, _color, 1 );

		// The background is either a plain rect or a framed window. It is parented to this
		// container and one depth level deeper than this container's parent.
		if( MenuItem.useAsRect ) {
			menuRenderObject = new RectRenderer( gameMain, catalog, null, -1, renderProperty, MenuItem.useAddWindowColor, null, isPreview, true );
		} else {
			menuRenderObject = new WindowRenderer( gameMain, catalog, null, -1, renderProperty, MenuItem.useAddWindowColor, MenuItem.window, null, isPreview, true );
		}
        menuRenderObject.Parent = this;
        if( Parent != null ) {
			menuRenderObject.Depth = Parent.Depth + 1;
		}

		if( UsePaging ) {
			// Empty page-mark sprites fall back to the game's default icons. The marks sit below
			// the window, at its height plus the configured offset, and are parented to the
			// window.
			Guid _pageMarkOn = MenuItem.pageMarkOn == Guid.Empty ? catalog.getGameSettings(true).pageIconsON : MenuItem.pageMarkOn;
			Guid _pageMarkOff = MenuItem.pageMarkOff == Guid.Empty ? catalog.getGameSettings(true).pageIconsOFF : MenuItem.pageMarkOff;
			renderProperty.Position = new Vector2( MenuItem.pageMarkOffsetX, renderProperty.Size.Y + MenuItem.pageMarkOffsetY );
			pageRenderer = new PageRenderer( gameMain, catalog, null, -1, MenuItem, renderProperty, this, _pageMarkOn, _pageMarkOff, MenuItem.angle, MenuItem.origin, isPreview, true );

			//WindowRenderer泣き別れしたのでここで異動。
			if ( menuRenderObject != null ) {
				pageRenderer.Parent = menuRenderObject;
				pageRenderer.Depth = menuRenderObject.Depth + 1;
			}
			pageRenderer.UseClipping = true;
		}

		singleClickDecision = MenuItem.singleClickDecision;

		if ( menuRenderObject != null ) {
			menuRenderObject.UseRenderPositionOffset = false;
		}

		// The scroll bar is always rebuilt. Default geometry is filled in first so the new
		// renderer reads it, and its direction follows the layout.
		scrollBarRenderer?.Release();
		scrollBarRenderer				= null;
		if( UseScrollBar ) {
			InitialScrollBarShape();
			scrollBarRenderer			= new ScrollBarRenderer( gameMain, catalog, this, MenuItem, isPreview, true );
			MenuItem.SliderDirections dir		= MenuItem.subItemsLayoutType == MenuItem.SubItemsLayoutType.Horizontal ? MenuItem.SliderDirections.Horizontal : MenuItem.SliderDirections.Vertical;
			scrollBarRenderer.SetScrollBarDirection( dir );
			scrollBarRenderer.UseRenderPositionOffset	= false;
			ConfigureScrollBarPreview();
		}

		renderPositionOffset = Vector2.Zero;
	}
}
}

/*
 * Runs one on-screen layout as a link in a parent-to-child chain of open layouts. Each manager
 * owns a LayoutDrawer for rendering and an AbstractLayoutState for behaviour, and can open one
 * child from its current selection through OpenSelectLayout. Update and Draw hand on to that
 * child, so driving the root drives the chain. Show locks map control and suspends events through
 * counters. Hide only queues the matching unlocks, which Update applies on a later frame, and
 * Release undoes whatever is still held. SelectProperty and GameContent are passed from parent to
 * child, so a child's selections are visible to the parent that opened it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Lifetime;

using Microsoft.Xna.Framework;

using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using static Mellero.Common.Rom.LayoutProperties;

namespace Mellero.Engine
{
    /// <summary>
    /// Implements FlagController.IFlagOwner explicitly near the end of the class, reporting the
    /// layout as active while IsVisibleLayout holds.
    /// </summary>
    public class LayoutManager : FlagController.IFlagOwner
    {
        public LayoutDrawer LayoutDrawer { get; set; }
        public Guid LayoutGuid { get; private set; }

        /// <summary>
        /// Source of LayoutProperties, used to find layout nodes by Guid both when constructing and
        /// when OpenSelectLayout builds a child.
        /// </summary>
        Catalog catalog;

        /// <summary>
        /// Behaviour object for this layout, built in Initialize by LayoutStateCreator or a
        /// supplied factory. It stays null when no node was found and goes back to null after
        /// Release.
        /// </summary>
        AbstractLayoutState layoutState;
        public AbstractLayoutState LayoutState { get { return layoutState; } }

        /// <summary>
        /// The single child layout; Show, OpenSelectLayout and Release each release any existing
        /// child before replacing or clearing it.
        /// </summary>
        public LayoutManager NextlayoutManager { get; set; }
        public LayoutManager PreviousLayoutManager { get; set; }
        /// <summary>
        /// Only read inside Update, where false blocks decide and cancel handling without stopping
        /// state updates or the child.
        /// </summary>
        public bool IsActive { private get; set; } = true;
        public AbstractRenderObject.GameContent GameContent { get; set; }
        public AbstractRenderObject.RenderStatus RenderStatus { get; set; }
        public AbstractRenderObject.RenderStatus RenderStatusSub { get; set; }
        internal GameMain GameMain { get; set; }

        public LayoutNode LayoutNode { get; private set; }

        /// <summary>
        /// Selection results for this layout; OpenSelectLayout passes the same instance to the
        /// child, and SetDecisionCancelToPreviousLayout writes into the parent's.
        /// </summary>
        public SelectProperty SelectProp { get; set; }
        public bool AutoRelease { get; set; }
        public int DrawOrder { get; set; }
        public LayoutNode.DrawLayers DrawLayer { get; set; }

        public bool ShouldLockControl { get; set; }
        public bool SuspendEvents { get; set; }

        /// <summary>
        /// Starts true and is changed only by Show (false) and Hide (true); Update handles decide
        /// and cancel only while it is false, and VisibleSameLayoutState requires it false.
        /// </summary>
        public bool Hidding { get; private set; } = true;
        /// <summary>
        /// Copied from the node only for FREE_LAYOUT nodes; other usages keep the default true.
        /// </summary>
        public bool CanHideWithCancel { get; private set; } = true;
        public bool LockCamera { get; private set; }
        public LayoutNode.MessageWaitTypes MessageWaitType { get; private set; }

        public bool ShouldSave { get; private set; } = true;

        public LayoutNode.PartyTypes PartyType { get; private set; } = LayoutNode.PartyTypes.PLAYERS_DONT_SELECT;

        public bool IsBattle { get; set; }
        public bool AutoSort { get; set; } = false;
        public MenuSettings.MenuItem.SortTypes SortType { get; set; }
        public bool CloseWhenChildReturned { get; set; } = false;
        /// <summary>
        /// When set on a parent, the parent's auto-released child clears it and calls
        /// ReleaseDeferredControlLock on the parent once.
        /// </summary>
        public bool NeedsControlUnlockAfterClose { get; set; } = false;
        /// <summary>
        /// Number of mapScene.LockControl calls made by Show and not yet undone; Update,
        /// ReleaseDeferredControlLock and Release call UnlockControl and count it down.
        /// </summary>
        int mapLockCounter    = 0;
        /// <summary>
        /// Hides waiting to undo a control lock; Update pairs each one with an outstanding lock, so
        /// the unlock happens on a later Update rather than inside Hide.
        /// </summary>
        int mapUnlockCounter  = 0;
        /// <summary>
        /// Event suspensions taken by Show; Release clears it in one step and lifts the suspension
        /// once.
        /// </summary>
        int suspendEventsCounter = 0;
        /// <summary>
        /// Hides waiting to lift an event suspension; Update consumes them only while the state
        /// reports no running event.
        /// </summary>
        int suspendEventsUnlockCounter = 0;
        /// <summary>
        /// Show sets this to 1, which blocks decide and cancel in Update. The next Update or Draw
        /// resets it to 0, so input is honoured from the Update after that.
        /// </summary>
        int inputLockCounter = 0;

        /// <summary>
        /// NeedsControlUnlockAfterClose が true の場合、子レイアウトが自動解放された
        /// タイミングで呼ばれ、カウンタに積まれたロックを一つ解除する。
        /// </summary>
        internal void ReleaseDeferredControlLock()
        {
            // Guarded by the count so extra calls never drive it below zero; mapUnlockCounter is
            // left as it is, and Update consumes it only while locks remain.
            if (mapLockCounter > 0) {
                this.GameMain.mapScene?.UnlockControl();
                mapLockCounter--;
            }
        }

        /// <summary>
        /// Shared base for every constructor: sets defaults only and never calls Initialize, so
        /// LayoutDrawer and layoutState stay null until a chaining constructor does.
        /// </summary>
        private LayoutManager(GameMain gameMain, Catalog catalog, AbstractRenderObject.GameContent gameContent, SelectProperty selectProperty)
        {
            LayoutDrawer = null;
            this.GameMain = gameMain;
            this.catalog = catalog;
            layoutState = null;
            this.GameContent = gameContent;
            RenderStatus = new AbstractRenderObject.RenderStatus(true);
            RenderStatusSub = new AbstractRenderObject.RenderStatus(true);
            NextlayoutManager = null;
            PreviousLayoutManager = null;
            SelectProp = selectProperty;
            AutoRelease = false;
            DrawOrder = 0;
            DrawLayer = LayoutNode.DrawLayers.UPPER;
            ShouldLockControl = false;
            LockCamera = false;
            SuspendEvents = false;
            Hidding = true;
            CanHideWithCancel = true;
            ShouldSave = true;
            PartyType = LayoutNode.PartyTypes.PLAYERS_DONT_SELECT;
            AutoSort = false;
        }

        /// <summary>
        /// Looks up the node by its own Guid first, then by its MenuSettings guId. If neither
        /// matches, the constructor returns with LayoutDrawer null, and the state type comes from
        /// the node's Usage.
        /// </summary>
        public LayoutManager(GameMain gameMain, Catalog catalog, Guid guid, bool isPreview = false, bool isThumbnail = false) : this(gameMain, catalog, new AbstractRenderObject.GameContent(), new SelectProperty())
        {
            var prop = catalog.getLayoutProperties();
            var node = prop.AllLayoutNodes.FirstOrDefault(x => { return x.Guid == guid; });
            if (node == null) {
                node = prop.AllLayoutNodes.FirstOrDefault(x => { return x.MenuSettings.guId == guid; });
            }
            if (node == null) {
                return;
            }
            Initialize(gameMain, catalog, node, node.Usage, true, isPreview, isThumbnail);
        }

        /// <summary>
        /// Same lookup as the Guid constructor, but LayoutStateCreator chooses the state from the
        /// menu action type instead of the node's usage.
        /// </summary>
        public LayoutManager(GameMain gameMain, Catalog catalog, Guid guid, MenuSettings.MenuItem.ActionType actionType, bool isPreview = false, bool isThumbnail = false) : this(gameMain, catalog, new AbstractRenderObject.GameContent(), new SelectProperty())
        {
            var prop = catalog.getLayoutProperties();
            var node = prop.AllLayoutNodes.FirstOrDefault(x => { return x.Guid == guid; });
            if (node == null) {
                node = prop.AllLayoutNodes.FirstOrDefault(x => { return x.MenuSettings.guId == guid; });
            }
            if (node == null) {
                return;
            }
            Initialize(gameMain, catalog, node, actionType, true, isPreview, isThumbnail);
        }

        /// <summary>
        /// The chained base call creates a fresh GameContent and SelectProperty; both are replaced
        /// by the caller's before Initialize, so the new state shares the caller's objects.
        /// </summary>
        private LayoutManager(GameMain gameMain, Catalog catalog, Guid guid, MenuSettings.MenuItem.ActionType actionType, AbstractRenderObject.GameContent gameContent, SelectProperty selectProperty, bool isPreview = false, bool isThumbnail = false) : this(gameMain, catalog, new AbstractRenderObject.GameContent(), new SelectProperty())
        {
            this.GameContent = gameContent;
            this.SelectProp = selectProperty;

            var prop = catalog.getLayoutProperties();
            var node = prop.AllLayoutNodes.FirstOrDefault(x => { return x.Guid == guid; });
            if (node == null) {
                node = prop.AllLayoutNodes.FirstOrDefault(x => { return x.MenuSettings.guId == guid; });
            }
            if (node == null) {
                return;
            }
            Initialize(gameMain, catalog, node, actionType, true, isPreview, isThumbnail);
        }

        /// <summary>
        /// Same as the previous constructor, but the caller decides whether the state's Initialize
        /// runs; OpenSelectLayout reaches this overload through its named initializeLayoutState
        /// argument.
        /// </summary>
        private LayoutManager(GameMain gameMain, Catalog catalog, Guid guid, MenuSettings.MenuItem.ActionType actionType, AbstractRenderObject.GameContent gameContent, SelectProperty selectProperty, bool initializeLayoutState, bool isPreview = false, bool isThumbnail = false) : this(gameMain, catalog, new AbstractRenderObject.GameContent(), new SelectProperty())
        {
            this.GameContent = gameContent;
            SelectProp = selectProperty;
            var prop = catalog.getLayoutProperties();
            var node = prop.AllLayoutNodes.FirstOrDefault(x => { return x.Guid == guid; });
            if (node == null) {
                node = prop.AllLayoutNodes.FirstOrDefault(x => { return x.MenuSettings.guId == guid; });
            }
            if (node == null) {
                return;
            }
            Initialize(gameMain, catalog, node, actionType, initializeLayoutState, isPreview, isThumbnail);
        }

        /// <summary>
        /// A null node falls back to FREE_LAYOUT for the usage argument, but Initialize returns
        /// early, leaving the manager empty.
        /// </summary>
        public LayoutManager(GameMain gameMain, Catalog catalog, LayoutNode layoutNode, bool isPreview = false, bool isThumbnail = false) : this(gameMain, catalog, new AbstractRenderObject.GameContent(), new SelectProperty())
        {
            Initialize(gameMain, catalog, layoutNode, layoutNode?.Usage ?? LayoutNode.UsageInGame.FREE_LAYOUT, true, isPreview, isThumbnail);
        }

        /// <summary>
        /// The factory receives this manager and must return a non-null state, because Initialize
        /// calls layoutState.Initialize on it without a check.
        /// </summary>
        public LayoutManager(GameMain gameMain, Catalog catalog, LayoutNode layoutNode, Func<LayoutManager, AbstractLayoutState> layoutStateCreater) : this(gameMain, catalog, new AbstractRenderObject.GameContent(), new SelectProperty())
        {
            Initialize(gameMain, catalog, layoutNode, layoutStateCreater);
        }

        /// <summary>
        /// Chains to the node constructor, which runs Initialize with a fresh GameContent; the
        /// given GameContent is assigned only after that has finished.
        /// </summary>
        private LayoutManager(GameMain gameMain, Catalog catalog, LayoutNode layoutNode, AbstractRenderObject.GameContent gameContent) : this(gameMain, catalog, layoutNode, false, false)
        {
            this.GameContent = gameContent;
        }

        /// <summary>
        /// Initialize runs a second time here: its Release terminates the state and drawer built by
        /// the chained constructor, then rebuilds them with this SelectProp and these preview
        /// flags.
        /// </summary>
        private LayoutManager(GameMain gameMain, Catalog catalog, LayoutNode layoutNode, AbstractRenderObject.GameContent gameContent, SelectProperty selectProperty, bool isPreview = false, bool isThumbnail = false) : this(gameMain, catalog, layoutNode, gameContent)
        {
            SelectProp = selectProperty;
            Initialize(gameMain, catalog, layoutNode, layoutNode?.Usage ?? LayoutNode.UsageInGame.FREE_LAYOUT, true, isPreview, isThumbnail);
        }

        /// <summary>
        /// Release first, so re-initializing drops any previous drawer, state and child chain and
        /// undoes held locks. In preview mode the state is created but its Initialize is skipped.
        /// </summary>
        private void Initialize(GameMain gameMain, Catalog catalog, LayoutNode layoutNode, MenuSettings.MenuItem.ActionType actionType, bool initializeLayoutState, bool isPreview, bool isThumbnail)
        {
            Release();

            if (layoutNode == null) {
                return;
            }

            LayoutDrawer = new LayoutDrawer(gameMain, catalog, layoutNode, isPreview, isThumbnail);
            SetLayoutNodeProperties(layoutNode);
            layoutState = LayoutStateCreator.Create(actionType, this);

            if (initializeLayoutState && !isPreview) {
                layoutState.Initialize();
            }

            this.LayoutGuid = layoutNode.Guid;
        }

        /// <summary>
        /// Same sequence as the action-type overload, except LayoutStateCreator picks the state
        /// from the usage value.
        /// </summary>
        private void Initialize(GameMain gameMain, Catalog catalog, LayoutNode layoutNode, LayoutNode.UsageInGame usage, bool initializeLayoutState, bool isPreview, bool isThumbnail)
        {
            Release();

            if (layoutNode == null) {
                return;
            }

            LayoutDrawer = new LayoutDrawer(gameMain, catalog, layoutNode, isPreview, isThumbnail);
            SetLayoutNodeProperties(layoutNode);
            layoutState = LayoutStateCreator.Create(usage, this);

            if (initializeLayoutState && !isPreview) {
                layoutState.Initialize();
            }

            this.LayoutGuid = layoutNode.Guid;
        }

        /// <summary>
        /// The factory overload never builds a preview or thumbnail drawer and always initializes
        /// the state.
        /// </summary>
        private void Initialize(GameMain gameMain, Catalog catalog, LayoutNode layoutNode, Func<LayoutManager, AbstractLayoutState> layoutStateCreater)
        {
            Release();

            if (layoutNode == null) {
                return;
            }

            LayoutDrawer = new LayoutDrawer(gameMain, catalog, layoutNode, false, false);
            SetLayoutNodeProperties(layoutNode);
            layoutState = layoutStateCreater(this);
            layoutState.Initialize();
            this.LayoutGuid = layoutNode.Guid;
        }

        public void Update()
        {
            // Applies queued unlocks one for one. Example: two Shows with ShouldLockControl give
            // mapLockCounter 2; one Hide sets mapUnlockCounter 1, and this loop unlocks once,
            // leaving 1 lock held.
            if (mapUnlockCounter > 0) {
                while (mapUnlockCounter > 0 && mapLockCounter > 0) {
                    this.GameMain.mapScene?.UnlockControl();
                    mapLockCounter--;
                    mapUnlockCounter--;
                }
            }

            // Suspension is lifted only once the state has finished its running event, so closing
            // a dialogue mid-event keeps events suspended until it ends.
            if (suspendEventsUnlockCounter > 0 && !IsRunningEvent()) {
                while (suspendEventsUnlockCounter > 0) {
                    suspendEventsCounter--;
                    suspendEventsUnlockCounter--;
                }
                // スクリプトイベントもここで再開・中断しないと
                // ダイアログを終了したそのフレームでスクリプトイベントが再開し
                // 処理の途中でマップが切り替わり、切り替わった後のイベントが起動して無限ループが発生してしまう
                if (SuspendEvents) {
                    // The (null, false) arguments are the counterpart of the argument-less call
                    // that Show makes when it suspends events.
                    this.GameMain.mapScene?.ExclusionAllEventsForLayout(null, false);
                }
            }

            // A manager with no drawer (not found, or already released) still applies the queued
            // unlocks above, but does nothing else.
            if (LayoutDrawer == null) {
                return;
            }

            LayoutDrawer?.Update();

            // Auto-release needs every condition: nothing visible, no in/out animation and no open
            // child. The parent is unlocked, unlinked and has its deferred lock released before
            // this manager tears itself down.
            if (AutoRelease && !LayoutDrawer.IsAnytingVisible() && !LayoutDrawer.IsAnytingInOutAnimating() && this.NextlayoutManager == null) {
                if (PreviousLayoutManager != null) {
                    PreviousLayoutManager.UnLock();
                    PreviousLayoutManager.NextlayoutManager = null;
                    if (PreviousLayoutManager.NeedsControlUnlockAfterClose) {
                        PreviousLayoutManager.NeedsControlUnlockAfterClose = false;
                        PreviousLayoutManager.ReleaseDeferredControlLock();
                    }
                }
                Release();
            } else {
                // The state updates every frame, but selection and input run only while the drawer
                // is unlocked; a locked parent still passes the update on to its child below.
                layoutState?.Update();
                if (!LayoutDrawer.IsLocked()) {
                    layoutState?.BeforeSelect();
                    layoutState?.Select();
                    layoutState?.AfterSelect();

                    // IsVisibleLayout and IsInOutAnimatingLayout also look down the child chain,
                    // so input is ignored while any open child is still animating in or out.
                    if (!Hidding && IsVisibleLayout() && !IsInOutAnimatingLayout() && inputLockCounter == 0 && IsActive) {
                        if (Input.KeyTest(Input.StateType.TRIGGER, Input.KeyStates.DECIDE, Input.GameState.MENU) || LayoutDrawer.HaveDecidedByTouch()) {
                            // A true result from Decide or Cancel ends this Update at once,
                            // skipping the inputLockCounter reset and the child's update for this
                            // frame.
                            if (layoutState.Decide()) {
                                return;
                            }
                        }

                        if (Input.KeyTest(Input.StateType.TRIGGER, Input.KeyStates.CANCEL, Input.GameState.MENU)) {
                            if (layoutState.Cancel()) {
                                return;
                            }
                        }
                    }
                }
                // Ends the one-frame input block set by Show.
                if (inputLockCounter > 0) {
                    inputLockCounter = 0;
                }

                // The child updates after the parent's input handling, so a child opened by this
                // frame's Decide is updated in the same frame unless Decide returned true.
                NextlayoutManager?.Update();
            }
        }

        /// <summary>
        /// Runs only the three selection steps, with no state update, input or child; LayoutDrawer
        /// must be set, because it is used without a null check.
        /// </summary>
        public void UpdateSelect()
        {
            if (!LayoutDrawer.IsLocked()) {
                layoutState?.BeforeSelect();
                layoutState?.Select();
                layoutState?.AfterSelect();
            }
        }

        /// <summary>
        /// Also clears Show's input block, so that block lasts only until the first Update or Draw
        /// after Show.
        /// </summary>
        public void Draw()
        {
            if (LayoutDrawer == null) {
                return;
            }
            if (inputLockCounter > 0) {
                inputLockCounter = 0;
            }

            LayoutDrawer?.Draw();

            // The child draws after its parent, down the whole chain.
            NextlayoutManager?.Draw();
        }

        public void Show()
        {
            // Any open child is released first, so a layout that is shown again starts with no
            // children.
            NextlayoutManager?.Release();
            NextlayoutManager = null;
            LayoutDrawer?.Show();
            Hidding = false;
            inputLockCounter = 1;

            if (ShouldLockControl) {
                this.GameMain.mapScene?.LockControl();
                mapLockCounter++;
            }

            if (SuspendEvents) {
                // スクリプトイベントはここでロックしないと
                // ダイアログを開いたそのフレームでスクリプトイベントが実行されてしまう
                this.GameMain.mapScene?.ExclusionAllEventsForLayout();
                suspendEventsCounter++;
            }

            if (AutoSort) {
                layoutState?.AutoSort(SortType);
            }

            if (LockCamera && this.GameMain.mapScene != null) {
                // Registers this manager with the map scene's camera lock; Hide removes it with
                // the matching -= call.
                this.GameMain.mapScene.CameraLockByLayout += this;
            }
        }

        /// <summary>
        /// Hides the drawer but does not unlock map control directly: it only queues unlocks, which
        /// Update and Release carry out.
        /// </summary>
        public void Hide(bool immediate = false)
        {
            LayoutDrawer?.Hide(immediate);
            Hidding = true;
            inputLockCounter = 0;

            if (ShouldLockControl) {
                mapUnlockCounter++;
            }

            if (SuspendEvents) {
                suspendEventsUnlockCounter++;
            }

            if (LockCamera && this.GameMain.mapScene != null) {
                this.GameMain.mapScene.CameraLockByLayout -= this;
            }
        }

        public void HideAll(bool immediate = false)
        {
            // Hides from the deepest child back up to this layout.
            if (NextlayoutManager != null) {
                NextlayoutManager.HideAll(immediate);
            }
            Hide(immediate);
        }

        /// <summary>
        /// In the branch that hides here, the parent's container is shown again and this layout
        /// plus all its children are hidden, with no further search. Otherwise the search moves on
        /// down the chain.
        /// </summary>
        public void HideFreeLayout(Guid layoutGuid, bool hideAll, bool immediate = false)
        {
            // Needs LayoutNode to be set. With hideAll, the first FREE_LAYOUT found from here down
            // is hidden; otherwise only the one whose LayoutGuid equals layoutGuid is hidden.
            if (LayoutNode.Usage == LayoutNode.UsageInGame.FREE_LAYOUT) {
                if (hideAll) {
                    if (PreviousLayoutManager != null) {
                        PreviousLayoutManager.ShowContainer();
                    }
                    HideAll(immediate);
                    return;
                } else {
                    if (layoutGuid == LayoutGuid) {
                        if (PreviousLayoutManager != null) {
                            PreviousLayoutManager.ShowContainer();
                        }
                        HideAll(immediate);
                        return;
                    }
                }
            }
            if (NextlayoutManager != null) {
                NextlayoutManager.HideFreeLayout(layoutGuid, hideAll, immediate);
            }
        }

        /// <summary>
        /// A no-op when there is no drawer or it is already locked, so repeated Lock calls lock
        /// once.
        /// </summary>
        public void Lock()
        {
            if (LayoutDrawer == null) {
                return;
            }
            if (LayoutDrawer.IsLocked()) {
                return;
            }
            LayoutDrawer.Lock();
        }

        public void UnLock()
        {
            // Requires a drawer, because IsLocked is called on it before the null-conditional
            // UnLock.
            if (!LayoutDrawer.IsLocked()) {
                return;
            }
            LayoutDrawer?.UnLock();
        }

        public bool IsLocked()
        {
            if (LayoutDrawer == null) {
                return false;
            }
            return LayoutDrawer.IsLocked();
        }

        public void ShowContainer()
        {
            LayoutDrawer?.ShowContainer();
        }

        public void HideContainer()
        {
            // Requires a drawer; the container is hidden only when the drawer reports the
            // hide-container option.
            if (LayoutDrawer.HasHideContainerOption()) {
                LayoutDrawer.HideContainer();
            }
        }

        public void Release()
        {
            // Hover variables are reset while the drawer still exists, before the state and drawer
            // are torn down below.
            AbstractLayoutState.ResetHoveringVariable(LayoutDrawer, GameMain.data?.system);

            layoutState?.Terminate();
            layoutState = null;

            // Releasing the child recurses down the chain, so each descendant undoes its own locks
            // and suspensions.
            NextlayoutManager?.Release();
            NextlayoutManager = null;

            LayoutDrawer?.Release();
            LayoutDrawer = null;

            // Unlinks this manager from its parent so the parent no longer points at a released
            // child.
            if (PreviousLayoutManager != null) {
                PreviousLayoutManager.NextlayoutManager = null;
            }
            PreviousLayoutManager = null;

            // Every outstanding control lock is undone now, whether or not Hide queued it; the
            // unlock queue is then discarded.
            while (mapLockCounter > 0) {
                mapLockCounter--;
                this.GameMain.mapScene?.UnlockControl();
            }

            mapUnlockCounter = 0;

            if (suspendEventsCounter > 0) {
                suspendEventsCounter = 0;
                this.GameMain.mapScene?.ExclusionAllEventsForLayout(null, false);
            }
        }

        /**
         * オープン予定のレイアウトがあればオープン処理を行う
         * 
         * オープンしたら true
         * オープン予定のレイアウトがないか、オープン予定のレイアウトがありオープンに失敗したら false
         */
        public bool OpenSelectLayout(bool initializeLayoutState)
        {
            // An existing child is discarded even when no new layout ends up opening.
            NextlayoutManager?.Release();
            NextlayoutManager = null;

            if (LayoutDrawer == null) {
                return false;
            }
            Guid selectOpenMenuGuid = LayoutDrawer.GetSelectOpenLayoutGuid();
            MenuSettings.MenuItem.ActionType actionType = LayoutDrawer.GetSelectAction();
            // Guid.Empty means the current selection opens no layout.
            if (selectOpenMenuGuid == Guid.Empty) {
                return false;
            }

            LayoutNode node = this.catalog.getLayoutProperties().AllLayoutNodes.FirstOrDefault(x => x.MenuSettings.guId == selectOpenMenuGuid);
            // The child shares this manager's GameContent and SelectProp and is found by node Guid
            // first, then by menu guId. A failed lookup leaves its LayoutDrawer null, which is
            // handled below.
            NextlayoutManager = new LayoutManager(this.GameMain, catalog, selectOpenMenuGuid, actionType, this.GameContent, this.SelectProp, initializeLayoutState: initializeLayoutState);
            if (NextlayoutManager.LayoutDrawer == null) {
                NextlayoutManager.Release();
                NextlayoutManager = null;
                return false;
            }

            // The back link is set only after the child is known to be usable, so auto-release and
            // DecisionCancel find this parent.
            NextlayoutManager.PreviousLayoutManager = this;
            return true;
        }

        public void InitializeLayoutState()
        {
            // Safe to call before Initialize has run or after Release: with no state it does
            // nothing.
            if (layoutState == null) {
                return;
            }
            layoutState.Initialize();
        }

        /// <summary>
        /// SelectProp の中で最初から参照出来るプロパティを設定します
        /// </summary>
        public void SetFirstSelectProperty()
        {
            // preview は status が null になり得る
            if (GameMain == null) {
                return;
            }

            // 初期化より前にデータがnullの状態で呼ばれるケースがある模様
            GameDataManager data = this.GameMain.data;
            if (data == null) {
                return;
            }

            // Picks the first menu party member and that member's first skill into both SelectProp
            // and GameContent. With no members nothing changes; a member with no skills leaves the
            // previous SelectSkill in place.
            if (data.party.PlayerCountInMenu > 0) {
                SelectProp.SelectHero = data.party.PlayersInMenu[0];
                this.GameContent.Hero = SelectProp.SelectHero;
                if (SelectProp.SelectHero.skills.Count > 0) {
                    SelectProp.SelectSkill = SelectProp.SelectHero.skills[0];
                    this.GameContent.Skill = SelectProp.SelectSkill;
                }
            }
        }

        public void UpdateGameContent(bool skipBattleReplace=false)
        {
            // The state is exposed through GameContent only while the drawer refreshes, then set
            // back to null.
            this.GameContent.LayoutState = this.LayoutState;
            LayoutDrawer?.UpdateGameContent(GameContent, skipBattleReplace);
            this.GameContent.LayoutState = null;
        }

        /**
         * レイアウトステートが管理している GameContent をアップデートします
         * 通常は LayoutDrawer の管理している GameContent が使われるのですが
         * BattleEngine のレイアウトは LayoutDrawer の管理してる GameContent が使われないので
         * この対応をしています
         */
        public void UpdateGameContentWithState()
        {
            layoutState?.UpdateGameContent();
        }

        /**
         * レイアウトステートが機能プロパティ(選択出来たり命令を実行出来るオブジェクト)の動作設定をします
         * 通常はレイアウトのオープン時にのみ呼ばれるのですが、機能プロパティを書き換えた時は再度設定する必要があるのでの用意しています
         */
        public void ConfigureContentPropertyWithState()
        {
            layoutState?.ConfigureContentProperty();
        }

        /**
         * レイアウトステートが描画有効と無効の切り替えをします
         */
        public void ChangeRenderStatusWithState()
        {
            layoutState?.ChangeRenderStatus();
        }

        /**
         * レイアウトステートを再初期化します
         */
        public void InitializeConfigWithState()
        {
            layoutState?.InitializeConfigAll();
        }

        /**
         * 現在、レイアウトを利用しているかを返す。
         */
        public bool IsUsingLayout()
        {
            // Unlike IsVisibleLayout, a locked drawer counts as in use, here and in each child
            // checked recursively.
            if (LayoutDrawer == null) {
                return false;
            }
            if (LayoutDrawer.IsAnytingVisible()) {
                return true;
            }
            if(LayoutDrawer.IsAnytingInOutAnimating()) {
                return true;
            }
            if (LayoutDrawer.IsLocked()) {
                return true;
            }
            if(NextlayoutManager != null && NextlayoutManager.IsUsingLayout()) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 現在、レイアウトが表示状態にあるかを返す。
        /// </summary>
        /// <returns>true:表示中</returns>
        public bool IsVisibleLayout()
        {
            // A layout still animating in or out counts as visible, as does any visible child;
            // FlagController's IsActive uses this result.
            if (LayoutDrawer == null) {
                return false;
            }
            if (LayoutDrawer.IsAnytingVisible()) {
                return true;
            }
            if (LayoutDrawer.IsAnytingInOutAnimating()) {
                return true;
            }
            if (NextlayoutManager != null && NextlayoutManager.IsVisibleLayout()) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 現在、レイアウトがイン・アウトアニメーション中かを返す。
        /// </summary>
        /// <returns>true:イン・アウトアニメ実行中</returns>
        public bool IsInOutAnimatingLayout()
        {
            if (LayoutDrawer == null) {
                return false;
            }
            if (LayoutDrawer.IsAnytingInOutAnimating()) {
                return true;
            }
            if (NextlayoutManager != null && NextlayoutManager.IsInOutAnimatingLayout()) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 現在、イン・アウトアニメーションを除く何らかの情報が流れているかを返す。
        /// </summary>
        /// <returns>true: 情報の流れ中</returns>
        public bool IsRunningEvent()
        {
            // Checks only this layout's own state, not the child chain.
            if (LayoutDrawer == null) {
                return false;
            }
            if (layoutState == null) {
                return false;
            }
            return layoutState.IsRunningEvent();
        }

        /// <summary>
        /// 指定したレイアウトが現在のレイアウトまたは前後のレイアウトに登録されているかを返す。
        /// </summary>
        /// <param name="layoutStateType">指定するレイアウト</param>
        /// <param name="isRecursive">前後のレイアウトもチェックする場合は true</param>
        /// <param name="recursivePrevious">true なら前のレイアウトを、false なら次のレイアウトを辿る</param>
        /// <returns>true:指定したレイアウトが登録されている</returns>
        public bool HasSameLayoutState(Type layoutStateType, bool isRecursive = true, bool recursivePrevious = true)
        {
            // Matches on exact runtime type, so subclasses of layoutStateType do not match. The
            // walk goes one way only: toward the root when recursivePrevious is true, toward the
            // deepest child when it is false.
            if (LayoutDrawer == null) {
                return false;
            }
            if (layoutState == null) {
                return false;
            }
            if (layoutState != null && layoutState.GetType() == layoutStateType) {
                return true;
            }
            if (isRecursive) {
                if (recursivePrevious  && PreviousLayoutManager != null) {
                    if (PreviousLayoutManager.HasSameLayoutState(layoutStateType, isRecursive, recursivePrevious)) {
                        return true;
                    }
                }
                if (!recursivePrevious && NextlayoutManager != null) {
                    if (NextlayoutManager.HasSameLayoutState(layoutStateType, isRecursive, recursivePrevious)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 指定したレイアウトが現在のレイアウトまたは前後のレイアウトに登録されていて、表示されているかを返す。
        /// </summary>
        /// <param name="layoutStateType">指定するレイアウト</param>
        /// <param name="isRecursive">前後のレイアウトもチェックする場合は true</param>
        /// <param name="recursivePrevious">true なら前のレイアウトを、false なら次のレイアウトを辿る</param>
        /// <returns>レイアウトが登録されていて、かつ表示されている場合は true</returns>
        public bool VisibleSameLayoutState(Type layoutStateType, bool isRecursive = true, bool recursivePrevious = true)
        {
            if (LayoutDrawer == null) {
                return false;
            }
            if (layoutState == null) {
                return false;
            }
            // Besides matching the type, the layout must have been shown and not hidden since, as
            // tracked by Hidding.
            if (layoutState != null && layoutState.GetType() == layoutStateType && !Hidding) {
                return true;
            }
            if (isRecursive) {
                if (recursivePrevious && PreviousLayoutManager != null) {
                    if (PreviousLayoutManager.VisibleSameLayoutState(layoutStateType, isRecursive, recursivePrevious)) {
                        return true;
                    }
                }
                if (!recursivePrevious && NextlayoutManager != null) {
                    if (NextlayoutManager.VisibleSameLayoutState(layoutStateType, isRecursive, recursivePrevious)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 指定したID名のメッセージがキューに登録されているかを返す。
        /// </summary>
        /// <param name="id">指定するメッセージID</param>
        /// <returns>指定したIDのメッセージが登録されている場合は true</returns>
        public bool IsQueuedMessage(int id)
        {
            if (LayoutDrawer == null) {
                return false;
            }
            if (layoutState == null) {
                return false;
            }
            // Only message and dialogue states keep message queues; any other state type gives
            // false.
            if (layoutState is LayoutStateMessage msg) {
                return msg.IsQueuedMessage(id);
            }
            if (layoutState is LayoutStateDialogue diaog) {
                return diaog.IsQueuedMessage(id);
            }
            return false;
        }

        /// <summary>ダイアログステートのコマンドキューからコマンドを取り出します。</summary>
        public MessageReader.MessageEntry.MessageParts DequeueDialogueCommand()
        {
            if (LayoutDrawer == null) {
                return null;
            }
            if (layoutState == null) {
                return null;
            }
            // Only the dialogue state has a command queue; every other case returns null.
            if (layoutState is LayoutStateDialogue diaog) {
                return diaog.DequeueDialogueCommand();
            }
            return null;
        }

        /// <summary>
        /// メッセージ・ダイアログステートの吹き出し位置を横方向と縦方向に調整する
        /// </summary>
        /// <param name="x">横方向の調整分</param>
        /// <param name="y">縦方向の調整分</param>
        public void AdjustBalloonRect(int x, int y)
        {
            if (LayoutDrawer == null) {
                return;
            }
            if (layoutState == null) {
                return;
            }
            // Other state types ignore the adjustment.
            if (layoutState is LayoutStateMessage msg) {
                msg.AdjustBalloonRect(x, y);
                return;
            }
            if (layoutState is LayoutStateDialogue diaog) {
                diaog.AdjustBalloonRect(x, y);
                return;
            }
        }

        /// <summary>
        /// FREE_LAYOUT takes all display and lock settings from the node, WINDOW takes only event
        /// suspension and camera lock, and MESSAGE_SELECT takes only the wait type. Any other usage
        /// keeps the constructor defaults (DrawOrder 0, UPPER layer, no control lock).
        /// </summary>
        private void SetLayoutNodeProperties(LayoutNode layoutNode)
        {
            LayoutNode = layoutNode;
            if (LayoutNode.Usage == LayoutNode.UsageInGame.FREE_LAYOUT) {
                DrawOrder = layoutNode.DrawOrder;
                DrawLayer = layoutNode.DrawLayer;
                ShouldLockControl = layoutNode.ShouldLockControl;
                SuspendEvents = layoutNode.SuspendEvents;
                CanHideWithCancel = layoutNode.CanHideWithCancel;
                LockCamera = layoutNode.LockCamera;
                MessageWaitType = layoutNode.MessageWaitType;
            } else {
                if (LayoutNode.Usage == LayoutNode.UsageInGame.WINDOW) {
                    SuspendEvents = layoutNode.SuspendEvents;
                    LockCamera = layoutNode.LockCamera;
                } else if (this.LayoutNode.Usage == LayoutNode.UsageInGame.MESSAGE_SELECT) {
                    MessageWaitType = layoutNode.MessageWaitType;
                }
            }

            // AutoSort is copied only for these list-style usages; every other usage keeps false.
            if (LayoutNode.Usage == LayoutNode.UsageInGame.PARTY_LIST || 
                LayoutNode.Usage == LayoutNode.UsageInGame.MENU_SORT ||
                LayoutNode.Usage == LayoutNode.UsageInGame.ShopSell ||
                LayoutNode.Usage == LayoutNode.UsageInGame.SHOP_SELL_KEY_ITEM ||
                LayoutNode.Usage == LayoutNode.UsageInGame.Inn ||
                LayoutNode.Usage == LayoutNode.UsageInGame.TrashItem ||
                LayoutNode.Usage == LayoutNode.UsageInGame.ALBUM ||
                LayoutNode.Usage == LayoutNode.UsageInGame.RECIPE_PRODUCT) {
                AutoSort = layoutNode.AutoSort;
            }

            // These three are copied for every usage.
            ShouldSave = layoutNode.ShouldSave;
            PartyType = layoutNode.PartyType;
            SortType = layoutNode.SortType;
        }

        internal void SetBattleDisplay(bool isBattle)
        {
            IsBattle = isBattle;
            layoutState?.SetBattleDisplay(isBattle);
        }

        /// <summary>
        /// Writes 1 for decided and 0 for cancelled over the default -1. A child opened by
        /// OpenSelectLayout holds the same SelectProperty instance as its parent.
        /// </summary>
        public void SetDecisionCancelToPreviousLayout(bool isDecided) {
            if (PreviousLayoutManager != null) {
                if (isDecided == true) {
                    PreviousLayoutManager.SelectProp.DecisionCancel = 1;
                } else {
                    PreviousLayoutManager.SelectProp.DecisionCancel = 0;
                }
            }
        }

        /// <summary>
        /// Explicit interface member, separate from the IsActive property that gates input in
        /// Update.
        /// </summary>
        bool FlagController.IFlagOwner.IsActive()
        {
            return IsVisibleLayout();
        }

        /// <summary>
        /// レイアウトに関する情報を格納します。
        /// </summary>
        public class SelectProperty
        {
            /// <summary>
            /// Holds the values the layout states read and write during selection; the constructor
            /// gives every property a default, with -1 for DecisionCancel marking that no result
            /// exists yet.
            /// </summary>
            public List<Mellero.Common.GameData.Party.ItemStack> PartyItems { get; set; }
            public Mellero.Common.GameData.Party.ItemStack SelectItem { get; set; }
            public Hero SelectHero { get; set; }
            public NSkill SelectSkill { get; set; }
            public int SelectSkillUserIndex { get; set; }
            public bool IsAllTargets { get; set; }
            /// <summary>
            /// Created as eight true flags by ResetSelectableSkillStates when null.
            /// </summary>
            public bool[] SelectableSkillStates { get; set; }
            public ItemType SelectItemType { get; set; }
            public int SelectEquipmentCategoryIndex { get; set; }
            public Cast SelectCast { get; set; }
            public int SelectSaveIndex { get; set; }
            public string MessageString { get; set; }
            public Guid MessageSender { get; set; }
            public int WindowAlign { get; set; }
            public MenuControllerBase.WindowTypes WindowType { get; set; }
            public AbstractRenderObject.GameContent.TelopProperty TelopProperty { get; set; }
            public bool KeepWindow { get; set; }
            public int MessageID { get; set; }
            public int InnPrice { get; set; }
            public bool DecidedStayingAtInn { get; set; }
            public List<AbstractRenderObject.GameContent.ShopItemProperty> ShopItemProperties { get; set; }
            public AbstractRenderObject.GameContent.ShopItemProperty SelectShopItemProperty { get; set; }
            /// <summary>
            /// The setter wraps the item with its own price; null clears the selection. Example:
            /// setting an item priced 120 makes SelectShopItemPrice return 120.
            /// </summary>
            public NItem SelectShopItem
            {
                get {
                    return this.SelectShopItemProperty?.Item;
                }
                set {
                    if (value == null) {
                        SelectShopItemProperty = null;
                    } else {
                        SelectShopItemProperty = new AbstractRenderObject.GameContent.ShopItemProperty(value, value.price);
                    }
                }
            }
            public int SelectShopItemPrice
            {
                get {
                    // Gives 0 when no shop item is selected.
                    return this.SelectShopItemProperty?.Price ?? 0;
                }
            }
            public int ShopQuantity { get; set; }
            public List<string> ChoicesStrings { get; set; }
            public int ChoicesResult { get; set; }
            /// <summary>
            /// -1 until a child reports back, then 1 after a decision or 0 after a cancel.
            /// </summary>
            public int DecisionCancel { get; set; }

            public LayoutStateItemTrash.TrashMode TrashMode { get; set; }
            public Guid TrashNewItemGuid { get; set; }
            public int TrashNewItemNum { get; set; }

            public SelectProperty()
            {
                PartyItems = null;
                SelectItem = null;
                SelectHero = null;
                SelectSkill = null;
                SelectSkillUserIndex = 0;
                IsAllTargets = false;
                ResetSelectableSkillStates();
                SelectItemType = ItemType.CONSUM;
                SelectEquipmentCategoryIndex = 0;
                SelectCast = null;
                SelectSaveIndex = 0;
                MessageString = null;
                MessageSender = Guid.Empty;
                WindowAlign = 0;
                WindowType = MenuControllerBase.WindowTypes.NONE;
                TelopProperty = null;
                KeepWindow = false;
                MessageID = 0;
                InnPrice = 0;
                DecidedStayingAtInn = false;
                ShopItemProperties = new List<AbstractRenderObject.GameContent.ShopItemProperty>();
                SelectShopItemProperty = null;
                ShopQuantity = 0;
                ChoicesStrings = null;
                ChoicesResult = 0;
                TrashMode = LayoutStateItemTrash.TrashMode.JUST_THROW_AWAY;
                TrashNewItemGuid = Guid.Empty;
                TrashNewItemNum = 0;
                DecisionCancel = -1;
            }

            /// <summary>
            /// Creates the eight-element array only when none exists; an existing array of any
            /// length is kept, and each element is set to true.
            /// </summary>
            public void ResetSelectableSkillStates()
            {
                if (this.SelectableSkillStates == null) {
                    this.SelectableSkillStates = new bool[]{ true, true, true, true, true, true, true, true };
                }
                for (int i = 0; i < this.SelectableSkillStates.Length; i++) {
                    this.SelectableSkillStates[i] = true;
                }
            }
        }
    }
}

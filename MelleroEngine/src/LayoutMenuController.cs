/*
 * Owns the game's menu and message layouts, each a LayoutManager built from the layout node the
 * system data picks for one usage, and runs them each frame. Initialize builds the fixed set and
 * puts all but the toast into layouts, whose order is the order of Update and Draw. The toast is
 * updated and drawn on its own, after the rest. Layouts are replaced or opened at runtime by
 * queuing the new one in addedLayouts and the old one in removedLayouts. Update and UpdateBattle
 * apply both queues around the per-layout loop, so the list is never changed while it is being
 * enumerated. The Show methods fill a layout's SelectProp before showing it, and the isVisible and
 * result methods let callers poll that state.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    /// <summary>
    /// Each public field holds the current manager for one usage. ResetLayout and several Show
    /// methods swap these references for new managers, so the field and the entry in layouts can
    /// differ until the next InsertAddedLayouts and removal pass.
    /// </summary>
    public class LayoutMenuController : MenuControllerBase
    {
        public LayoutManager mainMenu;
        /// <summary>
        /// Built from the ItemMenu usage node, and rebuilt when ResetLayout is called for ItemMenu.
        /// </summary>
        public LayoutManager save;
        /// <summary>
        /// Built from the EquipmentItem usage node. ShowItemMenuScreen can replace it with another
        /// layout chosen by guid.
        /// </summary>
        public LayoutManager item;
        public LayoutManager shop;
        public LayoutManager message;
        public LayoutManager dialogue;
        public LayoutManager choices;
        public LayoutManager itemTrash;
        /// <summary>
        /// Never added to layouts. It is updated and drawn by UpdateToast and DrawToast after the
        /// other layouts, and released on its own in Release.
        /// </summary>
        public LayoutManager toast;
        public LayoutManager telop;
        public LayoutManager inn;
        public LayoutManager title;
        /// <summary>
        /// Null until ShowEventLayout opens one. Only one event layout is held here at a time;
        /// opening another releases the previous one.
        /// </summary>
        public LayoutManager eventLayout;
        /// <summary>
        /// Set only while a string input window is open. UpdateStringInput clears it once the
        /// window reports it is finished.
        /// </summary>
        public LayoutManager stringInput;

        private Catalog catalog;
        /// <summary>
        /// The order of this list is the order of Update and Draw, so a layout later in the list is
        /// drawn after those before it.
        /// </summary>
        public List<LayoutManager> layouts;
        /// <summary>
        /// Layouts waiting to join layouts. InsertAddedLayouts drains this queue at the start and
        /// again at the end of each update.
        /// </summary>
        private List<LayoutManager> addedLayouts;
        /// <summary>
        /// Layouts to drop from layouts after the current frame's update loop. Every caller that
        /// queues a layout here releases it right after queuing it.
        /// </summary>
        private List<LayoutManager> removedLayouts;

        internal GameMain GameMain { get; set; }

        internal LayoutMenuController(GameMain gameMain)
        {
            this.GameMain = gameMain;
        }

        internal override void Initialize()
        {
            // Parent must already be set, because both the catalog and the system data are reached
            // through Parent.owner.
            this.catalog = this.Parent.owner.catalog;

            loadDefaultWindowResources(catalog.getGameSettings(true));

            // The lists are created here rather than in the constructor, so Initialize must run
            // before Update, Draw or Release touch them.
            this.layouts = new List<LayoutManager>();
            addedLayouts = new List<LayoutManager>();
            removedLayouts = new List<LayoutManager>();

            LayoutProperties layoutProperties = catalog.getLayoutProperties();
            // GetChangedLayout picks the node for one usage from the layout properties and the
            // system data. Each field below repeats this call with its own usage.
            LayoutProperties.LayoutNode layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Root);
            mainMenu = new LayoutManager(GameMain, catalog, layoutNode);
            // Only the main menu is built with ShouldLockControl set. ResetLayout sets it again
            // whenever it rebuilds the main menu.
            mainMenu.ShouldLockControl = true;
            layouts.Add(mainMenu);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.ItemMenu);
            // The save field is built from the ItemMenu usage node.
            save = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(save);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.EquipmentItem);
            item = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(item);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Shop);
            shop = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(shop);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Message);
            message = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(message);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Dialogue);
            dialogue = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(dialogue);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Choices);
            choices = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(choices);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.ItemTrash);
            itemTrash = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(itemTrash);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Toast);
            // The toast is not added to layouts, so the per-layout loops, IsClosing and isVisible
            // never reach it.
            toast = new LayoutManager(GameMain, catalog, layoutNode);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Telop);
            telop = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(telop);
            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Inn);

            inn = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(inn);

            layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Title);
            // The title is added last, so it is updated and drawn after every other layout in the
            // initial list.
            title = new LayoutManager(GameMain, catalog, layoutNode);
            layouts.Add(title);
        }

        /// <summary>
        /// ツクールを終了せずにRunGameを2度以上実行するとスクリプトエラーになっていたのを改善
        /// </summary>
        protected override void Release()
        {
            // Layouts still queued for insertion are not yet in layouts. They are released here
            // first, and the queue is cleared so they are never inserted later.
            foreach (var layout in addedLayouts)
            {
                layout?.Release();
            }
            addedLayouts.Clear();

            foreach (var layout in layouts)
            {
                layout?.Release();
            }
            // The toast is outside layouts, so it needs its own release.
            toast?.Release();

            // After Release the lists are empty but not null. A later Initialize builds every
            // layout again.
            layouts.Clear();
            removedLayouts.Clear();
        }

        /// <summary>
        /// Places each queued layout just before the first layout in the list with the same usage,
        /// and appends it when none matches. Take layouts [mainMenu, save, item, ...] after a reset
        /// of item. The new item goes in at index 2 and the old one moves to 3 until the removal
        /// pass drops it. The replacement therefore keeps the old one's update and draw position.
        /// </summary>
        private void InsertAddedLayouts()
        {
            foreach (var addedLayout in addedLayouts)
            {
                var index = this.layouts.FindIndex(x => x?.LayoutNode?.Usage == addedLayout?.LayoutNode.Usage);
                if (index >= 0)
                {
                    this.layouts.Insert(index, addedLayout);
                }
                else
                {
                    this.layouts.Add(addedLayout);
                }
            }
            addedLayouts.Clear();
        }

        /// <summary>
        /// Rebuilds the layout for one usage from its current changed node. The old manager is
        /// queued for removal and released, and the new one is queued for insertion, so layouts
        /// itself changes only at the next InsertAddedLayouts. A usage with no case here is
        /// ignored.
        /// </summary>
        public override void ResetLayout(LayoutProperties.LayoutNode.UsageInGame usage)
        {
            LayoutProperties layoutProperties = catalog.getLayoutProperties();
            LayoutProperties.LayoutNode layoutNode = Parent.owner.data.system.GetChangedLayout(layoutProperties, usage);

            switch (usage)
            {
                case LayoutProperties.LayoutNode.UsageInGame.Root:
                    // The old instance is queued before the field is reassigned, so the removal
                    // pass still finds the instance that is in layouts.
                    removedLayouts.Add(mainMenu);
                    mainMenu?.Release();
                    mainMenu = new LayoutManager(GameMain, catalog, layoutNode);
                    mainMenu.ShouldLockControl = true;
                    addedLayouts.Add(mainMenu);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.EquipmentItem:
                    removedLayouts.Add(item);
                    item?.Release();
                    item = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(item);
                    break;
                // The ItemMenu usage rebuilds the save field, matching how Initialize built it.
                case LayoutProperties.LayoutNode.UsageInGame.ItemMenu:
                    removedLayouts.Add(save);
                    save?.Release();
                    save = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(save);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.Title:
                    removedLayouts.Add(title);
                    title?.Release();
                    title = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(title);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.Shop:
                    removedLayouts.Add(shop);
                    shop?.Release();
                    shop = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(shop);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.Message:
                    removedLayouts.Add(message);
                    message?.Release();
                    message = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(message);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.Dialogue:
                    removedLayouts.Add(dialogue);
                    dialogue?.Release();
                    dialogue = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(dialogue);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.Telop:
                    removedLayouts.Add(telop);
                    telop?.Release();
                    telop = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(telop);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.Inn:
                    removedLayouts.Add(inn);
                    inn?.Release();
                    inn = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(inn);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.ItemTrash:
                    removedLayouts.Add(itemTrash);
                    itemTrash?.Release();
                    itemTrash = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(itemTrash);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.Toast:
                    // The toast is never in layouts, so it is replaced in place without using
                    // either queue.
                    toast?.Release();
                    toast = new LayoutManager(GameMain, catalog, layoutNode);
                    break;
                case LayoutProperties.LayoutNode.UsageInGame.Choices:
                    removedLayouts.Add(choices);
                    choices?.Release();
                    choices = new LayoutManager(GameMain, catalog, layoutNode);
                    addedLayouts.Add(choices);
                    break;
            }
        }

        /// <summary>
        /// Runs one field frame, and the order of steps matters. Queued layouts are inserted, the
        /// string input is polled and every layout is updated. Layouts queued during those updates
        /// are then inserted, and only after that are removed layouts dropped. A List cannot be
        /// changed inside its own foreach.
        /// </summary>
        internal override void Update()
        {
            InsertAddedLayouts();
            // This runs before the loop, so a string input that finishes this frame is queued for
            // removal in the same frame.
            UpdateStringInput();

            foreach (var layout in layouts)
            {
                layout?.Update();
            }

            // Picks up layouts that Show or Reset calls queued while the loop above ran, so they
            // are in the list before this frame's Draw.
            InsertAddedLayouts();
            foreach (var layout in removedLayouts)
            {
                this.layouts.Remove(layout);
            }

            this.UpdateToast();
            // Cleared only after the pass, so every layout queued up to this point has been
            // removed.
            removedLayouts.Clear();

            // The inn's decision is copied to the controller on each field frame. ShowInn resets
            // it to false when the inn opens.
            this.DecidedStayingAtInn = this.inn.SelectProp.DecidedStayingAtInn;
        }

        /// <summary>
        /// Decides which layouts run during battle. A layout must be non-null and in use, and the
        /// main menu never runs. Shop, telop, inn and toast run whenever they are in use. Message,
        /// dialogue, choices and item trash must also be visible. Every other layout, such as save,
        /// item, title or an event layout, is skipped.
        /// </summary>
        private bool CanUseInBattle(LayoutManager layout)
        {
            if (layout == null) { return false; }
            if (!layout.IsUsingLayout()) { return false; }

            if (layout == this.mainMenu) { return false; }
            if (layout == this.shop) { return true; }
            if (layout == this.message) { if (!layout.IsVisibleLayout()) { return false; } return true; }
            if (layout == this.dialogue) { if (!layout.IsVisibleLayout()) { return false; } return true; }
            if (layout == this.telop) { return true; }
            if (layout == this.inn) { return true; }
            if (layout == this.choices) { if (!layout.IsVisibleLayout()) { return false; } return true; }
            if (layout == this.itemTrash) { if (!layout.IsVisibleLayout()) { return false; } return true; }
            if (layout == this.toast) { return true; }

            return false;
        }

        /// <summary>
        /// Handles the queues the same way Update does, but updates only layouts that pass
        /// CanUseInBattle. It polls neither the string input nor the inn decision.
        /// </summary>
        internal override void UpdateBattle()
        {
            InsertAddedLayouts();

            foreach (var layout in layouts)
            {
                if (CanUseInBattle(layout))
                {
                    layout?.Update();
                }
            }

            InsertAddedLayouts();
            foreach (var layout in removedLayouts)
            {
                this.layouts.Remove(layout);
            }

            this.UpdateToast();
            removedLayouts.Clear();
        }

        /// <summary>
        /// Draws the layouts in list order, then draws the toast after all of them.
        /// </summary>
        internal override void Draw()
        {
            foreach (var layout in layouts)
            {
                layout?.Draw();
            }

            this.DrawToast();
        }

        /// <summary>
        /// Uses the same filter as UpdateBattle, so a layout that is not updated in battle is also
        /// not drawn.
        /// </summary>
        internal override void DrawBattle()
        {
            foreach (var layout in layouts)
            {
                if (CanUseInBattle(layout))
                {
                    layout?.Draw();
                }
            }

            this.DrawToast();
        }

        /// <summary>
        /// メインメニュー表示
        /// </summary>
        public override void Show()
        {
            // When there is no main menu layout, a warning box is shown and no menu opens.
            if (this.mainMenu == null)
            {
                MessageBox.Show(Engine.Properties.Resources.str_WarningMainMenu, Engine.Properties.Resources.str_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            this.mainMenu.Show();

            // A menuOpen value of -1 means no sound is set, so nothing plays.
            if (this.GameMain.se.menuOpen != -1)
            {
                Audio.PlaySound(this.GameMain.se.menuOpen, 0.0f, 1.0f);
            }

            // The state is initialized after Show. Every Show method here uses this order except
            // ShowChoices.
            mainMenu.InitializeLayoutState();
        }

        /// <summary>
        /// セーブ画面表示
        /// </summary>
        public override void ShowSaveScreen()
        {
            this.save.Show();
            this.save.InitializeLayoutState();
        }

        /// <summary>
        /// タイトル画面表示
        /// </summary>
        public override void ShowTitleScreen()
        {
            this.title.Show();
            this.title.InitializeLayoutState();
        }

        /// <summary>
        /// タイトル画面非表示
        /// </summary>
        public override void HideTitleScreen()
        {
            this.title.HideAll(false);
        }

        /// <summary>
        /// アイテムメニュー画面表示
        /// </summary>
        /// <param name="layout">表示レイアウト</param>
        public override void ShowItemMenuScreen(Guid? layout)
        {
            // A null guid keeps the current item layout. Otherwise the node with that guid is
            // looked up, and the item layout is rebuilt only when the node exists and its menu
            // guid differs from the guid already drawn. An unknown guid therefore falls back to
            // the current layout.
            if (layout != null)
            {
                var node = catalog.getLayoutProperties().AllLayoutNodes.FirstOrDefault(x => x.Guid == layout);
                if (node != null
                    && this.item.LayoutDrawer.Guid != node.MenuSettings.guId)
                {
                    removedLayouts.Add(item);
                    this.item.Release();
                    this.item = new LayoutManager(GameMain, catalog, node);
                    addedLayouts.Add(item);
                }
            }

            this.item.Show();
            this.item.InitializeLayoutState();
        }

        /// <summary>
        /// Rebuilds the shop only when the requested guid differs from the current one. If the new
        /// manager has no drawer, it is replaced by one built from the default Shop usage node, so
        /// a guid with no drawable layout still opens the default shop.
        /// </summary>
        private void SetShopLayoutIfNeeded(Guid layoutGuid)
        {
            if (this.shop.LayoutGuid != layoutGuid)
            {
                removedLayouts.Add(shop);
                this.shop.Release();
                this.shop = new LayoutManager(GameMain, catalog, layoutGuid);
                if (this.shop.LayoutDrawer == null)
                {
                    LayoutProperties layoutProperties = GameMain.catalog.getLayoutProperties();
                    LayoutProperties.LayoutNode layoutNode = GameMain.data.system.GetChangedLayout(layoutProperties, LayoutProperties.LayoutNode.UsageInGame.Shop);
                    this.shop = new LayoutManager(GameMain, catalog, layoutNode);
                }
                addedLayouts.Add(shop);
            }
        }

        /// <summary>
        /// ショップ表示
        /// </summary>
        /// <param name="items"></param>
        /// <param name="prices"></param>
        /// <returns></returns>
        public override void ShowShop(Guid layoutGuid, NItem[] items, int[] prices)
        {
            // prices is read at each index of items, so it needs at least items.Length entries;
            // any extra prices are ignored.
            SetShopLayoutIfNeeded(layoutGuid);
            // The list is cleared first so items from the previous shop do not carry over.
            this.shop.SelectProp.ShopItemProperties.Clear();

            for (int i = 0; i < items.Length; i++)
            {
                AbstractRenderObject.GameContent.ShopItemProperty shopItemProperty = new AbstractRenderObject.GameContent.ShopItemProperty(items[i], prices[i]);
                this.shop.SelectProp.ShopItemProperties.Add(shopItemProperty);
            }

            this.shop.Show();
            this.shop.InitializeLayoutState();
        }

        /// <summary>
        /// The caller's list is not kept. Its entries are added to the shop's own list after that
        /// list is cleared.
        /// </summary>
        public override void ShowShop(Guid layoutGuid, List<AbstractRenderObject.GameContent.ShopItemProperty> items)
        {
            SetShopLayoutIfNeeded(layoutGuid);
            this.shop.SelectProp.ShopItemProperties.Clear();
            this.shop.SelectProp.ShopItemProperties.AddRange(items);

            this.shop.Show();
            this.shop.InitializeLayoutState();
        }

        /// <summary>
        /// メッセージ表示
        /// </summary>
        /// <param name="message">表示メッセージ</param>
        /// <param name="winAlign">ウィンドウ表示位置</param>
        /// <param name="winType">ウィンドウデザインタイプ</param>
        /// <param name="sender">メッセージを送信したActor</param>
        /// <returns>メッセージID</returns>
        public override int ShowMessage(string message, int winAlign, WindowTypes winType, Guid sender)
        {
            // Text, sender, alignment and window type are all set before InitializeLayoutState
            // runs.
            this.message.SelectProp.MessageString = message;
            this.message.SelectProp.MessageSender = sender;
            this.message.SelectProp.WindowAlign = winAlign;
            this.message.SelectProp.WindowType = winType;
            // Show runs only when the window is hiding or not visible. An open window keeps
            // showing, and only its state is initialized again with the new text.
            if (this.message.Hidding)
            {
                this.message.Show();
            }
            else if (!this.message.IsVisibleLayout())
            {
                this.message.Show();
            }
            this.message.InitializeLayoutState();
            return this.message.SelectProp.MessageID;
        }

        /// <summary>
        /// Hides the message, dialogue and telop windows together, whichever of them is open.
        /// </summary>
        public override void CloseMessage()
        {
            this.message.Hide(false);
            this.dialogue.Hide(false);
            this.telop.Hide(false);
        }

        /// <summary>
        /// 画像付きメッセージ表示
        /// </summary>
        /// <param name="message">表示メッセージ</param>
        /// <param name="winAlign">ウィンドウ表示位置</param>
        /// <param name="winType">ウィンドウデザインタイプ</param>
        /// <param name="sender">メッセージを送信したActor</param>
        /// <returns>メッセージID</returns>
        public override int ShowDialogue(string message, int winAlign, WindowTypes winType, Guid sender)
        {
            // Follows the same flow as ShowMessage, but on the dialogue layout, and returns the
            // dialogue's message ID.
            this.dialogue.SelectProp.MessageString = message;
            this.dialogue.SelectProp.MessageSender = sender;
            this.dialogue.SelectProp.WindowAlign = winAlign;
            this.dialogue.SelectProp.WindowType = winType;

            if (this.dialogue.Hidding)
            {
                this.dialogue.Show();
            }
            else if (!this.dialogue.IsVisibleLayout())
            {
                this.dialogue.Show();
            }
            this.dialogue.InitializeLayoutState();

            return this.dialogue.SelectProp.MessageID;
        }

        internal override Tuple<Vector2, Vector2> GetDialougueFacePositions()
        {
            // This is a static call on LayoutStateDialogue, so the result does not come from this
            // controller's dialogue instance.
            return LayoutStateDialogue.GetDialougueFacePositions();
        }

        internal override (bool left, bool right) CanUseDialogueCharacter()
        {
            return LayoutStateDialogue.CanUseDialogueCharacter();
        }

        /// <summary>
        /// Sets the same KeepWindow flag on both message and dialogue. The telop is not touched.
        /// </summary>
        internal override void SetKeepMessageAndDialugue(bool keepWinodw)
        {
            this.message.SelectProp.KeepWindow = keepWinodw;
            this.dialogue.SelectProp.KeepWindow = keepWinodw;
        }

        /// <summary>
        /// Unlike ShowMessage, this always calls Show, even when the telop is already visible.
        /// </summary>
        internal override void ShowTelop(string message, int winAlign, WindowTypes winType, AbstractRenderObject.GameContent.TelopProperty telopProperty, Guid sender)
        {
            this.telop.SelectProp.MessageString = message;
            this.telop.SelectProp.MessageSender = sender;
            this.telop.SelectProp.WindowAlign = winAlign;
            this.telop.SelectProp.WindowType = winType;
            this.telop.SelectProp.TelopProperty = telopProperty;
            this.telop.Show();
            this.telop.InitializeLayoutState();
        }


        internal override void ShowInn(int innPrice, int winAlign)
        {
            // Reset here so the copy made in Update does not report a decision from an earlier inn
            // visit.
            this.inn.SelectProp.DecidedStayingAtInn = false;
            this.inn.SelectProp.InnPrice = innPrice;
            this.inn.SelectProp.WindowAlign = winAlign;
            this.inn.Show();
            this.inn.InitializeLayoutState();
        }

        /// <summary>
        /// 選択肢表示
        /// </summary>
        /// <param name="strs">表示選択肢</param>
        /// <param name="winAlign">ウィンドウ表示位置</param>
        /// <param name="initialSelectIndex">初期カーソル位置</param>
        /// <param name="enableState">各要素を選択可能かどうか</param>
        internal override void ShowChoices(string[] strs, int winAlign, bool cancellable, int initialSelectIndex = 0, bool[] enableState = null)
        {
            // The strings list is created on first use, then cleared and refilled from strs on
            // every call.
            if (this.choices.SelectProp.ChoicesStrings == null)
            {
                this.choices.SelectProp.ChoicesStrings = new List<string>();
            }
            this.choices.SelectProp.ChoicesStrings.Clear();
            foreach (var str in strs)
            {
                this.choices.SelectProp.ChoicesStrings.Add(str);
            }
            this.choices.SelectProp.WindowAlign = winAlign;
            // ChoicesSelecting is also what GetChoicesResult returns while the window is up, so an
            // older result cannot be read as the answer to these choices.
            this.choices.SelectProp.ChoicesResult = LayoutStateChoices.ChoicesSelecting;
            // Here the state is initialized and the sub-container render status is reset before
            // Show. One Update runs after Show, before the enable states and the start index are
            // applied.
            this.choices.InitializeLayoutState();
            this.choices.LayoutDrawer.ResetSubMenuContainerRenderStatus();
            ((LayoutStateChoices)this.choices.LayoutState).cancellable = cancellable;

            this.choices.Show();
            this.choices.Update();

            // Each disabled entry is disabled on the drawer. If that entry is the start index, the
            // start moves down by one. Because indexes are walked upward, a run of disabled
            // entries pushes the start past all of them. For enableState [false, false, true] and
            // a start of 0, index 0 moves it to 1, index 1 moves it to 2, and entry 2 is selected.
            if (enableState != null)
            {
                int index = 0;
                foreach (var enable in enableState)
                {
                    if (!enable)
                    {
                        this.choices.LayoutDrawer.EnableSubContainer(enable, index);
                        if (index == initialSelectIndex)
                        {
                            initialSelectIndex += 1;
                        }
                    }
                    index += 1;
                }

                AbstractRenderObject.RenderStatus disableState = new AbstractRenderObject.RenderStatus();
                disableState.disable = true;

                // In a second pass, every MenuSubContainer whose MenuIndex falls inside
                // enableState and is disabled gets a disabled render status, and so do its direct
                // children. Containers with a negative or out-of-range index are left as they are.
                foreach (AbstractRenderObject obj in this.choices.LayoutDrawer.ParseNodes())
                {
                    if (obj is MenuSubContainer)
                    {
                        if (obj.MenuIndex >= 0 && enableState.Length > obj.MenuIndex)
                        {
                            if (!enableState[obj.MenuIndex])
                            {
                                obj.ChangeSubMenuContainerRenderStatus(disableState, true);
                                obj.Children.ForEach(x => x.ChangeSubMenuContainerRenderStatus(disableState, true));
                            }
                        }
                    }
                }
            }

            this.choices.LayoutDrawer.SetSelectIndex(initialSelectIndex);
        }

        /// <summary>
        /// 選択肢結果取得
        /// </summary>
        /// <returns>結果</returns>
        internal override int GetChoicesResult()
        {
            // Returns ChoicesSelecting while the window is visible or still animating in or out,
            // and also when there is no choices layout. The stored result is read only once the
            // window has fully closed.
            if (this.choices != null)
            {
                if (this.choices.IsVisibleLayout() || this.choices.IsInOutAnimatingLayout())
                {
                    return LayoutStateChoices.ChoicesSelecting;
                }
                else
                {
                    return this.choices.SelectProp.ChoicesResult;
                }
            }

            return LayoutStateChoices.ChoicesSelecting;
        }

        /// <summary>
        /// アイテムトラッシュを表示
        /// </summary>
        /// <param name="newItemGuid"></param>
        /// <param name="newItemNum"></param>
        internal override void ShowItemTrash(LayoutStateItemTrash.TrashMode trashMode, Guid newItemGuid, int newItemNum)
        {
            // The mode, new item guid and count are set before Show and InitializeLayoutState.
            this.itemTrash.SelectProp.TrashMode = trashMode;
            this.itemTrash.SelectProp.TrashNewItemGuid = newItemGuid;
            this.itemTrash.SelectProp.TrashNewItemNum = newItemNum;
            this.itemTrash.Show();
            this.itemTrash.InitializeLayoutState();
        }

        internal override void ShowToast(string text)
        {
            // The text is always replaced, but Show and InitializeLayoutState run only when no
            // toast is visible. A toast already on screen takes the new text without restarting.
            this.toast.SelectProp.MessageString = text;

            if (!isVisiblToast())
            {
                this.toast.Show();
                this.toast.InitializeLayoutState();
            }
        }

        internal override void UpdateToast()
        {
            this.toast?.Update();
        }

        internal override void DrawToast()
        {
            this.toast?.Draw();
        }

        /// <summary>
        /// Opens the string input layout on text. Its window takes the keys itself, so the layout
        /// does not act on decide and cancel; the window tells when the input is over and what
        /// was typed. Null when the game has no such layout.
        /// </summary>
        internal InputStringLayoutWindow ShowStringInput(string text)
        {
            var node = Parent.owner.data.system.GetChangedLayout(catalog.getLayoutProperties(), LayoutProperties.LayoutNode.UsageInGame.StringInput);
            if (node == null) { return null; }

            // A new manager is made on every call and replaces the field. The window is attached
            // before the manager is queued and shown, and the same window object is returned to
            // the caller.
            stringInput = new LayoutManager(GameMain, catalog, node) { IsActive = false };
            stringInput.GameContent.InputStringLayoutWindow = new InputStringLayoutWindow(text);
            addedLayouts.Add(stringInput);
            stringInput.Show();
            return stringInput.GameContent.InputStringLayoutWindow;
        }

        /// <summary>
        /// Polls the open window once per field frame. When the window reports finished, it and its
        /// manager are released, the manager is queued for removal, and the field is cleared so
        /// later frames skip this step.
        /// </summary>
        private void UpdateStringInput()
        {
            var window = stringInput?.GameContent.InputStringLayoutWindow;
            if (window == null) { return; }

            window.Update();
            if (window.isFinished)
            {
                window.Release();
                removedLayouts.Add(stringInput);
                stringInput.Release();
                stringInput = null;
            }
        }

        /// <summary>
        /// Opens a layout by guid for an event and replaces any earlier event layout. An unknown
        /// guid returns early and leaves the earlier layout in place.
        /// </summary>
        internal override void ShowEventLayout(Guid layoutGuid, LayoutProperties.LayoutNode.UsageInGame usage)
        {
            var node = catalog.getLayoutProperties().AllLayoutNodes.FirstOrDefault(x => x.Guid == layoutGuid);
            if (node == null) { return; }

            // 以前表示していたものを消す
            if (eventLayout != null)
            {
                var loadSelectMenuIsVisible = false;
                // The old layout is kept only when it holds a load-select state, the request is
                // for LoadSelect, and its menu guid matches the node. In that case it is shown
                // again and nothing is rebuilt.
                if (eventLayout.HasSameLayoutState(typeof(LayoutStateLoadSelect), true, true) && usage == LayoutProperties.LayoutNode.UsageInGame.LoadSelect)
                {
                    loadSelectMenuIsVisible = true;
                }
                // ロードセレクトのイベント時のみ消さない
                if (eventLayout.LayoutDrawer.Guid == node.MenuSettings.guId && loadSelectMenuIsVisible)
                {
                    eventLayout.Show();
                    return;
                }

                removedLayouts.Add(eventLayout);
                eventLayout.Release();
                eventLayout = null;
            }

            // An ItemMenu node requested for LoadSelect is built by guid with the Load action
            // type, instead of directly from the node.
            if (node.Usage == LayoutProperties.LayoutNode.UsageInGame.ItemMenu && usage == LayoutProperties.LayoutNode.UsageInGame.LoadSelect)
            {
                eventLayout = new LayoutManager(GameMain, catalog, node.Guid, MenuSettings.MenuItem.ActionType.Load, false, false);
            }
            else
            {
                eventLayout = new LayoutManager(GameMain, catalog, node);
            }
            // Like the other replacements, the new layout joins layouts only at the next
            // InsertAddedLayouts.
            addedLayouts.Add(eventLayout);
            eventLayout.Show();
        }
        /// <summary>
        /// Passes the call to every layout in the list, then to the base class. Layouts still
        /// waiting in addedLayouts and the toast are not reached.
        /// </summary>
        internal override void HideFreeLayout(Guid layoutGuid, bool hideAll, bool immediate)
        {
            foreach (var layout in layouts)
            {
                layout.HideFreeLayout(layoutGuid, hideAll, immediate);
            }
            base.HideFreeLayout(layoutGuid, hideAll, immediate);
        }

        internal override MessageReader.MessageEntry.MessageParts DequeueDialogueCommand()
        {
            // With no dialogue layout this returns null.
            return this.dialogue?.DequeueDialogueCommand();
        }

        /**
         * いずれかのレイアウトが使用中であれば、使用が終わるまでFalseを返します。
         */
        public override bool IsClosing()
        {
            // Null entries are skipped. An empty list yields true.
            foreach (var layout in layouts)
            {
                if (layout == null) { continue; }
                if (layout.IsUsingLayout()) { return false; }
            }
            return true;
        }

        /**
         * いずれかのレイアウトが表示中であればTrueを返します。
         */
        public override bool isVisible()
        {
            // Only layouts in the list count; the toast and any layouts still queued are not
            // checked.
            foreach (var layout in layouts)
            {
                if (layout == null) { continue; }
                if (layout.IsVisibleLayout()) { return true; }
            }
            return false;
        }

        public override bool isVisibleTitle()
        {
            // Reports true when the title layout is in use, or when the main menu is in use and
            // holds a LayoutStateTitle state. A title reached through the main menu therefore also
            // reports true.
            if (this.title != null)
            {
                if (this.title.IsUsingLayout()) { return true; }
            }

            if (mainMenu != null)
            {
                if (this.mainMenu.HasSameLayoutState(typeof(LayoutStateTitle), true, true))
                {
                    if (this.mainMenu.IsUsingLayout()) { return true; }
                }
            }

            return false;
        }

        public override bool isVisibleSave()
        {
            // Reports true when the save layout is in use, or when the main menu is in use and
            // holds a LayoutStateSaveSelect state.
            if (this.save != null)
            {
                if (this.save.IsUsingLayout()) { return true; }
            }

            if (mainMenu != null)
            {
                if (this.mainMenu.HasSameLayoutState(typeof(LayoutStateSaveSelect), true, true))
                {
                    if (this.mainMenu.IsUsingLayout()) { return true; }
                }
            }

            return false;
        }

        public override bool isVisibleItemMenu()
        {
            // Reports true when the item layout is in use, or when the main menu is in use and
            // holds a LayoutStateItemSelect state.
            if (this.item != null)
            {
                if (this.item.IsUsingLayout()) { return true; }
            }
            if (mainMenu != null)
            {
                if (this.mainMenu.HasSameLayoutState(typeof(LayoutStateItemSelect), true, true))
                {
                    if (this.mainMenu.IsUsingLayout()) { return true; }
                }
            }
            return false;
        }

        public override bool isVisibleMainMenu()
        {
            if (this.mainMenu != null)
            {
                if (this.mainMenu.IsUsingLayout()) { return true; }
            }
            return false;
        }

        public override bool isVisibleShop()
        {
            if (this.shop != null)
            {
                if (this.shop.IsUsingLayout()) { return true; }
            }
            return false;
        }

        public override bool isVisibleInn()
        {
            // Uses IsVisibleLayout, whereas the title, save, item menu, main menu and shop checks
            // use IsUsingLayout.
            if (this.inn != null)
            {
                if (this.inn.IsVisibleLayout()) { return true; }
            }
            return false;
        }

        public override bool isVisibleMessage()
        {
            if (this.message != null)
            {
                if (this.message.IsVisibleLayout()) { return true; }
            }
            return false;
        }

        public override bool isVisibleDialogue()
        {
            if (this.dialogue != null)
            {
                if (this.dialogue.IsVisibleLayout()) { return true; }
            }
            return false;
        }

        internal override bool isQueuedMessage(int id)
        {
            // A missing message layout counts as not queued.
            return this.message?.IsQueuedMessage(id) ?? false;
        }
        internal override bool isQueuedDialogue(int id)
        {
            return this.dialogue?.IsQueuedMessage(id) ?? false;
        }

        public override bool isVisibleTelop()
        {
            if (this.telop != null)
            {
                if (this.telop.IsVisibleLayout()) { return true; }
            }

            return false;
        }

        public override bool isVisibleChoices()
        {
            if (this.choices != null)
            {
                if (this.choices.IsVisibleLayout()) { return true; }
            }
            return false;
        }

        public override bool isVisiblItemTrash()
        {
            if (this.itemTrash != null)
            {
                if (this.itemTrash.IsVisibleLayout()) { return true; }
            }
            return false;
        }

        public override bool isVisiblToast()
        {
            if (this.toast != null)
            {
                if (this.toast.IsVisibleLayout()) { return true; }
            }
            return false;
        }

        public override bool isVisibleEvent(Guid guid)
        {
            if (this.eventLayout != null)
            {
                // Both the guid and the visibility must match, so a hidden event layout with the
                // same guid gives false.
                if (this.eventLayout.LayoutGuid == guid && this.eventLayout.IsVisibleLayout()) { return true; }
            }
            return false;
        }

        internal bool IsEventLayoutMessagePriority()
        {
            // True only when an event layout exists, is visible, and is set to the
            // EventLayoutPriority message wait type.
            return this.eventLayout != null && 
                this.eventLayout.IsVisibleLayout() && 
                this.eventLayout.MessageWaitType == LayoutProperties.LayoutNode.MessageWaitTypes.EventLayoutPriority;
        }
        internal bool isUsingEquipment()
        {
            // False when there is no main menu. Otherwise this asks the main menu for a visible
            // LayoutStateEquipmentSelectItem state.
            return this.mainMenu != null &&
                this.mainMenu.VisibleSameLayoutState(typeof(LayoutStateEquipmentSelectItem), true, false);
        }

        public override void AdjustBalloonRect(int x, int y, bool isDialogue = false)
        {
            // Moves the balloon of the dialogue window when isDialogue is set, and otherwise the
            // balloon of the message window.
            if (isDialogue)
            {
                this.dialogue.AdjustBalloonRect(x, y);
            }
            else
            {
                this.message.AdjustBalloonRect(x, y);
            }

        }

        public override string GetCurrentMessage()
        {
            // Checks dialogue, then message, then telop, and returns the text of the first one
            // that is visible. With none visible it returns an empty string.
            if (this.dialogue.IsVisibleLayout())
            {
                return this.dialogue.SelectProp.MessageString;
            }
            else if (this.message.IsVisibleLayout())
            {
                return this.message.SelectProp.MessageString;
            }
            else if (this.telop.IsVisibleLayout())
            {
                return this.telop.SelectProp.MessageString;
            }

            return "";
        }

        public override void PushMessage(string text)
        {
            // Uses the same priority as GetCurrentMessage. The first visible window gets the new
            // text and its current state is initialized again. The message window's state is also
            // taken as LayoutStateDialogue. With no window visible, nothing changes.
            if (this.dialogue.IsVisibleLayout())
            {
                var currentState = this.dialogue.LayoutState as LayoutStateDialogue;
                this.dialogue.SelectProp.MessageString = text;
                currentState.Initialize();
            }
            else if (this.message.IsVisibleLayout())
            {
                var currentState = this.message.LayoutState as LayoutStateDialogue;
                this.message.SelectProp.MessageString = text;
                currentState.Initialize();
            }
            else if (this.telop.IsVisibleLayout())
            {
                var currentState = this.telop.LayoutState as LayoutStateTelop;
                this.telop.SelectProp.MessageString = text;
                currentState.Initialize();
            }
        }
    }
}

/*
 * Builds a new layout state object for a given LayoutManager, picking its concrete type from
 * either a menu action type or an in-game layout usage. Each Create overload looks up its key in
 * its own private static readonly table of constructor delegates, runs the matching delegate with
 * the manager and returns the result. A key missing from the table yields a plain
 * AbstractLayoutState instead. Both tables are filled by their field initializers before either
 * overload first reads them, and the shown code never changes them afterwards, so a given key
 * always produces the same concrete type. Several keys in each table share one target type.
 */
using System;
using System.Collections.Generic;

namespace Mellero.Engine
{
    /// <summary>
    /// <see cref="AbstractLayoutState"/> のインスタンスを生成するファクトリメソッドを実装したクラスです。
    /// </summary>
    public static class LayoutStateCreator
    {
        /// <summary>
        /// メニュー操作に紐づいた「アクションタイプ」に相当するレイアウトデータを元に、<see cref="AbstractLayoutState"/> のインスタンスを生成します。
        /// 引数指定した <paramref name="actionType"/> に対応するインスタンスが見つからなかった場合は、同クラスを返します。
        /// </summary>
        /// <param name="actionType">インスタンスを生成する際に使用するアクションタイプ</param>
        /// <param name="layoutManager">
        /// <see cref="LayoutManager"/>クラスのインスタンスの参照
        /// </param>
        /// <returns>生成された <see cref="AbstractLayoutState"/> のインスタンス</returns>
        public static AbstractLayoutState Create(Mellero.Common.Rom.MenuSettings.MenuItem.ActionType actionType, LayoutManager layoutManager)
        {
            // The lookup uses the ActionType enum value itself, and an enum is a value type, so
            // there is no null key case to handle. Only keys listed in ActionFactoryTable match.
            // An enum member with no entry, or a value cast from a number that no entry names,
            // goes to the fallback below instead of throwing. ContainsKey followed by the indexer
            // makes two lookups. They agree because the table is private and readonly, and nothing
            // in this class writes to it after it is initialized.
            if (ActionFactoryTable.ContainsKey(actionType))
            {
                // The shared delegate is invoked here, so every call builds a new state object and
                // no instance is reused between calls. The manager is passed on unchanged, with no
                // null check at this level. Example: Create(ActionType.MemberJob, m) finds the
                // MemberJob entry and returns new LayoutStateMember(m). Member and MemberEquipItem
                // give the same type. None, ControlMenuItem and Save2 give LayoutStateMenu, and
                // Decision, Cancel, DEFAULT_BINDINGS and CANCEL_BINDINGS all give
                // LayoutStateDecisionCancel.
                return ActionFactoryTable[actionType](layoutManager);
            }

            // Reached only for action types absent from the table. AbstractLayoutState is
            // instantiated directly here, so a missed lookup never raises an exception or returns
            // null; the caller always gets an object bound to the manager. ActionType.None does
            // not take this path: it is a listed key and yields LayoutStateMenu.
            return new AbstractLayoutState(layoutManager);
        }

        /// <summary>
        /// (ステートの用途)に相当するレイアウトデータを元に、<see cref="AbstractLayoutState "/> のインスタンスを生成します。
        /// 引数指定した <paramref name="usage"/> に対応するインスタンスが見つからなかった場合は、同クラスを返します。
        /// </summary>
        /// <param name="usage">インスタンスを生成する際に使用するゲーム中表示用途</param>
        /// <param name="layoutManager">
        /// <see cref="LayoutManager"/> クラスのインスタンスの参照
        /// </param>
        /// <returns>生成された <see cref="AbstractLayoutState "/> のインスタンス</returns>
        public static AbstractLayoutState Create(Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame usage, LayoutManager layoutManager)
        {
            // This overload follows the same lookup-then-invoke pattern as the ActionType one but
            // reads UsageFactoryTable, a separate table with its own key set. The compiler chooses
            // between the two overloads from the static type of the first argument. A name found
            // in both enums, such as Shop or Close, is therefore looked up only in the table for
            // that enum. ShopSelect, ShopBuy and the other shop keys here map to the same state
            // types as their ActionType namesakes.
            if (UsageFactoryTable.ContainsKey(usage))
            {
                // Example: Create(UsageInGame.GameOver, m) returns new LayoutStateDrawer(m), and
                // Drawer, BattleStatus and Hud give that type as well. None, Menu and Root all
                // give LayoutStateMenu, and Close and CloseFromShop both give
                // LayoutStateGenericCancellable. Both tables are built with collection
                // initializers, which call Dictionary.Add for each entry. Listing any key twice in
                // either table would make Add throw ArgumentException during type initialization,
                // which would break both overloads, not just the one that uses that table.
                return UsageFactoryTable[usage](layoutManager);
            }

            // Unlisted usages get a bare AbstractLayoutState bound to the manager, the same
            // fallback the ActionType overload uses. Callers can therefore count on a non-null
            // result from either overload for any enum value, including values cast from numbers
            // that match no named member.
            return new AbstractLayoutState(layoutManager);
        }

        /// <summary>
        /// <see cref="Mellero.Common.Rom.MenuSettings.MenuItem.ActionType"/> を key, インスタンスを生成するメソッドを value とした辞書です。
        /// </summary>
        private static readonly Dictionary<Mellero.Common.Rom.MenuSettings.MenuItem.ActionType, Func<LayoutManager, AbstractLayoutState>> ActionFactoryTable =
            new Dictionary<Mellero.Common.Rom.MenuSettings.MenuItem.ActionType, Func<LayoutManager, AbstractLayoutState>>()
        {
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.None, (manager) => { return new LayoutStateMenu(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Item, (manager) => { return new LayoutStateItemSelect(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Skill, (manager) => { return new LayoutStateSkillSelectUser(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Equipment, (manager) => { return new LayoutStateEquipmentTarget(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Save, (manager) => { return new LayoutStateSaveSelect(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Config, (manager) => { return new LayoutStateConfig(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Quit, (manager) => { return new LayoutStateExitApplication(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Member, (manager) => { return new LayoutStateMember(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Cast, (manager) => { return new LayoutStateCastDictionary(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Close, (manager) => { return new LayoutStateGenericCancellable(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.UseItem, (manager) => { return new LayoutStateItemTarget(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.EquipmentCategory, (manager) => { return new LayoutStateEquipmentSelectCategory(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.EquipItem, (manager) => { return new LayoutStateEquipmentSelectItem(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.UseSkillSelect, (manager) => { return new LayoutStateSkillSelect(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.UseSkill, (manager) => { return new LayoutStateSkillTarget(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.SaveAsk, (manager) => { return new LayoutStateSaveAsk(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Shop, (manager) => { return new LayoutStateShopSelect(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.ShopBuy, (manager) => { return new LayoutStateShopBuy(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.ShopBuyQuantity, (manager) => { return new LayoutStateShopBuyQuantity(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.ShopSell, (manager) => { return new LayoutStateShopSell(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.ShopSellQuantity, (manager) => { return new LayoutStateShopSellQuantity(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Load, (manager) => { return new LayoutStateLoadSelect(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Status, (manager) => { return new LayoutStateStatus(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.MemberJob, (manager) => { return new LayoutStateMember(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.MemberEquipItem, (manager) => { return new LayoutStateMember(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.ControlMenuItem, (manager) => { return new LayoutStateMenu(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Save2, (manager) => { return new LayoutStateMenu(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.EnhanceItem, (manager) => { return new LayoutStateItemEnhanceSelect(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.TrashItem, (manager) => { return new LayoutStateItemTrash(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.TrashItemAsk, (manager) => { return new LayoutStateItemTrashAsk(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Item2, (manager) => { return new LayoutStateItemDictionary(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Skill2, (manager) => { return new LayoutStateSkillDictionary(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.ReturnTitle, (manager) => { return new LayoutStateReturnTitle(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.SelectRaceClass, (manager) => { return new LayoutStateGenericCancellable(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Binding, (manager) => { return new LayoutStateInputBinding(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Decision, (manager) => { return new LayoutStateDecisionCancel(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.Cancel, (manager) => { return new LayoutStateDecisionCancel(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.DEFAULT_BINDINGS, (manager) => { return new LayoutStateDecisionCancel(manager); } },
            { Mellero.Common.Rom.MenuSettings.MenuItem.ActionType.CANCEL_BINDINGS, (manager) => { return new LayoutStateDecisionCancel(manager); } },
        };


        /// <summary>
        /// ゲーム中表示用途を key, インスタンスを生成するメソッドを value とした辞書です。
        /// </summary>
        private static readonly Dictionary<Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame, Func<LayoutManager, AbstractLayoutState>> UsageFactoryTable =
            new Dictionary<Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame, Func<LayoutManager, AbstractLayoutState>>()
        {
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.None, (manager) => { return new LayoutStateMenu(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Menu, (manager) => { return new LayoutStateMenu(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Root, (manager) => { return new LayoutStateMenu(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ItemMenu, (manager) => { return new LayoutStateSaveSelect(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.EquipmentItem, (manager) => { return new LayoutStateItemSelect(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Shop, (manager) => { return new LayoutStateShopSelect(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ItemTrash, (manager) => { return new LayoutStateItemTrash(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ItemSelectDirect, (manager) => { return new LayoutStateItemSelectDirect(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ItemTarget, (manager) => { return new LayoutStateItemTarget(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.SkillSelectUser, (manager) => { return new LayoutStateSkillSelectUser(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.SkillSelect, (manager) => { return new LayoutStateSkillSelect(manager); } },
            { Common.Rom.LayoutProperties.LayoutNode.UsageInGame.SkillTarget, (manager) => { return new LayoutStateSkillTarget(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.EquipmentTarget, (manager) => { return new LayoutStateEquipmentTarget(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.EquipmentSelectCategory, (manager) => { return new LayoutStateEquipmentSelectCategory(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.EquipmentSelectItem, (manager) => { return new LayoutStateEquipmentSelectItem(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Member, (manager) => { return new LayoutStateMember(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Cast, (manager) => { return new LayoutStateCastDictionary(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Close, (manager) => { return new LayoutStateGenericCancellable(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.CloseFromShop, (manager) => {return new LayoutStateGenericCancellable(manager);} },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.SaveSelect0, (manager) => { return new LayoutStateSaveSelectDirect(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.SaveAsk, (manager) => { return new LayoutStateSaveAsk(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Config, (manager) => { return new LayoutStateConfig(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Quit, (manager) => { return new LayoutStateExitApplication(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Drawer, (manager) => { return new LayoutStateDrawer(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Title, (manager) => { return new LayoutStateTitle(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.GameOver, (manager) => { return new LayoutStateDrawer(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.BattleStatus, (manager) => { return new LayoutStateDrawer(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Hud, (manager) => { return new LayoutStateDrawer(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ShopSelect, (manager) => { return new LayoutStateShopSelect(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ShopBuy, (manager) => { return new LayoutStateShopBuy(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ShopBuyQuantity, (manager) => { return new LayoutStateShopBuyQuantity(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ShopSell, (manager) => { return new LayoutStateShopSell(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ShopSellQuantity, (manager) => { return new LayoutStateShopSellQuantity(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Message, (manager) => { return new LayoutStateMessage(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Dialogue, (manager) => { return new LayoutStateDialogue(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Telop, (manager) => { return new LayoutStateTelop(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Inn, (manager) => { return new LayoutStateInn(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.TrashItem, (manager) => { return new LayoutStateItemTrash(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.TrashItemAsk, (manager) => { return new LayoutStateItemTrashAsk(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Toast, (manager) => { return new LayoutStateToast(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Choices, (manager) => { return new LayoutStateChoices(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.Status, (manager) => { return new LayoutStateStatus(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ItemEnhanceSelect, (manager) => { return new LayoutStateItemEnhanceSelect(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.ItemDictionary, (manager) => { return new LayoutStateItemDictionary(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.SkillDictionary, (manager) => { return new LayoutStateSkillDictionary(manager); } },
            { Mellero.Common.Rom.LayoutProperties.LayoutNode.UsageInGame.InputBinding, (manager) => { return new LayoutStateInputBinding(manager); } },
        };
    }
}

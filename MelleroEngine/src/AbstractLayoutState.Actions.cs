using System.Collections.Generic;
using static Mellero.Common.Rom.MenuSettings.MenuItem;

namespace Mellero.Engine
{
    public partial class AbstractLayoutState
    {
        // The actions of menu items that open a child layout: the ones LayoutStateCreator makes a state for.
        static readonly ActionType[] sOpenLayoutActions =
        {
            ActionType.Item, ActionType.Skill, ActionType.Equipment, ActionType.Save, ActionType.Config, ActionType.Quit,
            ActionType.Member, ActionType.Cast, ActionType.Close, ActionType.UseItem, ActionType.EquipmentCategory,
            ActionType.EquipItem, ActionType.UseSkillSelect, ActionType.UseSkill, ActionType.SaveAsk, ActionType.Shop,
            ActionType.ShopBuy, ActionType.ShopBuyQuantity, ActionType.ShopSell, ActionType.ShopSellQuantity, ActionType.Load,
            ActionType.Status, ActionType.MemberJob, ActionType.MemberEquipItem, ActionType.ControlMenuItem, ActionType.Save2,
            ActionType.EnhanceItem, ActionType.TrashItem, ActionType.TrashItemAsk, ActionType.Item2, ActionType.Skill2,
            ActionType.ReturnTitle, ActionType.SelectRaceClass, ActionType.Binding, ActionType.Decision, ActionType.Cancel,
        };

        /// <summary>
        /// The actions a layout with this state may carry: None and the ones ExecAction runs in every
        /// state, the child-layout actions when the state opens child layouts, and Exit and
        /// CancelAndBack when it can be closed.
        /// </summary>
        protected IEnumerable<ActionType> GetAvailableLayoutActions(bool canOpenLayout, bool canClose = true)
        {
            var actions = new List<ActionType>()
            {
                ActionType.None, ActionType.CommonEvent, ActionType.ExecCommonAndExit,
                ActionType.SortItem, ActionType.SortSkill, ActionType.GetDefaultConfig,
            };
            if (canOpenLayout)
                actions.AddRange(sOpenLayoutActions);
            if (canClose)
                actions.AddRange(new[] { ActionType.Exit, ActionType.CancelAndBack });
            return actions;
        }
    }
}

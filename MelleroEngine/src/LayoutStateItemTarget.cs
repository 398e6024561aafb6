/*
 * Runs the menu step that picks the hero on whom SelectProperty.SelectItem is used. On entry it
 * decides whether the item hits everyone and stores the answer in SelectProperty.IsAllTargets,
 * which Select uses to enable the select-all cursor. Decide uses the item on the hero under the
 * cursor through ActionEffecter.UseItem and refreshes the list. It returns to the previous layout
 * when the stack is used up, or when the row's action is SelectTarget. Render status marks each
 * hero for whom a trial use of the item fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using MenuItem = Mellero.Common.Rom.MenuSettings.MenuItem;

namespace Mellero.Engine
{
    class LayoutStateItemTarget : AbstractLayoutState
    {
        internal LayoutStateItemTarget(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback()
        {
            // The cast filter is parsed before the hero list is built.
            items.CastFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.CastFilteringTag);

            // 対象が全員なら全体使用フラグを立てる
            Party.ItemStack selectItem = SelectProperty.SelectItem;
            // The flag is reset on every entry, so a previous item's setting does not carry over.
            SelectProperty.IsAllTargets = false;
            if (selectItem != null)
            {
                // The skill form is checked first; the plain form is considered only when there is
                // no skill form.
                if (selectItem.item.IsExpandableWithSkill && selectItem.item.expendableWithSkill != null)
                {
                    // The pattern match means a skill GUID that does not resolve to an NSkill
                    // leaves the flag false.
                    if (GameMain.catalog.getItemFromGuid(selectItem.item.expendableWithSkill.skill) is NSkill skill)
                    {
                        // Only the three all-target types set the flag; single-target skills leave
                        // it false.
                        if (skill.option.target == TargetType.friendAll || skill.option.target == TargetType.enemyAll || skill.option.target == TargetType.anyAll)
                        {
                            SelectProperty.IsAllTargets = true;
                        }
                    }
                }
                else if (selectItem.item.IsExpandable)
                {
                    // A plain expendable with an empty effect and a non-empty common event GUID
                    // counts as hitting all targets.
                    if (selectItem.item.expendable.isEmptyEffect() && selectItem.item.expendable.commonExec != Guid.Empty)
                    {
                        SelectProperty.IsAllTargets = true;
                    }
                }
            }

            // update
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();
        }

        public override bool Select()
        {
            if (!base.Select()) return false;

            if (SelectProperty.IsAllTargets)
            {
                // This method only turns select-all on; when the flag is false the drawer is left
                // unchanged.
                LayoutDrawer.EnableSelectAll(true);
            }

            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide()) { return false; }

            var action = LayoutDrawer.GetSelectAction();

            // A SelectTargetEnd row leaves the layout with a cancel sound, without using the item.
            if (action == MenuItem.ActionType.SelectTargetEnd) { BackToPrevious(); Audio.PlaySound(GameMain.se.cancel); return true; }

            if (SelectProperty.SelectItem == null) { return true; }

            var index = LayoutDrawer.GetSelectIndex();
            // An off-list cursor gives a null target; the party check below is then skipped, and
            // UseItem receives null.
            var target = index >= 0 && index < items.FilteredHeros.Count
                ? items.FilteredHeros[index] : null;

            // フィルタリング条件でパーティメンバーから外れていた場合は処理しない
            if (target != null && !IsInParty(target))
            {
                // A target that is no longer in the party gets a cancel sound, and the list is
                // rebuilt from the current party.
                Audio.PlaySound(GameMain.se.cancel);
                UpdateGameContent();
                ConfigureContentProperty();
                ChangeRenderStatus();
                return true;
            }

            var deferred = ActionEffecter.UseItem(GameMain, target, SelectProperty.SelectItem);
            // A false result means the use failed: the cancel sound plays and the layout stays
            // open.
            if (!deferred) { Audio.PlaySound(GameMain.se.cancel); return true; }

            // The refresh runs before the checks below, so counts and marked heroes already
            // reflect this use.
            UpdateGameContent();
            ConfigureContentProperty();
            ChangeRenderStatus();

            // アイテム使用後、スキルエフェクトの消化が必要な場合は即時消化を行う
            if (ProcessAfterSkillEffect()) { return true; }
            // 使い切った場合は前のレイアウトに戻る
            if (deferred && SelectProperty.SelectItem.num == 0)
            {
                // A stack whose num reaches 0 returns to the previous layout.
                BackToPrevious();
                return true;
            }

            // レイアウトを維持するコモンイベントが実行中なら何もしない
            if (IsKeepLayoutCommonEventRunning) { return true; }

            // A SelectTarget row leaves after one use; other rows stay open for repeated use.
            if (deferred && action == MenuItem.ActionType.SelectTarget) { BackToPrevious(); return true; }

            return true;
        }

        public override bool Cancel()
        {
            if (!base.Cancel()) return false;

            BackToPrevious();

            Audio.PlaySound(GameMain.se.cancel);

            return true;
        }

        protected override void UpdateGameContentCallBack()
        {
            CreateItems();
        }

        protected override void CreateItems()
        {
            items.CreateHeroListImpl();
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            for (int index = 0; index < LayoutDrawer.RenderObjectsCount; index++)
            {
                if (LayoutDrawer.ContainLayoutType(MenuItem.LayoutType.MenuContainer, index))
                {
                    LayoutDrawer.ConfigureContentProperty(items.FilteredHeros.Count, index);
                }
            }
        }

        protected override void ChangeRenderStatusCallBack()
        {
            //プレビューの時はマルチカーソル描画させたくない
            if (layoutManager.LayoutDrawer.IsPreview) { base.ChangeRenderStatusCallBack(); return; }

            RenderStatus.indices.Clear();
            for (var i = 0; i < items.FilteredHeros.Count; i++)
            {
                // UseItem is called with isTry: true for each hero, and any hero for whom it
                // returns false is added to the marked indices.
                if (ActionEffecter.UseItem(GameMain, items.FilteredHeros[i], SelectProperty.SelectItem, isTry: true)) continue;
                RenderStatus.indices.Add(i);
            }

            LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false);
        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // The first base flag is off and the second is on, with SelectTarget and
            // SelectTargetEnd added.
            return GetAvailableLayoutActions(false, true).Concat(new List<MenuItem.ActionType>() { MenuItem.ActionType.SelectTarget, MenuItem.ActionType.SelectTargetEnd });
        }
    }
}

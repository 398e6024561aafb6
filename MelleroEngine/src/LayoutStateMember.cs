/*
 * Runs the party/reserve swap screen with two menu containers: 0 lists party members and 1 lists
 * reserves. Decide works in two steps. The first pick is stored in memberProperties, made to
 * blink, and the cursor moves to the next container. The second pick is checked against the
 * blank-row and living-member rules and passed to ChangeMember, which edits the party through
 * SetPlayer, SetReserve and the Add/Remove calls. While a pick is pending,
 * ConfigureContentPropertyCallBack can add one blank row to a container so a hero can move into an
 * empty slot, and UpdateSelect writes the hovered hero to GameContent.Reserve instead of
 * GameContent.Hero.
 */
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
    class LayoutStateMember : AbstractLayoutState
    {
        /// <summary>
        /// Holds at most one entry, the first pick of a pending swap, because Decide adds only when
        /// the list is empty. An empty list means no swap is in progress.
        /// </summary>
        List<MemberProperty> memberProperties { get; set; }

        // メンバーの並び変え、入れ替え(1, 2, 3, 4人目)
        internal LayoutStateMember(LayoutManager layoutManager) : base(layoutManager)
        {
            this.layoutManager = layoutManager;
            memberProperties = new List<MemberProperty>();
        }

        protected override void InitializeCallback()
        {
            // Without a map scene there is no menu window to refresh, so nothing is set up.
            if (GameMain.mapScene == null)
                return;
            var res = GameMain.mapScene.menuWindow.Res;
            res.partyChars = GameMain.mapScene.menuWindow.RefreshPartyChr(GameMain.data.party, res.partyChars);
            res.reserveChars = GameMain.mapScene.menuWindow.RefreshReserveChr(GameMain.data.party, res.reserveChars);
            ConfigureContentProperty();
            res.partyChars = GameMain.mapScene.menuWindow.RefreshPartyChr(GameMain.data.party, res.partyChars);
            // The cursor hero starts on the first party member. With an empty party, SelectHero
            // keeps whatever value it already had.
            if (GameMain.data.party.PlayerCount > 0)
                SelectProperty.SelectHero = GameMain.data.party.Players[0];
            GameContent.Hero = SelectProperty.SelectHero;
            UpdateGameContent();
            // Page looping is turned off for this screen. Select handles the first and last pages
            // itself by switching containers.
            LayoutDrawer.EnableLoopPage(false);
        }

        public override bool Select()
        {
            if (!base.Select())
                return false;
            if (Touch.IsDown())
            {
                // A touch is checked against the container that is not focused: with two
                // containers the index is simply the other one. If a row there is hit (Item2),
                // focus switches and the hit row (Item1) becomes the selection.
                var containerIndex = LayoutDrawer.GetFocusedMenuContainerIndex() == 0 ? 1 : 0;
                var result = LayoutDrawer.GetHoveringIndexIgnoringFocus(containerIndex);
                if (result.Item2 && ChangeFocusMenuContainer())
                {
                    LayoutDrawer.SetSelectIndex(result.Item1, containerIndex);
                    UpdateSelect();
                    Audio.PlaySound(GameMain.se.select, 0f, 1f, 1f, Audio.SoundType.Normal);
                    return true;
                }
            }
            int focusedIndex = LayoutDrawer.GetFocusedMenuContainerIndex();
            // Paging forward: a real page turn, or a press that is not on the last page, only
            // refreshes the selection. Only at the last page does focus jump to the other
            // container, and the sound plays only if that switch was allowed.
            if (LayoutDrawer.PressNextPage(focusedIndex))
            {
                if (LayoutDrawer.MovedPage(focusedIndex))
                {
                    UpdateSelect();
                    return true;
                }
                if (!LayoutDrawer.IsSelectedLastPage(focusedIndex))
                {
                    UpdateSelect();
                    return true;
                }
                if (ChangeFocusMenuContainer())
                {
                    UpdateSelect();
                    Audio.PlaySound(GameMain.se.select, 0f, 1f, 1f, Audio.SoundType.Normal);
                }
                return true;
            }
            // Mirror of the forward case, switching containers from the first page instead of the
            // last.
            if (LayoutDrawer.PressPreviousPage(focusedIndex))
            {
                if (LayoutDrawer.MovedPage(focusedIndex))
                {
                    UpdateSelect();
                    return true;
                }
                if (!LayoutDrawer.IsSelectedFirstPage(focusedIndex))
                {
                    UpdateSelect();
                    return true;
                }
                if (ChangeFocusMenuContainer())
                {
                    UpdateSelect();
                    Audio.PlaySound(GameMain.se.select, 0f, 1f, 1f, Audio.SoundType.Normal);
                }
                return true;
            }
            // DASH switches containers. The result is ignored, so a refused switch still refreshes
            // the selection.
            if (Input.KeyTest(Input.StateType.TRIGGER, Input.KeyStates.DASH, Input.GameState.MENU))
            {
                ChangeFocusMenuContainer();
                UpdateSelect();
                return true;
            }
            // Any other input only syncs GameContent with the hovered row.
            UpdateSelect();
            return true;
        }

        public override bool Decide()
        {
            if (!base.Decide())
                return false;
            var party = GameMain.data.party;
            // Only rows whose action is PARTY or RESERVE take part in swapping. Any other decided
            // item is consumed without effect.
            var action = LayoutDrawer.GetSelectAction(LayoutDrawer.GetFocusedMenuContainerIndex(true));
            if (action != MenuItem.ActionType.PARTY && action != MenuItem.ActionType.RESERVE)
                return true;
            var containerIndex = LayoutDrawer.GetFocusedMenuContainerIndex();
            var group = MemberProperty.Group.PARTY;
            if (action == MenuItem.ActionType.RESERVE)
                group = MemberProperty.Group.RESERVE;
            var selectIndex = LayoutDrawer.GetSelectIndex(containerIndex);
            // hero stays null when the index lies outside the group's list; this is how the extra
            // blank row from ConfigureContentPropertyCallBack shows up. For example, with 3
            // players, index 3 in the party container gives null.
            Hero hero = null;
            if (group == MemberProperty.Group.PARTY
                && party.PlayerCount > selectIndex
                && selectIndex > -1)
                hero = party.Players[selectIndex];
            if (group == MemberProperty.Group.RESERVE
                && party.ReserveCount > selectIndex
                && selectIndex > -1)
                hero = party.Reserves[selectIndex];
            // 控えメンバーを空けようとしたが控えがいない
            if (hero == null && group == MemberProperty.Group.RESERVE && party.PlayerCount == 1)
            {
                // With a single party member, a blank reserve row is refused: moving that member
                // out would leave no player.
                Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
                return true;
            }
            // 入れ替え禁止で選択
            if (hero != null && hero.rom.prohibitReplacement)
            {
                Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
                return true;
            }

            // Keeps the pick's index and container so the later swap, and Cancel, can undo the
            // blink and restore the cursor on the first pick's container.
            var memberProperty = new MemberProperty(hero, selectIndex, group, containerIndex);
            // 入れ替え元メンバー未選択
            if (memberProperties.Count == 0)
            {
                memberProperties.Add(memberProperty);
                // 入れ替え前メンバー部分確定
                LayoutDrawer.ForceBlinkSubContainer(true, selectIndex, containerIndex);
                LayoutDrawer.EnableSubContainerPageIndex(false, selectIndex, containerIndex);
                // カーソル位置を次のメニューコンテナに移動
                LayoutDrawer.GoNextSubContainer(containerIndex);
                Audio.PlaySound(GameMain.se.decide, 0f, 1f, 1f, Audio.SoundType.Normal);
                // 入れ替え後メンバーの変更を事前に同期しておく
                ConfigureContentProperty();
                ChangeRenderStatus();

                // A separate render status for the picked row keeps its cursor always visible. It
                // is applied only to the container the pick was made in.
                var renderStatusSub = new AbstractRenderObject.RenderStatus(true);
                renderStatusSub.indices.Add(selectIndex);
                renderStatusSub.alwaysShowCursor = true;
                LayoutDrawer.ChangeSubMenuContainerRenderStatus(renderStatusSub, false, containerIndex);
                // PartyType is forced to PARTY only while the special render objects are rebuilt,
                // then restored, so the rest of the game sees the party's own type again.
                GameMain.data.party.PartyType = Mellero.Common.Rom.LayoutProperties.LayoutNode.PartyTypes.PARTY;
                LayoutDrawer.UpdateSpecialRenderObject();
                GameMain.data.party.RestorePartyType();
                return true;
            }
            // いれかえ部分選択中に再度 空き を選択
            if (memberProperties[0].Hero == null && hero == null)
            {
                Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
                return true;
            }
            // いれかえ同一選択部分(絶対同一のGroupである)
            if (group == memberProperties[0].GroupInfomation)
            {
                // 入れ替え部分の片方が空き
                if (memberProperties[0].Hero == null || hero == null)
                {
                    Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
                    return true;
                }
            }
            // 自分以外の生存者不在
            if (party.AliveMemberCount <= 1 && memberProperties[0].GroupInfomation != memberProperty.GroupInfomation)
            {
                // A dead first-picked reserve may not replace a party member while at most one
                // party member is alive.
                if (memberProperties[0].GroupInfomation == MemberProperty.Group.RESERVE
                   && memberProperties[0].Hero != null && memberProperties[0].Hero.IsDeadCondition()
                   && hero != null)
                {
                    Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
                    return true;
                }
                // Likewise, a living first-picked party member may not be traded for a dead hero.
                if (memberProperties[0].GroupInfomation == MemberProperty.Group.PARTY
                   && memberProperties[0].Hero != null && !memberProperties[0].Hero.IsDeadCondition()
                   && hero.IsDeadCondition())
                {
                    Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
                    return true;
                }
            }

            // メンバーの変更を確定
            if (ChangeMember(memberProperties[0], memberProperty))
            {
                var res = GameMain.mapScene.menuWindow.Res;
                res.partyChars = GameMain.mapScene.menuWindow.RefreshPartyChr(GameMain.data.party, res.partyChars);
                res.reserveChars = GameMain.mapScene.menuWindow.RefreshReserveChr(GameMain.data.party, res.reserveChars);
                GameMain.mapScene.RefreshHeroMapChr(true);
                var firstPickContainerIndex = memberProperties[0].ContainerIndex;
                // When the two picks were in different containers, focus moves to the next
                // container so the cursor can be put back on the first pick's row below.
                if (memberProperties[0].ContainerIndex != memberProperty.ContainerIndex)
                    ChangeFocusMenuContainer();
                LayoutDrawer.ForceBlinkSubContainer(false, memberProperties[0].Index, firstPickContainerIndex);
                LayoutDrawer.EnableSubContainerPageIndex(true, memberProperties[0].Index, firstPickContainerIndex);
                LayoutDrawer.SetSelectIndex(memberProperties[0].Index, firstPickContainerIndex);
                LayoutDrawer.ResetSubMenuContainerRenderStatus();
                UpdateGameContent();
                // The pick is cleared before ConfigureContentProperty so both containers drop
                // their blank rows and match the new party sizes.
                memberProperties.Clear();
                ConfigureContentProperty();
                ChangeRenderStatus();
                GameMain.data.party.PartyType = Mellero.Common.Rom.LayoutProperties.LayoutNode.PartyTypes.PARTY;
                LayoutDrawer.UpdateSpecialRenderObject();
                GameMain.data.party.RestorePartyType();
                Audio.PlaySound(GameMain.se.decide, 0f, 1f, 1f, Audio.SoundType.Normal);
                return true;
            }
            else
            {
                Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
                return true;
            }
        }

        public override bool Cancel()
        {
            // 表示していない場合はキャンセルしない
            if (!layoutManager.LayoutDrawer.IsAnytingVisible() &&
                !layoutManager.LayoutDrawer.IsAnytingInOutAnimating())
                return false;

            // いれかえ先部分が選択中の場合
            if (memberProperties.Count > 0)
            {
                // A pending pick is undone instead of leaving the screen: its blink and page lock
                // are released, its container regains focus and the cursor returns to it.
                var containerIndex = memberProperties[0].ContainerIndex;
                LayoutDrawer.ForceBlinkSubContainer(false, memberProperties[0].Index, containerIndex);
                LayoutDrawer.EnableSubContainerPageIndex(true, memberProperties[0].Index, containerIndex);
                LayoutDrawer.ChangeFocusMenuContainer(false, containerIndex);
                LayoutDrawer.SetSelectIndex(memberProperties[0].Index, containerIndex);
                memberProperties.Clear();
                // Runs after the clear so any blank row added for the pick disappears.
                ConfigureContentProperty();
                ChangeRenderStatus();
                LayoutDrawer.UpdateSpecialRenderObject();
                return true;
            }

            // With no pending pick, cancel leaves the screen after recording the CANCEL situation.
            SetVariableValue(SetVariableSituation.CANCEL);
            BackToPrevious();
            Audio.PlaySound(GameMain.se.cancel, 0f, 1f, 1f, Audio.SoundType.Normal);
            return true;
        }

        /// <summary>
        /// Syncs GameContent with the hovered row. With no pending pick, the hovered hero goes to
        /// Hero and Reserve is cleared; during a swap it goes to Reserve, leaving Hero on the first
        /// pick so both sides can be shown. UpdateGameContent runs only when one of them actually
        /// changed.
        /// </summary>
        private void UpdateSelect()
        {
            var action = LayoutDrawer.GetSelectAction(LayoutDrawer.GetFocusedMenuContainerIndex(true));
            if (action != MenuItem.ActionType.PARTY && action != MenuItem.ActionType.RESERVE)
                return;
            var group = MemberProperty.Group.PARTY;
            if (action == MenuItem.ActionType.RESERVE)
                group = MemberProperty.Group.RESERVE;
            var containerIndex = LayoutDrawer.GetFocusedMenuContainerIndex();
            var selectIndex = LayoutDrawer.GetSelectIndex(containerIndex);
            Hero hero = null;
            var party = GameMain.data.party;
            if (group == MemberProperty.Group.PARTY
                && party.PlayerCount > selectIndex
                && selectIndex > -1)
                hero = party.Players[selectIndex];
            if (group == MemberProperty.Group.RESERVE
                && party.ReserveCount > selectIndex
                && selectIndex > -1)
                hero = party.Reserves[selectIndex];

            bool anyContentChange = false;
            if (memberProperties.Count == 0)
            {
                // 通常の選択なのでHeroのみ選択
                if (GameContent.Hero != hero)
                {
                    GameContent.Hero = hero;
                    anyContentChange = true;
                }
                if (GameContent.Reserve != null)
                {
                    GameContent.Reserve = null;
                    anyContentChange = true;
                }
            }
            if (memberProperties.Count == 1)
            {
                // 入れ替え選択中なのでReserveのみ選択
                if (GameContent.Reserve != hero)
                {
                    GameContent.Reserve = hero;
                    anyContentChange = true;
                }
            }
            if (anyContentChange)
                UpdateGameContent();
        }

        protected override void UpdateGameContentCallBack()
        {
            // Every content update on this screen runs with PartyType set to PARTY.
            GameMain.data.party.PartyType = Mellero.Common.Rom.LayoutProperties.LayoutNode.PartyTypes.PARTY;
        }

        protected override void UpdateGameContentEndCallBack()
        {
        }

        protected override void ConfigureContentPropertyCallBack()
        {
            // 入れ替え中リスト描画
            // パーティー側が控えに移動
            var party = GameMain.data.party;
            // Container 0 gets one extra blank row when the pending pick is a reserve and
            // CanAddPlayer allows it. For example, with 3 players and a reserve picked, it shows 4
            // rows, the last giving a null hero in Decide.
            if (party.CanAddPlayer() && memberProperties.Count > 0
                && memberProperties[0].GroupInfomation == MemberProperty.Group.RESERVE)
            {
                LayoutDrawer.ConfigureMenuContainerContentProperty(party.PlayerCount + 1, 0);
            }
            // パーティー固定
            else
            {
                LayoutDrawer.ConfigureMenuContainerContentProperty(party.PlayerCount, 0);
            }
            // 控え側がパーティーに移動
            if (party.CanAddReserve() && memberProperties.Count > 0
                && memberProperties[0].GroupInfomation == MemberProperty.Group.PARTY
                && (party.AliveMemberCount > 1 || (memberProperties[0].Hero?.IsDeadCondition() ?? false)))
            {
                LayoutDrawer.ConfigureMenuContainerContentProperty(GameMain.data.party.ReserveCount + 1, 1);
            }
            // 控え固定
            else
            {
                LayoutDrawer.ConfigureMenuContainerContentProperty(GameMain.data.party.ReserveCount, 1);
            }

            // Status texts are sized to the current party count, without any blank row.
            LayoutDrawer.ConfigureContentProperty(this.GameMain.data.party.PlayerCount, true, SpecialTextRenderer.SpecialTexts.Status);
        }

        protected override void ChangeRenderStatusCallBack()
        {
            // Preview mode keeps the base behaviour. Otherwise the rows of heroes with
            // prohibitReplacement are collected per container: players into RenderStatus for
            // container 0 and reserves into RenderStatusSub for container 1. For example, a locked
            // second player adds index 1 to RenderStatus.
            if (layoutManager.LayoutDrawer.IsPreview)
            {
                base.ChangeRenderStatusCallBack();
            }
            else
            {
                RenderStatus.indices.Clear();
                RenderStatusSub.indices.Clear();
                var party = GameMain.data.party;
                {
                    var index = 0;
                    foreach (var hero in party.Players)
                    {
                        if (hero.rom.prohibitReplacement)
                            RenderStatus.indices.Add(index);
                        index++;
                    }
                }
                {
                    var index = 0;
                    foreach (var hero in party.Reserves)
                    {
                        if (hero.rom.prohibitReplacement)
                            RenderStatusSub.indices.Add(index);
                        index++;
                    }
                }
                LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatus, false, 0);
                LayoutDrawer.ChangeSubMenuContainerRenderStatus(RenderStatusSub, false, 1);
            }
        }

        /// <summary>
        /// Applies a swap between two picks and reports whether the party changed. Every false
        /// return happens before any party call, so false means nothing was altered.
        /// </summary>
        private bool ChangeMember(MemberProperty memberPropertySource, MemberProperty memberPropertyDest)
        {
            if (memberPropertySource == null)
                return false;
            if (memberPropertyDest == null)
                return false;
            // いずれかがnull && これだけはおかしい
            if (memberPropertySource.Hero == null && memberPropertyDest.Hero == null)
                return false;
            // 同一選択であることは先で判定済み
            // 完全同一選択(どこも変更なし)なので処理をスキップする
            if (memberPropertySource.GroupInfomation == memberPropertyDest.GroupInfomation
                && memberPropertySource.Index == memberPropertyDest.Index)
                return false;

            var party = GameMain.data.party;
            // 部分移動
            if (memberPropertySource.GroupInfomation != memberPropertyDest.GroupInfomation)
            {
                // 部分入れ替え
                if (memberPropertySource.Hero != null && memberPropertyDest.Hero != null)
                {
                    // パーティー
                    if (memberPropertySource.GroupInfomation == MemberProperty.Group.PARTY)
                        party.SetPlayer(memberPropertyDest.Hero, memberPropertySource.Index);
                    // 控え
                    if (memberPropertySource.GroupInfomation == MemberProperty.Group.RESERVE)
                        party.SetReserve(memberPropertyDest.Hero, memberPropertySource.Index);
                    // パーティー
                    if (memberPropertyDest.GroupInfomation == MemberProperty.Group.PARTY)
                        party.SetPlayer(memberPropertySource.Hero, memberPropertyDest.Index);
                    // 控え
                    if (memberPropertyDest.GroupInfomation == MemberProperty.Group.RESERVE)
                        party.SetReserve(memberPropertySource.Hero, memberPropertyDest.Index);
                }
                // パーティー空欄
                else if (memberPropertySource.Hero == null)
                {
                    // 控え(現在もとは控え固定状態なのであると仮定できる)
                    if (memberPropertySource.GroupInfomation == MemberProperty.Group.PARTY)
                    {
                        if (party.ReserveCount > 1)
                        {
                            party.AddPlayer(memberPropertyDest.Hero);
                            party.RemoveReserve(memberPropertyDest.Hero, false);
                        }
                        else
                            return false;
                    }
                    // パーティー
                    else
                    {
                        if (party.PlayerCount > 1)
                        {
                            party.AddReserve(memberPropertyDest.Hero);
                            party.RemovePlayer(memberPropertyDest.Hero);
                        }
                        else
                            return false;
                    }
                }
                // 控え空欄
                else
                {
                    // 控え(現在もとはパーティー固定状態なのであると仮定できる)
                    if (memberPropertyDest.GroupInfomation == MemberProperty.Group.PARTY)
                    {
                        if (party.ReserveCount > 0)
                        {
                            party.AddPlayer(memberPropertySource.Hero);
                            party.RemoveReserve(memberPropertySource.Hero, false);
                        }
                        else
                            return false;
                    }
                    // パーティー
                    else
                    {
                        if (party.PlayerCount > 1)
                        {
                            party.AddReserve(memberPropertySource.Hero);
                            party.RemovePlayer(memberPropertySource.Hero);
                        }
                        else
                            return false;
                    }
                }
            }
            // 完全移動
            else
            {
                // パーティー
                if (memberPropertySource.GroupInfomation == MemberProperty.Group.PARTY)
                {
                    party.SetPlayer(memberPropertySource.Hero, memberPropertyDest.Index);
                    party.SetPlayer(memberPropertyDest.Hero, memberPropertySource.Index);
                }
                // 控え
                else
                {
                    party.SetReserve(memberPropertySource.Hero, memberPropertyDest.Index);
                    party.SetReserve(memberPropertyDest.Hero, memberPropertySource.Index);
                }
            }
            return true;
        }

        // フォーカス先のコンテナ位置を移動します
        private bool ChangeFocusMenuContainer()
        {
            int containerCount = LayoutDrawer.MenuContainersCount;
            // The next index wraps to 0. For example, with 2 containers, focus on 1 goes to 0.
            int containerIndex = LayoutDrawer.GetFocusedMenuContainerIndex() + 1;
            if (containerIndex >= containerCount)
                containerIndex = 0;
            var party = GameMain.data.party;
            // パーティー移動状態で控えがいない場合スキップ
            if (containerIndex == 1 && party.ReserveCount == 0)
            {
                if (this.GameMain.catalog.getGameSettings(true).careCenterMaxCount == 0)
                    return false;
                if (memberProperties.Count == 0)
                    return false;
            }
            if (containerIndex == 1 && party.ReserveCount == 0
               && memberProperties.Count == 1
               && memberProperties[0].GroupInfomation == MemberProperty.Group.RESERVE)
                return false;
            // Returns true only after focus actually moved; callers use this to decide whether to
            // play the select sound.
            LayoutDrawer.ChangeFocusMenuContainer(false, containerIndex);
            LayoutDrawer.UpdateSpecialRenderObject();
            return true;
        }

        public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
        {
            // PARTY and RESERVE are appended to the base actions so the swap rows count as
            // available actions on this screen.
            return GetAvailableLayoutActions(false, true).Concat(
                new List<MenuItem.ActionType> { MenuItem.ActionType.PARTY, MenuItem.ActionType.RESERVE });
        }

        /// <summary>
        /// Records one pick: the hero (null for a blank row), its row index, its group and the
        /// container it was picked in.
        /// </summary>
        internal class MemberProperty
        {
            internal Hero Hero { get; set; }
            internal int Index { get; set; }

            internal Group GroupInfomation { get; set; }

            internal int ContainerIndex { get; set; }

            internal MemberProperty()
            {
                Hero = null;
                // The default pick is unset: Index -1, Group.None and container 0.
                Index = -1;
                GroupInfomation = Group.None;
                ContainerIndex = 0;
            }

            internal MemberProperty(Hero hero, int index, Group groupInfomation, int containerIndex)
            {
                Hero = hero;
                Index = index;
                GroupInfomation = groupInfomation;
                ContainerIndex = containerIndex;
            }

            internal enum Group
            {
                /// <summary>
                /// None is -1, so PARTY and RESERVE take the values 0 and 1.
                /// </summary>
                None = -1,
                PARTY,
                RESERVE
            }
        }
    }
}

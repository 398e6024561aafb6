/*
 * Drives a layout in preview mode. It owns a main LayoutManager and an optional overlapping one;
 * Update and Draw handle the overlapping layout first and the main one second. Editing and lookup
 * calls such as Insert, Remove, Move and getMenuItem are passed to the main manager's
 * LayoutDrawer, and do nothing, return -1 or null, or return the input position when there is no
 * drawer. ShowToast and ShowChoice fill the manager's SelectProp before showing it. Initialize and
 * InitializeOverLappingLayout release any existing manager before replacing it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public class LayoutDrawerPreview
    {
        /// <summary> 停止Bgmのguid </summary>
        public static readonly Guid stopBgmGuid = new Guid("D80CACE2-4E9A-4FD1-8F52-B458BEF14D22");
        /// <summary> テクスチャ不使用のguid </summary>
        public static readonly Guid notUseTexture = new Guid("6F255726-E50E-43E8-B3EF-51A0C5E04E2F");
        /// <summary>
        /// Main layout. Most members below read layoutManager.LayoutDrawer without first checking
        /// layoutManager itself, so they need this field set.
        /// </summary>
        public LayoutManager layoutManager;
        /// <summary>
        /// Guid.Empty when there is no main manager; the private setter discards any value.
        /// </summary>
        public Guid LayoutManagerGuid
        {
            get
            {
                return layoutManager == null ? Guid.Empty : layoutManager.LayoutGuid;
            }
            private set { }
        }
        /// <summary>
        /// Second layout shown alongside the main one; it is created with both mode flags true and
        /// cleared by ReleaseOverLappingLayoutManager.
        /// </summary>
        private LayoutManager overLappingLayoutManager;
        public Guid OverLappingLayoutManagerGuid
        {
            get
            {
                return overLappingLayoutManager == null ? Guid.Empty : overLappingLayoutManager.LayoutGuid;
            }
            private set { }
        }
        /// <summary>
        /// Starts false; ToggleDrawCollider flips it and passes it to the drawer.
        /// </summary>
        private bool shouldDrawCollider;
        /// <summary>
        /// Kept from the constructor so Initialize can rebuild the main manager in the same
        /// thumbnail mode.
        /// </summary>
        private bool isThumbnail;

        public LayoutDrawerPreview(GameMain gameMain, Catalog catalog, MenuSettings menuSettings, bool isThumbnail)
        {
            this.isThumbnail = isThumbnail;
            // A null menuSettings passes Guid.Empty as the layout guid.
            layoutManager = new LayoutManager(gameMain, catalog, menuSettings == null ? Guid.Empty : menuSettings.guId, true, isThumbnail);
        }

        public void Initialize(GameMain gameMain, Catalog catalog, MenuSettings menuSettings)
        {
            // The old manager is released before it is replaced. Unlike the constructor, this
            // method reads menuSettings.guId directly, so menuSettings must not be null.
            if (layoutManager != null)
            {
                layoutManager.Release();
            }

            layoutManager = new LayoutManager(gameMain, catalog, menuSettings.guId, true, isThumbnail);
        }

        public void InitializeOverLappingLayout(GameMain gameMain, Catalog catalog, Guid guid)
        {
            if (overLappingLayoutManager != null)
            {
                overLappingLayoutManager.Release();
            }

            // Created with true for both flags, whatever isThumbnail is.
            overLappingLayoutManager = new LayoutManager(gameMain, catalog, guid, true, true);
        }

        public void Insert(GameMain gameMain, Catalog catalog, MenuSettings.MenuItem addedMenuItem, MenuSettings.MenuItem parentMenuItem, int insertIndex)
        {
            if (layoutManager.LayoutDrawer != null)
            {
                layoutManager.LayoutDrawer.Insert(gameMain, catalog, addedMenuItem, parentMenuItem, insertIndex, true);
            }
        }

        public void Remove(MenuSettings.MenuItem removedMenuItem)
        {
            if (layoutManager.LayoutDrawer != null)
            {
                layoutManager.LayoutDrawer.Remove(removedMenuItem);
            }
        }

        public void Move(MenuSettings.MenuItem movedMenuItem, MenuSettings.MenuItem movedParentMenuItem, int insertIndex)
        {
            if (layoutManager.LayoutDrawer != null)
            {
                layoutManager.LayoutDrawer.Move(movedMenuItem, movedParentMenuItem, insertIndex);
            }
        }

        public void ResetSubContainers()
        {
            if (layoutManager.LayoutDrawer != null)
            {
                layoutManager.LayoutDrawer.ResetSubContainers();
            }
            // Game content is refreshed even when there is no drawer.
            layoutManager.UpdateGameContent(false);
        }

        public int GetContainerIndex(Guid menuItemGuid)
        {
            if (layoutManager.LayoutDrawer != null)
            {
                return layoutManager.LayoutDrawer.GetContainerIndex(menuItemGuid);
            }

            // -1 means there is no drawer to ask.
            return -1;
        }

        public void ResetVisible(MenuSettings.MenuItem menuItem)
        {
            if (layoutManager.LayoutDrawer != null)
            {
                layoutManager.LayoutDrawer.ResetVisible(menuItem);
            }
        }

        public void Release()
        {
            layoutManager?.Release();
        }

        public void ReleaseOverLappingLayoutManager()
        {
            if (overLappingLayoutManager != null)
            {
                overLappingLayoutManager.Release();
                // Clearing the field makes Draw, Update and showOverLappingLayout skip the
                // overlapping layout until it is initialized again.
                overLappingLayoutManager = null;
            }
        }

        public void Draw()
        {

            // The overlapping layout is drawn first and the main layout after it, so the main
            // layout is painted later in the frame.
            if (overLappingLayoutManager != null)
            {
                overLappingLayoutManager.Draw();
            }

            if (layoutManager != null)
            {
                layoutManager.Draw();
            }
        }

        public void Update()
        {
            if (overLappingLayoutManager != null)
            {
                // Same order as Draw: overlapping layout first, then the main one.
                overLappingLayoutManager.Update();
            }

            if (layoutManager != null)
            {
                layoutManager.Update();
            }
        }
        /// <summary>
        /// タッチコライダ更新
        /// </summary>
        /// <param name="addtionalContainerSize">コンテナの要素を持つ要素の、Postionを変更した時のサイズ</param>
        public void UpdateTouchCollider(Microsoft.Xna.Framework.Vector2 addtionalContainerSize)
        {
            // Does nothing when there is no manager or no drawer.
            if (layoutManager != null)
                layoutManager.LayoutDrawer?.UpdateTouchCollider(addtionalContainerSize);
        }
        /// <summary>
        /// Layoutを表示
        /// </summary>
        public void show()
        {
            if (layoutManager != null)
            {
                layoutManager.Show();
            }
        }
        /// <summary>
        /// OverLappingLayoutを表示
        /// </summary>
        public void showOverLappingLayout()
        {
            if (overLappingLayoutManager != null)
            {
                overLappingLayoutManager.Show();
            }
        }
        /// <summary>
        /// Layoutを非表示
        /// </summary>
        public void Hide()
        {
            if (layoutManager != null)
            {
                layoutManager.Hide(false);
            }
        }

        public void ToggleDrawCollider()
        {
            shouldDrawCollider = !shouldDrawCollider;
            // The local flag is the source of truth, and the drawer, when there is one, copies it.
            if (layoutManager.LayoutDrawer != null)
            {
                layoutManager.LayoutDrawer.ShouldDrawCollider = shouldDrawCollider;
            }
        }
        /// <summary>
        /// Toastを表示させます
        /// </summary>
        /// <param name="text">テキスト</param>
        public void ShowToast(string text)
        {
            if (layoutManager == null)
            {
                return;
            }
            // The toast text goes into SelectProp.MessageString. Show and then
            // InitializeLayoutState start the layout with it.
            layoutManager.SelectProp.MessageString = text;
            layoutManager.Show();
            layoutManager.InitializeLayoutState();
        }
        /// <summary>
        /// 選択肢を表示します
        /// </summary>
        /// <param name="text">選択肢の内容</param>
        /// <param name="row">選択肢の数</param>
        /// <param name="windowAlign">選択肢のウインドウの表示開始地点</param>
        public void ShowChoice(string text, int row, int windowAlign)
        {
            if (layoutManager == null)
            {
                return;
            }

            // A null text shows a single empty choice at windowAlign, ignores row, and sets
            // MessageString to null.
            if (text == null)
            {
                layoutManager.SelectProp.ChoicesStrings = new List<string>();
                layoutManager.SelectProp.ChoicesStrings.Add("");
                layoutManager.SelectProp.MessageString = text;
                layoutManager.SelectProp.WindowAlign = windowAlign;
                layoutManager.Show();
                layoutManager.InitializeLayoutState();
                return;
            }

            // The list is created once and reused, and it is cleared on each call.
            if (layoutManager.SelectProp.ChoicesStrings == null)
            {
                layoutManager.SelectProp.ChoicesStrings = new List<string>();
            }

            layoutManager.SelectProp.ChoicesStrings.Clear();
            // Each of the row entries is the same text. For example, text "Yes" with row 3 gives
            // three "Yes" choices, and a row of 0 or less leaves the list empty.
            for (int i = 0; i < row; i++)
            {
                layoutManager.SelectProp.ChoicesStrings.Add(text);
            }

            layoutManager.SelectProp.WindowAlign = windowAlign;
            // Marks the choice as in progress, then initializes state before Show, the reverse of
            // the order that ShowToast and the null path use.
            layoutManager.SelectProp.ChoicesResult = LayoutStateChoices.ChoicesSelecting;
            layoutManager.InitializeLayoutState();
            layoutManager.Show();
        }

        public void SetSelectingLayout(Guid guid)
        {
            layoutManager.LayoutDrawer?.SetSelectingLayout(guid);
        }

        /// <summary>
        /// Gridでスナップした座標を返します
        /// </summary>
        /// <param name="position">現在の座標</param>
        /// <returns>スナップ後の座標</returns>
        public Microsoft.Xna.Framework.Vector2 GetSnapPosition(Microsoft.Xna.Framework.Vector2 position)
        {
            // With no drawer there is no grid, so the position is returned as it is.
            return layoutManager.LayoutDrawer?.GetSnapPosition(position) ?? position;
        }

        /// <summary>
        /// Layout内に配置しているAbstractRenderObjectを取り出して返す
        /// </summary>
        /// <returns></returns>
        public List<AbstractRenderObject> getRenderObjects()
        {
            if (layoutManager.LayoutDrawer != null)
            {
                // The drawer's list is returned as it is; with no drawer the result is null.
                return layoutManager.LayoutDrawer.GetRenderObjects();
            }

            return null;
        }

        public MenuSettings.MenuItem getMenuItem(AbstractRenderObject obj)
        {
            if (layoutManager.LayoutDrawer != null)
            {
                // Null when there is no drawer or the drawer finds no item.
                return layoutManager.LayoutDrawer.GetMenuItem(obj);
            }
            
            return null;
        }

        public AbstractRenderObject getRednerObject(MenuSettings.MenuItem mitem)
        {
            if (layoutManager.LayoutDrawer != null)
            {
                // Null when there is no drawer or the drawer finds no object.
                return layoutManager.LayoutDrawer.GetRednerObject(mitem);
            }

            return null;
        }

        /// <summary>
        /// Previewの Grid の情報を更新します
        /// </summary>
        /// <param name="drawGrid">Gridを描画するかどうか</param>
        /// <param name="previewScreenWidth">Previewの画面の幅</param>
        /// <param name="previewScreenHeight">Previewの画面の高さ</param>
        public void SetGridProperty(bool drawGrid, int previewScreenWidth, int previewScreenHeight)
        {
            // Does nothing when there is no drawer.
            layoutManager.LayoutDrawer?.SetGridProperty(drawGrid, previewScreenWidth, 
                previewScreenHeight);
        }

        public void ChangeAnimationState(SpriteRenderObject.AnimationState animationState)
        {
            // Forwarded only when a drawer exists.
            layoutManager.LayoutDrawer?.ChangeAnimationState(animationState);
        }
    }
}

/*
 * Runs an exit-confirmation layout taken from the catalog. The constructor finds the layout and
 * records whether it renders anything. Show exits the game directly when it does not; otherwise it
 * shows the layout, unless the main menu or title chain already ends in an exit state. Update then
 * drives one frame of timing, input and layout at speed 1, and freezes the game again afterwards.
 */
using System;
using Mellero.Common;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.LayoutProperties;

namespace Mellero.Engine
{
	public class AskExitView
	{
		private GameMain owner			= null;
		public bool Visible
		{
			get { return layoutManager.LayoutDrawer.rootVisibility; }
		}

		private LayoutManager layoutManager = null;
		private long recentTick			= 0;
		private bool hasContent			= false;

		public AskExitView(GameMain owner)
		{
			this.owner = owner;
			hasContent = false;

			var layoutNode = owner.catalog.getLayoutProperties().GetLayoutWithUsage(LayoutNode.UsageInGame.ExitConfirmation);

			if (layoutNode != null)
			{
				layoutManager = new LayoutManager(owner, owner.catalog, layoutNode, false, false);
				if (layoutManager?.LayoutDrawer?.ContainsRenderContent() == true)
				{
					hasContent = true;
				}
			}
		}

		public void finalize()
		{
			layoutManager?.Release();
		}

		public void Update()
		{
			// Ticks are 100 ns units, so a gap of 5,000,000 ticks gives a delta of 0.5 seconds.
			var delta = (DateTime.Now.Ticks - recentTick) / (1.0f * TimeSpan.TicksPerSecond);

			recentTick = DateTime.Now.Ticks;

			GameMain.setGameSpeed(1.0f);
			GameMain.setElapsedTime(delta, true);

			Input.Update();
			Touch.GetInstance().Update();

			layoutManager.Update();
			layoutManager.Draw();

			GameMain.setElapsedTime(0.0f, true);
			GameMain.setGameSpeed(0.0f);

			// レイアウト制御を非表示にしたら、
			// もとに戻す
			if (!Visible)
				GameMain.setGameSpeed(-1);
		}

		internal void Show()
		{
			if (IsAskExitVisible(owner.mapScene?.GetMenuController()?.mainMenu))
				return;

			if (IsAskExitVisible(owner.mapScene?.GetMenuController()?.title))
				return;

			if (!hasContent)
			{
				owner.Exit();
				return;
			}

			layoutManager.Show();
		}

		/// <summary>
		/// Follows NextlayoutManager to the last layout in the chain, so only the layout currently
		/// on top counts.
		/// </summary>
		private bool IsAskExitVisible(LayoutManager lyt)
		{
			if (lyt == null)
				return false;

			// 最上位のレイアウト管理者を取得する
			while (lyt.NextlayoutManager != null)
				lyt = lyt.NextlayoutManager;

			// 終了表示中の場合はtrueを返す
			if (lyt.LayoutState is LayoutStateExitApplication)
				return true;

			return false;
		}
	}
}

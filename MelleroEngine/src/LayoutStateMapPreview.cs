/*
 * A map-preview layout state that refreshes its content and then configures content properties
 * when initialized. Select and Decide only pass on the base result, while Cancel also returns to
 * the previous state and plays the cancel sound.
 */
namespace Mellero.Engine
{
    internal class LayoutStateMapPreview : AbstractLayoutState
    {
		internal LayoutStateMapPreview(LayoutManager layoutManager) : base(layoutManager)
		{
			this.layoutManager = layoutManager;
		}

		protected override void InitializeCallback()
		{
			UpdateGameContent();
			ConfigureContentProperty();
		}

		public override bool Select()
		{
			// The result always matches base.Select, because false returns early and everything
			// else returns true.
			if (!base.Select()) return false;
			return true;
		}

		public override bool Decide()
		{
			if (!base.Decide()) return false;
			return true;
		}

		/// <summary>
		/// Cancel goes back only if the base accepts the cancel.
		/// </summary>
		public override bool Cancel()
		{
			// 親クラス処理
			if (!base.Cancel()) return false;

			// 一つ前の状態へ
			BackToPrevious();

			// 戻る音を再生
			Audio.PlaySound(GameMain.se.cancel, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);

			return true;
		}

		protected override void UpdateGameContentCallBack()
		{
		}

		protected override void ConfigureContentPropertyCallBack()
		{
		}
    }
}

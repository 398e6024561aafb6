namespace Mellero.Engine
{
    /// <summary>
    /// The title screen: the title layout of its own menu controller. A new game or a load starts
    /// once the title layout has closed (FADEOUT_FOR_NEWGAME, FADEOUT_FOR_LOAD).
    /// </summary>
    public class TitleScene : SceneBase
    {
        public enum State
        {
            TITLE,
            FADEOUT_FOR_NEWGAME,
            FADEOUT_FOR_LOAD,
        }

        LayoutMenuController menu;
        State state;
        int loadIndex = -1;

        public override void initialize()
        {
            state = State.TITLE;
            loadIndex = -1;
            menu = new LayoutMenuController(owner) { Parent = this };
            menu.Initialize();
            menu.ShowTitleScreen();
        }

        public override void finalize()
        {
            menu.finalize();
        }

        public void SetState(State state)
        {
            this.state = state;
            if (state == State.TITLE)
                menu.ShowTitleScreen();
            else
                menu.HideTitleScreen();
        }

        /// <summary>
        /// The save slot chosen to load; on the title it also starts the load.
        /// </summary>
        public void SetLoadIndex(int index)
        {
            loadIndex = index;
            if (owner.nowScene == GameMain.Scenes.TITLE)
                SetState(State.FADEOUT_FOR_LOAD);
        }

        public int GetLoadIndex()
        {
            return loadIndex;
        }

        public override void Update()
        {
            menu.Update();
            if (state == State.TITLE || menu.isVisibleTitle())
                return;

            if (state == State.FADEOUT_FOR_NEWGAME)
                owner.StartNewGame();
            else if (!owner.LoadGame(loadIndex))
                SetState(State.TITLE);
        }

        public override void Draw()
        {
            menu.Draw();
        }
    }
}

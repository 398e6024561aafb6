using ObvoNix;

namespace Mellero.Engine
{
    /// <summary>
    /// The base of the test play's debug windows: an editor form that knows the running map scene.
    /// </summary>
    public class DebugBaseDialog : SBEditorForm
    {
        protected MapScene GameMapScene;

        protected void SetInstance()
        {
            GameMapScene = GameMain.instance?.mapScene;
        }
    }
}

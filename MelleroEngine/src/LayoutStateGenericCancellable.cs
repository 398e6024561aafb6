/*
 * A minimal layout state whose only real behavior is leaving. Initialization runs the content
 * update and the drawer configuration, but both callbacks here are empty. Select and Decide only
 * pass on the base result, and Cancel returns to the previous layout with the cancel sound.
 */
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Engine;

namespace Mellero.Engine
{
internal class LayoutStateGenericCancellable : AbstractLayoutState
{
    internal LayoutStateGenericCancellable(LayoutManager layoutManager)
        : base(layoutManager)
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
        if (!base.Select())
        {
            return false;
        }

        return true;
    }

    public override bool Decide()
    {
        if (!base.Decide())
        {
            return false;
        }

        return true;
    }

    public override bool Cancel()
    {
        if (!base.Cancel())
        {
            return false;
        }

        // Runs only when the base Cancel accepts, and the previous layout is restored before the
        // sound plays.
        BackToPrevious();
        Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);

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

/*
 * Runs the exit-to-desktop confirmation. Decide first checks the selected entry's action type,
 * EXIT_TO_DESKTOP or Cancel, and otherwise falls back to the row index, where 0 confirms and 1
 * declines. Confirming plays the decide sound and only sets shouldExitApplication. GameMain.Exit
 * is called on a later Select that the base accepts.
 */
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Engine;

namespace Mellero.Engine
{

internal class LayoutStateExitApplication : AbstractLayoutState
{
    /// <summary>
    /// Reset on each initialization, set by a confirming Decide, and read by Select.
    /// </summary>
    bool shouldExitApplication;

    internal LayoutStateExitApplication(LayoutManager layoutManager)
        : base(layoutManager)
    {
        this.layoutManager = layoutManager;
    }

    protected override void InitializeCallback()
    {
        shouldExitApplication = false;
        UpdateGameContent();
        ConfigureContentProperty();
    }

    public override bool Select()
    {
        if (!base.Select())
        {
            return false;
        }

        if (shouldExitApplication)
        {
            // Exit happens here rather than in Decide, so a confirmation takes effect on the next
            // accepted Select.
            GameMain.Exit();
        }

        return true;
    }

    public override bool Decide()
    {
        if (!base.Decide())
        {
            return false;
        }

        // Action-typed entries take priority over the row index check below.
        MenuItem.ActionType type = LayoutDrawer.GetSelectAction();
        if (type == MenuItem.ActionType.EXIT_TO_DESKTOP)
        {
            Audio.PlaySound(GameMain.se.decide, 0, 1, 1, Audio.SoundType.Normal);
            shouldExitApplication = true;
            return true;
        }
        else if (type == MenuItem.ActionType.Cancel)
        {
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
            BackToPrevious();
            return true;
        }

        // Reached only when the entry carries neither action; index 0 confirms and returns without
        // leaving.
        int selectIndex = LayoutDrawer.GetSelectIndex();
        if (selectIndex == 0)
        {
            Audio.PlaySound(GameMain.se.decide, 0, 1, 1, Audio.SoundType.Normal);
            shouldExitApplication = true;
            return true;
        }
        else if (selectIndex == 1)
        {
            Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
        }
        // Index 1 leaves with the cancel sound, and any other index leaves silently.
        BackToPrevious();

        return true;
    }

    public override bool Cancel()
    {
        if (!base.Cancel())
        {
            return false;
        }

        BackToPrevious();
        Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);

        return true;
    }

    protected override void UpdateGameContentCallBack()
    {

    }

    protected override void ConfigureContentPropertyCallBack()
    {
        LayoutDrawer.ConfigureContentProperty(-1);
    }

    public override IEnumerable<MenuItem.ActionType> GetAvailableLayoutActions()
    {
        return GetAvailableLayoutActions(false, true).Concat(
            new List<MenuItem.ActionType>
            {
                MenuItem.ActionType.EXIT_TO_DESKTOP, MenuItem.ActionType.Cancel
            }
        );
    }
}

}

/*
 * Runs the configuration menu, which has no content list: the drawer is configured with -1 instead
 * of an item count, and the content update hook is empty. Decide opens the layout chosen by the
 * player. Cancel returns to the previous layout with the cancel sound. The available actions are
 * the base set followed by the key, message, sound, quality-of-life, save, load, notice and
 * title-exit entries.
 */
using System.Collections.Generic;
using System.Linq;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Engine;

namespace Mellero.Engine
{
internal class LayoutStateConfig : AbstractLayoutState
{
    internal LayoutStateConfig(LayoutManager layoutManager)
        : base(layoutManager)
    {
        this.layoutManager = layoutManager;
    }

    protected override void InitializeCallback()
    {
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

        // Reached only after the base Decide accepted the input.
        OpenSelectLayout();

        return true;
    }

    public override bool Cancel()
    {
        if (!base.Cancel())
        {
            return false;
        }

        // The layout is left before the cancel sound plays.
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
        // Both flags passed to the base overload are true, and the config-specific actions are
        // appended after its result, so they follow the base actions in the returned sequence.
        return GetAvailableLayoutActions(true, true).Concat(
            new List<MenuItem.ActionType>
            {
                MenuItem.ActionType.KEY_CONFIG,
                MenuItem.ActionType.MESSAGE_SPEED,
                MenuItem.ActionType.MESSAGE_AUTO_FORWARDING,
                MenuItem.ActionType.SOUND_CONFIG,
                MenuItem.ActionType.QUALITY_OF_LIFE,
                MenuItem.ActionType.Save,
                MenuItem.ActionType.Load,
                MenuItem.ActionType.OPEN_TOAST_NOTICE_TYPE,
                MenuItem.ActionType.EXIT_TO_TITLE,
            }
        );
    }
}

}

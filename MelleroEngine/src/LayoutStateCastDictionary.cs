/*
 * Drives the cast dictionary screen. On initialization it parses the layout node's cast filtering
 * tag into the shared items helper, rebuilds the cast list through the content update, then sizes
 * the drawer to the filtered cast count. The filter tags sit in GameContent between the update
 * callback and the end callback. Cancel returns to the previous layout and drops the chosen cast.
 */
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Engine;

namespace Mellero.Engine
{
internal class LayoutStateCastDictionary : AbstractLayoutState
{
    internal LayoutStateCastDictionary(LayoutManager layoutManager)
        : base(layoutManager)
    {
        this.layoutManager = layoutManager;
    }

    protected override void InitializeCallback()
    {
        items.CastFilterTagProperties = ItemFilter.CreateFilteringTagFromText(layoutManager.LayoutNode.CastFilteringTag);
        // The filter tags must be set before this call, because the update callback rebuilds the
        // list and copies these tags into GameContent.
        UpdateGameContent();
        // Runs after the rebuild so the drawer is sized from the freshly filtered FilteredCasts
        // count.
        ConfigureContentProperty();
    }

    public override bool Select()
    {
        if (!base.Select())
        {
            return false;
        }

        SetSelectPropertyForCastDictionary();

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

        BackToPrevious();
        // Clears the cast from both the selection and the displayed content, so neither keeps it
        // after leaving.
        SelectProperty.SelectCast = null;
        GameContent.Cast = null;
        Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);

        return true;
    }

    protected override void UpdateGameContentCallBack()
    {
        CreateItems();
        GameContent.FilterTagProperties = items.CastFilterTagProperties;
    }

    protected override void ConfigureContentPropertyCallBack()
    {
        LayoutDrawer.ConfigureContentProperty(items.FilteredCasts.Count);
    }

    protected override void UpdateGameContentEndCallBack()
    {
        // Undoes the tag assignment made in UpdateGameContentCallBack.
        GameContent.FilterTagProperties = null;
    }

    protected override void CreateItems()
    {
        items.CreateCastDictionaryListImpl();
    }
}

}

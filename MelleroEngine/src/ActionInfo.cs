using static Mellero.Common.Rom.MenuSettings.MenuItem;

namespace Mellero.Engine
{
    // An action a menu item runs, with the tags it is filtered by.
    public class ActionInfo
    {
        public string tags = "";
        public ActionType type;
    }
}

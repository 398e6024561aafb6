/*
 * Bundles input settings, a list of BindProperty entries plus dead-zone values for thumbsticks,
 * triggers, mouse and mouse wheel, all set once by the constructor.
 */
using System.Collections.Generic;

namespace Mellero.Engine
{
    public struct InputProperty
    {
        /// <summary>
        /// This is null in a default struct, because only the full constructor creates the list.
        /// </summary>
        public List<BindProperty> BindProperties { get; private set; }
        public float DeadZoneLeftThumb { get; private set; }
        public float DeadZoneRightThumb { get; private set; }
        public float DeadZoneLeftTrigger { get; private set; }
        public float DeadZoneRightTrigger { get; private set; }
        public float DeadZoneMouse { get; private set; }
        public float DeadZoneMouseWheel { get; private set; }

        public InputProperty(List<BindProperty> bindProperties, float deadZoneLeftThumb, float deadZoneRightThumb,
            float deadZoneLeftTrigger, float deadZoneRightTrigger, float deadZoneMouse, float deadZoneMouseWheel)
        {
            // Copies the caller's list so later edits to it leave these settings unchanged, and a
            // null argument throws.
            BindProperties = new List<BindProperty>(bindProperties);
            DeadZoneLeftThumb = deadZoneLeftThumb;
            DeadZoneRightThumb = deadZoneRightThumb;
            DeadZoneLeftTrigger = deadZoneLeftTrigger;
            DeadZoneRightTrigger = deadZoneRightTrigger;
            DeadZoneMouse = deadZoneMouse;
            DeadZoneMouseWheel = deadZoneMouseWheel;
        }

    }
}

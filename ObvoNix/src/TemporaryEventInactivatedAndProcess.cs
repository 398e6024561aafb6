using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace ObvoNix
{
    public static class TemporaryEventInactivatedAndProcess
    {
        static readonly FieldInfo eventsField = typeof(Component).GetField("events", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Runs the action with the control's event handlers detached, so it raises no events.
        /// </summary>
        public static void ActionWithoutEvents(Action inAction, Control inControl)
        {
            var events = eventsField.GetValue(inControl);
            eventsField.SetValue(inControl, null);
            try
            {
                inAction();
            }
            finally
            {
                eventsField.SetValue(inControl, events);
            }
        }
    }
}

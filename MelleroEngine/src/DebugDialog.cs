using System;
using System.Drawing;
using System.Windows.Forms;
using Mellero.Engine.Popup;
using ObvoNix;

namespace Mellero.Engine
{
    /// <summary>
    /// The test play's debug window: the log that GameMain.PushLog writes, the events that their
    /// start conditions stopped, the switches for message skip and the debug settings, and the
    /// party's skill editor. It lives on the game's thread, which pumps its messages each frame.
    /// </summary>
    public class DebugDialog : DebugBaseDialog
    {
        public class LogEntry
        {
            public enum LogType
            {
                INFO,
                EVENT,
                SHEET,
            }

            public LogType type;
            public string sender;
            public string message;
        }

        // The player's messages for a stopped event: {0} is the switch of its start conditions.
        readonly string eventSwitchOffMessage, eventSwitchOnMessage;
        readonly ListView listView_log = new ListView { Name = "listView_log", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        readonly ListBox listBox_stop = new ListBox { Name = "listBox_stop", Dock = DockStyle.Bottom, Height = 120 };
        readonly FlowLayoutPanel panel_switches = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        DebugPartySkillEdit skillEdit;

        public DebugDialog(string eventSwitchOffMessage, string eventSwitchOnMessage)
        {
            this.eventSwitchOffMessage = eventSwitchOffMessage;
            this.eventSwitchOnMessage = eventSwitchOnMessage;
            Text = "Debug";
            ClientSize = new Size(720, 520);
            listView_log.Columns.Add("Type", 70);
            listView_log.Columns.Add("Sender", 140);
            listView_log.Columns.Add("Message", 480);

            var settings = GameMain.instance.debugSettings;
            AddSwitch("Message skip", v => GameMain.instance.MessageSkip = v);
            AddSwitch("Performance", v => settings.drawPerformance = v);
            AddSwitch("Ignore terrain height", v => settings.ignoreTerrainHeight = v);
            AddSwitch("Ignore events", v => settings.ignoreEvent = v);
            AddSwitch("No encounters", v => settings.ignoreBattleEncount = v);
            var button = new SBButton { Name = "sbButton_skills", Text = "Party skills", AutoSize = true };
            button.Click += (s, e) => OpenSkillEdit();
            panel_switches.Controls.Add(button);

            // The skill editor follows the party while it is open.
            var timer = new Timer { Interval = 500, Enabled = true };
            timer.Tick += (s, e) => { if (skillEdit?.Visible == true) skillEdit.UpdateParams(); };
            // Mono's Form.Dispose only lets go of the forms it owns, so the skill editor goes with it here.
            Disposed += (s, e) => { timer.Dispose(); skillEdit?.Dispose(); };

            Controls.Add(listView_log);
            Controls.Add(listBox_stop);
            Controls.Add(panel_switches);
            listView_log.BringToFront();
        }

        void AddSwitch(string text, Action<bool> set)
        {
            var check = new SBCheckBox { Text = text, AutoSize = true };
            check.CheckedChanged += (s, e) => set(check.Checked);
            panel_switches.Controls.Add(check);
        }

        public DebugPartySkillEdit OpenSkillEdit()
        {
            if (skillEdit == null || skillEdit.IsDisposed)
                skillEdit = new DebugPartySkillEdit();
            skillEdit.Show(this);
            return skillEdit;
        }

        public void PushLog(LogEntry entry)
        {
            var item = listView_log.Items.Add(entry.type.ToString());
            item.SubItems.Add(entry.sender ?? "");
            item.SubItems.Add(entry.message ?? "");
            item.Tag = entry;
            item.EnsureVisible();
        }

        /// <summary>
        /// Lists an event that its start conditions stopped, by the switch that stopped it and
        /// whether that switch is now on.
        /// </summary>
        public void PushEventStop(string eventName, string switchName, bool switchOn)
        {
            listBox_stop.Items.Add(eventName + ": " + string.Format(switchOn ? eventSwitchOnMessage : eventSwitchOffMessage, switchName));
            listBox_stop.TopIndex = listBox_stop.Items.Count - 1;
        }
    }
}

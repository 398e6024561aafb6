using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Mellero.Common.Rom;

namespace Mellero.Common.GameData
{
    public class BackLog
    {
        public string text = "";
    }

    // A variable holds a number or a text.
    public class Variable
    {
        public double number;
        public string text;

        public string getString()
        {
            return text ?? number.ToString(CultureInfo.InvariantCulture);
        }

        public bool tryParseDouble(out double value)
        {
            if (text == null)
            {
                value = number;
                return true;
            }
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }

    // Where an event that keeps its position was left; rotate is null until it is known.
    public class EventState
    {
        public Microsoft.Xna.Framework.Vector3 pos;
        public Microsoft.Xna.Framework.Vector3? rotate;

        public EventState(Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.Vector3? rotate)
        {
            this.pos = pos;
            this.rotate = rotate;
        }
    }

    /// <summary>
    /// The game-wide state of a play: switches, variables and arrays (global, or local to an
    /// event), the player's options, what the player may do, and the play time.
    /// </summary>
    public class SystemData
    {
        // The menus' spin index: message speed 0 to 3; cursor position 0 starts at the top, Cancel
        // goes back to the last choice.
        public enum MessageSpeed { }
        public enum CursorPosition { Cancel = 1 }

        // Keys are "name" for globals and "name@eventGuid" for locals.
        public Dictionary<string, bool> switches = new Dictionary<string, bool>();
        public Dictionary<string, Variable> variables = new Dictionary<string, Variable>();
        public Dictionary<string, List<Variable>> arrays = new Dictionary<string, List<Variable>>();
        // Locals of characters made while playing are not kept in a save.
        [JsonIgnore]
        public Dictionary<string, bool> dynamicSwitches = new Dictionary<string, bool>();
        [JsonIgnore]
        public Dictionary<string, Variable> dynamicVariables = new Dictionary<string, Variable>();

        // The layout an event has put in place of the one the game uses for a screen.
        public Dictionary<LayoutProperties.LayoutNode.UsageInGame, Guid> changedLayouts = new Dictionary<LayoutProperties.LayoutNode.UsageInGame, Guid>();
        public Dictionary<Guid, EventState> eventStatus = new Dictionary<Guid, EventState>();
        public List<BackLog> backLogs = new List<BackLog>();

        public int bgmVolume = 100;
        public int seVolume = 100;
        public MessageSpeed messageSpeed;
        public CursorPosition cursorPosition;
        public bool autoDash;
        public bool reverseCameraHorizontal;
        public bool reverseCameraVertical;
        public bool useVibration = true;
        public Mellero.Engine.InputBindings inputBindings = new Mellero.Engine.InputBindings();

        public bool walkAvailable = true;
        public bool dashAvailable = true;
        public bool jumpAvailable = true;
        public bool saveAvailable = true;
        public bool encountAvailable = true;
        public float moveSpeed = 5000;
        public int moveSpeedPercent = 100;
        public bool useCustomJumpPower;
        public float customJumpPower;
        public Guid walkMotion;
        public Guid? transitionDialogueAnimation;

        public double playTime;
        // Counts the changes to switches, variables and casts since the last look.
        public int isDirty;
        public bool crossSaveIsDirty;

        static string key(string name, Guid evGuid)
        {
            return evGuid == Guid.Empty ? name : name + "@" + evGuid;
        }

        public bool GetSwitch(string name, Guid evGuid = default(Guid), bool isDynamic = false)
        {
            var dic = isDynamic ? dynamicSwitches : switches;
            return dic.TryGetValue(key(name, evGuid), out var value) && value;
        }

        public void SetSwitch(string name, bool value, Guid evGuid = default(Guid), bool isDynamic = false)
        {
            (isDynamic ? dynamicSwitches : switches)[key(name, evGuid)] = value;
            isDirty++;
        }

        public Variable GetVariableReference(string name, Guid evGuid = default(Guid), bool isDynamic = false)
        {
            var dic = isDynamic ? dynamicVariables : variables;
            return dic.TryGetValue(key(name, evGuid), out var variable) ? variable : null;
        }

        public double GetVariable(string name, Guid evGuid = default(Guid), bool isDynamic = false)
        {
            var variable = GetVariableReference(name, evGuid, isDynamic);
            return variable != null && variable.tryParseDouble(out var value) ? value : 0;
        }

        public string GetStrVariable(string name, Guid evGuid = default(Guid), bool isDynamic = false)
        {
            return GetVariableReference(name, evGuid, isDynamic)?.getString() ?? "";
        }

        public void SetVariable(string name, double value, Guid evGuid = default(Guid), bool isDynamic = false)
        {
            (isDynamic ? dynamicVariables : variables)[key(name, evGuid)] = new Variable { number = value };
            isDirty++;
        }

        public Variable GetVariableReferenceFromArray(string name, int index)
        {
            return arrays.TryGetValue(name, out var array) && index >= 0 && index < array.Count ? array[index] : null;
        }

        public double GetFromArray(string name, int index)
        {
            var variable = GetVariableReferenceFromArray(name, index);
            return variable != null && variable.tryParseDouble(out var value) ? value : 0;
        }

        public string GetStrFromArray(string name, int index)
        {
            return GetVariableReferenceFromArray(name, index)?.getString() ?? "";
        }

        // Writing past the end makes the array long enough.
        public void SetToArray(string name, int index, double value)
        {
            if (!arrays.TryGetValue(name, out var array))
                arrays[name] = array = new List<Variable>();
            while (array.Count <= index)
                array.Add(new Variable());
            array[index] = new Variable { number = value };
            isDirty++;
        }

        // The layout a screen shows: the one an event changed it to, else the game's own for that use.
        public LayoutProperties.LayoutNode GetChangedLayout(LayoutProperties layoutProperties, LayoutProperties.LayoutNode.UsageInGame usage)
        {
            if (changedLayouts.TryGetValue(usage, out var guid) && layoutProperties.AllLayoutNodes.FirstOrDefault(x => x.Guid == guid) is LayoutProperties.LayoutNode changed)
                return changed;
            var nodes = layoutProperties.FindAllLayoutsWithUsage(usage);
            return nodes.FirstOrDefault(x => x.UseInGame) ?? nodes.FirstOrDefault();
        }

        public void SetCastDirty()
        {
            isDirty++;
        }

        // Dash is on while the dash key is held, or while it is not when auto dash is set.
        public bool IsInDash(bool dashKeyDown)
        {
            return dashKeyDown != autoDash;
        }

        // Play time as h:mm:ss.
        public string GetPlayTime()
        {
            var time = TimeSpan.FromSeconds(playTime);
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        // Puts the player's options back to their defaults.
        public void restoreDefaults()
        {
            var defaults = new SystemData();
            bgmVolume = defaults.bgmVolume;
            seVolume = defaults.seVolume;
            messageSpeed = defaults.messageSpeed;
            cursorPosition = defaults.cursorPosition;
            autoDash = defaults.autoDash;
            reverseCameraHorizontal = defaults.reverseCameraHorizontal;
            reverseCameraVertical = defaults.reverseCameraVertical;
            useVibration = defaults.useVibration;
        }
    }
}

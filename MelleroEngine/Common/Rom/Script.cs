/*
 * Defines an event sheet as a catalog item: a trigger value, two flags and an ordered list of
 * commands. Each command is a FuncType, an indent and a list of typed arguments. Arguments are
 * built with the pushAttr overloads, each of which appends, so an argument's index in attrList is
 * the order in which it was pushed. The Attr kinds answer the getters that fit them and otherwise
 * fall back to 0, an empty string or Guid.Empty. Because attrList is declared as the abstract
 * Attr, RomItem's JSON settings write a type name for each entry, which is how the argument kinds
 * survive a save and a clone.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// The commands of one event sheet, run from top to bottom when the trigger fires.
    /// </summary>
    public class Script : RomItem
    {
        public enum Trigger
        {
            NOTHING,
            TALK,
            HIT,
            TRAP,
            COMMON,
            COMMON_AUTO,
            ONCE,
            ONCE_PARALLEL,
            EVERY,
            ENEMY_DEAD,
            BY_SCRIPT,
            ENTER_AREA,
            FIELD_OUT,
            INITIALIZE,
        }

        public Trigger trigger;
        public bool ignoreHeight;
        public bool expandArea;
        public List<Command> commands = new List<Command>();

        public class Order
        {
        }

        public class Command
        {
            /// <summary>
            /// Commands are saved with this enum's number, since RomItem's JSON settings add no
            /// enum converter, so inserting a member would shift the meaning of every later saved
            /// command.
            /// </summary>
            public enum FuncType
            {
                DUMMY,
                CMD_END,
                SWITCH,
                WAIT,
                DIALOGUE,
                MLOAD,
                EF_FADE,
                FADE_BGM,
                LOAD_CHARACTER,
                ADD_EVENT,
                CMD_VARIABLE_ASSIGN,
                CMD_IF_VARIABLE,
                CMD_SET_PLAYERMODE,
                CMD_SET_CHARACTER_MODE,
                CMD_CHARACTER_TURN,
                CMD_BGM_PLAY_SWITCH,
                CMD_SETTING_FONT_SCALE,
                PLAY_MOTION,
                PLAY_MOTION_OLD,
                START_SPRITE_ANIMATION,
                SET_SCAN_RANGE,
                SET_HEARING_RANGE,
                PARTY_LOSS,
                PLAYER_STATUS,
                PLAYER_EQUIP,
                PLAYER_SKILL,
                PLAYER_NAME,
                PLAYER_EXP,
                ADD_FULL_RECOVERY,
                ADD_CONDITION_BY_INDEX,
                CHECK_ALL_PARTY_CONDITION,
                CHECK_ANY_PARTY_CONDITION,
                CAMERA,
                CAMERA_SETCONFIG,
                CAMERA_LOAD,
                CAMERA_CHANGE,
                CAMERA_SCIENE_CHANGE,
                MAP_CAMERA_CHANGE,
                MAP_CAMERA_RESTORE,
                SLPT,
                // Run by ScriptRunner: the screens a sheet opens, party changes and flow.
                BRANCH,
                MESSAGE,
                CHOICES,
                TELOP,
                TOAST,
                SHOP,
                INN,
                BATTLE,
                ITEM,
                MONEY,
                EXEC,
                PLUGIN,
                SAVE,
                ITEM_MENU,
                LAYOUT,
                CHANGE_LAYOUT,
                // The event's character walks a step, jumps or changes its size.
                WALK,
                JUMP,
                SCALE,
            }

            // 0 to 3 are the four walking directions.
            public enum MoveType
            {
                /// <summary>
                /// The later members follow on: Approach 5, Escape 6, Forward 7, Rad 8, ONCE 9,
                /// STOP 10.
                /// </summary>
                Random = 4,
                Approach,
                Escape,
                Forward,
                Rad,
                ONCE,
                STOP,
            }

            // The operator of a comparison; 3 is "!=" in the variable commands.
            public enum ConditionType
            {
                EQUAL,
                EQUAL_OR_MORE,
                EQUAL_OR_LESS,
                NOT_EQUAL,
                MORE,
                LESS,
            }

            // Where CMD_VARIABLE_ASSIGN takes its value from; unnamed 0 is a constant.
            public enum VarSourceType
            {
                VARIABLE = 2,
                /// <summary>
                /// MAPID_SELF is 3; value 1 has no name here.
                /// </summary>
                MAPID_SELF,
            }

            public enum CollisionTargetType
            {
                HERO,
                PLAYER,
                NPC,
                ENEMY,
            }

            // LEFT also counts characters that overlap, not only those that touch.
            [Flags]
            public enum CollisionVec
            {
                /// <summary>
                /// Values combine bitwise: TOP and FRONT together are 5, and all four are 15.
                /// </summary>
                TOP = 1,
                BOTTOM = 2,
                FRONT = 4,
                LEFT = 8,
            }

            public FuncType type;
            public int indent;
            public List<Attr> attrList = new List<Attr>();

            public void pushAttr(int value, bool asFloat = false)
            {
                // With asFloat an int is stored as a FloatAttr: pushAttr(3, true) gives 3.0, whose
                // GetInt still returns 3.
                attrList.Add(asFloat ? new FloatAttr(value) : (Attr)new IntAttr(value));
            }

            public void pushAttr(float value)
            {
                attrList.Add(new FloatAttr(value));
            }

            public void pushAttr(bool value)
            {
                // A bool becomes IntAttr 1 or 0, so it reads back as 1 or 0 through GetInt and as
                // "1" or "0" through GetString.
                attrList.Add(new IntAttr(value ? 1 : 0));
            }

            public void pushAttr(string value)
            {
                attrList.Add(new StringAttr(value));
            }

            public void pushAttr(Guid value)
            {
                attrList.Add(new GuidAttr(value));
            }

            public void pushFloatAttr(float value)
            {
                // Same as pushAttr(float). Called with an int such as pushFloatAttr(3), it still
                // stores a FloatAttr, where pushAttr(3) would pick the int overload and store an
                // IntAttr.
                pushAttr(value);
            }
        }

        /// <summary>
        /// One argument of a command; each kind answers the getters that fit its value.
        /// </summary>
        public abstract class Attr
        {
            public virtual int GetInt() { return 0; }
            /// <summary>
            /// By default a float reads through GetInt, so an IntAttr of 7 reads as 7.0. A getter
            /// that fits no kind yields 0, an empty string or Guid.Empty; for example, GetInt on a
            /// StringAttr of "5" is 0.
            /// </summary>
            public virtual float GetFloat() { return GetInt(); }
            public virtual string GetString() { return ""; }
            public virtual Guid GetGuid() { return Guid.Empty; }
        }

        public class IntAttr : Attr
        {
            public int value;

            public IntAttr(int value)
            {
                this.value = value;
            }

            public override int GetInt() { return value; }
            public override string GetString() { return value.ToString(); }
        }

        public class FloatAttr : Attr
        {
            public float value;

            public FloatAttr(float value)
            {
                this.value = value;
            }

            /// <summary>
            /// The cast truncates toward zero: 2.7 gives 2 and -2.7 gives -2. GetString is not
            /// overridden, so a FloatAttr reads as an empty string.
            /// </summary>
            public override int GetInt() { return (int)value; }
            public override float GetFloat() { return value; }
        }

        // guid identifies the text for translation; it is null for texts made at run time.
        public class StringAttr : Attr
        {
            public string value;
            public Guid? guid;

            public StringAttr(string value)
            {
                this.value = value;
            }

            public override string GetString() { return value; }
        }

        public class GuidAttr : Attr
        {
            public Guid value;

            public GuidAttr(Guid value)
            {
                this.value = value;
            }

            public override Guid GetGuid() { return value; }
        }

        // Names a variable; the value is read when the command runs.
        public class VariableAttr : Attr
        {
            public string name;

            public VariableAttr(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Yields the variable's name, not its value; GetInt on this kind is 0.
            /// </summary>
            public override string GetString() { return name; }
        }

        // A place on a map: mapGuid Empty means the map the event is on; id is the place's id there.
        public class SpotAttr : Attr
        {
            public Guid mapGuid;
            /// <summary>
            /// Stays -1 when the spot is made from a bare position, with mapGuid left Empty as
            /// well.
            /// </summary>
            public int id = -1;
            public Vector3 pos;

            public SpotAttr()
            {
            }

            public SpotAttr(Vector3 pos)
            {
                this.pos = pos;
            }

            public SpotAttr(Guid mapGuid, Map.Place place)
            {
                // id and pos are copied from the place here, so a later change to the place is not
                // followed.
                this.mapGuid = mapGuid;
                id = place.id;
                pos = place.pos;
            }

            public override Guid GetGuid() { return mapGuid; }
        }

        public class ConditionAttr : Attr
        {
            /// <summary>
            /// Overrides no getter, so every getter gives its default; the conditions are reached
            /// only through condList.
            /// </summary>
            public List<Event.Condition> condList = new List<Event.Condition>();
        }
    }
}

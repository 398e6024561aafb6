using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A map event: its sheets are pages, the last one whose conditions hold is shown and run.
    /// </summary>
    public class Event : RomItem
    {
        public enum MoveType
        {
            NOT_MOVE,
            RANDOM,
        }

        public class Condition
        {
            // Values past COMPLETE_ATTR are the battle AI conditions, which hold anywhere else.
            public enum Type
            {
                SWITCH,
                VARIABLE,
                STRING_VARIABLE,
                ARRAY,
                ARRAY_VALUE,
                STRING_ARRAY_VALUE,
                MONEY,
                HAS_ITEM,
                EQUIPPED_ITEM,
                PARTY,
                ENEMY_HP,
                SCREEN_SCOPE,
                COLLISION,
                COMPLETE_ATTR,
            }

            public Type type;
            public string name;
            public int index;
            public bool local;
            public int option;
            public Script.Command.ConditionType cond;
            public int pointer = -1;
            public string pointerName;
            public Guid refGuid;
            public List<Script.Attr> attrList = new List<Script.Attr>();

            public Script.Attr GetAttr(int index)
            {
                return index < attrList.Count ? attrList[index] : null;
            }

            public bool IsBattleAiType()
            {
                return type > Type.COMPLETE_ATTR;
            }
        }

        public class Sheet
        {
            // A MAP_CHIP sheet is a page: the last one whose conditions hold shows the event and
            // runs its script by its trigger. A PROCEDURE sheet runs in parallel while its
            // conditions hold.
            public enum SheetType
            {
                PROCEDURE = 1,
                MAP_CHIP,
            }

            // How far the event may walk from where it is placed, in cells.
            public class MovingLimit
            {
                public bool useLimit;
                public int left;
                public int right;
                public int up;
                public int down;

                // {right, left, up, down}; without a limit every side is open.
                public int[] get()
                {
                    if (!useLimit)
                        return new[] { int.MaxValue / 2, int.MaxValue / 2, int.MaxValue / 2, int.MaxValue / 2 };
                    return new[] { right, left, up, down };
                }
            }

            // A box used for collision instead of the graphic's own shape when useCustom is set.
            public class CollisionArea
            {
                public bool useCustom;
                public float xWidth = 1;
                public float height = 1;
                public float zWidth = 1;

                public Vector3 Size => new Vector3(xWidth, height, zWidth);
            }

            public string name = "";
            public SheetType type = SheetType.MAP_CHIP;
            public Guid script;
            public List<Condition> condList = new List<Condition>();
            public Guid graphic;
            public string graphicMotion = "";
            public int direction = -1;
            public bool fixDirection;
            public bool collidable = true;
            public bool eventCollidable = true;
            public bool fixPos;
            public bool usePhysics;
            public bool SetAsLift;
            public float moveSpeed;
            public MoveType moveType;
            public int moveTiming;
            public MovingLimit movingLimit = new MovingLimit();
            public CollisionArea collisionArea = new CollisionArea();
            public int mapIconImageID = -1;

            public bool Collidable
            {
                get { return collidable; }
                set { collidable = value; }
            }
        }

        public List<Sheet> sheetList = new List<Sheet>();
        public Guid CastGuid;
        public Guid ParentGuid;
        public string templateInfo = "";
        // The full name of the plugin script class (a BakinObject) made for this event's
        // character; empty for none.
        public string pluginClass = "";

        public Guid BulletShotSE;
        public int BulletShotNum = 1;
        public float BulletShotInterval;
        public bool BulletRapidFire;
        public bool BulletAppearFloating;
        public bool BulletIgnoreCollision;
        public bool BulletIgnoreSameTypeCollision;
        public bool BulletNoDamage;
        public bool BulletDelCollisionNone;
        public bool BulletDelCollisionHero;
        public bool BulletDelCollisionMonster;
        public bool BulletDelCollisionMap;
        public float InvincibleTime = 0.5f;

        public Sheet FirstSheet => sheetList.FirstOrDefault();

        // The kind of the cast the event shows; an event with no cast is an object.
        public CastType CastType => Catalog.sInstance?.getItemFromGuid<Cast>(CastGuid)?.casttype ?? CastType.OBJECT;

        public bool IsValid()
        {
            return sheetList.Count > 0;
        }

        // Adds a sheet that runs a new, empty script with the given trigger.
        public Sheet addNewSheet(Catalog catalog, string name, Script.Trigger trigger)
        {
            var script = new Script { name = name, trigger = trigger };
            catalog.addItem(script);
            var sheet = new Sheet { name = name, script = script.guId };
            sheetList.Add(sheet);
            return sheet;
        }

        public override void ChangeId(Dictionary<Guid, RomItem> newIdDic)
        {
            base.ChangeId(newIdDic);
            foreach (var sheet in sheetList)
            {
                if (newIdDic.TryGetValue(sheet.script, out var script))
                    sheet.script = script.guId;
                if (newIdDic.TryGetValue(sheet.graphic, out var graphic))
                    sheet.graphic = graphic.guId;
            }
        }
    }
}

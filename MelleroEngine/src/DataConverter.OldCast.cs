using System;
using System.Collections.Generic;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public partial class DataConverter
    {
        // The items of old ROM versions that doConvert replaces by Cast, NItem, NSkill and NSprite
        // under the same Guid.

        public class OldCast : RomItem
        {
            public Guid graphic;
            public Guid eventRef;

            // The event that shows it on maps; made and added to the catalog the first time.
            public Event getSourceEvent(Catalog catalog)
            {
                return Cast.getSourceEvent(catalog, this, graphic, ref eventRef);
            }
        }

        public class Hero : OldCast
        {
            public Guid face;
        }

        public class Monster : OldCast
        {
            public int exp;
            public int money;
            // Defense against the six predefined attributes, in their order.
            public int attrADefense, attrBDefense, attrCDefense, attrDDefense, attrEDefense, attrFDefense;
        }

        public class Item : RomItem
        {
            public string description = "";
            public Icon.Ref icon = new Icon.Ref();
            public int price;
        }

        public class Skill : RomItem
        {
            public string description = "";
            public Icon.Ref icon = new Icon.Ref();
        }

        public class Effect : RomItem
        {
            public List<NSprite.KeyFrame> timeline = new List<NSprite.KeyFrame>();
        }
    }
}

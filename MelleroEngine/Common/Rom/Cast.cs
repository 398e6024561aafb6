using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A character of the game: hero, enemy or any other cast. Its statuses at a level come from
    /// StatusParam, keyed by the game's status list.
    /// </summary>
    public class Cast : RomItem
    {
        // Named extra values a game attaches to a cast.
        public class ExtraParams
        {
            public class Entry
            {
                public string name = "";
                public string data = "";
            }

            public List<Entry> entries = new List<Entry>();

            public Entry get(string name)
            {
                return entries.FirstOrDefault(x => x.name == name);
            }
        }

        // The item the cast starts with in each equipment slot of the game.
        public class EquipSetting
        {
            public class Entry
            {
                public Guid EquipParamId;
                public Guid ItemId;
                // fix: the slot's equipment cannot be changed; cannotRemove: the slot cannot be emptied.
                public bool fix, cannotRemove;
            }

            public List<Entry> entries = new List<Entry>();

            public Entry GetParam(Guid equipParamId)
            {
                return entries.FirstOrDefault(x => x.EquipParamId == equipParamId) ?? new Entry { EquipParamId = equipParamId };
            }
        }

        public CastType casttype;
        public string description = "";
        [Localizable(LocalizableTargetKind.IndexedCollection, 1)]
        public FlavorTexts flavorTexts = new FlavorTexts();
        public Icon.Ref icon = new Icon.Ref();
        public Guid graphic;
        public Guid graphic3d;
        public Guid face;
        public Guid eventRef;
        public Guid srcGuid;

        public int level = 1;
        public int maxLevel = 99;
        public int exp;
        public int money;
        public int levelGrowthRate;
        public List<int> levelUpExpList = new List<int>();
        public StatusParamTable StatusParam = new StatusParamTable();
        public EquipSetting EquipParam = new EquipSetting();
        public Guid job;
        public Guid sideJob;
        public List<SkillInfo> availableSkills = new List<SkillInfo>();
        public Guid AttrDefense;
        public string RawFormula = "";

        public int encountType;
        public List<DropInfo> dropItems = new List<DropInfo>();
        public List<string> habitats = new List<string>();
        public Guid deathEffect;

        public bool prohibitReplacement;
        public Guid EvolutionItem;
        public int EvolutionLevel;
        public Guid EvolutionVisual;
        public bool UsePictBook = true;
        public Guid PictBookCast;
        public ExtraParams ext = new ExtraParams();

        public Cast() { }

        // A cast made from a hero or monster of an old ROM version: it takes the old item's Guid
        // and shows on maps through the old item's event.
        public Cast(Mellero.Engine.DataConverter.OldCast src, Catalog catalog)
        {
            guId = srcGuid = src.guId;
            name = src.name;
            graphic = src.graphic;
            eventRef = src.getSourceEvent(catalog).guId;
            if (src is Mellero.Engine.DataConverter.Monster monster)
            {
                casttype = CastType.Monster;
                exp = monster.exp;
                money = monster.money;
            }
            else
            {
                face = ((Mellero.Engine.DataConverter.Hero)src).face;
            }
        }

        public string Description => description;
        public Guid Graphic => graphic;
        public Guid Job => job;
        public Guid SideJob => sideJob;
        public int Level => level;
        public int EXP => exp;
        public int EncountType => encountType;
        public List<int> LevelUpExpList => levelUpExpList;

        public int HP => GetStatus("mhp");
        public int MP => GetStatus("mmp");
        public int Power => GetStatus("atk");
        public int Vitality => GetStatus("def");
        public int Magic => GetStatus("mgc");
        public int Speed => GetStatus("spd");

        // The skills set on the cast, without the rows left empty.
        public List<SkillInfo> FiltererdavailableSkills => availableSkills.Where(x => x.skill != Guid.Empty).ToList();
        public List<DropInfo> FilteredDropItems => dropItems.Where(x => x.item != Guid.Empty).ToList();

        // The affinities of the attribute the cast defends with.
        public List<Attribute.Affinity> AttrDefenceList => (Catalog.sInstance?.getItemFromGuid<Attribute>(AttrDefense))?.affinityList ?? new List<Attribute.Affinity>();

        int GetStatus(string key)
        {
            var info = Catalog.sInstance?.getGameSettings()?.GetCastStatusParamInfo(key);
            return info == null ? 0 : StatusParam.GetParam(info.guId, level);
        }

        public string GetFlavorText(int index)
        {
            return flavorTexts[index];
        }

        public Texture getFaceResource(Catalog catalog)
        {
            return catalog.getItemFromGuid(face) as Texture;
        }

        // The event that shows the cast on maps; made and added to the catalog the first time.
        public Event getSourceEvent(Catalog catalog)
        {
            return getSourceEvent(catalog, this, graphic, ref eventRef);
        }

        // The same for a cast of an old ROM version, which keeps its graphic and event itself.
        internal static Event getSourceEvent(Catalog catalog, RomItem cast, Guid graphic, ref Guid eventRef)
        {
            if (catalog.getItemFromGuid(eventRef) is Event ev)
                return ev;
            ev = new Event { name = cast.name, CastGuid = cast.guId };
            ev.addNewSheet(catalog, cast.name, Script.Trigger.TALK).graphic = graphic;
            catalog.addItem(ev);
            eventRef = ev.guId;
            return ev;
        }

        public void InitializeStatusParam(GameSettings gs)
        {
            StatusParam.Initialize(gs);
        }

        // Gives every equipment slot of the game an entry.
        public void ConvertOldEquipmentSettings()
        {
            var gs = Catalog.sInstance?.getGameSettings();
            if (gs?.EquipParamInfoList == null)
                return;
            foreach (var info in gs.EquipParamInfoList)
            {
                if (!EquipParam.entries.Any(x => x.EquipParamId == info.guId))
                    EquipParam.entries.Add(new EquipSetting.Entry { EquipParamId = info.guId });
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Mellero.Common.Rom;

namespace Mellero.Common.GameData
{
    // A value per status of the game, by the status's Guid.
    public class StatusValue
    {
        public Dictionary<Guid, int> values = new Dictionary<Guid, int>();

        public int GetStatus(Guid statusId)
        {
            return values.TryGetValue(statusId, out var value) ? value : 0;
        }

        public void SetStatus(Guid statusId, int value)
        {
            values[statusId] = value;
        }

        public void AddStatus(Guid statusId, int value)
        {
            values[statusId] = GetStatus(statusId) + value;
        }

        public void SubStatus(Guid statusId, int value)
        {
            values[statusId] = GetStatus(statusId) - value;
        }

        // Raises the status to at least value, or lowers it to at most value.
        public void Max(Guid statusId, int value)
        {
            values[statusId] = Math.Max(GetStatus(statusId), value);
        }

        public void Min(Guid statusId, int value)
        {
            values[statusId] = Math.Min(GetStatus(statusId), value);
        }

        // Adds to a status only when it is one of the game's statuses.
        public void AddSystemStatus(GameSettings gs, Guid statusId, int value)
        {
            if (gs.GetCastStatusParamInfo(statusId) != null)
                AddStatus(statusId, value);
        }

        public void InitializeStatus(StatusValue source)
        {
            values = new Dictionary<Guid, int>(source.values);
        }
    }

    // A job a hero has taken, with its own level and experience.
    public class CastJob
    {
        public Job rom;
        public int level = 1;
        public int exp;

        public int maxLevel => rom?.maxLevel ?? level;
        public int maxHitpoint => GetStatus("mhp");
        public int maxMagicpoint => GetStatus("mmp");
        public int power => GetStatus("atk");
        public int vitality => GetStatus("def");
        public int magic => GetStatus("mgc");
        public int speed => GetStatus("spd");
        public int dexterity => rom?.Dexterity ?? 0;
        public int recovery => rom?.Recovery ?? 0;

        internal int GetStatus(string key)
        {
            var info = Catalog.sInstance?.getGameSettings()?.GetCastStatusParamInfo(key);
            return info == null || rom == null ? 0 : rom.StatusParam.GetParam(info.guId, level);
        }
    }

    /// <summary>
    /// A hero as the game has it: its Cast at a level, with a job, equipment, skills and
    /// conditions. statusValue holds the full statuses; consumptionStatusValue the spendable
    /// ones as they are now (hit points left, ...). The named figures (maxHitpoint, power, ...)
    /// are kept with them by consistency().
    /// </summary>
    public class Hero
    {
        // A condition set on the hero, or one an item sets or removes (value 0 does nothing).
        public class ConditionInfo
        {
            public Guid condition;
            public int value;
            public Condition rom;
            // How it ends on the map, what is left of it, and the counters of its map damage.
            public Condition.RecoveryType recovery;
            public float restMapTime;
            public float restMapWalkSteps;
            public float mapDamageTime;
            public SlipDamageCounter SlipDamageCycle = new SlipDamageCounter();
        }

        public class SlipDamageCounter
        {
            public float WalkSteps;
        }

        // A skill the hero learnt by levelling up.
        public class LearnSkillResult
        {
        }

        // Statuses added on top of the hero's own: by equipment, by conditions or by items used.
        // The attack extras (attribute, conditions given, effects shown) come with the weapon.
        public class StatusEffect
        {
            public StatusValue statusValue = new StatusValue();
            public int maxHitpoint;
            public int maxMagicpoint;
            public int attack;
            public int defense;
            public int power;
            public int vitality;
            public int magic;
            public int speed;
            public Guid AttackElement;
            public List<ConditionInfo> AttackCondition = new List<ConditionInfo>();
            public Guid attackEffect;
            public Guid criticalEffect;
        }

        public Cast rom;
        // The name given in the game; null keeps the cast's.
        public string name;
        public int level = 1;
        public int exp;
        public CastJob jobCast;
        public CastJob sideJobCast;
        public NItem[] equipments = new NItem[0];
        public List<NSkill> skills = new List<NSkill>();
        public Dictionary<Guid, ConditionInfo> conditionInfoDic = new Dictionary<Guid, ConditionInfo>();
        public StatusValue statusValue = new StatusValue();
        public StatusValue consumptionStatusValue = new StatusValue();
        public StatusEffect itemEffect = new StatusEffect();
        public StatusEffect equipmentEffect = new StatusEffect();
        public StatusEffect conditionEffect = new StatusEffect();
        public StatusEffect correctionEffect = new StatusEffect();
        public Dictionary<Guid, int> ResistanceAilmentStatus = new Dictionary<Guid, int>();
        public int criticalDamagePercent;
        public int criticalEvasionPercent;
        [JsonIgnore]
        public Mellero.Engine.IMapCharacterBattleStatus mapBattleStatus;

        public int maxHitpoint;
        public int hitpoint;
        public int maxMagicpoint;
        public int magicpoint;
        public int power;
        public int vitality;
        public int magic;
        public int speed;

        // Equipment taken off because it no longer fits its slot.
        public List<NItem> releaseEquipments = new List<NItem>();

        [JsonConstructor]
        Hero() { }

        // A hero made from its cast at a level: job and skills from the cast, the cast's starting
        // equipment, full hit and magic points.
        public Hero(Catalog catalog, Cast rom, int level)
        {
            this.rom = rom;
            this.level = level;
            exp = level < 2 ? 0 : Misc.totalExpAt(rom.levelGrowthRate, rom.LevelUpExpList, level - 2);
            if (catalog.getItemFromGuid(rom.job) is Job job)
                jobCast = new CastJob { rom = job, level = job.level };
            if (catalog.getItemFromGuid(rom.sideJob) is Job sideJob)
                sideJobCast = new CastJob { rom = sideJob, level = sideJob.level };
            skills = rom.FiltererdavailableSkills.Select(x => catalog.getItemFromGuid(x.skill) as NSkill).Where(x => x != null).ToList();
            var gs = catalog.getGameSettings();
            equipments = gs.EquipParamInfoList.Select(x => catalog.getItemFromGuid(rom.EquipParam.GetParam(x.guId).ItemId) as NItem).ToArray();
            sumEquipment();
            calcStatus();
            consumptionStatusValue.InitializeStatus(statusValue);
            hitpoint = maxHitpoint;
            magicpoint = maxMagicpoint;
        }

        public int maxLevel => rom.maxLevel;
        public bool IsMaxLevel => level >= maxLevel;
        public int attackBase => equipmentEffect.attack;
        public int defenseBase => equipmentEffect.defense;
        public int elementAttack => equipments.Where(x => x?.weapon != null).Sum(x => x.weapon.attrAttack);
        public int critical => equipments.Where(x => x != null).Sum(x => x.Critical);
        public int evasionBase => equipments.Where(x => x != null).Sum(x => x.Evasion);
        public int dexterityBase => equipments.Where(x => x != null).Sum(x => x.Dexterity) + (jobCast?.dexterity ?? 0);
        public int poisonDamageReductionPercent => jobCast?.rom?.PoisonDamageReductionPercent ?? 0;
        // How much each attribute's attacks affect the hero, in percent.
        public Dictionary<Guid, int> ElementDefense => rom.AttrDefenceList.GroupBy(x => x.attribute).ToDictionary(x => x.Key, x => x.Last().value);
        // The most damage one blow of the hero deals.
        public int TotalMaxDamage => Catalog.sInstance.getGameSettings().defaultMaxDamage;
        // Each weapon slot of the game with its index and what it holds (null when empty).
        public List<Tuple<int, NItem>> DamageEquipmentList => Catalog.sInstance.getGameSettings().EquipParamInfoList
            .Select((x, i) => Tuple.Create(x, i)).Where(x => x.Item1.Type == EquipParamInfo.EquipType.Weapon)
            .Select(x => Tuple.Create(x.Item2, x.Item2 < equipments.Length ? equipments[x.Item2] : null)).ToList();

        // The share of an attack of the attribute that reaches the hero: 1 when unaffected.
        public float ResistanceAttackAttributePercent(Guid attribute)
        {
            return ElementDefense.TryGetValue(attribute, out var percent) ? percent / 100f : 1f;
        }

        // Experience gained since reaching the current level.
        public int CurrentExp => Misc.GetExpInfo(this)?.currentLevelExp ?? 0;

        public int GetStatus(GameSettings gs, string key)
        {
            return statusValue.GetStatus(gs.GetCastStatusParamInfo(key)?.guId ?? Guid.Empty);
        }

        public bool IsDeadCondition()
        {
            return conditionInfoDic.Values.Any(x => x.rom?.IsDeadCondition ?? false);
        }

        public bool IsActionDisabledCondition()
        {
            return conditionInfoDic.Values.Any(x => x.rom?.actionDisabled ?? false);
        }

        public void SetCondition(Catalog catalog, Guid condition, bool updateStatus)
        {
            var rom = catalog.getItemFromGuid<Condition>(condition);
            // A condition that stacks once is not inflicted again while it lasts.
            if (rom == null || rom.stack == Condition.StackType.Once && conditionInfoDic.ContainsKey(condition))
                return;
            conditionInfoDic[condition] = new ConditionInfo { condition = condition, value = 1, rom = rom };
            refreshConditionEffect(updateStatus);
        }

        public void RecoveryCondition(Catalog catalog, Guid condition, Condition.RecoveryType type)
        {
            if (conditionInfoDic.Remove(condition))
                refreshConditionEffect(true);
        }

        // Lifts the knocked-out conditions.
        public void Resurrection(bool updateStatus)
        {
            foreach (var dead in conditionInfoDic.Values.Where(x => x.rom?.IsDeadCondition ?? false).ToList())
                conditionInfoDic.Remove(dead.condition);
            refreshConditionEffect(updateStatus);
        }

        // Sums the status changes of the hero's conditions; updateStatus also works the statuses out again.
        public void refreshConditionEffect(bool updateStatus)
        {
            conditionEffect = new StatusEffect();
            foreach (var info in conditionInfoDic.Values.Where(x => x.rom != null))
            {
                foreach (var param in info.rom.EffectParamSettings.EffectParamList.OfType<StatusChangeEffectParam>())
                    conditionEffect.statusValue.AddStatus(param.StatusId, Util.CalcStatusChangeValue(statusValue.GetStatus(param.StatusId), param.ChangeParam, param.ChangeType));
            }
            if (updateStatus)
            {
                calcStatus();
                consistency();
            }
        }

        // Sets the conditions that come by themselves, knocked out at 0 hit points.
        public void CheckAttachForceCondition()
        {
            consistency();
        }

        // The game's equipment slot at index.
        public Guid GetEquipParamGuidByIndex(int index)
        {
            var slots = Catalog.sInstance.getGameSettings().EquipParamInfoList;
            return Misc.IsValidIndex(slots, index) ? slots[index].guId : Guid.Empty;
        }

        // The cast fixes what the slot holds: it cannot be changed.
        public bool IsFixEquipments(int index)
        {
            return rom.EquipParam.GetParam(GetEquipParamGuidByIndex(index)).fix;
        }

        // The cast's slot cannot be left empty.
        public bool IsCannotRemoveEquipments(int index)
        {
            return rom.EquipParam.GetParam(GetEquipParamGuidByIndex(index)).cannotRemove;
        }

        // The battle commands the hero's conditions take away, as filter tag texts.
        public List<string> GetBattleCommandDisabledTargetTagList()
        {
            return conditionInfoDic.Values.Where(x => !string.IsNullOrEmpty(x.rom?.disabledBattleCommandTags)).Select(x => x.rom.disabledBattleCommandTags).ToList();
        }

        // Learns the skills the hero lacks, found by the party when one is given; sort puts them in
        // catalog order.
        public void AddSkills(List<NSkill> add, Catalog catalog, Party party, bool sort)
        {
            foreach (var skill in add.Where(x => !skills.Contains(x)))
            {
                skills.Add(skill);
                if (party != null && !party.FoundSkills.Contains(skill.guId))
                    party.FoundSkills.Add(skill.guId);
            }
            if (sort)
                SortSkill(catalog, default(MenuSettings.MenuItem.SortTypes));
        }

        public void RemoveSkills(List<NSkill> remove, Catalog catalog)
        {
            skills.RemoveAll(remove.Contains);
        }

        // Puts the skills in catalog order (sortType names no other order).
        public void SortSkill(Catalog catalog, MenuSettings.MenuItem.SortTypes sortType)
        {
            var order = catalog.getIndexedItemList<NSkill>().ToDictionary(x => x.Item1, x => x.Item2);
            skills = skills.OrderBy(x => x != null && order.TryGetValue(x, out var index) ? index : int.MaxValue).ToList();
        }

        // Carries the hero's statuses over to its battle status on the field map, if it has one.
        public void MapBattleStatusConsistency()
        {
            mapBattleStatus?.consistency();
        }

        // Whether the hero can take the item: an equipment needs a slot of its own.
        public bool isAvailableItem(NItem item)
        {
            return item != null && (!(item.IsWeapon || item.IsArmor) || item.GetEquipParamIndex() < equipments.Length);
        }

        // Becomes the cast the current one evolves into, keeping level, equipment and skills.
        public void Evolution(Catalog catalog, GameDataManager data)
        {
            var evolved = catalog.getItemFromGuid<Cast>(rom.EvolutionVisual);
            if (evolved == null)
                return;
            rom = evolved;
            refreshEquipmentEffect(false, true);
        }

        // Gains experience and the levels it reaches, up to the hero's maximum level.
        public void AddExp(int value, Catalog catalog, Party party)
        {
            exp += value;
            while (!IsMaxLevel && exp >= Misc.totalExpAt(rom.levelGrowthRate, rom.LevelUpExpList, level - 1))
                level++;
            refreshEquipmentEffect(false, true);
        }

        public void ChangeEquipment(int index, NItem item, Party party)
        {
            equipments[index] = item;
        }

        // Sums what the equipment adds; updateStatus also works the hero's statuses out again (the
        // points left, such as hit points, stay as they are within the new maximum), updateRelease
        // takes off equipment that is not in its own slot.
        public void refreshEquipmentEffect(bool updateRelease, bool updateStatus)
        {
            if (updateRelease)
            {
                for (int i = 0; i < equipments.Length; i++)
                {
                    if (equipments[i] != null && equipments[i].GetEquipParamIndex() != i)
                    {
                        releaseEquipments.Add(equipments[i]);
                        equipments[i] = null;
                    }
                }
            }
            sumEquipment();
            if (updateStatus)
            {
                calcStatus();
                consistency();
            }
        }

        void sumEquipment()
        {
            equipmentEffect = new StatusEffect();
            foreach (var item in equipments.Where(x => x != null))
            {
                equipmentEffect.maxHitpoint += item.MaxHitpoint;
                equipmentEffect.attack += item.Attack;
                equipmentEffect.defense += item.Defense;
                equipmentEffect.magic += item.Magic;
                equipmentEffect.speed += item.Speed;
                if (item.IsWeapon)
                    equipmentEffect.AttackElement = item.AttackAttribute;
            }
        }

        void calcStatus()
        {
            var gs = Catalog.sInstance.getGameSettings();
            foreach (var info in gs.CastStatusParamInfoList)
            {
                int value = rom.StatusParam.GetParam(info.guId, level)
                    + (jobCast?.rom?.StatusParam.GetParam(info.guId, jobCast.level) ?? 0)
                    + itemEffect.statusValue.GetStatus(info.guId)
                    + conditionEffect.statusValue.GetStatus(info.guId);
                if (info.guId == gs.maxHPStatusID)
                    value += itemEffect.maxHitpoint + equipmentEffect.maxHitpoint;
                statusValue.SetStatus(info.guId, value);
            }
            maxHitpoint = statusValue.GetStatus(gs.maxHPStatusID);
            maxMagicpoint = statusValue.GetStatus(gs.maxMPStatusID);
            power = GetStatus(gs, "atk");
            vitality = GetStatus(gs, "def");
            magic = GetStatus(gs, "mgc");
            speed = GetStatus(gs, "spd");
        }

        // Keeps hit and magic points within 0 and their maximum, in both forms; a hero with no hit
        // points left gets the game's knocked-out condition.
        public void consistency()
        {
            var gs = Catalog.sInstance.getGameSettings();
            hitpoint = Math.Max(0, Math.Min(hitpoint, maxHitpoint));
            magicpoint = Math.Max(0, Math.Min(magicpoint, maxMagicpoint));
            if (hitpoint == 0 && !IsDeadCondition() && Catalog.sInstance.getFiltered<Condition>().FirstOrDefault(x => x.IsDeadCondition) is Condition dead)
                conditionInfoDic[dead.guId] = new ConditionInfo { condition = dead.guId, rom = dead };
            consumptionStatusValue.SetStatus(gs.maxHPStatusID, hitpoint);
            consumptionStatusValue.SetStatus(gs.maxMPStatusID, magicpoint);
        }
    }
}

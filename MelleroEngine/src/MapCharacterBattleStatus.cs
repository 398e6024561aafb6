/*
 * Builds the battle stats of a map character from a Hero and scales the exp and money it rewards.
 * The Hero is either a party member or one built from a monster's Cast data. The party and monster
 * overloads both call Initialize(Hero), which links the Hero back to this object, splits its
 * status into base, condition and equipment parts, then calls consistency to copy the hero's
 * scalar stats. Those overloads then set Name, source and the raw rewards, which Exp and Money
 * multiply by the level when the game setting enables it.
 */
using System;
using System.Windows.Forms;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public class MapCharacterBattleStatus : BattleCharacterBase, IMapCharacterBattleStatus
    {
        /// <summary>
        /// Multiplier for rewards: the current level when the game settings enable level
        /// dependence, otherwise 1.
        /// </summary>
        private int RewardsRate
        {
            get
            {
                if (Common.Catalog.sInstance.getGameSettings().useLevelDependenceOfBattleRewards)
                    return level;
                else
                    return 1;
            }
        }
        /// <summary>
        /// With level dependence on, level 5 and raw exp 20 give 100; with it off they give 20. A
        /// party member set up with useReward false gives 0 either way.
        /// </summary>
        public int Exp { get { return this.exp * RewardsRate; } }
        public int Money { get { return this.money * RewardsRate; } }

        /// <summary>
        /// level is synced from the hero by consistency; exp and money hold the unscaled rewards
        /// set only by the party and monster overloads.
        /// </summary>
        private int level;
        private int exp;
        private int money;

        /// <summary>
        /// True for every instance, including those set up from a monster Cast.
        /// </summary>
        public override bool IsHero { get { return true; } }
        public Hero hero;
        /// <summary>
        /// Holds the hero's rom for party members and the monster Cast itself for monsters.
        /// </summary>
        public Cast source;

        public override Hero Hero { get { return this.hero; } }
        public override Cast GetSource()
        {
            return this.source;
        }

        public MapCharacterBattleStatus()
        {
            Initialize();
        }

        /// <summary>
        /// Resets to level 1 with 1 HP and no hero or source. MaxDamageBase comes from the game
        /// settings, or 99999 when GameMain.instance is null. exp and money are left unchanged
        /// here.
        /// </summary>
        internal void Initialize()
        {
            level = 1;
            HitPoint = 1;
            this.MaxHitPointBase = 1;
            MaxDamageBase = GameMain.instance?.catalog.getGameSettings().defaultMaxDamage ?? 99999;
            hero = null;
            source = null;
        }

        /// <summary>
        /// Setup shared by both other overloads; a null hero returns with nothing changed. It makes
        /// a two-way link, since hero.mapBattleStatus then points back to this object.
        /// </summary>
        public void Initialize(Hero inHero)
        {
            if (inHero == null)
            {
                return;
            }
            hero = inHero;
            hero.mapBattleStatus = this;
            GameSettings settings = Catalog.sInstance.getGameSettings();
            StatusValue corrStatus = inHero.correctionEffect.statusValue;
            this.conditionStatusValue.InitializeStatus(inHero.conditionEffect.statusValue);
            this.equipmentStatusValue.InitializeStatus(inHero.equipmentEffect.statusValue);
            this.baseStatusValue.InitializeStatus(inHero.statusValue);
            // Base drops by the condition, equipment and correction values for each cast status
            // parameter: hero 30, condition 2, equipment 5 and correction 3 leave base 20.
            // Parameters not in CastStatusParamInfoList keep the hero's value.
            foreach (StatusParamInfo info in settings.CastStatusParamInfoList)
            {
                this.baseStatusValue.SetStatus(info.guId, this.baseStatusValue.GetStatus(info.guId) - this.conditionStatusValue.GetStatus(info.guId) - this.equipmentStatusValue.GetStatus(info.guId) - corrStatus.GetStatus(info.guId));
            }

            // Must run after hero is assigned, because consistency reads it.
            consistency();

            AttackAttribute = inHero.equipmentEffect.AttackElement;
            AttackCondition = inHero.equipmentEffect.AttackCondition;
            ResistanceAttackAttributeBase = inHero.ElementDefense;
            if (!ResistanceAttackAttributeBase.ContainsKey(Guid.Empty))
            {
                ResistanceAttackAttributeBase.Add(Guid.Empty, 0);
            }
            ResistanceAilmentStatus = inHero.ResistanceAilmentStatus;

            AttackEffect = inHero.equipmentEffect.attackEffect;
            CriticalEffect = inHero.equipmentEffect.criticalEffect;
            DeathEffect = inHero.rom.deathEffect;
        }

        /// <summary>
        /// Returns false only for a null hero. inParty is dereferenced for the name. exp and money
        /// come from the rom only when useReward is set, otherwise both are 0, so Exp and Money are
        /// 0.
        /// </summary>
        public bool Initialize(Hero inHero, Party inParty, bool useReward = false)
        {
            if (inHero == null)
            {
                return false;
            }

            Initialize(inHero);
            this.Name = inParty.getHeroName(inHero.rom.guId);
            this.source = inHero.rom;
            if (useReward)
            {
                this.exp = inHero.rom.exp;
                this.money = inHero.rom.money;
            }
            else
            {
                this.exp = 0;
                this.money = 0;
            }

            return true;
        }
        /// <summary>
        /// Builds a Hero from the monster's Cast through Party.createAjustStatusHeroFromRom, so the
        /// monster goes through the same Initialize(Hero) path. Rewards are always taken from the
        /// Cast.
        /// </summary>
        public bool Initialize(Cast inMonster)
        {
            if (inMonster == null)
            {
                return false;
            }

            Hero dummy = Party.createAjustStatusHeroFromRom(Catalog.sInstance, null, inMonster, Catalog.sInstance.getGameSettings());
            Initialize(dummy);
            this.Name = inMonster.name;
            this.source = inMonster;
            this.exp = inMonster.exp;
            this.money = inMonster.money;

            return true;
        }

        public override bool isMovableToForward(bool inAttack)
        {
            throw new NotImplementedException();
        }

        public override bool isUseWalkInAttack()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the hero's level, HP, MP and base stats. hero must be set, or this throws
        /// NullReferenceException. Calling it again resyncs with the hero's current values,
        /// including the level that RewardsRate uses.
        /// </summary>
        public void consistency()
        {
            level = hero.level;
            this.HitPoint = hero.hitpoint;
            this.MagicPoint = hero.magicpoint;
            this.MaxHitPointBase = hero.maxHitpoint;
            this.MaxMagicPointBase = hero.maxMagicpoint;
            this.AttackBase = hero.attackBase;
            this.ElementAttack = hero.elementAttack;
            this.DefenseBase = hero.defenseBase;
            this.PowerBase = hero.power;
            this.MagicBase = hero.magic;
            this.VitalityBase = hero.vitality;
            this.SpeedBase = hero.speed;
            this.EvasionBase = hero.evasionBase;
            this.DexterityBase = hero.dexterityBase;
            this.CriticalBase = hero.critical;
            this.CriticalDamagePercentBase = hero.criticalDamagePercent;
            this.CriticalEvasionPercentBase = hero.criticalEvasionPercent;
        }
    }
}

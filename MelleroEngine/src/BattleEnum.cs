/*
 * Holds the data types and enums used by battles. LevelUpData tracks experience for one
 * progression track: it reads cumulative thresholds either from Party.GetExp with a growth rate or
 * from an explicit table, and clamps the level to the game settings' MaxLevel.
 * CharacterLevelUpData groups three such tracks (cast, job, side job) and scales gained experience
 * on all of them at once. CharacterStats is a fixed-length integer vector indexed by its Cont
 * enum, and CharacterStatsCache remembers stats, single parameters and cast jobs keyed by level
 * combinations. The remaining enums name command, result, flow, window and selection states.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public class BattleEnum
    {
        /// <summary>
        /// idx and level start at -1, and id is an untyped object, so readers must know what each
        /// cmd expects.
        /// </summary>
        public class MemberChangeData
        {
            public enum Command{
                ADD,
                ADD_NEW,
                REMOVE,
                REMOVE_NOPACK,
                FADE_OUT,
                SET_WAIT,
                SET_IDX,
                ADD_CHECK,
            }

            public Command cmd;
            public int idx = -1;
            public int level = -1;
            public object id;
            public Vector3? layout;
            public bool mob;
            public bool finished;
            public bool force;
        }

        /// <summary>
        /// Judging by the index arithmetic below, levelUpExpList[k] is the cumulative experience
        /// needed to reach level k+2. When the list is null, Party.GetExp(levelGrowthRate, k)
        /// supplies the same value.
        /// </summary>
        public class LevelUpData
        {
            public int levelGrowthRate;
            public List<int> levelUpExpList = null;
            public int startLevel;
            public int maxLevel;
            public int upLevel;
            // スキルポイントの計算を正確に行うためのフラグ
            public bool IsAddExp
            {
                get
                {
                    // Only false once IsLevelMax holds.
                    return !IsLevelMax;
                }
            }
            public int CurrentLevel
            {
                get
                {
                    return startLevel + upLevel;
                }
            }

            // 現在のレベルにレベルアップするために必要な合計経験値を返す
            public int CurrentLevelNeedTotalExp
            {
                get
                {
                    // Levels 0 and 1 need no experience, and returning early also keeps the index
                    // currentLevel-2 from going negative.
                    if (CurrentLevel < 2)
                    {
                        return 0;
                    }

                    // The clamp keeps the index inside the table and formula range; for example,
                    // CurrentLevel 5 reads entry 3.
                    int currentLevel = Math.Min(CurrentLevel, Catalog.sInstance.getGameSettings().MaxLevel);
                    if (levelUpExpList == null)
                    {
                        return Party.GetExp(levelGrowthRate, currentLevel - 2);
                    }
                    else
                    {
                        return levelUpExpList[currentLevel - 2];
                    }
                }
            }

            // 現在のレベルにおける取得経験値
            public int CurrentExp
            {
                get
                {
                    // For example, totalExp 150 with a threshold of 100 for the current level
                    // gives 50.
                    return totalExp - CurrentLevelNeedTotalExp;
                }
            }

            // 次のレベルまでの必要経験値
            public int NextLevelNeedExp
            { 
                get
                {
                    // Gives the span between the current level's threshold and the next one; with
                    // thresholds of 100 (level 3) and 250 (level 4), a level-3 track gives 150.
                    int currentLevel = Math.Min(CurrentLevel, Catalog.sInstance.getGameSettings().MaxLevel);
                    if (levelUpExpList == null)
                    {
                      return Party.GetExp(levelGrowthRate, currentLevel - 1) - CurrentLevelNeedTotalExp;
                    }
                    else
                    {
                        return levelUpExpList[currentLevel - 1] - CurrentLevelNeedTotalExp;
                    }

                }
            }

            //現在のレベルのレベルアップに必要な経験値
            public int CurrentNextLevelNeedExp
            {
                get
                {
                    // Gives the experience still missing for the next level, measured from
                    // totalExp; with the thresholds above and totalExp 150, it gives 100.
                    int currentLevel = Math.Min(CurrentLevel, Catalog.sInstance.getGameSettings().MaxLevel);
                    if (levelUpExpList == null)
                    {
                        return Party.GetExp(levelGrowthRate, currentLevel - 1) - totalExp;
                    }
                    else
                    {
                        return levelUpExpList[currentLevel - 1] - totalExp;
                    }

                }
            } 

            //現在のレベルのレベルアップの合計経験値
            public int CurrentNextLevelExp
            {
                get
                {
                    // Gives the absolute cumulative threshold for the next level, not the
                    // difference.
                    int currentLevel = Math.Min(CurrentLevel, Catalog.sInstance.getGameSettings().MaxLevel);
                    if (levelUpExpList == null)
                    {
                        return Party.GetExp(levelGrowthRate, currentLevel - 1);
                    }
                    else
                    {
                        return levelUpExpList[currentLevel - 1];
                    }

                }
            }
            
            public bool IsLevelUp
            {
                get
                {
                    // startLevel > 0 rules out a tracker cleared by setEmptyParam; with the
                    // example thresholds, totalExp 250 at level 3 gives CurrentExp 150 >= 150, so
                    // it is true.
                    return startLevel > 0 && CurrentExp >= NextLevelNeedExp;
                }
            }

            public bool IsLevelMax
            {
                get
                {
                    // A negative maxLevel means the track has no cap.
                    return CurrentLevel >= maxLevel && maxLevel >= 0;
                }
            }

            /// <summary>
            /// Raw experience gained; setAddExpScaleFactor scales it and adds it to baseExp.
            /// </summary>
            public int addExp;
            // この値は万が一、totalExpより大きな値に更新されることはない.
            public int baseExp;
            /// <summary>
            /// Every derived property reads this field, so it reflects the last
            /// setAddExpScaleFactor call or a direct assignment.
            /// </summary>
            public int totalExp;
            public int preLevel;

            /// <summary>
            /// Afterwards IsLevelUp is false (startLevel 0), and IsLevelMax is true because
            /// CurrentLevel 0 &gt;= maxLevel 0, so IsAddExp becomes false.
            /// </summary>
            public void setEmptyParam()
            {
                levelGrowthRate = 0;
                levelUpExpList = null;
                startLevel = 0;
                maxLevel = 0;
                upLevel = 0;
                addExp = 0;
                baseExp = 0;
                totalExp = 0;
                preLevel = -1;
            }

            /// <summary>
            /// Scaled experience is truncated to an int. With a table and maxLevel &gt;= 2, the
            /// total is capped at the threshold of the clamped max level. For example, baseExp 100,
            /// addExp 50 and factor 1.5 give 175, or 160 if that table entry is 160. Without a
            /// table there is no cap.
            /// </summary>
            public void setAddExpScaleFactor(float inAddExpScaleFactor)
            {
                if (levelUpExpList == null || maxLevel < 2)
                {
                    totalExp = baseExp + (int)(addExp * inAddExpScaleFactor);
                }
                else
                {
                    int currentLevel = Math.Min(maxLevel, Catalog.sInstance.getGameSettings().MaxLevel);
                    totalExp = Math.Min(baseExp + (int)(addExp * inAddExpScaleFactor), levelUpExpList[currentLevel - 2]);
                }
            }
        };

        /// <summary>
        /// Per-character result data; hero and player link the character, and the three LevelUpData
        /// fields start as separate empty instances.
        /// </summary>
        public class CharacterLevelUpData
        {
            public bool IsAddExp
            {
                get
                {
                    // False with no player, or when all three tracks are at max; otherwise
                    // experience is added only when expRate is positive.
                    if (player != null)
                    {
                        if (!(castLevelUpData.IsLevelMax && jobLevelUpData.IsLevelMax && sideJobLevelUpData.IsLevelMax))
                        {
                            return expRate > 0;
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// The same factor goes to all three tracks, so each recomputes its own totalExp and
            /// cap.
            /// </summary>
            public void setAddExpScaleFactor(float inAddExpScaleFactor)
            {
                castLevelUpData.setAddExpScaleFactor(inAddExpScaleFactor);
                jobLevelUpData.setAddExpScaleFactor(inAddExpScaleFactor);
                sideJobLevelUpData.setAddExpScaleFactor(inAddExpScaleFactor);
            }

            public Hero hero;
            public BattlePlayerData player;
            public ResultStatusWindowDrawer.StatusData resultStatus;

            public LevelUpData castLevelUpData = new LevelUpData();
            public LevelUpData jobLevelUpData = new LevelUpData();
            public LevelUpData sideJobLevelUpData = new LevelUpData();

            public int expRate;

            public List<string> learnSkillNames; // スキルエフェクト表示用

            public List<NSkill> learnSkills; // 敵全滅後に習得スキル計算してるけど、表示のタイミングとかでずらしたいので、一時的に格納しておく場所
            public HashSet<Guid> displayedSkills; // ステータス表示用に、新たに習得したスキルを一時保管しておく場所
            public List<NSkill> learnSkillHistory; // 新たに習得したスキルの履歴

            public bool onLevelUpEffect;
            public bool onLevelUpText;

            public float easingProgress;

            public CharacterStatsCache characterStatsCache;
        };

        /// <summary>
        /// Plain container of the rewards from one battle, with one CharacterLevelUpData per
        /// character.
        /// </summary>
        public class BattleRewards
        {
            public int GetExp { get; set; }
            public int DropMoney { get; set; }
            public NItem[] DropItems { get; set; }
            public List<Hero.LearnSkillResult> LearnSkillResults { get; set; }
            public CharacterLevelUpData[] CharacterLevelUpDatas { get; set; }
        };
        
        public class CharacterStats
        {
            /// <summary>
            /// Members have implicit consecutive values used as Status indices, and Num is the
            /// count. Inserting a member shifts every later index, and arrays passed to the int[]
            /// constructor are read in this order.
            /// </summary>
            public enum Cont
            {
                Level, MaxHP, HP, MaxMP, MP,
                Power, Vitality, Magic, Speed, Exp,
                NextLevelExp,
                Power2, ElementAttack, Vitatily2, Dex, Evasion, Critical, Money,
                MaxLevel, CurrentExp,
                Num,
            };

            /// <summary>
            /// Zeroes the values in place, without changing the length.
            /// </summary>
            public void Clear()
            {
                for (int i = 0; i < Status.Count; i++)
                {
                    Status[i] = 0;
                }
            }

            /// <summary>
            /// Created with exactly Cont.Num zeros; no member of this class adds or removes
            /// entries.
            /// </summary>
            public List<int> Status = new List<int>(Enumerable.Repeat(0, (int)Cont.Num));

            public CharacterStats()
            {
            }

            /// <summary>
            /// Copies up to the shorter length: extra array entries are dropped, missing ones stay
            /// zero, and a null array leaves everything zero.
            /// </summary>
            public CharacterStats(int[] array)
            {
                Clear();

                if (array != null)
                {
                    int min = Math.Min(array.Length, Status.Count);
                    for (int i = 0; i < min; i++)
                    {
                        Status[i] = array[i];
                    }
                }
            }

            /// <summary>
            /// An out-of-range index reads as 0, and a write to one is ignored.
            /// </summary>
            public int this[int index]
            {
                get
                {
                    if (index >= 0 && index < Status.Count)
                        return Status[index];
                    return 0;
                }
                set
                {
                    if (index >= 0 && index < Status.Count)
                        Status[index] = value;
                }
            }

            /// <summary>
            /// Compares the values element by element; the same instance or two nulls compare
            /// equal, and exactly one null compares unequal.
            /// </summary>
            public static bool operator ==(CharacterStats a, CharacterStats b)
            {
                if (ReferenceEquals(a, b))
                {
                    return true;
                }
                if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                {
                    return false;
                }

                return a.Status.SequenceEqual(b.Status);
            }

            public static bool operator !=(CharacterStats a, CharacterStats b)
            {
                return !(a == b);
            }

            public int Get(int index)
            {
                if (index >= 0 && index < Status.Count)
                    return Status[index];
                return 0;
            }

            public int Get(Cont cont)
            {
                return Get((int)cont);
            }

            /// <summary>
            /// Returns an empty string for an out-of-range index.
            /// </summary>
            public string GetStr(int index)
            {
                if (index >= 0 && index < Status.Count)
                    return Status[index].ToString();
                return "";
            }

            /// <summary>
            /// List.ToArray gives a new array, so changing it does not change Status.
            /// </summary>
            public int[] GetArray()
            {
                return Status.ToArray();
            }

            public void Dump()
            {
            }
        }
        
        /// <summary>
        /// Three memo lists searched linearly by key. Each Add keeps the first value stored for a
        /// key and ignores later ones, so a stale entry is never replaced. No member of this class
        /// removes entries.
        /// </summary>
        public class CharacterStatsCache
        {
            List<StatsCache> characters = new List<StatsCache>();

            List<ParamCache> paramCaches = new List<ParamCache>();

            List<CastJobCache> castJobCache = new List<CastJobCache>();

            class CastJobCache
            {
                public int level = -1;
                public bool isSideJob = false;
                public CastJob castJob;
                public CastJobCache(int level, bool isSideJob, CastJob castJob)
                {
                    this.level = level;
                    this.isSideJob = isSideJob;
                    this.castJob = castJob;
                }
            }

            /// <summary>
            /// Returns null both when the key is missing and when a null castJob was cached;
            /// IsExistCastJob tells the two apart.
            /// </summary>
            public CastJob GetCastJob(int level, bool isSideJob)
            {
                return castJobCache.FirstOrDefault(x => (x.level == level && x.isSideJob == isSideJob))?.castJob;
            }

            public bool IsExistCastJob(int level, bool isSideJob)
            {
                return castJobCache.Any(x => (x.level == level && x.isSideJob == isSideJob));
            }

            /// <summary>
            /// The key is level plus isSideJob; a second Add with the same key does nothing.
            /// </summary>
            public void Add(int level, bool isSideJob, CastJob castJob)
            {
                if (!IsExistCastJob(level, isSideJob))
                {
                    castJobCache.Add(new CastJobCache(level, isSideJob, castJob));
                }
            }

            class StatsCache
            {
                public int level = -1;
                public int jobLevel = -1;
                public int sideJobLevel = -1;
                public CharacterStats characterStats;
                public StatsCache(int level, int jobLevel, int sideJobLevel, CharacterStats stats)
                {
                    this.level = level;
                    this.jobLevel = jobLevel;
                    this.sideJobLevel = sideJobLevel;
                    this.characterStats = stats;
                }
            }

            class ParamCache
            {
                public int level = -1;
                public int jobLevel = -1;
                public int sideJobLevel = -1;
                public int index = -1;
                public int param;
                public ParamCache(int level, int jobLevel, int sideJobLevel, int index, int param)
                {
                    this.level = level;
                    this.jobLevel = jobLevel;
                    this.sideJobLevel = sideJobLevel;
                    this.index = index;
                    this.param = param;
                }
            }

            /// <summary>
            /// Matches on all three levels, so a change to any of them is a cache miss.
            /// </summary>
            public CharacterStats GetStats(int level, int jobLevel, int sideJobLevel)
            {
                return characters.FirstOrDefault(x => (x.level == level && x.jobLevel == jobLevel && x.sideJobLevel == sideJobLevel))?.characterStats;
            }

            public bool IsExistStats(int level, int jobLevel, int sideJobLevel)
            {
                return characters.Any(x => (x.level == level && x.jobLevel == jobLevel && x.sideJobLevel == sideJobLevel));
            }

            /// <summary>
            /// The same first-wins rule applies: a stats object added for an existing level
            /// combination is discarded.
            /// </summary>
            public void Add(int level, int jobLevel, int sideJobLevel, CharacterStats stats)
            {
                if (!IsExistStats(level, jobLevel, sideJobLevel))
                {
                    characters.Add(new StatsCache(level, jobLevel, sideJobLevel, stats));
                }
            }

            /// <summary>
            /// Works like a TryGet: returns true with the cached value, or false with res set to 0.
            /// </summary>
            public bool GetParam(int level, int jobLevel, int sideJobLevel, int index, out int res)
            {
                var cache = paramCaches.FirstOrDefault(x => (x.level == level && x.jobLevel == jobLevel && x.sideJobLevel == sideJobLevel && x.index == index));

                if (cache != null)
                {
                    res = cache.param;
                    return true;
                }
                else
                {
                    res = 0;
                    return false;
                }
            }

            public bool IsExistParam(int level, int jobLevel, int sideJobLevel, int index)
            {
                return paramCaches.Any(x => (x.level == level && x.jobLevel == jobLevel && x.sideJobLevel == sideJobLevel && x.index == index));
            }

            /// <summary>
            /// The index is part of the key, so each stat index for a level combination is cached
            /// on its own.
            /// </summary>
            public void AddParam(int level, int jobLevel, int sideJobLevel, int index, int param)
            {
                if (!IsExistParam(level, jobLevel, sideJobLevel, index))
                {
                    paramCaches.Add(new ParamCache(level, jobLevel, sideJobLevel, index, param));
                }
            }
        }

        public enum AttributeToleranceType
        {
            Normal,
            Strong,
            Weak,
            Absorb,
            Invalid,
        }

        /// <summary>
        /// Undecided is explicitly 0, so a default-initialised field of this type reads as
        /// Undecided.
        /// </summary>
        public enum BattleCommandType
        {
            Undecided = 0,
            Nothing,
            Nothing_Down,
            Cancel,
            Attack,
            Critical,
            Charge,
            Guard,
            SameSkillEffect,
            Skill,
            Item,
            Change,
            Enter,//戦闘エントリー
            Leave,//戦闘離脱
            PlayerEscape,
            MonsterEscape,
            Skip,
            Back,
            ForceCritical,
            Miss,
            Position,
            Member,
        }

        /// <summary>
        /// Standby is the first member, so it is the default value of this type.
        /// </summary>
        public enum BattleResultState
        {
            Standby,
            NonFinish,
            Win,
            Lose_GameOver,
            Lose_Continue,
            Escape,
            Lose_Advanced_GameOver,
            Escape_ToTitle,
        }

        /// <summary>
        /// StartFlash is the first member and therefore the default; the numbered
        /// CheckBattleCharacterDown, FadeMonsterImage and BattleFinishCheck members are separate
        /// states.
        /// </summary>
        public enum BattleState
        {
            StartFlash,
            WaitFlash,
            StartFadeOut,
            StartFadeIn,
            BattleSetting,
            BattleStart,
            Wait,
            LockInEquipment,
            Free1,
            Free2,
            Free3,
            Free4,
            Free5,
            Free6,
            Free7,
            Free8,
            PlayerTurnStart,
            CheckTurnRecoveryStatus,
            DisplayTurnRecoveryStatus,
            CheckBattleCharacterDown3,
            FadeMonsterImage3,
            BattleFinishCheck3,
            SetEnemyBattleCommand,
            SelectActivePlayer,
            CheckCommandSelect,
            SetPlayerBattleCommand,
            WaitEventsBeforeCommandSelect,
            SelectPlayerBattleCommand,
            SetPlayerBattleCommandTarget,
            SortBattleActions,
            ReadyExecuteCommand,
            ExecuteBattleCommand,
            ExecuteReflection,
            SetStatusMessageText,
            DisplayStatusMessage,
            DisplayStatusDamage,
            SetCommandMessageText,
            DisplayMessageText,
            SetCommandEffect,
            SetReflectionEffect,
            DisplayCommandEffect,
            DisplayDamageText,
            SetConditionMessageText,
            DisplayConditionMessageText,
            CheckCommandRecoveryStatus,
            DisplayCommandRecoveryStatus,
            CheckBattleCharacterDown1,
            FadeMonsterImage1,
            BattleFinishCheck1,
            ProcessPoisonStatus,
            CheckBattleCharacterDown2,
            FadeMonsterImage2,
            BattleFinishCheck2,
            PlayerChallengeEscape,
            StartBattleFinishEvent,
            ProcessBattleFinish,
            ResultInit,
            Result,
            PlayerEscapeSuccess,
            StopByEvent,
            PlayerEscapeFail,
            MonsterEscape,
            SetFinishEffect,
            FinishFadeOut,
            FinishFadeIn,
        }

        public enum ReactionType
        {
            None,
            Damage,
            Heal,
            Reflection,
        }

        /// <summary>
        /// None is the default value of this type.
        /// </summary>
        public enum SelectBattleCommandState
        {
            None,
            CommandSelect,
            Attack_Command,
            Attack_MakeTargetList,
            Attack_SelectTarget,
            Guard_Command,
            Charge_Command,
            SkillSameEffect_Command,
            SkillSameEffect_MakeTargetList,
            SkillSameEffect_SelectTarget,
            Skill_Command,
            Skill_SelectSkill,
            Skill_MakeTargetList,
            Skill_SelectTarget,
            Item_Command,
            Item_SelectItem,
            Item_MakeTargetList,
            Item_SelectTarget,
            Position_MakeTargetList,
            Position_SelectTarget,
            Escape_Command,
            Back_Command,
            Member_Command,
            Member_Select,
            CommandEnd,
            CommandCancel,
        }

        public enum StatusWindowState
        {
            Wait,
            Active,
        }

        /// <summary>
        /// None is the default value, used for a field that has no window assigned.
        /// </summary>
        public enum WindowType
        {
            None,
            MessageWindow,
            PlayerCommandWindow,
            SkillListWindow,
            ItemListWindow,
            CommandTargetPlayerListWindow,
            CommandTargetMonsterListWindow,
        }
    }
}

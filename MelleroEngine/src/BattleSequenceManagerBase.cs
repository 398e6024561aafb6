/*
 * Defines what every battle implementation must provide, from starting a battle and stepping and
 * drawing it to reporting its state and result. It also holds the skill-cost and critical-hit
 * rules that all of them share. A subclass's constructor registers itself through the base
 * constructor, so only one battle system is reachable at a time. Callers check a skill's cost with
 * IsQualifiedSkillCostStatus before taking it with PaySkillCostStatus.
 */
using System;
using System.Collections.Generic;
using SharpZalvabexMath;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.LayoutProperties;
using static Mellero.Common.Rom.Map;
using static Mellero.Engine.BattleEnum;

namespace Mellero.Engine
{
    /// <summary>
    /// The battle system the map scene runs. The last one made is the one Get returns.
    /// </summary>
    public abstract class BattleSequenceManagerBase
    {
        // Version of the battle system: major, minor, build.
        public static readonly int[] version = { 1, 7, 0 };

        /// <summary>
        /// One static slot shared by every subclass; it stays null until some subclass is
        /// constructed, so Get returns null before then.
        /// </summary>
        static BattleSequenceManagerBase sInstance;

        public static BattleSequenceManagerBase Get()
        {
            return sInstance;
        }

        protected BattleSequenceManagerBase()
        {
            // Runs before the subclass constructor body, so during that body Get already returns
            // the not yet fully built instance.
            sInstance = this;
        }

        public EnemyParty currentEnemyParty;
        public List<BattlePlayerData> PlayerViewDataList = new List<BattlePlayerData>();
        public event Action BattleResultWinEvents;
        public event Action BattleResultEscapeEvents;

        public abstract bool IsDrawingBattleScene { get; set; }
        public abstract bool IsPlayingBattleEffect { get; set; }
        public abstract void ApplyDebugSetting();
        public abstract void BattleStart(Party party, BattleEnemyInfo[] monsters, BattleSetting settings, bool escapeAvailable = true, bool gameoverOnLose = true, bool showMessage = true);
        /// <summary>
        /// Same as the overload above, but also takes a position for each party member.
        /// </summary>
        public abstract void BattleStart(Party party, BattleEnemyInfo[] monsters, Microsoft.Xna.Framework.Vector3[] playerLayouts, BattleSetting settings, bool escapeAvailable = true, bool gameoverOnLose = true, bool showMessage = true);
        public abstract int CalcAttackWithWeaponDamage(BattleCharacterBase attacker, BattleCharacterBase target, Guid attackAttribute, bool isCritical, Random battleRandom);
        public abstract void Draw();
        public abstract void FixedUpdate();
        public abstract BattleResultState GetBattleResult();
        public abstract BattleState GetBattleState();
        public abstract Matrix4 GetCameraProjectionMatrix();
        public abstract Matrix4 GetCameraViewMatrix();
        public abstract MapScene GetEventController();
        public abstract SharpBrimeTix.Color GetFadeScreenColor();
        public abstract MapData GetMapDrawer();
        public abstract bool isContinuable();
        public abstract bool IsWrongFromCurrentBg(Guid bgGuid);
        public abstract void Prepare();
        public abstract void Prepare(Guid bgGuid);
        public abstract void RegisterTestEffect(string name, NSprite effect, Catalog catalog);
        public abstract void Release();
        public abstract void ReleaseImageData();
        public abstract void ReloadUI(LayoutNode.UsageInGame usage);
        public abstract void Update();

        // A blow is critical with the attacker's critical rate less the target's critical
        // evasion, in percent.
        public bool CheckCritical(BattleCharacterBase attacker, BattleCharacterBase target, Random battleRandom)
        {
            // Next(100) gives 0 to 99, so with a critical rate of 30 and an evasion of 10 the
            // rolls 0 to 19 are critical, 20 in 100; a difference of 0 or less never is, and 100
            // or more always is.
            return battleRandom.Next(100) < attacker.CriticalBase - target.CriticalEvasionPercentBase;
        }

        // Whether the hit and magic points left pay the skill's costs.
        public static bool IsQualifiedSkillCostStatus(StatusValue consumptionStatusValue, NSkill skill)
        {
            // Reads the settings from the catalog singleton, so that catalog must already be
            // loaded.
            var gs = Catalog.sInstance.getGameSettings();
            return consumptionStatusValue.GetStatus(gs.maxHPStatusID) >= skill.ConsumptionHitpoint
                && consumptionStatusValue.GetStatus(gs.maxMPStatusID) >= skill.ConsumptionMagicpoint;
        }

        /// <summary>
        /// Subtracts both costs without checking them; with 50 in the HP status and a cost of 10 it
        /// leaves 40, so callers test IsQualifiedSkillCostStatus on the same status first.
        /// </summary>
        public static void PaySkillCostStatus(GameSettings gs, StatusValue status, NSkill skill)
        {
            status.AddStatus(gs.maxHPStatusID, -skill.ConsumptionHitpoint);
            status.AddStatus(gs.maxMPStatusID, -skill.ConsumptionMagicpoint);
        }
    }
}

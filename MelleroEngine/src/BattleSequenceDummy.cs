/*
 * Implements the battle manager base with members that do nothing: each method body is empty or
 * returns a fixed value, so no battle is ever started, drawn or updated. Queries report an idle
 * state (result Standby, state Wait), identity camera matrices, a white fade color and null scene
 * objects, and property setters discard whatever is assigned.
 */
using Microsoft.Xna.Framework;
using SharpBrimeTix;
using SharpZalvabexMath;
using System;
using System.Xml.Serialization;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.LayoutProperties;
using static Mellero.Common.Rom.Map;
using static Mellero.Engine.BattleEnum;
using static Mellero.Engine.MapScene;

namespace Mellero.Engine
{
    class BattleSequenceDummy : BattleSequenceManagerBase
    {
        /// <summary>
        /// The setters drop the value, so reading either flag after setting it to true still gives
        /// false.
        /// </summary>
        public override bool IsDrawingBattleScene { get => false; set { } }
        public override bool IsPlayingBattleEffect { get => false; set { } }
        public override void ApplyDebugSetting() { }

        /// <summary>
        /// Both overloads ignore every argument, including party, enemies and layouts, so
        /// GetBattleState still reports Wait afterwards.
        /// </summary>
        public override void BattleStart(Party party, BattleEnemyInfo[] monsters, BattleSetting settings, bool escapeAvailable = true, bool gameoverOnLose = true, bool showMessage = true) { }
        public override void BattleStart(Party party, BattleEnemyInfo[] monsters, Microsoft.Xna.Framework.Vector3[] playerLayouts, BattleSetting settings, bool escapeAvailable = true, bool gameoverOnLose = true, bool showMessage = true) { }
        /// <summary>
        /// Returns 0 for any attacker, target or critical flag, and never draws from the passed
        /// Random.
        /// </summary>
        public override int CalcAttackWithWeaponDamage(BattleCharacterBase attacker, BattleCharacterBase target, Guid attackAttribute, bool isCritical, Random battleRandom) { return 0; }
        public override void Draw() { }
        public override void FixedUpdate() { }
        public override BattleResultState GetBattleResult() { return BattleResultState.Standby; }
        public override BattleState GetBattleState() { return BattleState.Wait; }
        /// <summary>
        /// Identity matrices leave any coordinates transformed by them unchanged.
        /// </summary>
        public override Matrix4 GetCameraProjectionMatrix() { return Matrix4.identity(); }
        public override Matrix4 GetCameraViewMatrix() { return Matrix4.identity(); }
        /// <summary>
        /// Dereferencing this result or GetMapDrawer's without a null check would throw.
        /// </summary>
        public override MapScene GetEventController() { return null; }
        public override SharpBrimeTix.Color GetFadeScreenColor() { return SharpBrimeTix.Color.White; }
        public override MapData GetMapDrawer() { return null; }
        public override bool isContinuable() { return false; }
        public override bool IsWrongFromCurrentBg(Guid bgGuid) { return false; }
        public override void Prepare() { }
        public override void Prepare(Guid bgGuid) { }
        public override void RegisterTestEffect(string name, NSprite effect, Catalog catalog) { }
        public override void Release() { }
        public override void ReleaseImageData() { }
        public override void ReloadUI(LayoutNode.UsageInGame usage) { }
        public override void Update() { }
    }
}

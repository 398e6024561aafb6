/*
 * Applies the menu-side effects of skills and usable items to party members: consumable-status and
 * HP/MP changes, condition removal and assignment, revival, evolution and starting a common event.
 * The effect methods take an isTry flag. When it is set they only test whether something would
 * change, returning true at the first such effect and writing nothing. UseSkill relies on this by
 * probing every target through CanUseSkillEffect before it pays any cost. SkillEffect and UseItem
 * send new-style effect settings through Heal, which nets fixed, percent and formula changes per
 * status, clamps them and writes them to the target; formulas are evaluated by an RPN stack in
 * CalcRPN. The static IsCommonCalled, IsCommonCalledKeepLayout and LastCommonRunner properties
 * record a started common event, and SkillEffect starts no further one while IsCommonCalled is
 * set.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mellero.Common;
using Mellero.Common.GameData;
using static Mellero.Common.GameData.Hero;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public static class ActionEffecter
    {
        /// <summary>
        /// Set to true once a skill or item has started a common event. Nothing in this class sets
        /// it back to false. While it is true, SkillEffect neither starts a common event nor counts
        /// one as an effect in try mode.
        /// </summary>
        internal static bool IsCommonCalled { get; set; }
        /// <summary>
        /// Copies the KeepLayout flag of the reference-ID parameter that belongs to the most
        /// recently started common event.
        /// </summary>
        internal static bool IsCommonCalledKeepLayout { get; set; }
        /// <summary>
        /// Holds the runner returned by ExecCommon only when keepLayout was set; otherwise it is
        /// reset to null, so a runner from an earlier call does not linger.
        /// </summary>
        internal static ScriptRunner LastCommonRunner { get; set; }

        /// <summary>
        /// Deducts the skill's cost through the shared battle helper, which works on the hero's
        /// consumption status values, then copies the results back into hitpoint and magicpoint so
        /// those fields agree with the status table.
        /// </summary>
        public static void PaySkillCostStatus(Hero inHero, NSkill inSkill)
        {
            var gs = Catalog.sInstance.getGameSettings();
            StatusValue status = inHero.consumptionStatusValue;

            BattleSequenceManagerBase.PaySkillCostStatus(gs, status, inSkill);

            inHero.hitpoint = status.GetStatus(gs.maxHPStatusID);
            // magicpoint is only refreshed when the settings have an entry for the MP status; with
            // no entry it keeps its old value.
            StatusParamInfo info = gs.GetCastStatusParamInfo(gs.maxMPStatusID);
            if (info != null)
            {
                inHero.magicpoint = status.GetStatus(info.guId);
            }
        }

        internal static void UseSkill(GameMain gameMain, Hero user, Hero hero, NSkill skill, bool[] selectableSkillStates, bool isAllTargets)
        {
            // For a single-target cast, a null hero means nothing was picked, so the cancel sound
            // plays and no cost is paid.
            if (!isAllTargets && hero == null)
            {
                Audio.PlaySound(gameMain.se.cancel);
                return;
            }

            bool effected = false;
            // selectableSkillStates is indexed in step with party.Players, so it needs at least
            // one entry per player; a false entry leaves that member out of both passes.
            if (isAllTargets)
            {
                var index = 0;
                foreach (var member in gameMain.data.party.Players)
                {
                    if (selectableSkillStates[index] && CanUseSkillEffect(gameMain, user, member, skill))
                    {
                        effected = true;
                    }
                    index++;
                }

                // Reserve members are probed only for AllMembersNotEquipped skills, and the probe
                // passes no user for them.
                if (skill.option.target == TargetType.AllMembersNotEquipped)
                {
                    foreach (var member in gameMain.data.party.Reserves)
                    {
                        if (CanUseSkillEffect(gameMain, null, member, skill))
                        {
                            effected = true;
                        }
                    }
                }
            }
            else
            {
                if (CanUseSkillEffect(gameMain, user, hero, skill))
                {
                    effected = true;
                }
            }
            
            // When no target would change, the cancel sound plays and nothing is paid, so a cast
            // that would do nothing costs nothing.
            if (!effected)
            {
                Audio.PlaySound(gameMain.se.cancel);
                return;
            }

            // Costs are taken once per cast, before the effects, however many targets are changed.
            PaySkillCostStatus(user, skill);

            // The item cost is taken by adding the negative of consumptionItemAmount to the
            // party's stock of consumptionItem.
            gameMain.data.party.AddItem(skill.option.consumptionItem, -skill.option.consumptionItemAmount, false, false);
            Audio.PlaySound(gameMain.se.skill);

            // The second pass repeats the same target selection with isTry false, so the effects
            // are really applied. The probe has already established that at least one target
            // changes.
            if (isAllTargets)
            {
                var index = 0;
                foreach (var member in gameMain.data.party.Players)
                {
                    if (selectableSkillStates[index] && SkillEffect(gameMain, user, member, skill, false))
                    {
                        effected = true;
                    }
                    index++;
                }

                if (skill.option.target == TargetType.AllMembersNotEquipped)
                {
                    foreach (var member in gameMain.data.party.Reserves)
                    {
                        if (SkillEffect(gameMain, user, member, skill, false))
                        {
                            effected = true;
                        }
                    }
                }
            }
            else
            {
                if (SkillEffect(gameMain, user, hero, skill, false))
                {
                    effected = true;
                }
            }
        }

        /// <summary>
        /// Runs SkillEffect in try mode, which reports whether the skill would change this hero and
        /// leaves all state untouched.
        /// </summary>
        internal static bool CanUseSkillEffect(GameMain gameMain, Hero user, Hero hero, NSkill skill)
        {
            return SkillEffect(gameMain, user, hero, skill, true);
        }

        /// <summary>
        /// Builds one net change per status ID from the fixed and percent entries in
        /// effectParamSettings plus the evaluated formulas in formulaDic, clamps it and adds it to
        /// the target's consumption values. A non-null effecter makes the call damage-capable:
        /// percent bases may read the effecter, negative consumption changes are scaled by the
        /// target's resistance, the clamp uses TotalMaxDamage, and applied amounts are summed into
        /// totalHealValueDic. In that case totalHealValueDic and drainPercentDic must both be
        /// supplied.
        /// </summary>
        private static bool Heal(
            GameMain gameMain,
            Hero target,
            EffectParamSettings effectParamSettings, Dictionary<Guid, string> formulaDic,
            Guid attribute, bool isTry,
            Hero effecter = null,
            Dictionary<Guid, int> totalHealValueDic = null,
            Dictionary<Guid, DamageDrainEffectParam> drainPercentDic = null)
        {
            bool effected = false;
            GameSettings gs = Catalog.sInstance.getGameSettings();

            bool isDamage = effecter != null;

            // Totals are kept per status guId, so several entries for the same status add together
            // before clamping.
            Dictionary<Guid,int> changeFixedValueDic = new Dictionary<Guid, int>();
            foreach (var p in effectParamSettings.GetConsumptionStatusValueChangeEffectParamList())
            {
                if (p.ChangeParam == 0)
                {
                    continue;
                }
                var info = gs.GetCastStatusParamInfo(p.Id, false);
                if (info == null)
                {
                    continue;
                }
                var changeValue = 0;
                switch (p.ChangeType)
                {
                    // Min contributes nothing, but it still creates a zero entry for its status;
                    // that entry is skipped later because its total is 0.
                    case Util.StatusChangeType.Min:
                        break;
                    case Util.StatusChangeType.Fixed:
                        changeValue = p.ChangeParam;
                        break;
                    case Util.StatusChangeType.Percent:
                        {
                            // The base status is read from the effecter only in the damage case
                            // and only when the base differs from the status being changed;
                            // otherwise it is read from the target. Example: ChangeParam 30 on a
                            // base of 200 gives 200 * 30 / 100 = 60. Integer division truncates,
                            // so 50 percent of 3 gives 1.
                            var refHero = isDamage && p.BaseStatusId != info.guId ? effecter : target;
                            changeValue = refHero.statusValue.GetStatus(p.BaseStatusId) * p.ChangeParam / 100;
                        }
                        break;
                    default:
                        break;
                }

                if (!changeFixedValueDic.ContainsKey(info.guId))
                {
                    changeFixedValueDic[info.guId] = 0;
                }
                changeFixedValueDic[info.guId] += changeValue;
            }

            // The keys are copied into an array first, so the loop can write back into the
            // dictionary while it walks the keys.
            Guid[] changeFixedValueKeys = changeFixedValueDic.Keys.ToArray();
            for (int i = 0; i < changeFixedValueKeys.Length; ++i)
            {
                Guid key = changeFixedValueKeys[i];
                int val = changeFixedValueDic[key];
                // Resistance scaling applies only to negative totals on consumption statuses, and
                // only when there is an effecter. Example: -100 with
                // ResistanceAttackAttributePercent returning 0.5 becomes -50, and the int cast
                // truncates toward zero.
                if (val < 0)
                {
                    StatusParamInfo info = gs.GetCastStatusParamInfo(key, false);
                    if (info.Consumption && effecter != null)
                    {
                        changeFixedValueDic[info.guId] = (int)(val * target.ResistanceAttackAttributePercent(attribute));
                    }
                }
            }

            // Formula results are truncated to int and added after the resistance step, so this
            // method never scales them by resistance.
            foreach (var kv in formulaDic)
            {
                var info = gs.GetCastStatusParamInfo(kv.Key, false);
                if (info == null)
                {
                    continue;
                }

                if (!changeFixedValueDic.ContainsKey(info.guId))
                {
                    changeFixedValueDic[info.guId] = 0;
                }
                changeFixedValueDic[info.guId] += (int)EvalFormula(gameMain, kv.Value, effecter, target, attribute);
            }

            // Without an effecter the range is 0 to 999999, so a negative total becomes 0 and is
            // skipped; only increases apply. With an effecter the range is symmetric around
            // TotalMaxDamage: at 500, a total of -800 becomes -500.
            int min = 0;
            int max = 999999;
            if (isDamage)
            {
                max = effecter.TotalMaxDamage;
                min = -max;
            }

            foreach (var kv in changeFixedValueDic)
            {
                var info = gs.GetCastStatusParamInfo(kv.Key, false);
                if (info == null)
                {
                    continue;
                }

                var val = Math.Max(Math.Min(kv.Value, max), min);
                if (val == 0)
                {
                    continue;
                }

                var isHeal = val > 0;
                if (isHeal)
                {
                    // A heal applies only while the current value is below the hero's statusValue
                    // for that status, and a reduction only while the current value is above 0.
                    // These checks only decide whether to apply; the amount added is still the
                    // clamped val.
                    if (!(target.statusValue.GetStatus(kv.Key) > target.consumptionStatusValue.GetStatus(kv.Key)))
                    {
                        continue;
                    }
                }
                else
                {
                    if (!(target.consumptionStatusValue.GetStatus(kv.Key) > 0))
                    {
                        continue;
                    }
                }

                // Try mode stops at the first status that would change, before anything is
                // written.
                if (isTry)
                {
                    return true;
                }

                // The value before the change is kept so that a drained reduction can be limited
                // to what the target had.
                var valueBeforeChange = target.consumptionStatusValue.GetStatus(kv.Key);
                target.consumptionStatusValue.AddStatus(kv.Key, val);
                if (isDamage)
                {
                    if (!isHeal)
                    {
                        if (drainPercentDic.ContainsKey(kv.Key))
                        {
                            // For a drained stat the recorded amount is capped at the target's
                            // value before the hit, so the amount passed on as drain is limited.
                            val = -Math.Min(-val, valueBeforeChange);
                        }
                    }
                    // The signed amount recorded for each status is added to a dictionary that the
                    // caller created, which may already hold entries.
                    if (!totalHealValueDic.ContainsKey(kv.Key))
                    {
                        totalHealValueDic[kv.Key] = 0;
                    }
                    totalHealValueDic[kv.Key] += val;
                }
                // The hitpoint and magicpoint fields follow the statuses whose Key is mhp and mmp.
                // If a hero's hitpoint rises above 0 while a dead condition is still set, the hero
                // is resurrected.
                switch (info.Key)
                {
                    case "mhp":
                        {
                            target.hitpoint = target.hitpoint + val;
                            if (target.hitpoint > 0 && target.IsDeadCondition())
                            {
                                target.Resurrection(true);
                            }
                        }
                        break;
                    case "mmp":
                        {
                            target.magicpoint = target.magicpoint + val;
                        }
                        break;
                    default:
                        // 残り値は相談したが現状は不要との事・・・
                        break;
                }

                effected = true;
            }

            return effected;
        }

        /// <summary>
        /// Cancels each listed condition that the hero currently has, skipping entries whose value
        /// is 0. Conditions the hero lacks are ignored, so a list that names only absent conditions
        /// reports no effect. In try mode it returns true at the first condition it could remove.
        /// </summary>
        private static bool recoveryListAssignImpl(GameMain gameMain, Hero hero, List<ConditionInfo> recoveryList, bool isTry)
        {
            bool effected = false;

            foreach (var conditionInfo in recoveryList)
            {
                if (conditionInfo.value == 0)
                {
                    continue;
                }
                if (!hero.conditionInfoDic.ContainsKey(conditionInfo.condition))
                {
                    continue;
                }
                if (isTry)
                {
                    return true;
                }

                hero.RecoveryCondition(gameMain.catalog, conditionInfo.condition, Condition.RecoveryType.Cancel);
                effected = true;
            }

            return effected;
        }

        /// <summary>
        /// Applies each listed condition whose value is nonzero. It does not check whether the hero
        /// already has the condition, so in try mode any nonzero entry counts as an effect.
        /// </summary>
        private static bool conditionAssignImpl(GameMain gameMain, Hero hero, List<ConditionInfo> assignList, bool isTry)
        {
            GameSettings gs = gameMain.catalog.getGameSettings();
            bool effected = false;

            foreach (ConditionInfo conditionInfo in assignList)
            {
                if (conditionInfo.value == 0)
                {
                    continue;
                }
                if (isTry)
                {
                    return true;
                }

                var condition = gameMain.catalog.getItemFromGuid(conditionInfo.condition) as Condition;
                // A dead-type condition is not set directly. Instead the HP status and hitpoint
                // are set to 0 and consistency is run.
                if (condition.IsDeadCondition)
                {
                    hero.consumptionStatusValue.SetStatus(gs.maxHPStatusID, 0);
                    hero.hitpoint = 0;
                    hero.consistency();
                }
                else
                {
                    hero.SetCondition(gameMain.catalog, conditionInfo.condition, true);
                }
                effected = true;
            }

            return effected;
        }

        /// <summary>
        /// Applies a skill's friendEffect to one hero in a fixed order: revival, HP/MP or status
        /// changes, condition removal, condition assignment, then a common event. In try mode each
        /// step returns true as soon as it would act. Event-target skills skip every per-hero step
        /// and can only act through the common event.
        /// </summary>
        internal static bool SkillEffect(GameMain gameMain, Hero user, Hero hero, NSkill skill, bool isTry)
        {
            bool effected = false;

            Catalog catalog = gameMain.catalog;
            var gs = catalog.getGameSettings();
            if (skill.friendEffect != null && skill.option.target != TargetType.Event)
            {
                NSkill.SkillEffect friendEffect = skill.friendEffect;

                // ExceptMe skills report no effect when the user has picked themselves.
                if (skill.option.target == TargetType.ExceptMe && user == hero)
                {
                    return false;
                }

                //Deadコンディションが有った場合はDeadを取る
                if (friendEffect.HasDeadCondition())
                {
                    // An effect that removes death revives a dead hero at HP 1. On a living hero,
                    // an onlyForDown skill fails at this point, before any other step runs.
                    if (hero.IsDeadCondition())
                    {
                        if (isTry)
                        {
                            return true;
                        }
                        // The status table and the hitpoint field are both set to 1, so they agree
                        // before Resurrection runs.
                        hero.consumptionStatusValue.SetStatus(gs.maxHPStatusID, 1);
                        hero.hitpoint = 1;
						hero.Resurrection(true);
                        effected = true;
                    }
                    else if (skill.option.onlyForDown)
                        return false;
                }

                // HP and MP changes are skipped for a hero who is still dead at this point.
                if (!hero.IsDeadCondition())
                {
                    // For old-style parameters, the HP gain is the fixed amount plus a percent of
                    // the target's maxHitpoint. When there is a user, it also adds percents of the
                    // user's magic and power and the formula result. Example: hitpoint 20 with
                    // hitpointPercent 10 on a maxHitpoint of 150 gives 20 + 15 = 35 before the
                    // user terms.
                    if (friendEffect.EffectParamSettings.UseOldEffectParam)
                    {
                        // HP
                        var hp = 0;
                        hp += friendEffect.hitpoint;
                        hp += hero.maxHitpoint * friendEffect.hitpointPercent / 100;
                        if (user != null)
                        {
                            hp += user.magic * friendEffect.hitpoint_magicPercent / 100;
                            hp += user.power * friendEffect.hitpoint_powerPercent / 100;
                            hp += (int)EvalFormula(gameMain, friendEffect.hitpointFormula, user, hero, skill.friendEffect.AttributeGuid);
                        }

                        // Dead消す時は生き返らなくてもDead消すだけ
                        if (hp > 0 && effected)
                        {
                            // The one point taken off accounts for the 1 HP already granted by the
                            // revive, so a 35-point heal right after a revive adds 34 and leaves
                            // the hero at 35.
                            hp--;
                        }

                        // The hero only has to be below maxHitpoint; the amount added here is not
                        // cut to reach it exactly.
                        if (hp > 0 && hero.hitpoint < hero.maxHitpoint)
                        {
                            if (isTry)
                            {
                                return true;
                            }
                            hero.hitpoint += hp;
                            hero.consumptionStatusValue.AddStatus(gs.maxHPStatusID, hp);

                            effected = true;
                        }

                        // MP
                        var mp = 0;
                        // MP uses only the fixed and percent terms; the user's stats and formulas
                        // play no part. It is written with AddSystemStatus, whereas HP uses
                        // AddStatus.
                        mp += friendEffect.magicpoint;
                        mp += hero.maxMagicpoint * friendEffect.magicpointPercent / 100;

                        if (mp > 0 && hero.magicpoint < hero.maxMagicpoint)
                        {
                            if (isTry)
                            {
                                return true;
                            }
                            hero.magicpoint += mp;
                            hero.consumptionStatusValue.AddSystemStatus(Catalog.sInstance.getGameSettings(), gs.maxMPStatusID, mp);

                            effected = true;
                        }
                    }
                    else
                    {
                        // For new-style parameters, the formula, attribute and drain entries are
                        // gathered first and passed to Heal with the user as effecter. When user
                        // is null, as for items, Heal applies increases only.
                        Dictionary<Guid, string> formulaDic = new Dictionary<Guid, string>();
                        Dictionary<Guid, int> totalHealValueDic = new Dictionary<Guid, int>();

                        Guid attributeGuid = Guid.Empty;
                        Dictionary<Guid, DamageDrainEffectParam> drainPercentDic = new Dictionary<Guid, DamageDrainEffectParam>();
                        foreach (EffectParamBase power in friendEffect.EffectParamSettings.GetEtcEffectParamList())
                        {
                            switch (power.Type)
                            {
                                case EffectParamBase.EffectType.Formula:
                                    FormulaEffectParamBase formulaEffectParam = power as FormulaEffectParamBase;
                                    if (formulaEffectParam != null && !string.IsNullOrEmpty(formulaEffectParam.Formula))
                                    {
                                        // A later formula for the same TargetId replaces an
                                        // earlier one.
                                        formulaDic[formulaEffectParam.TargetId] = formulaEffectParam.Formula;
                                    }
                                    break;
                                case EffectParamBase.EffectType.SkillAttribute:
                                    SkillAttributeEffectParam skillAttributeParam = power as SkillAttributeEffectParam;
                                    if (skillAttributeParam != null)
                                    {
                                        attributeGuid = skillAttributeParam.Id;
                                        // The weapon placeholder becomes the attack attribute of
                                        // the item in the first DamageEquipmentList entry, or
                                        // Guid.Empty when that entry holds no item. With no user,
                                        // the placeholder is passed on unchanged.
                                        if ((attributeGuid == SkillAttributeEffectParam.WeaponAttributeId) && (user != null))
                                        {
                                            attributeGuid = user.DamageEquipmentList[0]?.Item2?.AttackAttribute ?? Guid.Empty;
                                        }
                                    }
                                    break;
                                case EffectParamBase.EffectType.DamageDrain:
                                    DamageDrainEffectParam damageDrain = power as DamageDrainEffectParam;
                                    if (damageDrain != null && damageDrain.Percent != 0)
                                    {
                                        // At most one nonzero drain entry is allowed per TargetId,
                                        // because Add throws on a duplicate key.
                                        drainPercentDic.Add(damageDrain.TargetId, damageDrain);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        if (Heal(
                            gameMain, hero, friendEffect.EffectParamSettings, formulaDic,
                            attributeGuid, isTry, user, totalHealValueDic, drainPercentDic))
                        {
                            if (isTry)
                            {
                                return true;
                            }
                            effected = true;
                        }
                    }
                }

                // Condition removal and assignment run whether or not the hero is dead.
                if (recoveryListAssignImpl(gameMain, hero, friendEffect.RecoveryList, isTry))
                {
                    if (isTry)
                    {
                        return true;
                    }
                    effected = true;
                }

                if (conditionAssignImpl(gameMain, hero, friendEffect.AssignList, isTry))
                {
                    if (isTry)
                    {
                        return true;
                    }
                    effected = true;
                }

                // The consistency passes run only when effects are really applied, never in try
                // mode.
                if (!isTry)
                {
                    hero.consistency();
                    hero.MapBattleStatusConsistency();
                }
            }

            // The common event comes from option.commonExec for old-style parameters and from the
            // reference-ID parameter with key 1792 otherwise. Only the new style carries
            // KeepLayout.
            bool keepLayout = false;
            Guid commonEventGuid;
            if (skill.friendEffect.EffectParamSettings.UseOldEffectParam)
            {
                commonEventGuid = skill.option.commonExec;
            }
            else
            {
                var refIdParam = skill.friendEffect.EffectParamSettings.GetReferenceIdEffectParam(1792);
                commonEventGuid = (refIdParam == null) ? Guid.Empty : refIdParam.RefId;
                keepLayout = (refIdParam != null && refIdParam.KeepLayout);
            }
            // Once a target has started the event, IsCommonCalled stays set, so later targets of
            // the same cast skip this step.
            if ((commonEventGuid != Guid.Empty) && !IsCommonCalled)
            {
                if (isTry)
                {
                    // In try mode the event only has to exist in the catalog to count as an
                    // effect.
                    if (catalog.getItemFromGuid(commonEventGuid) != null)
                    {
                        return true;
                    }
                }
                else
                {
                    // State is recorded and effected is set only when ExecCommon returns a runner.
                    ScriptRunner ret = gameMain.mapScene.ExecCommon(commonEventGuid, false, "Execute From Skill");
                    if (ret != null)
                    {
                        IsCommonCalled = true;
                        IsCommonCalledKeepLayout = keepLayout;
                        LastCommonRunner = keepLayout ? ret : null;
                        effected = true;
                    }
                }
            }

            return effected;
        }

        public static bool UseItem(GameMain gameMain, int targetIndex, Party.ItemStack itemStack, bool isTry = false)
        {
            // Resolves the menu index to a party member through GetPlayerInMenu and uses the item
            // on that member.
            return UseItem(gameMain, gameMain.data.party.GetPlayerInMenu(targetIndex), itemStack, isTry);
        }

        /// <summary>
        /// Uses one item in order. A skill-backed item goes through SkillEffect with no user. A
        /// plain usable item applies stat gains, revival, HP/MP, conditions and a common event to
        /// hero. An evolution check then runs for either kind. If anything took effect, a
        /// consumable item loses one unit and an emptied stack is removed from the party; otherwise
        /// the cancel sound plays outside try mode.
        /// </summary>
        public static bool UseItem(GameMain gameMain, Hero hero, Party.ItemStack itemStack, bool isTry = false)
        {
            var catalog = gameMain.catalog;
            // A null or empty stack never has an effect.
            if (itemStack == null || itemStack.num == 0)
            {
                return false;
            }
            if (hero != null)
            {
                // When a hero is given, an item that hero cannot use fails before anything else is
                // checked.
                if (!hero.isAvailableItem(itemStack.item))
                {
                    return false;
                }
            }

            bool effected = false;
            if (itemStack.item.IsExpandableWithSkill)
            {
                NSkill itemSkill = gameMain.catalog.getItemFromGuid(itemStack.item.expendableWithSkill.skill) as NSkill;
                if (itemSkill != null)
                {
                    //戦闘のみスキル効果のアイテムは全体への有効とみなす
                    if (itemSkill.option.target == TargetType.AllMembers ||
                        itemSkill.option.target == TargetType.All ||
                        itemSkill.option.target == TargetType.AllMembersNotEquipped)
                    {
                        //全体への適用には別途対処を考慮し
                        foreach (var member in gameMain.data.party.Players)
                        {
                            // Area-target skill items are applied to all players with no user, so
                            // the chosen hero plays no part in picking targets here.
                            if (SkillEffect(gameMain, null, member, itemSkill, isTry))
                            {
                                if (isTry)
                                {
                                    return true;
                                }
                                effected = true;
                            }
                        }
                        if (itemSkill.option.target == TargetType.AllMembersNotEquipped)
                        {
                            foreach (var member in gameMain.data.party.Reserves)
                            {
                                if (SkillEffect(gameMain, null, member, itemSkill, isTry))
                                {
                                    if (isTry)
                                    {
                                        return true;
                                    }
                                    effected = true;
                                }
                            }
                        }
                    }
                    else if (hero != null)
                    {
                        // Single-target skill items need a hero; with hero null they do nothing.
                        if (SkillEffect(gameMain, null, hero, itemSkill, isTry))
                        {
                            if (isTry)
                            {
                                return true;
                            }
                            effected = true;
                        }
                    }
                }
            }
            else if (itemStack.item.IsExpandable && hero != null)
            {
                // Plain usable items need a hero, and the stat-gain, revive, heal and condition
                // steps all run on that hero.
                GameSettings gs = Catalog.sInstance.getGameSettings();

                NItem.Expendable exp = itemStack.item.expendable;

                // Stat gains are written both to this base status table and to itemEffect.
                StatusValue statusValue = hero.statusValue;

                Dictionary<Guid, string> formulaDic = new Dictionary<Guid, string>();

                var settings = itemStack.item.EffectParamSettings;
                //ステータス増加など
                foreach (EffectParamBase power in settings.EffectParamList)
                {
                    switch (power.Type)
                    {
                        case EffectParamBase.EffectType.SimpleStatusChange:
                            {
                                StatusChangeEffectParam statusChange = power as StatusChangeEffectParam;
                                if (statusChange.ChangeParam != 0)
                                {
                                    StatusParamInfo info = gs.GetCastStatusParamInfo(statusChange.StatusId, false);
                                    if (info != null)
                                    {
                                        // In try mode any nonzero change to a known status counts,
                                        // whatever the current value.
                                        if (isTry)
                                        {
                                            return true;
                                        }

                                        // The amount comes from the current base value, the
                                        // entry's parameter and its change type through
                                        // Util.CalcStatusChangeValue.
                                        int val = Util.CalcStatusChangeValue(
                                            statusValue.GetStatus(statusChange.StatusId),
                                            statusChange.ChangeParam,
                                            statusChange.ChangeType
                                            );
                                        hero.itemEffect.statusValue.AddStatus(statusChange.StatusId, val);

                                        statusValue.AddStatus(statusChange.StatusId, val);

                                        // These six keys also have dedicated hero fields, which
                                        // are changed together with their itemEffect counterparts
                                        // so that they match the status table.
                                        switch (info.Key)
                                        {
                                            case "mhp":
                                                hero.itemEffect.maxHitpoint += val;
                                                hero.maxHitpoint += val;
                                                break;
                                            case "mmp":
                                                hero.itemEffect.maxMagicpoint += val;
                                                hero.maxMagicpoint += val;
                                                break;
                                            case "atk":
                                                hero.itemEffect.power += val;
                                                hero.power += val;
                                                break;
                                            case "mgc":
                                                hero.itemEffect.magic += val;
                                                hero.magic += val;
                                                break;
                                            case "def":
                                                hero.itemEffect.vitality += val;
                                                hero.vitality += val;
                                                break;
                                            case "spd":
                                                hero.itemEffect.speed += val;
                                                hero.speed += val;
                                                break;
                                            default:
                                                //残り値は相談したが現状は不要との事・・・
                                                break;
                                        }

                                        effected = true;
                                    }
                                }
                            }
                            break;
                        case EffectParamBase.EffectType.Formula:
                            {
                                // Only Add-type formulas are collected. Heal later evaluates them
                                // with no effecter, so an a. token resolves to 0.
                                var variationParam = power as ConsumptionValueFormulaEffectParam;
                                if (variationParam != null &&
                                    variationParam.FormulaType == ConsumptionValueFormulaEffectParam.FormulaEffectType.Add &&
                                    !string.IsNullOrEmpty(variationParam.Formula))
                                {
                                    formulaDic[variationParam.TargetId] = variationParam.Formula;
                                }
                            }
                            break;
                    }
                }

                // An item that removes death works only on a dead hero. On a living hero the whole
                // use fails here, even if the item would also heal.
                if (exp.HasRecoveryDeadCondition(catalog))
                {
                    //Deadコンディションが有ったらDeadのみを取れる
                    if (hero != null && hero.IsDeadCondition())
                    {
                        if (isTry)
                        {
                            return true;
                        }
                        hero.consumptionStatusValue.SetStatus(gs.maxHPStatusID, 1);
                        hero.hitpoint = 1;
						hero.Resurrection(true);
                        effected = true;
                    }
                    else
                    {
                        return false;
                    }
                }

                //死んでたらHP、MPは回復できない
                if ((hero != null) && !hero.IsDeadCondition())
                {
                    // Old-style items use only the fixed amount and a percent of the maximum, with
                    // no user terms. Example: hitpoint 50 with hitpointPercent 20 on a maxHitpoint
                    // of 200 gives 50 + 40 = 90.
                    if (settings.UseOldEffectParam)
                    {
                        // HP

                        var hp = 0;
                        hp += exp.hitpoint;
                        hp += hero.maxHitpoint * exp.hitpointPercent / 100;

                        // Dead消す時は生き返らなくてもDead消すだけ
                        if (hp > 0 && effected)
                        {
                            hp--;
                        }

                        if (hp > 0 && hero.hitpoint < hero.maxHitpoint)
                        {
                            if (isTry)
                            {
                                return true;
                            }
                            hero.hitpoint += hp;
                            hero.consumptionStatusValue.AddStatus(gs.maxHPStatusID, hp);

                            effected = true;
                        }

                        // MP
                        var mp = 0;
                        mp += exp.magicpoint;
                        mp += hero.maxMagicpoint * exp.magicpointPercent / 100;

                        if (mp > 0 && hero.magicpoint < hero.maxMagicpoint)
                        {
                            if (isTry)
                            {
                                return true;
                            }
                            hero.magicpoint += mp;
                            hero.consumptionStatusValue.AddSystemStatus(gs, gs.maxMPStatusID, mp);

                            effected = true;
                        }
                    }
                    else
                    {
                        // New-style items call Heal without an effecter or attribute, so only
                        // increases apply and there is no resistance scaling or damage cap.
                        if (Heal(gameMain, hero, settings, formulaDic, Guid.Empty, isTry))
                        {
                            if (isTry)
                            {
                                return true;
                            }
                            effected = true;
                        }
                    }
                }

                //条件のクリア
                if (recoveryListAssignImpl(gameMain, hero, exp.RecoveryList, isTry))
                {
                    if (isTry)
                    {
                        return true;
                    }
                    effected = true;
                }

                //条件設定
                if (conditionAssignImpl(gameMain, hero, settings.GetAttachConditionList(), isTry))
                {
                    if (isTry)
                    {
                        return true;
                    }
                    effected = true;
                }


                // Outside try mode the hero is refreshed whether or not anything changed.
                if (!isTry)
                {
                    hero.consistency();
                    hero.refreshEquipmentEffect(true, true);
                    hero.refreshConditionEffect(true);
                    hero.MapBattleStatusConsistency();
                }


                // Unlike the skill path, this path does not check IsCommonCalled. KeepLayout is
                // still read from the reference-ID parameter with key 1792, while the event ID
                // comes from exp.commonExec.
                if (exp.commonExec != Guid.Empty)
                {
                    if (isTry)
                    {
                        if (catalog.getItemFromGuid(exp.commonExec) != null)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        ReferenceIdEffectParam refIdParam = itemStack.item.EffectParamSettings.GetReferenceIdEffectParam(1792);
                        bool keepLayout = (refIdParam != null && refIdParam.KeepLayout);
                        ScriptRunner ret = gameMain.mapScene.ExecCommon(exp.commonExec, false, "Execute From Item");
                        if (ret != null)
                        {
                            IsCommonCalled = true;
                            IsCommonCalledKeepLayout = keepLayout;
                            LastCommonRunner = keepLayout ? ret : null;
                            effected = true;
                        }
                    }
                }
            }

            // This check runs for both item kinds. A successful evolution counts as an effect, so
            // the item is then consumed.
            if ((hero != null) && (hero.rom.EvolutionItem == itemStack.item.guId) && (hero.rom.level >= hero.rom.EvolutionLevel) && (hero.rom.EvolutionVisual != Guid.Empty) && (hero.rom.guId != hero.rom.EvolutionVisual))
            {
                // 設定していれば
                // 使用アイテムが進化アイテム
                // Lvが進化レベル
                // 進化後ロムが有効 かつ 現ロムと同じじゃない場合に、
                // ロム入れ替え
                if (isTry)
                {
                    return true;
                }
                hero.Evolution(catalog, gameMain.data);

                // The party and map sprites are refreshed only when a map scene exists.
                if(gameMain.mapScene != null)
                {
                    gameMain.mapScene.menuWindow.RefreshPartyChr();
                    gameMain.mapScene.RefreshHeroMapChr();
                }
                effected = true;
            }

            if (effected)
            {
                if (!isTry)
                {
                    Audio.PlaySound(gameMain.se.item);
                }
                // A non-consumable item keeps its count after taking effect. The stack is removed
                // only when the count has reached zero.
                if (itemStack.item.Consumption)
                {
                    itemStack.num--;
                }
                if (itemStack.num == 0)
                {
                    gameMain.data.party.RemoveItem(itemStack);
                }
            }
            else if (!isTry)
            {
                // A use with no effect consumes nothing and plays the cancel sound.
                Audio.PlaySound(gameMain.se.cancel);
            }

            return effected;
        }

        /// <summary>
        ///  アイテムがメニュー、戦闘画面間のみで効果発動するものかどうか
        /// </summary>
        internal static bool IsInstantItem(Catalog catalog, NItem item)
        {
            // Only skill-backed items can be instant, and the answer is delegated to
            // IsInstantSkill for the linked skill.
            if (item == null || !item.IsExpandableWithSkill)
            {
                return false;
            }
            var itemSkill = catalog.getItemFromGuid(item.expendableWithSkill.skill) as NSkill;
            return IsInstantSkill(catalog, itemSkill);
        }

        /// <summary>
        ///  スキルがメニュー、戦闘画面間のみで効果発動するものかどうか
        /// </summary>
        internal static bool IsInstantSkill(Catalog catalog, NSkill skill)
        {
            // A skill counts as instant only when its target is Event and its common-event ID,
            // chosen the same way as in SkillEffect, resolves to an Event in the catalog.
            Guid commonEventGuid;
            if (skill.friendEffect.EffectParamSettings.UseOldEffectParam)
            {
                commonEventGuid = skill.option.commonExec;
            }
            else
            {
                var refIdParam = skill.friendEffect.EffectParamSettings.GetReferenceIdEffectParam(1792);
                commonEventGuid = (refIdParam == null) ? Guid.Empty : refIdParam.RefId;
            }
            return (skill.option.target == TargetType.Event && catalog.getItemFromGuid(commonEventGuid) is Event);
        }

        internal static float EvalFormula(GameMain gameMain, string formula, Hero user, Hero target, Guid attackAttribute)
        {
            // Each evaluation is logged before the formula is tokenized and reordered into reverse
            // Polish notation.
            GameMain.PushLog(DebugDialog.LogEntry.LogType.EVENT, "Effect Formula", formula);
            List<string> words = Util.ParseFormula(formula);
            words = Util.SortToRPN(words);
            try
            {
                return CalcRPN(gameMain, words, user, target, attackAttribute);
            }
            catch (InvalidOperationException)
            {
                GameMain.PushLog(DebugDialog.LogEntry.LogType.EVENT, "Effect Formula", "Invalid formula / " + formula);
                Logger.Put("Effect Formula - Invalid formula / " + formula);
                return 0;
            }
        }

        private static float CalcRPN(GameMain gameMain, List<string> words, Hero user, Hero target, Guid attackAttribute)
        {
            // The leading 0 makes an empty token list return 0 and lets one surplus operator pop 0
            // instead of failing. For the tokens 3 4 + 2 * the stack goes 0, then 0 3, then 0 3 4,
            // then 0 7, then 0 7 2, then 0 14, and 14 is returned.
            var stack = new Stack<float>();
            stack.Push(0);
            foreach (var word in words)
            {
                switch (word)
                {
                    case "min":
                        stack.Push(Math.Min(stack.Pop(), stack.Pop()));
                        break;
                    case "max":
                        stack.Push(Math.Max(stack.Pop(), stack.Pop()));
                        break;
                    case "clamp":
                        // The pops take the most recently pushed operand as the value, the one
                        // before it as the minimum and the earliest of the three as the maximum.
                        stack.Push(MathHelper.Clamp(stack.Pop(), stack.Pop(), stack.Pop()));
                        break;
                    case "rand":
                        {
                            var v2 = stack.Pop();
                            var v1 = stack.Pop();
                            // GetRandom receives the larger operand first and the smaller second,
                            // so the order of the operands makes no difference.
                            stack.Push(gameMain.mapScene.GetRandom(Math.Max(v1, v2), Math.Min(v1, v2)));
                        }
                        break;
                    case "*":
                        stack.Push(stack.Pop() * stack.Pop());
                        break;
                    case "/":
                        {
                            // The divisor is the top of the stack, which is the operand pushed
                            // last.
                            var val = stack.Pop();
                            try
                            {
                                // Float division by zero does not throw DivideByZeroException; it
                                // would yield infinity or NaN, so a zero divisor gives 0 here.
                                var dividend = stack.Pop();
                                stack.Push(val == 0 ? 0 : dividend / val);
                            }
                            catch (DivideByZeroException e)
                            {
                                MessageBox.Show(e.Message, Properties.Resources.str_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                stack.Push(0);
                            }
                        }
                        break;
                    case "%":
                        {
                            var val = stack.Pop();
                            try
                            {
                                // As with division, a float remainder by zero would give NaN, so
                                // a zero divisor gives 0 here too.
                                var dividend = stack.Pop();
                                stack.Push(val == 0 ? 0 : dividend % val);
                            }
                            catch (DivideByZeroException e)
                            {
                                MessageBox.Show(e.Message, Properties.Resources.str_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                stack.Push(0);
                            }
                        }
                        break;
                    case "+":
                        stack.Push(stack.Pop() + stack.Pop());
                        break;
                    case "-":
                        {
                            var val = stack.Pop();
                            // The top operand is the one subtracted, so the tokens 10 3 - give 7.
                            stack.Push(stack.Pop() - val);
                        }
                        break;
                    case ",":
                        // 渡す前に消されているっぽいので何もしない
                        break;
                    default:
                        {
                            float ret;
                            // Numbers are parsed with the invariant culture, so the decimal
                            // separator is a dot whatever the system locale. Any other token is
                            // resolved as a hero stat or a variable.
                            if (float.TryParse(word, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out ret))
                            {
                                stack.Push(ret);
                            }
                            else
                            {
                                stack.Push(parseBattleNum(word, user, target, attackAttribute));
                            }
                        }
                        break;
                }
            }

            return stack.Pop();
        }

        /// <summary>
        /// An a. prefix reads from the user and a b. prefix from the target; the rest of the token
        /// picks the value. When the referenced hero is null, or the token matches no form, the
        /// result is 0.
        /// </summary>
        private static float parseBattleNum(string word, Hero user, Hero target, Guid attackAttribute)
        {
            Hero refChar = null;
            if (word.StartsWith("a."))
            {
                refChar = user;
            }
            else if (word.StartsWith("b."))
            {
                refChar = target;
            }
            if (refChar != null)
            {
                word = word.Substring(2, word.Length - 2);
                switch (word)
                {
                    case "hp":
                        return refChar.hitpoint;
                    case "mp":
                        return refChar.magicpoint;
                    case "mhp":
                        return refChar.maxHitpoint;
                    case "mmp":
                        return refChar.maxMagicpoint;
                    case "atk":
                        return refChar.power;
                    case "def":
                        return refChar.vitality;
                    case "spd":
                        return refChar.speed;
                    case "mgc":
                        return refChar.magic;
                    case "eatk":
                        return refChar.elementAttack;
                    case "edef":
                        // edef turns the hero's defense percent for the attack attribute into a
                        // multiplier: 25 gives 1 - 0.25 = 0.75, and with no entry the result is 1.
                        if (!refChar.ElementDefense.ContainsKey(attackAttribute))
                        {
                            return 1.0f;
                        }
                        return 1 - (refChar.ElementDefense[attackAttribute] / 100.0f);
                    case "guard":
                    // guard and charge always read as 1.
                    case "charge":
                        return 1;
                    default:
                        // Any other name is read through GetStatus using the game settings.
                        return refChar.GetStatus(Catalog.sInstance.getGameSettings(), word);
                }
            }
            // A token written as \$[name] reads a system variable. The Substring drops the
            // three-character prefix and the closing bracket, so \$[count] yields the name count.
            if (word.StartsWith(@"\$["))
            {
                string variable = word.Substring(3, word.Length - 4);
                return (float)GameMain.instance.data.system.GetVariable(variable);
            }

            return 0;
        }
    }
}

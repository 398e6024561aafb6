/*
 * Upgrades the contents of a loaded Catalog in place and seeds its default attributes and
 * conditions. Every method is static and works by adding, deleting or rewriting catalog items and
 * script commands. The per-event converters walk an Event's sheets, resolve each sheet's script
 * through catalog.getItemFromGuid, and edit its commands. Camera conversion runs from
 * funcCameraConvertToNewFunc through convertCommand to getOrCreateSpotForCamera and
 * createNewSpotForCamera. funcCommandConvert reads the static Catalog.sLoadRomVersion, so it has
 * to run while that value still describes the data being converted. createNewName and
 * CreateNewName build unique names by adding numeric suffixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using Attribute = Mellero.Common.Rom.Attribute;

namespace Mellero.Engine
{
    public partial class DataConverter
    {
        /// <summary>
        /// 複数のアイテムから参照されるイベントの複製対応
        /// </summary>
        private static void convertDuplicateEvents(Catalog inCatalog)
        {
            // The second argument is passed as true. Each entry is then checked as IDatabaseItem
            // and as RomItem, so an entry matching neither is skipped.
            var events = inCatalog.getFilteredItemList(typeof(NItem), true);
            // Event guids already claimed by an earlier item. The first item to reference an event
            // keeps the original, and every later item that references the same guid gets its own
            // copy.
            var eventRefs = new List<Guid>();
            foreach (var rom in events)
            {
                IDatabaseItem item = rom as IDatabaseItem;
                if (item != null)
                {
                    RomItem basic = rom as RomItem;
                    if (basic != null)
                    {
                        var guid = basic as RomItem;
                        // A repeat reference. The item is given a cloned event so that edits made
                        // through one item do not reach another. Example: if items A, B and C all
                        // reference event E, A keeps E while B and C each get a new clone.
                        if (eventRefs.Contains(item.EventRef))
                        {
                            var original = inCatalog.getItemFromGuid(item.EventRef);
                            // If the referenced guid does not resolve, the item keeps its
                            // reference unchanged and nothing is cloned.
                            if (original != null)
                            {     
                                //　複製イベント作成
                                var newIdDic = new Dictionary<Guid, Mellero.Common.Rom.RomItem>();
                                Mellero.Common.Rom.Event newEvent = RomItem.Clone<Mellero.Common.Rom.Event>(original);
                                // The clone is keyed by its guid as it stands before the fresh
                                // guid is assigned. basic.ChangeId then swaps the item's reference
                                // to that old guid for the new event object.
                                newIdDic.Add(newEvent.guId, newEvent);
                                newEvent.guId = Guid.NewGuid();
                                // Ties the clone to the item that now owns it. The clone is also
                                // listed in the game settings' sourceEvents before it is added to
                                // the catalog.
                                newEvent.ParentGuid = guid.guId;
                                inCatalog.getGameSettings().sourceEvents.Add(newEvent.guId);
                                inCatalog.addItem(newEvent, Catalog.OVERWRITE_RULES.OVERWRITE);

                                //　複製イベントの更新
                                basic.ChangeId(newIdDic);
                                // The same dictionary is reused for the scripts. Clearing it keeps
                                // the event mapping out of the later newEvent.ChangeId call.
                                newIdDic.Clear();

                                // スクリプトの複製
                                foreach (var s in newEvent.sheetList)
                                {
                                    // Each sheet script is cloned under a fresh guid and recorded
                                    // as old guid to new script. Sheets whose script does not
                                    // resolve to a Script are left pointing at the shared script.
                                    var script = inCatalog.getItemFromGuid(s.script) as Mellero.Common.Rom.Script;
                                    if (script != null)
                                    {
                                        var newScript = RomItem.Clone<Mellero.Common.Rom.Script>(script);
                                        newIdDic.Add(newScript.guId, newScript);
                                        newScript.guId = Guid.NewGuid();
                                        inCatalog.addItem(newScript, Catalog.OVERWRITE_RULES.OVERWRITE);                                        
                                    }
                                }

                                // スクリプト中のイベント参照や、defineしたものを複製したものへ差し替え
                                newEvent.ChangeId(newIdDic);
                            }
                        }
                        else
                        {
                            eventRefs.Add(item.EventRef);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Runs only when the catalog's last editor version is lower than 1.7.1.0. In that case bit
        /// value 8 is ORed into the option of every COLLISION condition whose index is 0, in every
        /// sheet of the event.
        /// </summary>
        private static void collisitonConditionConvert(Catalog catalog, Event ev)
        {
            if (Util.isLowerEditorVersion(Util.getLastEditorVersion(catalog), new Util.EditorVersion(1, 7, 1, 0)))
            {
                foreach (Event.Sheet sheet in ev.sheetList)
                {
                    foreach (Event.Condition cond in sheet.condList)
                    {
                        if (cond.type == Event.Condition.Type.COLLISION && cond.index == 0)
                        {
                            // A bitwise OR, so running this a second time leaves option unchanged,
                            // and the other bits are kept.
                            cond.option |= 8;
                        }
                    }
                }
            }
        }


        /////////////////////////////////////////////////////////////////
        ///
        /// <summary>
        /// 不正なモーション名をクリア
        /// </summary>
        private static void ClearUnknownMotionName(Catalog inCatalog)
        {
            // Scans every catalog item. A motion name is blanked whenever its companion motion
            // guid is Guid.Empty, so names with no resolved guid do not survive.
            var fullList = inCatalog.getFullList();
            foreach (var rom in fullList)
            {
                var item = rom as Mellero.Common.Rom.NItem;
                if (item != null)
                {
                    if (item.WeaponDataMotionGuid == Guid.Empty)
                    {
                        item.WeaponDataMotion = "";
                    }
                }
                else
                {
                    var skill = rom as Mellero.Common.Rom.NSkill;
                    if (skill != null)
                    {
                        if (skill.OptionDataMotionGuid == Guid.Empty)
                        {
                            // "%%USE_ATTACK_MOTION" is a marker value that is kept even without a
                            // guid. StandByMotion is still cleared whenever the option motion guid
                            // is empty.
                            if (skill.OptionDataMotion != "%%USE_ATTACK_MOTION")
                            {
                                skill.OptionDataMotion = "";
                            }
                            skill.StandByMotion = ""; ;
                        }
                    }
                    else
                    {
                        var condition = rom as Mellero.Common.Rom.Condition;
                        if (condition != null)
                        {
                            if (condition.MotionGuid == Guid.Empty)
                            {
                                condition.Motion = ""; ;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns inPrefix if no item has that name, otherwise the first free name among
        /// inPrefix_0, inPrefix_1 and so on. Example: with "Foo" and "Foo_0" taken, the result is
        /// "Foo_1".
        /// </summary>
        private static string createNewName(string inPrefix, List<RomItem> inRomList)
        {
            string name = inPrefix;
            int i = 0;
#pragma warning disable 619
            // The lambda captures name by reference, so each pass tests the candidate built on the
            // previous pass.
            while (inRomList.FindIndex(x => x.name == name) >= 0)
#pragma warning restore 619
            {
                name = inPrefix + "_" + i.ToString();
                ++i;
            }
            return name;
        }

        /// <summary>
        /// Creates one Attribute for each predefined attribute guid and overwrites any catalog item
        /// with that guid, so running it again resets those attributes to these defaults.
        /// </summary>
        public static void createDefaultAttribute(Catalog catalog)
        {
            GameSettings.Glossary glossary = catalog.getGameSettings().glossary;
            // Parallel arrays giving the x and y icon cell for each attribute, indexed by the loop
            // counter i.
            byte[] sAttrIconIndecis = new byte[] { 4, 6, 8, 6, 13, 14 };
            byte[] sAttrIconIndexY = new byte[] { 2, 3, 2, 2, 3, 3 };
            for (int i = 0; i < Attribute.predefinedAttributes.Length; ++i)
            {
                Attribute attr = new Attribute();

                attr.guId = Attribute.predefinedAttributes[i];
                // Maps the attribute's position to its glossary.attrNames slot. The first six use
                // slots 1 to 6, and later ones start at 13. Examples: i=0 gives 1, i=5 gives 6,
                // i=6 gives 13.
                int id = (i < 6) ? (i + 1) : (13 + (i - 6));
                attr.name = glossary.attrNames[id];
                attr.icon.guId = new Guid("{72809D66-6EAC-444A-A057-DE91678BFA6E}");
                attr.icon.x = sAttrIconIndecis[i];
                attr.icon.y = sAttrIconIndexY[i];

                catalog.addItem(attr, Catalog.OVERWRITE_RULES.OVERWRITE);
            }
        }

        /// <summary>
        /// Builds the default conditions and overwrites any existing item with the same predefined
        /// guid. Shared defaults are set first, and the switch overrides them for each condition.
        /// </summary>
        public static void createDefaultCondition(Catalog catalog)
        {
            GameSettings.Glossary glossary = catalog.getGameSettings().glossary;
            // Sets the order in which conditions are created. Index 3 is created first, then 0, 1,
            // 2, 4 and 5. Each value j selects both the predefined guid and the switch case.
            int[] sConditionList = new int[] { 3, 0, 1, 2, 4, 5 };
            Guid KO_MOTION_GUID = new Guid("E234423C-6E02-41CC-A092-70FEFA23C460");
            for (int i = 0; i < sConditionList.Length; ++i)
            {
                int j = sConditionList[i];
                Condition cond = new Condition();

                cond.EffectParamSettings.UseOldEffectParam = true;

                cond.guId = Condition.predefinedConditions[j];
                // Condition names come from glossary.attrNames after the attribute names. Example:
                // j=0 reads slot 7 and j=3 reads slot 10. A j of 6 or more would start at slot 15.
                int id = (j < 6) ? (7 + j) : (15 + (j - 6));
                cond.name = glossary.attrNames[id];
                // Holds the name of an effect sprite. Case 3 leaves it null, so no effect is
                // looked up for that condition.
                String eff = null;
                cond.icon.guId = new Guid("{72809D66-6EAC-444A-A057-DE91678BFA6E}");
                cond.stack = Condition.StackType.Once;
                cond.battleFinished = false;
                cond.textColor = Color.White;
                cond.windowColor = Color.White;
                switch (j)
                {
                    case 0:	// "毒"
                        cond.icon.x = 0;
                        cond.icon.y = 3;
                        cond.slipDamage = true;
                        cond.battleSlipDamageCycle = 1;
                        cond.battleSlipDamageType = Condition.SlipDamageType.HpFLAT;
                        cond.battleSlipDamageParam = 10;
                        cond.mapSlipDamageCycle = 1;
                        cond.mapSlipDamageType = Condition.SlipDamageType.Percent;
                        cond.mapSlipDamageParam = 1;
                        eff = "Poison";

                        cond.messageForContinue = glossary.battle_poison;
                        cond.messageForFinished = glossary.battle_recover_poison;
                        cond.textColor = Color.MediumPurple;
                        break;
                    case 1:	// "眠り"
                        cond.icon.x = 11;
                        cond.icon.y = 2;
                        cond.MotionGuid = KO_MOTION_GUID;
                        cond.motion = "KO";
                        cond.actionDisabled = true;
                        cond.damageValue = 1;
                        cond.probabilityRate = 30;
                        cond.battleFinished = true;
                        eff = "Sleep";
                        cond.messageForContinue = glossary.battle_sleep;
                        cond.messageForFinished = glossary.battle_recover_sleep;

                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[4]); // "無防備状態"
                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[5]); // "混乱"
                        break;
                    case 2:	// "麻痺"
                        cond.icon.x = 12;
                        cond.icon.y = 2;
                        cond.MotionGuid = KO_MOTION_GUID;
                        cond.motion = "KO";
                        cond.actionDisabled = true;
                        cond.probabilityRate = 30;
                        cond.battleFinished = true;
                        eff = "Paralysis";
                        cond.messageForContinue = glossary.battle_paralysis;
                        cond.messageForFinished = glossary.battle_recover_paralysis;

                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[1]); // "眠り"
                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[4]); // "無防備状態"
                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[5]); // "混乱"
                        break;
                    case 3:	// "戦闘不能"
                        cond.icon.x = 15;
                        cond.icon.y = 2;
                        cond.MotionGuid = KO_MOTION_GUID;
                        cond.motion = "KO";
                        cond.deadCondition = true;
                        cond.stack = Condition.StackType.Single;
                        cond.actionDisabled = true;
                        cond.expRate = -100;

                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[0]); // "毒"
                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[1]); // "眠り"
                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[2]); // "麻痺"
                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[4]); // "無防備状態"
                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[5]); // "混乱"

                        // Only the finished message is set here. messageForContinue keeps the
                        // Condition's own default, and messageForAlly below copies that value.
                        cond.messageForFinished = glossary.battle_recover_dead;
                        cond.textColor = Color.IndianRed;
                        cond.windowColor = Color.Red;

                        break;
                    case 4:	// "無防備状態"
                        cond.icon.x = 13;
                        cond.icon.y = 2;
                        cond.attack = true;
                        cond.attackTarget = TargetType.SINGLE_ALLY;
                        cond.damageValue = 1;
                        cond.probabilityRate = 30;
                        cond.battleFinished = true;
                        eff = "Confusion";
                        cond.messageForContinue = glossary.battle_confusion;
                        cond.messageForFinished = glossary.battle_recover_confusion;

                        cond.EditReleaseConditionList.Add(Condition.predefinedConditions[5]); // "混乱"
                        break;
                    case 5: // "混乱"
                        cond.icon.x = 14;
                        cond.icon.y = 2;
                        cond.attack = true;
                        cond.attackTarget = TargetType.SINGLE_ENEMY;
                        cond.damageValue = 1;
                        cond.probabilityRate = 30;
                        cond.battleFinished = true;
                        eff = "Fascination";
                        cond.messageForContinue = glossary.battle_fascination;
                        cond.messageForFinished = glossary.battle_recover_fascination;

                        break;

                }

                // Copied after the switch, so every condition's ally message matches the continue
                // message its case chose.
                cond.messageForAlly = cond.messageForContinue;

                if (eff != null)
                {
                    // The sprite is found by name. If no NSprite with that name exists,
                    // cond.effect keeps whatever the new Condition started with.
                    RomItem effect = catalog.getItemFromName(eff, typeof(Mellero.Common.Resource.NSprite));
                    if (effect != null) cond.effect = effect.guId;
                }

                catalog.addItem(cond, Catalog.OVERWRITE_RULES.OVERWRITE);
            }
        }

        // 複数体のうち一体だけ実行
        private static void assignConvertedMonsterAttribute(Catalog catalog, Cast cast, Monster monster, Dictionary<string, Guid> cache)
        {
            // The six defense values, in the order of Attribute.predefinedAttributes. Position i
            // below becomes an affinity with predefined attribute i.
            int[] attrs = new int[]
            {
                monster.attrADefense,
                monster.attrBDefense,
                monster.attrCDefense,
                monster.attrDDefense,
                monster.attrEDefense,
                monster.attrFDefense,
            };

            if (attrs.All(v => v == 0))
            {
                // 属性なしの場合は割り当てる属性なし
                return;
            }

            // The cache key is the comma-joined values. Example: defenses {0, 50, 0, 0, -20, 0}
            // give "0,50,0,0,-20,0". Monsters with identical defenses therefore share one
            // cast-only Attribute within one cache dictionary.
            string key = String.Join(",", attrs);

            Guid attrGuid;
            if (!cache.TryGetValue(key, out attrGuid))
            {
                // キャッシュになければ新規に属性を作成する
                Attribute attr = new Attribute();

                // A new attribute is named after the first cast that needed it. Later casts
                // reusing it through the cache keep that name.
                attr.name = cast.name;
                attr.castOnly = true;

                for (int i = 0; i < attrs.Length; ++i)
                {
                    // Zero defenses produce no affinity entry, so the attribute lists only the
                    // nonzero values.
                    if (attrs[i] != 0)
                    {
                        Attribute.Affinity aff = new Attribute.Affinity();

                        aff.attribute = Attribute.predefinedAttributes[i];
                        aff.value = attrs[i];

                        attr.affinityList.Add(aff);
                    }
                }

                catalog.addItem(attr, Catalog.OVERWRITE_RULES.OVERWRITE);

                // Caches attr.guId as it stands after addItem, and that value is what gets
                // assigned to the cast.
                cache[key] = attr.guId;
                attrGuid = attr.guId;
            }

            // 作成した属性を割り当てる
            cast.AttrDefense = attrGuid;
        }

        /// <summary>
        /// Collapses a two-sheet event whose name starts with "イベントの移動制限" into one sheet. Every
        /// check below must pass: exactly two sheets, the second sheet has at least one condition,
        /// and that sheet's script holds only the SWITCH command that isSwitchOffOnlyScript
        /// accepts. Any other event is left untouched.
        /// </summary>
        private static void convertMovementRestrictionEvent(Catalog catalog, Event ev)
        {
            if (ev.name == null || !ev.name.StartsWith("イベントの移動制限"))
            {
                return;
            }

            if (ev.sheetList.Count != 2)
            {
                return;
            }

            var sheet = ev.sheetList[1];
            if (sheet.condList.Count == 0)
            {
                return;
            }

            if (!isSwitchOffOnlyScript(catalog.getItemFromGuid(sheet.script) as Script))
            {
                return;
            }

            // The second sheet's script is deleted from the catalog before the sheet itself is
            // removed, because its guid is only reachable through that sheet.
            catalog.deleteItem(sheet.script);

            ev.sheetList.RemoveAt(1);

            var firstSheet = ev.sheetList[0];

            // 制限していない場合の条件は特に使っていないのでスクリプト削除
            var firstSheetScript = catalog.getItemFromGuid(firstSheet.script) as Script;
            if (firstSheetScript != null)
            {
                // The first sheet keeps its script item, but every command in it is removed.
                firstSheetScript.commands.Clear();
            }

            // 制限していない場合の条件は移動制限されないようにする
            firstSheet.Collidable = false;
        }

        /// <summary>
        /// Ignores DUMMY commands and accepts only a script whose single remaining command is a
        /// SWITCH with at least two attributes, where attribute 1 is an IntAttr equal to 1. A null
        /// script returns false.
        /// </summary>
        private static bool isSwitchOffOnlyScript(Script script)
        {
            if (script == null)
            {
                return false;
            }

            var commands = script.commands.Where(c => c.type != Script.Command.FuncType.DUMMY).ToList();
            if (commands.Count != 1)
            {
                return false;
            }

            var command = commands[0];
            if (command.type != Script.Command.FuncType.SWITCH || command.attrList.Count < 2)
            {
                return false;
            }

            var ad = command.attrList[1] as Script.IntAttr;
            return ad != null && ad.value == 1;
        }

        /// <summary>
        /// For DIALOGUE commands, swaps each attribute that points at a SliceAnimationSet, or at a
        /// Face that can be converted into one, for a GfxResourceBase that wraps the set. The
        /// resource list is loaded once per event, while the map is searched again for each sheet.
        /// </summary>
        private static void funcDialogueConvert(Catalog catalog, Event ev)
        {
            List<RomItem> items = null;
            foreach (Event.Sheet sheet in ev.sheetList)
            {
                var script = catalog.getItemFromGuid(sheet.script) as Script;
                Map evMap = null;
                bool noMap = false;
                if (script != null)
                {
                    for (int i = 0; i < script.commands.Count && !noMap; ++i)
                    {
                        Script.Command cmd = script.commands[i];
                        if (cmd.type == Script.Command.FuncType.DIALOGUE)
                        {
                            var attrList = cmd.attrList;
                            for (int j = 0; j < attrList.Count; j++)
                            {
                                var guid = attrList[j].GetGuid();

                                // The lookup is tried as a SliceAnimationSet first. A Face is only
                                // turned into a set when no set has that guid.
                                var saset = catalog.getItemFromGuid<Mellero.Common.Resource.SliceAnimationSet>(guid);
                                if (saset == null)
                                {
                                    var face = catalog.getItemFromGuid<Mellero.Common.Resource.Face>(guid);
                                    if (face != null)
                                    {
                                        // The face is removed before conversion. If convert
                                        // returns null, the face is put back. If conversion
                                        // succeeds, the face stays deleted.
                                        catalog.deleteItem(face);
                                        saset = Mellero.Common.Resource.SliceAnimationSet.convert(face);
                                        if (saset == null)
                                        {
                                            // 対象がなくなったので戻す
                                            catalog.addItem(face, Catalog.OVERWRITE_RULES.OVERWRITE);
                                        }
                                    }
                                }
                                if (saset != null)
                                {
                                    if (items == null) items = catalog.getFilteredItemList<Mellero.Common.Resource.GfxResourceBase>();
                                    // Only the first map containing the event is used, and the
                                    // search happens once per sheet, on the first attribute that
                                    // needs it.
                                    if (evMap == null) evMap = Util.searchEventContainsMap(catalog, ev.guId); // 最初に見つかったマップでの都合
                                    if (evMap != null)
                                    {
                                        Mellero.Common.Resource.GfxResourceBase resourceGfx = null;
                                        foreach (Mellero.Common.Resource.GfxResourceBase item in items)
                                        {
                                            // Reuses an existing resource whose gfxResourceId
                                            // already points at this guid, so several dialogues
                                            // that share a face end up sharing one wrapper.
                                            if (item.gfxResourceId.getGuid() == guid)
                                            {
                                                resourceGfx = item;
                                                break;
                                            };
                                        }
                                        if (resourceGfx == null)
                                        {
                                            // The new wrapper takes the set's name, made unique
                                            // against the current resource list. It is added to
                                            // that list so later attributes find and reuse it.
                                            string newName = CreateNewName(items, saset.Name);
                                            resourceGfx = Catalog.createItem(Catalog.getTypeFromSignature((short)4392)) as Mellero.Common.Resource.GfxResourceBase;

                                            resourceGfx.name = newName;
                                            resourceGfx.category = saset.category;
                                            resourceGfx.gfxResourceId.setResource(saset);
                                            items.Add(resourceGfx);
                                            catalog.addItem(resourceGfx, Catalog.OVERWRITE_RULES.OVERWRITE);
                                        }
                                        ((Script.GuidAttr)attrList[j]).value = resourceGfx.guId;
                                        ev.templateInfo = ev.templateInfo.Replace(saset.guId.ToString(), resourceGfx.guId.ToString());
                                    }
                                    else
                                    {
                                        // マップで使われていないイベントはこのシートの変換を打ち切る
                                        noMap = true;
                                        // Leaves the attribute loop. Because noMap is set, the
                                        // command loop also stops, and this sheet's remaining
                                        // commands are not converted.
                                        break;
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites command attributes based on the loaded ROM version. Each command is handled in
        /// place, and the condition list is loaded at most once per event.
        /// </summary>
        private static void funcCommandConvert(Catalog catalog, Event ev)
        {
            List<RomItem> conditions = null;
            foreach (Event.Sheet sheet in ev.sheetList)
            {
                var script = catalog.getItemFromGuid(sheet.script) as Script;
                if (script != null)
                {
                    for (int i = 0; i < script.commands.Count; ++i)
                    {
                        Script.Command cmd = script.commands[i];
                        var attrList = cmd.attrList;
                        switch (cmd.type)
                        {
                            case Script.Command.FuncType.PARTY_LOSS:
                            case Script.Command.FuncType.ADD_FULL_RECOVERY:
                            case Script.Command.FuncType.CHECK_ANY_PARTY_CONDITION:
                            case Script.Command.FuncType.CHECK_ALL_PARTY_CONDITION:
                            case Script.Command.FuncType.ADD_CONDITION_BY_INDEX:
                            case Script.Command.FuncType.START_SPRITE_ANIMATION:
                            case Script.Command.FuncType.PLAYER_STATUS:
                            case Script.Command.FuncType.PLAYER_EQUIP:
                            case Script.Command.FuncType.PLAYER_SKILL:
                            case Script.Command.FuncType.PLAYER_NAME:
                            case Script.Command.FuncType.PLAYER_EXP:
                                
                                // For ROM versions below 50, when attribute 0 is a GuidAttr, zero
                                // IntAttrs are inserted at positions 0 and 2. Example: [guid, a,
                                // b] becomes [0, guid, 0, a, b].
                                if (Catalog.sLoadRomVersion < 50 && attrList[0] is Script.GuidAttr)
                                {
                                    attrList.Insert(0, new Script.IntAttr(0));

                                    attrList.Insert(2, new Script.IntAttr(0));

                                    // After the inserts, index 3 holds the old attribute 1. If
                                    // that value is nonzero, a trailing IntAttr(1) is appended.
                                    if (cmd.type == Script.Command.FuncType.ADD_FULL_RECOVERY && attrList.Count > 3 && attrList[3].GetInt() != 0)
                                    {
                                        attrList.Add(new Script.IntAttr(1));
                                    }
                                }
                                break;

                            case Script.Command.FuncType.SET_SCAN_RANGE:
                            case Script.Command.FuncType.SET_HEARING_RANGE:
                                // An integer range becomes a float divided by 100. Example: 250
                                // becomes 2.5. The check keeps a value that is already a float
                                // from being divided again.
                                if (attrList[0] is Script.IntAttr) attrList[0] = new Script.FloatAttr(attrList[0].GetInt() / 100.0f);
                                break;

                            case Script.Command.FuncType.PLAY_MOTION_OLD:
                                if (Catalog.sLoadRomVersion <= 9) cmd.type = Script.Command.FuncType.PLAY_MOTION;
                                break;

                            default:
                                break;
                        }

                        // Runs after the switch, so for ROMs below version 50 index 3 holds the
                        // shifted old attribute 1. That value is a position in the catalog's
                        // Condition list and is replaced by that condition's guid. An index at or
                        // past the list's count becomes Guid.Empty. Example: [0, guid, 0, 2]
                        // becomes [0, guid, 0, guid of the third condition].
                        if (cmd.type == Script.Command.FuncType.ADD_CONDITION_BY_INDEX && Catalog.sLoadRomVersion < 50
                          && attrList[3] is Script.IntAttr)
                        {
                            if (conditions == null) conditions = catalog.getFilteredItemList<Mellero.Common.Rom.Condition>();
                            int condIndex = attrList[3].GetInt();
                            attrList[3] = new Script.GuidAttr(condIndex < conditions.Count ? conditions[condIndex].guId : Guid.Empty);
                        }
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////

        internal static string CreateNewName(List<RomItem> inList, string inPrefix)
        {
            // The bare prefix is tried first, then prefix_0, prefix_1 and so on. A null prefix
            // skips the bare candidate, and string.Format turns null into an empty string, so the
            // names tried are "_0", "_1" and so on. Example: prefix "Face" with "Face" already
            // taken gives "Face_0".
            for (int suffix = 0; suffix < int.MaxValue; suffix++)
            {
                string newName;
                if (inPrefix != null && suffix == 0)
                {
                    newName = inPrefix;
                }
                else
                {
                    newName = string.Format("{0}_{1}", inPrefix, suffix);
                }
                if (inList.FindIndex((RomItem item) => item.name == newName) < 0)
                {
                    return newName;
                }
            }

            // Reached only if every suffix up to int.MaxValue is taken, and then the prefix is
            // returned unchanged.
            return inPrefix;
        }

        /// <summary>
        /// With no map, returns a spot that carries only the position. Otherwise reuses a map place
        /// whose X, Y and Z all match the position exactly, or adds a new camera place. The float
        /// comparison is exact, so a tiny difference creates a new place.
        /// </summary>
        public static Script.SpotAttr getOrCreateSpotForCamera(Event self, Map evMap, Vector3 pos)
        {
            if (evMap == null)
            {
                return new Script.SpotAttr(pos);
            }
            var pl = evMap.places.FirstOrDefault(p => p.pos.X == pos.X && p.pos.Z == pos.Z && p.pos.Y == pos.Y);
            if (pl != null)
            {
                return new Script.SpotAttr(evMap.guId, pl);
            }

            return new Script.SpotAttr(evMap.guId, createNewSpotForCamera(self, evMap, pos));
        }

        public static Map.Place createNewSpotForCamera(Event ev, Map map, Vector3 pos)
        {
            // With a map, the place is added to it through addPlace. With a null map, it is
            // constructed without being attached to anything.
            Map.Place newPlace = map != null ? map.addPlace(pos.X, pos.Y, pos.Z) : new Map.Place(map);
            newPlace.setType(Map.Place.PlaceType.CAMERA);
            newPlace.pos = pos;
            // With a null map the ?. operator yields null, and the name becomes "Camera /"
            // followed by the event name.
            newPlace.name = "Camera " + map?.name + "/" + ev.name;

            return newPlace;
        }

        private static void funcCameraConvertToNewFunc(Catalog catalog, Event ev)
        {
            foreach (Event.Sheet sheet in ev.sheetList)
            {
                var script = catalog.getItemFromGuid(sheet.script) as Script;

                if (script != null)
                {
                    for (int i = 0; i < script.commands.Count; ++i)
                    {
                        Script.Command cmd = script.commands[i];
                        if (cmd.type == Script.Command.FuncType.CAMERA)
                        {
                            // The map is searched again for each CAMERA command. convertCommand
                            // may insert a CAMERA_LOAD at i+1, and the loop then steps onto it,
                            // but that command is not CAMERA, so it is skipped.
                            Map evMap = Util.searchEventContainsMap(catalog, ev.guId);
                            if (evMap != null) // イベントが使われていない場合は変換しない
                            {
                                convertCommand(catalog, ev, script, i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the CAMERA command at index with a CAMERA_SETCONFIG. When the old format
        /// carried an angle, a CAMERA_LOAD is inserted right after it. Attributes are read in order
        /// through attrIndex, starting after the packed header.
        /// </summary>
        internal static void convertCommand(Catalog catalog, Event evRom, Script script, int index)
        {
            int attrIndex = 0;
            Script.Command cmd = script.commands[index];
            var format = cmd.attrList[attrIndex++].GetInt();
            // The low 8 bits of attribute 0 select the format, and the bits above give how many
            // setting attributes follow. Example: 0x0500 gives format 0 with 5 setting attributes.
            var SettingBytes = format >> 8;
            format &= 0xff;
            int attrStartIndex = attrIndex;

            Mellero.Common.Rom.ThirdPersonCameraSettings cs;
            bool loadSetting = false;
            bool polar = false;
            if (format == 0)
            { // トップダウン式
                loadSetting = true;
                polar = true;
                cs = new Mellero.Common.Rom.ThirdPersonCameraSettings();
                cs.angle.X = cmd.attrList[attrIndex++].GetFloat();
                cs.angle.Y = cmd.attrList[attrIndex++].GetFloat();
                cs.fov = cmd.attrList[attrIndex++].GetFloat();
                cs.distance = cmd.attrList[attrIndex++].GetFloat();
                // The near clip is read only if the header declares more settings than the format
                // has used so far. Example: format 0 with 5 settings has used 4 after distance,
                // and 5 > 4, so one more value is read as nearClip.
                if (SettingBytes > attrIndex - attrStartIndex)
                {
                    cs.nearClip = cmd.attrList[attrIndex++].GetFloat();
                }
            }
            else if (format == 1)
            { // Free Cameraスクリプト式
                loadSetting = true;
                polar = true;
                cs = new Mellero.Common.Rom.ThirdPersonCameraSettings();
                cs.angle.X = cmd.attrList[attrIndex++].GetFloat();
                cs.angle.Y = cmd.attrList[attrIndex++].GetFloat();
                cs.distance = 0.1f;
                cs.fov = cmd.attrList[attrIndex++].GetFloat();
                cs.eyeHeight = cmd.attrList[attrIndex++].GetFloat();
                if (SettingBytes > attrIndex - attrStartIndex)
                {
                    cs.nearClip  = cs.nearClip = cmd.attrList[attrIndex++].GetFloat();
                }
            }
            else if (format == 3)
            {
                loadSetting = true;
                cs = new Mellero.Common.Rom.ThirdPersonCameraSettings();
                cs.offset.X = cmd.attrList[attrIndex++].GetFloat();
                cs.offset.Y = cmd.attrList[attrIndex++].GetFloat();
                cs.offset.Z = cmd.attrList[attrIndex++].GetFloat();
                cs.angle.X = cmd.attrList[attrIndex++].GetFloat();
                cs.angle.Y = cmd.attrList[attrIndex++].GetFloat();
                cs.fov = cmd.attrList[attrIndex++].GetFloat();
                cs.distance = cmd.attrList[attrIndex++].GetFloat();
                if (SettingBytes > attrIndex - attrStartIndex)
                {
                    cs.nearClip = cmd.attrList[attrIndex++].GetFloat();
                }
            }
            else
            { // Free CameraScript変数式
                cs = new Mellero.Common.Rom.ThirdPersonCameraSettings();
                cs.distance = 0.1f;
                cs.fov = cmd.attrList[attrIndex++].GetFloat();
                cs.eyeHeight = cmd.attrList[attrIndex++].GetFloat();
                if (SettingBytes > attrIndex - attrStartIndex)
                {
                    cs.nearClip = cmd.attrList[attrIndex++].GetFloat();
                }
            }

            // skip unused command
            if (SettingBytes > 0)
            {
                // Jumps past every declared setting attribute, read or not, so time is always
                // found at attrStartIndex + SettingBytes. With SettingBytes of 0, time is read
                // right after the last field used.
                attrIndex = attrStartIndex + SettingBytes;
            }

            float time = cmd.attrList[attrIndex++].GetFloat();
            int easingType = 1;
            if (cmd.attrList.Count > attrIndex)
            {
                // The stored easing is shifted up by one. An easing value that is absent defaults
                // to 1.
                easingType = cmd.attrList[attrIndex++].GetInt() + 1;
            }

            // 旧コマンドから、新しいコマンドに変換
            Script.Command cmdSetConfig = new Script.Command();
            cmdSetConfig.type = Script.Command.FuncType.CAMERA_SETCONFIG;
            cmdSetConfig.pushAttr(cs.distance);
            cmdSetConfig.pushAttr(cs.fov);
            cmdSetConfig.pushAttr(cs.eyeHeight);
            cmdSetConfig.pushAttr(cs.nearClip);
            cmdSetConfig.pushAttr(time);
            cmdSetConfig.pushAttr(!loadSetting); // まぎわらわしいけど、指定しなければ使用するになるので not つけておく
            script.commands[index] = cmdSetConfig;

            if (loadSetting)
            {
                Script.Command cmdLoad = new Script.Command();
                cmdLoad.type = Script.Command.FuncType.CAMERA_LOAD;
                cmdLoad.pushAttr(easingType, false);
                cmdLoad.pushAttr(0, false);
                cmdLoad.pushAttr(time);
                // 0 is written for the polar formats 0 and 1, and 2 for format 3, which aims at a
                // spot built from cs.offset.
                cmdLoad.pushAttr(polar ? 0 : 2, false);
                if (polar)
                {
                    cmdLoad.pushAttr(0, false); // spot に使用しない
                }
                else
                {
                    // The spot attribute is added only when the event sits in a map. Format 3
                    // commands in events with no map get no spot attribute.
                    Map lookingMap = Util.searchEventContainsMap(catalog, evRom.guId);
                    if (lookingMap != null)
                    {
                        cmdLoad.attrList.Add(getOrCreateSpotForCamera(evRom, lookingMap, cs.offset));
                    }
                }
                cmdLoad.pushAttr(cs.angle.X);
                cmdLoad.pushAttr(cs.angle.Y);
                cmdLoad.pushAttr(cs.angle.Z);
                cmdLoad.pushAttr(true);
                // Inserted directly after the new CAMERA_SETCONFIG, which keeps the two commands
                // in order and next to each other.
                script.commands.Insert(index + 1, cmdLoad);
            }
        }

    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.Script.Command;

namespace Mellero.Engine
{
    /// <summary>
    /// Runs one event sheet's commands from the top, a few per frame: a command that opens a
    /// screen (message, choices, telop, shop, inn, battle, item trash, save, item menu, layout,
    /// name input) or waits holds the runner until it is done. Commands are nested by indent:
    /// after a branching command (CMD_IF_VARIABLE, CHOICES, INN, BATTLE,
    /// CHECK_ALL_PARTY_CONDITION, CHECK_ANY_PARTY_CONDITION) the deeper lines right after it run
    /// when its result is 0, and each BRANCH k at its indent starts the lines run when the result
    /// is k.
    /// </summary>
    public class ScriptRunner
    {
        public enum ScriptState
        {
            Stopped,
            Running,
            Finished,
        }

        public enum RemoveTrigger
        {
            NONE,
            ON_COMPLETE_CURRENT_LINE,
            ON_EXIT,
        }

        // What the current command waits for.
        enum Waiting
        {
            NONE,
            TIME,
            MESSAGE,
            CHOICES,
            TELOP,
            SHOP,
            INN,
            TRASH,
            BATTLE,
            RUNNER,
            SAVE,
            ITEM_MENU,
            LAYOUT,
            MOVE,
            JUMP,
            FADE,
            NAME,
            SLEEP,
        }

        static int sFrame;

        public MapScene owner;
        public MapCharacter mapChr;
        public Script script;
        public Guid key;
        public RomItem parentRom;
        public ScriptState state = ScriptState.Stopped;
        public RemoveTrigger removeTrigger;
        public Script.Command curCommand;

        int cur;
        int lastFrame = -1;
        bool finishedOnce;
        bool lockingPlayer;
        // A common event run by a line of another runner, which holds the player for it.
        bool nested;
        Waiting waiting;
        float waitTime;
        int messageId;
        Guid layoutGuid;
        // The last message was left open for what follows it.
        bool messageKept;
        ScriptRunner subRunner;
        // The walk, jump or scaling the current command waits for, and where a jump lands (it
        // comes down in waitTime).
        MapCharacterMoveMacro moveMacro;
        float landHeight;
        // FADE_BGM: the BGM's volume at the start and at the end of the fade, and its length.
        float fadeFrom, fadeTo, fadeTime;
        // PLAYER_NAME: the input window and the members it renames.
        InputStringLayoutWindow nameInput;
        List<Common.GameData.Hero> naming;

        public Script.Trigger Trigger => script.trigger;

        public ScriptRunner(MapScene owner, MapCharacter mapChr, Script script, Guid key, RomItem parentRom = null)
        {
            this.owner = owner;
            this.mapChr = mapChr;
            this.script = script;
            this.key = key;
            this.parentRom = parentRom;
        }

        public ScriptRunner(MapScene owner, MapCharacter mapChr, Script script, RomItem parentRom = null) : this(owner, mapChr, script, script.guId, parentRom)
        {
        }

        /// <summary>
        /// Called by the map scene once a frame, so a runner updated twice in a frame (by the
        /// scene and by a menu holding it) steps only once.
        /// </summary>
        internal static void NextFrame()
        {
            sFrame++;
        }

        bool isExclusive => script.trigger != Script.Trigger.COMMON_AUTO && script.trigger != Script.Trigger.ONCE_PARALLEL
            && script.trigger != Script.Trigger.EVERY && script.trigger != Script.Trigger.NOTHING;

        /// <summary>
        /// Starts from the top unless it is running; exclusive triggers lock the player until the
        /// end.
        /// </summary>
        public void Run()
        {
            if (state == ScriptState.Running)
                return;
            cur = 0;
            waiting = Waiting.NONE;
            state = ScriptState.Running;
            if (isExclusive && owner != null && !nested)
            {
                owner.LockControl();
                lockingPlayer = true;
            }
        }

        public bool isFinished()
        {
            return finishedOnce || state == ScriptState.Finished;
        }

        /// <summary>
        /// Runs commands until one waits or the script ends. Returns true when the script is not
        /// running after this call.
        /// </summary>
        public bool Update()
        {
            if (state != ScriptState.Running)
                return true;
            if (lastFrame == sFrame)
                return false;
            lastFrame = sFrame;

            for (int guard = 0; guard < 1000 && state == ScriptState.Running; guard++)
            {
                if (waiting != Waiting.NONE && !checkWaiting())
                    return false;
                if (removeTrigger == RemoveTrigger.ON_COMPLETE_CURRENT_LINE && cur > 0)
                {
                    end();
                    break;
                }
                if (cur >= script.commands.Count)
                {
                    // Parallel sheets that repeat start again next frame.
                    if ((script.trigger == Script.Trigger.COMMON_AUTO || script.trigger == Script.Trigger.EVERY) && removeTrigger == RemoveTrigger.NONE)
                    {
                        cur = 0;
                        finishedOnce = true;
                        return false;
                    }
                    end();
                    break;
                }
                curCommand = script.commands[cur++];
                exec(curCommand);
            }
            return state != ScriptState.Running;
        }

        void end()
        {
            finishedOnce = true;
            state = ScriptState.Stopped;
            curCommand = null;
            if (messageKept)
            {
                messageKept = false;
                owner.menuWindow.SetKeepMessageAndDialugue(false);
                owner.menuWindow.CloseMessage();
            }
            if (lockingPlayer)
            {
                lockingPlayer = false;
                owner.UnlockControl();
            }
            // Ended while it slept (SLPT): the other events run again.
            if (owner != null && owner.excludedScript == this)
                owner.ExclusionAllEvents(null, false);
            if (removeTrigger != RemoveTrigger.NONE && owner != null && owner.runnerDic.TryGetValue(key, out var me) && me == this)
                owner.runnerDic.Remove(key);
        }

        /// <summary>
        /// Stops the runner for good.
        /// </summary>
        public void finalize()
        {
            if (state == ScriptState.Running)
                end();
            subRunner?.finalize();
            state = ScriptState.Finished;
        }

        bool checkWaiting()
        {
            var menu = owner.menuWindow;
            bool done;
            switch (waiting)
            {
                case Waiting.TIME:
                    waitTime -= GameMain.getElapsedTime();
                    done = waitTime <= 0;
                    break;
                case Waiting.MESSAGE:
                    done = !menu.isQueuedMessage(messageId) && !menu.isQueuedDialogue(messageId);
                    if (done)
                        owner.HideDialogueFace();
                    break;
                case Waiting.CHOICES:
                    var result = menu.GetChoicesResult();
                    done = result != LayoutStateChoices.ChoicesSelecting;
                    if (done)
                        skipToBranch(result == LayoutStateChoices.ChoicesCancel ? -1 : result);
                    break;
                case Waiting.TELOP:
                    done = !menu.isVisibleTelop();
                    break;
                case Waiting.SHOP:
                    done = !menu.isVisibleShop();
                    break;
                case Waiting.TRASH:
                    done = !menu.isVisiblItemTrash();
                    break;
                case Waiting.INN:
                    done = !menu.isVisibleInn();
                    if (done)
                        finishInn(menu.DecidedStayingAtInn);
                    break;
                case Waiting.BATTLE:
                    done = !owner.isBattle;
                    if (done)
                        skipToBranch(battleBranch(owner.battleSequenceManager.GetBattleResult()));
                    break;
                case Waiting.RUNNER:
                    subRunner.Update();
                    done = subRunner.state != ScriptState.Running;
                    break;
                case Waiting.SAVE:
                    done = !menu.isVisibleSave();
                    break;
                case Waiting.ITEM_MENU:
                    done = !menu.isVisibleItemMenu();
                    break;
                case Waiting.LAYOUT:
                    done = !menu.isVisibleEvent(layoutGuid);
                    break;
                case Waiting.MOVE:
                    done = moveMacro.isCompleted;
                    break;
                case Waiting.JUMP:
                    // Up first, then down to where it took off.
                    done = false;
                    if (moveMacro.isCompleted)
                    {
                        moveMacro = MapCharacterMoveMacro.addYTweener(moveMacro.owner, waitTime, moveMacro.owner.pos.Y, landHeight, MapCharacterMoveMacro.UsingEasingFunction.EaseIn, true, false);
                        waiting = Waiting.MOVE;
                    }
                    break;
                case Waiting.FADE:
                    waitTime += GameMain.getElapsedTime();
                    done = waitTime >= fadeTime;
                    var bgm = Audio.GetNowBgm(false);
                    if (bgm != null)
                        bgm.sound.volume = (done ? fadeTo : fadeFrom + (fadeTo - fadeFrom) * waitTime / fadeTime) * Audio.getMasterBgmVolume();
                    break;
                case Waiting.NAME:
                    done = nameInput.isFinished;
                    if (done && nameInput.isDecided)
                    {
                        foreach (var hero in naming)
                            hero.name = nameInput.text;
                    }
                    break;
                case Waiting.SLEEP:
                    waitTime -= GameMain.getElapsedTime();
                    done = waitTime <= 0;
                    if (done)
                        owner.ExclusionAllEvents(null, false);
                    break;
                default:
                    done = true;
                    break;
            }
            if (done)
                waiting = Waiting.NONE;
            return done;
        }

        static int battleBranch(BattleEnum.BattleResultState result)
        {
            switch (result)
            {
                case BattleEnum.BattleResultState.Escape:
                case BattleEnum.BattleResultState.Escape_ToTitle:
                    return 1;
                case BattleEnum.BattleResultState.Lose_Continue:
                case BattleEnum.BattleResultState.Lose_GameOver:
                case BattleEnum.BattleResultState.Lose_Advanced_GameOver:
                    return 2;
                default:
                    return 0;
            }
        }

        // --- attributes ---

        static Script.Attr attr(Script.Command cmd, int index)
        {
            return index < cmd.attrList.Count ? cmd.attrList[index] : null;
        }

        static int intAt(Script.Command cmd, int index, int def = 0)
        {
            return attr(cmd, index)?.GetInt() ?? def;
        }

        string textOf(Script.Command cmd)
        {
            return cmd.attrList.OfType<Script.StringAttr>().FirstOrDefault()?.value ?? "";
        }

        int windowAlignOf(Script.Command cmd)
        {
            return cmd.attrList.OfType<Script.IntAttr>().FirstOrDefault()?.value ?? -1;
        }

        Guid senderGuid => mapChr?.guId ?? Guid.Empty;
        bool senderDynamic => mapChr?.IsDynamicGenerated ?? false;

        /// <summary>
        /// A variable's value: the event's own (local) variable when one by that name is
        /// defined for it, else the global one.
        /// </summary>
        double getVariable(string name)
        {
            var system = owner.owner.data.system;
            if (system.GetVariableReference(name, senderGuid, senderDynamic) != null)
                return system.GetVariable(name, senderGuid, senderDynamic);
            return system.GetVariable(name);
        }

        bool isLocal(VariableDefs.VarType type, string name)
        {
            var entry = owner.owner.catalog.getGameSettings().varDefs.getVariableEntry(senderGuid, name);
            return entry != null && entry.isLocal();
        }

        double valueOf(Script.Attr a)
        {
            if (a is Script.VariableAttr v)
                return getVariable(v.name);
            if (a is Script.FloatAttr f)
                return f.value;
            return a?.GetInt() ?? 0;
        }

        // --- control flow ---

        /// <summary>
        /// Moves past the lines deeper than the branching command at cur - 1 that do not belong
        /// to branch k; a k that no block takes skips them all.
        /// </summary>
        void skipToBranch(int k)
        {
            int indent = script.commands[cur - 1].indent;
            if (k == 0 && cur < script.commands.Count && script.commands[cur].indent > indent)
                return;
            while (cur < script.commands.Count)
            {
                var c = script.commands[cur];
                if (c.indent < indent || (c.indent == indent && c.type != FuncType.BRANCH))
                    return;
                cur++;
                if (c.indent == indent && intAt(c, 0) == k)
                    return;
            }
        }

        /// <summary>
        /// At a BRANCH reached by running a block to its end, the other blocks are skipped.
        /// </summary>
        void skipOtherBranches(int indent)
        {
            while (cur < script.commands.Count)
            {
                var c = script.commands[cur];
                if (c.indent < indent || (c.indent == indent && c.type != FuncType.BRANCH))
                    return;
                cur++;
            }
        }

        // --- commands ---

        void exec(Script.Command cmd)
        {
            var menu = owner.menuWindow;
            var data = owner.owner.data;
            var catalog = owner.owner.catalog;
            switch (cmd.type)
            {
                case FuncType.CMD_END:
                    cur = script.commands.Count;
                    break;
                case FuncType.BRANCH:
                    skipOtherBranches(cmd.indent);
                    break;
                case FuncType.MESSAGE:
                case FuncType.DIALOGUE:
                    messageKept = nextIsMessage();
                    menu.SetKeepMessageAndDialugue(messageKept);
                    messageId = cmd.type == FuncType.MESSAGE
                        ? menu.ShowMessage(textOf(cmd), windowAlignOf(cmd), MenuControllerBase.WindowTypes.NONE, senderGuid)
                        : menu.ShowDialogue(textOf(cmd), windowAlignOf(cmd), MenuControllerBase.WindowTypes.NONE, senderGuid);
                    if (cmd.type == FuncType.DIALOGUE)
                        owner.ShowDialogueFace(cmd.attrList.OfType<Script.GuidAttr>().FirstOrDefault()?.GetGuid() ?? Guid.Empty);
                    GameMain.PushLog(DebugDialog.LogEntry.LogType.EVENT, mapChr?.Name, "Message : " + textOf(cmd));
                    waiting = Waiting.MESSAGE;
                    break;
                case FuncType.CHOICES:
                    {
                        var strs = cmd.attrList.OfType<Script.StringAttr>().Select(x => owner.owner.replaceForFormat(x.value, senderGuid)).ToArray();
                        menu.ShowChoices(strs, -1, cmd.attrList.OfType<Script.IntAttr>().FirstOrDefault()?.value != 0);
                        waiting = Waiting.CHOICES;
                    }
                    break;
                case FuncType.TELOP:
                    menu.ShowTelop(textOf(cmd), windowAlignOf(cmd), MenuControllerBase.WindowTypes.NONE, new AbstractRenderObject.GameContent.TelopProperty(), senderGuid);
                    waiting = Waiting.TELOP;
                    break;
                case FuncType.TOAST:
                    owner.ShowToast(owner.owner.replaceForFormat(textOf(cmd), senderGuid));
                    break;
                case FuncType.SHOP:
                    {
                        var items = cmd.attrList.OfType<Script.GuidAttr>().Select(x => catalog.getItemFromGuid(x.value) as NItem).Where(x => x != null).ToArray();
                        menu.ShowShop(Guid.Empty, items, items.Select(x => x.price).ToArray());
                        waiting = Waiting.SHOP;
                    }
                    break;
                case FuncType.INN:
                    // INN [price, window position]: the window stands at one of nine positions in reading order, the centre unless named.
                    menu.ShowInn(intAt(cmd, 0), intAt(cmd, 1, 4));
                    waiting = Waiting.INN;
                    break;
                case FuncType.BATTLE:
                    {
                        var enemies = cmd.attrList.OfType<Script.GuidAttr>().Select(x => catalog.getItemFromGuid(x.value) as Cast)
                            .Where(x => x != null).Select(x => new BattleEnemyInfo(x)).ToArray();
                        var flags = cmd.attrList.OfType<Script.IntAttr>().ToList();
                        bool escape = flags.Count < 1 || flags[0].value != 0;
                        bool gameOver = flags.Count < 2 || flags[1].value != 0;
                        owner.mapEngine.battleStartImpl(enemies, escape, gameOver, true, this);
                        waiting = Waiting.BATTLE;
                    }
                    break;
                case FuncType.ITEM:
                    {
                        var guid = attr(cmd, 0)?.GetGuid() ?? Guid.Empty;
                        var num = intAt(cmd, 1, 1);
                        if (!(catalog.getItemFromGuid(guid) is NItem))
                            break;
                        // A new kind of item for a full bag waits on the screen that throws one away.
                        if (num > 0 && data.party.GetItemNum(guid) == 0 && data.party.checkInventoryEmptyNum() <= 0)
                        {
                            menu.ShowItemTrash(LayoutStateItemTrash.TrashMode.ADD_NEW_ITEM, guid, num);
                            waiting = Waiting.TRASH;
                        }
                        else
                            data.party.SetItemNum(guid, Math.Max(0, data.party.GetItemNum(guid) + num));
                    }
                    break;
                case FuncType.MONEY:
                    {
                        var value = intAt(cmd, 0);
                        if (value >= 0)
                            data.party.AddMoney(value);
                        else
                            data.party.SubtractMoney(-value);
                    }
                    break;
                case FuncType.SWITCH:
                    execSwitch(cmd);
                    break;
                case FuncType.CMD_VARIABLE_ASSIGN:
                    execVariable(cmd);
                    break;
                case FuncType.CMD_IF_VARIABLE:
                    {
                        var a = valueOf(attr(cmd, 0));
                        var b = valueOf(attr(cmd, 1));
                        skipToBranch(EventEngine.checkCondition(a, b, (ConditionType)intAt(cmd, 2)) ? 0 : 1);
                    }
                    break;
                case FuncType.WAIT:
                    {
                        var amount = attr(cmd, 0)?.GetFloat() ?? 0;
                        waitTime = intAt(cmd, 1) == 1 ? amount / 60 : amount;
                        waiting = Waiting.TIME;
                    }
                    break;
                case FuncType.MLOAD:
                    execMapMove(cmd);
                    break;
                case FuncType.EXEC:
                    {
                        var ev = catalog.getItemFromGuid(attr(cmd, 0)?.GetGuid() ?? Guid.Empty) as Event;
                        var scr = ev?.sheetList.Select(x => catalog.getItemFromGuid(x.script) as Script).FirstOrDefault(x => x != null);
                        if (scr != null)
                        {
                            subRunner = new ScriptRunner(owner, mapChr, scr, Guid.NewGuid(), parentRom) { nested = true };
                            subRunner.Run();
                            waiting = Waiting.RUNNER;
                        }
                    }
                    break;
                case FuncType.PLUGIN:
                    // PLUGIN [method name]: calls the method marked BakinFunction of the
                    // character's plugin script.
                    {
                        var plugin = mapChr?.plugin;
                        var method = plugin?.GetType().GetMethods().FirstOrDefault(x => x.Name == textOf(cmd) && x.IsDefined(typeof(BakinFunction), false));
                        if (method != null)
                        {
                            plugin.runner = this;
                            mapChr.callPlugin(x => method.Invoke(x, null));
                        }
                    }
                    break;
                case FuncType.SAVE:
                    menu.ShowSaveScreen();
                    waiting = Waiting.SAVE;
                    break;
                case FuncType.ITEM_MENU:
                    // ITEM_MENU [layout]: the item menu, in the layout named if one is.
                    menu.ShowItemMenuScreen(attr(cmd, 0)?.GetGuid());
                    waiting = Waiting.ITEM_MENU;
                    break;
                case FuncType.LAYOUT:
                    // LAYOUT [layout, usage]: the layout until it closes; a save layout with usage LoadSelect lists the saves to load.
                    layoutGuid = attr(cmd, 0)?.GetGuid() ?? Guid.Empty;
                    menu.ShowEventLayout(layoutGuid, (LayoutProperties.LayoutNode.UsageInGame)intAt(cmd, 1));
                    waiting = Waiting.LAYOUT;
                    break;
                case FuncType.CHANGE_LAYOUT:
                    // CHANGE_LAYOUT [usage, layout]: the screen of that usage shows the layout from now on; none puts the game's own back.
                    {
                        var usage = (LayoutProperties.LayoutNode.UsageInGame)intAt(cmd, 0);
                        data.system.changedLayouts[usage] = attr(cmd, 1)?.GetGuid() ?? Guid.Empty;
                        menu.ResetLayout(usage);
                    }
                    break;
                case FuncType.ADD_EVENT:
                    foreach (var ev in cmd.attrList.OfType<Script.GuidAttr>().Select(x => catalog.getItemFromGuid(x.value) as Event).Where(x => x != null))
                        owner.mapEngine.AddEvent(owner, ev, parentRom ?? mapChr?.rom);
                    break;
                case FuncType.CMD_SET_PLAYERMODE:
                    if (intAt(cmd, 0) == 0)
                        owner.hero.hide &= ~MapCharacter.HideCauses.BY_EVENT;
                    else
                        owner.hero.hide |= MapCharacter.HideCauses.BY_EVENT;
                    break;
                case FuncType.EF_FADE:
                    owner.SetScreenColor(new Microsoft.Xna.Framework.Color(0, 0, 0, intAt(cmd, 1) != 0 ? 255 : 0));
                    break;
                case FuncType.ADD_FULL_RECOVERY:
                    foreach (var hero in data.party.members)
                        recover(hero);
                    break;
                case FuncType.CMD_CHARACTER_TURN:
                    mapChr?.setDirection(intAt(cmd, 0), true, true);
                    break;
                case FuncType.PLAY_MOTION:
                case FuncType.PLAY_MOTION_OLD:
                    mapChr?.playMotion(cmd.attrList.OfType<Script.StringAttr>().FirstOrDefault()?.value, 0.2f);
                    break;
                default:
                    execMore(cmd);
                    break;
            }
        }

        // --- party, sound, camera and character commands ---

        /// <summary>
        /// The party commands start with 0, the cast of the member they act on (Empty for the
        /// whole party) and 0; what they do with the members follows.
        /// </summary>
        List<Common.GameData.Hero> membersOf(Script.Command cmd)
        {
            var cast = attr(cmd, 1)?.GetGuid() ?? Guid.Empty;
            return owner.owner.data.party.members.Where(x => cast == Guid.Empty || x.rom.guId == cast).ToList();
        }

        // The character a walking command moves: the event's own, or the hero for a common event.
        MapCharacter walker => mapChr ?? owner.hero;

        /// <summary>
        /// [distance, fov, eye height, near clip, seconds]: the camera goes to them in that time.
        /// </summary>
        void changeCameraLens(Script.Command cmd)
        {
            var to = owner.GetCameraSettings();
            to.distance = attr(cmd, 0)?.GetFloat() ?? 0;
            to.fov = attr(cmd, 1)?.GetFloat() ?? 0;
            to.eyeHeight = attr(cmd, 2)?.GetFloat() ?? 0;
            to.nearClip = attr(cmd, 3)?.GetFloat() ?? 0;
            owner.ChangeCamera(to, attr(cmd, 4)?.GetFloat() ?? 0);
        }

        /// <summary>
        /// [.., .., seconds, .., .., angle x, y, z]: the camera turns to the angles in that time,
        /// looking at target (the hero for null).
        /// </summary>
        void turnCamera(Script.Command cmd, Microsoft.Xna.Framework.Vector3? target)
        {
            var to = owner.GetCameraSettings();
            to.angle = new Microsoft.Xna.Framework.Vector3(attr(cmd, 5)?.GetFloat() ?? 0, attr(cmd, 6)?.GetFloat() ?? 0, attr(cmd, 7)?.GetFloat() ?? 0);
            owner.cameraTargetPos = target;
            owner.ChangeCamera(to, attr(cmd, 2)?.GetFloat() ?? 0);
        }

        void execMore(Script.Command cmd)
        {
            var data = owner.owner.data;
            var catalog = owner.owner.catalog;
            switch (cmd.type)
            {
                case FuncType.PLAYER_STATUS:
                    // [.., 0 hit points or 1 magic points, the amount added]
                    foreach (var hero in membersOf(cmd))
                    {
                        if (intAt(cmd, 3) == 0)
                            hero.hitpoint += intAt(cmd, 4);
                        else
                            hero.magicpoint += intAt(cmd, 4);
                        hero.consistency();
                    }
                    break;
                case FuncType.PLAYER_EQUIP:
                    // [.., the item, put on in its own slot]
                    if (catalog.getItemFromGuid(attr(cmd, 3)?.GetGuid() ?? Guid.Empty) is NItem equip)
                    {
                        foreach (var hero in membersOf(cmd).Where(x => x.isAvailableItem(equip)))
                        {
                            hero.ChangeEquipment(equip.GetEquipParamIndex(), equip, data.party);
                            hero.refreshEquipmentEffect(false, true);
                        }
                    }
                    break;
                case FuncType.PLAYER_SKILL:
                    // [.., the skill, 1 to learn it or 0 to forget it]
                    if (catalog.getItemFromGuid(attr(cmd, 3)?.GetGuid() ?? Guid.Empty) is NSkill skill)
                    {
                        foreach (var hero in membersOf(cmd))
                        {
                            if (intAt(cmd, 4, 1) != 0)
                                hero.AddSkills(new List<NSkill> { skill }, catalog, data.party, true);
                            else
                                hero.RemoveSkills(new List<NSkill> { skill }, catalog);
                        }
                    }
                    break;
                case FuncType.PLAYER_NAME:
                    // The name input opens on the first member's name; the name decided is theirs.
                    naming = membersOf(cmd);
                    if (naming.Count > 0)
                    {
                        nameInput = owner.menuWindow.ShowStringInput(data.party.getHeroName(naming[0].rom.guId));
                        waiting = nameInput != null ? Waiting.NAME : Waiting.NONE;
                    }
                    break;
                case FuncType.PLAYER_EXP:
                    // [.., the experience gained]
                    foreach (var hero in membersOf(cmd))
                        hero.AddExp(intAt(cmd, 3), catalog, data.party);
                    break;
                case FuncType.PARTY_LOSS:
                    foreach (var hero in membersOf(cmd))
                        data.party.RemovePlayer(hero);
                    owner.RefreshHeroMapChr();
                    break;
                case FuncType.ADD_CONDITION_BY_INDEX:
                    // [.., the condition, 1 to add it or 0 to take it away]
                    {
                        var condition = attr(cmd, 3)?.GetGuid() ?? Guid.Empty;
                        foreach (var hero in membersOf(cmd))
                        {
                            if (intAt(cmd, 4, 1) != 0)
                                hero.SetCondition(catalog, condition, true);
                            else
                                hero.RecoveryCondition(catalog, condition, default(Condition.RecoveryType));
                        }
                    }
                    break;
                case FuncType.CHECK_ALL_PARTY_CONDITION:
                case FuncType.CHECK_ANY_PARTY_CONDITION:
                    // [.., the condition]: the lines below run when all (any) of the members
                    // have it, BRANCH 1 when not.
                    {
                        var condition = attr(cmd, 3)?.GetGuid() ?? Guid.Empty;
                        var members = membersOf(cmd);
                        bool has = cmd.type == FuncType.CHECK_ALL_PARTY_CONDITION
                            ? members.Count > 0 && members.All(x => x.conditionInfoDic.ContainsKey(condition))
                            : members.Any(x => x.conditionInfoDic.ContainsKey(condition));
                        skipToBranch(has ? 0 : 1);
                    }
                    break;
                case FuncType.FADE_BGM:
                    // [spot, volume in percent, seconds]: the BGM's volume goes there in that time.
                    {
                        var bgm = Audio.GetNowBgm(false);
                        if (bgm == null)
                            break;
                        fadeFrom = bgm.sound.volume / Math.Max(Audio.getMasterBgmVolume(), 0.0001f);
                        fadeTo = intAt(cmd, 1, 100) / 100f;
                        fadeTime = attr(cmd, 2)?.GetFloat() ?? 0;
                        waitTime = 0;
                        waiting = Waiting.FADE;
                    }
                    break;
                case FuncType.CMD_BGM_PLAY_SWITCH:
                    // [the BGM's name, loop start, loop end, play]: plays it, or stops the BGM.
                    {
                        var bgm = catalog.getItemFromName(attr(cmd, 0)?.GetString(), typeof(Common.Resource.SoundResource)) as Common.Resource.SoundResource;
                        if (bgm != null && intAt(cmd, 3, 1) != 0)
                            Audio.PlayBgm(bgm);
                        else
                            Audio.StopBgm();
                    }
                    break;
                case FuncType.CAMERA:
                    // The old camera command, run as the two commands the converter makes of it.
                    {
                        var old = new Script();
                        old.commands.Add(cmd);
                        DataConverter.convertCommand(catalog, mapChr?.rom ?? new Event(), old, 0);
                        foreach (var c in old.commands)
                            execMore(c);
                    }
                    break;
                case FuncType.CAMERA_SETCONFIG:
                    // [distance, fov, eye height, near clip, seconds, keep the settings]
                    if (intAt(cmd, 5) == 0)
                        changeCameraLens(cmd);
                    break;
                case FuncType.CAMERA_LOAD:
                    // [easing, 0, seconds, 0 around the hero or 2 at the spot, the spot, angle x,
                    // y, z, ..]
                    turnCamera(cmd, intAt(cmd, 3) == 2 ? (attr(cmd, 4) as Script.SpotAttr)?.pos : null);
                    break;
                case FuncType.CAMERA_CHANGE:
                    // [x, y, seconds, 1 at a character or 2 at a spot, the target, angle x, y, z]
                    {
                        var target = intAt(cmd, 3);
                        turnCamera(cmd, target == 2 ? (attr(cmd, 4) as Script.SpotAttr)?.pos
                            : target == 1 ? owner.mapCharList.FirstOrDefault(x => x.rom?.guId == attr(cmd, 4)?.GetGuid())?.pos : null);
                    }
                    break;
                case FuncType.CAMERA_SCIENE_CHANGE:
                    // [the scene camera, 1 when converted from MAP_CAMERA_CHANGE]: the camera goes
                    // to the scene's last key frame; the converted one keeps the map's camera for
                    // MAP_CAMERA_RESTORE, as MAP_CAMERA_CHANGE does.
                    if (catalog.getItemFromGuid(attr(cmd, 0)?.GetGuid() ?? Guid.Empty) is Camera scene && scene.getLastKeyFrame() != null)
                    {
                        if (intAt(cmd, 1) != 0)
                            owner.KeepMapCamera();
                        owner.ChangeCamera(scene.getLastKeyFrame());
                    }
                    break;
                case FuncType.MAP_CAMERA_CHANGE:
                    // [distance, fov, eye height, near clip, seconds]: the map's camera is kept for
                    // MAP_CAMERA_RESTORE.
                    owner.KeepMapCamera();
                    changeCameraLens(cmd);
                    break;
                case FuncType.MAP_CAMERA_RESTORE:
                    owner.RestoreMapCamera();
                    break;
                case FuncType.LOAD_CHARACTER:
                    // [spot, direction]: the event's character stands at the spot.
                    if (mapChr != null && attr(cmd, 0) is Script.SpotAttr spot)
                    {
                        var pos = owner.map.places.FirstOrDefault(x => x.id == spot.id)?.pos ?? spot.pos;
                        mapChr.setPosition(pos.X, pos.Y == 0 ? owner.mapDrawer.getAdjustedHeight(pos.X, pos.Z) : pos.Y, pos.Z);
                        mapChr.setDirection(intAt(cmd, 1, -1), true, true);
                    }
                    break;
                case FuncType.START_SPRITE_ANIMATION:
                    // The motion the character shows starts again from its first frame.
                    mapChr?.playMotion(mapChr.currentMotion, 0, true);
                    break;
                case FuncType.SET_SCAN_RANGE:
                    if (mapChr != null)
                        mapChr.scanRange = attr(cmd, 0)?.GetFloat() ?? 0;
                    break;
                case FuncType.SET_HEARING_RANGE:
                    if (mapChr != null)
                        mapChr.hearingRange = attr(cmd, 0)?.GetFloat() ?? 0;
                    break;
                case FuncType.CMD_SETTING_FONT_SCALE:
                    // [scale]: 0 is the normal size.
                    {
                        var scale = attr(cmd, 0)?.GetFloat() ?? 0;
                        Graphics.sInstance.mFontScale = scale > 0 ? scale : 1;
                    }
                    break;
                case FuncType.CMD_SET_CHARACTER_MODE:
                    // [0 the event's character, 0 shown or 1 hidden]
                    if (mapChr != null)
                    {
                        if (intAt(cmd, 1) == 0)
                            mapChr.hide &= ~MapCharacter.HideCauses.BY_EVENT;
                        else
                            mapChr.hide |= MapCharacter.HideCauses.BY_EVENT;
                    }
                    break;
                case FuncType.SLPT:
                    // [seconds]: this sheet alone runs while it sleeps.
                    owner.ExclusionAllEvents(this);
                    waitTime = attr(cmd, 0)?.GetFloat() ?? 0;
                    waiting = Waiting.SLEEP;
                    break;
                case FuncType.WALK:
                    // [direction 0 to 3 or a MoveType, 1 to pass through, max x, min x, min z,
                    // max z (cells), the motion kept while walking]: one step, stopped by what is
                    // in the way and by the area.
                    {
                        var chr = walker;
                        int dir = intAt(cmd, 0);
                        if (intAt(cmd, 1) != 0)
                        {
                            if (dir == (int)MoveType.Random)
                                dir = owner.GetRandom(4, 0);
                            moveMacro = MapCharacterMoveMacro.addSimpleXZTweener(chr, dir, chr.mMoveStep);
                        }
                        else
                        {
                            var motion = attr(cmd, 6)?.GetString();
                            if (!string.IsNullOrEmpty(motion))
                                chr.playMotion(motion, 0.2f);
                            moveMacro = MapCharacterMoveMacro.addXZTweener(owner.hero, chr, dir, false, true, false, false, !string.IsNullOrEmpty(motion), 0, 1, false, chr.getDirectionRadian(), true);
                        }
                        if (cmd.attrList.Count > 5)
                            moveMacro.setLimit(intAt(cmd, 3), intAt(cmd, 2) + 1, intAt(cmd, 4), intAt(cmd, 5) + 1);
                        waiting = Waiting.MOVE;
                    }
                    break;
                case FuncType.JUMP:
                    // [height, seconds]: up by height in half the time and down again.
                    {
                        var chr = walker;
                        waitTime = (attr(cmd, 1)?.GetFloat() ?? 0) / 2;
                        landHeight = chr.pos.Y;
                        moveMacro = MapCharacterMoveMacro.addYTweener(chr, waitTime, landHeight, landHeight + (attr(cmd, 0)?.GetFloat() ?? 0), MapCharacterMoveMacro.UsingEasingFunction.EaseOut, false, true);
                        waiting = Waiting.JUMP;
                    }
                    break;
                case FuncType.SCALE:
                    // [scale, seconds]
                    moveMacro = MapCharacterMoveMacro.addScaleTweener(walker, attr(cmd, 1)?.GetFloat() ?? 0, attr(cmd, 0)?.GetFloat() ?? 1);
                    waiting = Waiting.MOVE;
                    break;
            }
        }

        bool nextIsMessage()
        {
            return cur < script.commands.Count && (script.commands[cur].type == FuncType.MESSAGE || script.commands[cur].type == FuncType.DIALOGUE || script.commands[cur].type == FuncType.CHOICES);
        }

        static void recover(Common.GameData.Hero hero)
        {
            hero.hitpoint = hero.maxHitpoint;
            hero.magicpoint = hero.maxMagicpoint;
            hero.consistency();
        }

        void finishInn(bool stayed)
        {
            var party = owner.owner.data.party;
            var price = intAt(curCommand, 0);
            if (stayed && party.GetMoney() >= price)
            {
                party.SubtractMoney(price);
                foreach (var hero in party.members)
                    recover(hero);
                skipToBranch(0);
            }
            else
            {
                skipToBranch(1);
            }
        }

        /// <summary>
        /// SWITCH: the switch (a name, or an index in the variable definitions), then 1 for on
        /// and 0 for off.
        /// </summary>
        void execSwitch(Script.Command cmd)
        {
            var target = attr(cmd, 0);
            string name = target is Script.IntAttr ? null : target?.GetString();
            var defs = owner.owner.catalog.getGameSettings().varDefs;
            var entry = name == null ? defs.getVariableEntry(senderGuid, VariableDefs.VarType.SW, target?.GetInt() ?? 0) : defs.getVariableEntry(senderGuid, name);
            name = name ?? entry?.name;
            if (name == null)
                return;
            bool local = entry != null && entry.isLocal();
            owner.owner.data.system.SetSwitch(name, intAt(cmd, 1) != 0, local ? senderGuid : Guid.Empty, local && senderDynamic);
            owner.mapEngine.eventEngine.checkAllEvent();
        }

        /// <summary>
        /// CMD_VARIABLE_ASSIGN: the operation (0 =, 1 +=, 2 -=, 3 *=, 4 /=, 5 %=), the variable,
        /// the source kind (VarSourceType) and the source: a number, a variable, or for MAPID_SELF
        /// the number of the map.
        /// </summary>
        void execVariable(Script.Command cmd)
        {
            var name = attr(cmd, 1)?.GetString();
            if (string.IsNullOrEmpty(name))
                return;
            double src;
            switch ((VarSourceType)intAt(cmd, 2))
            {
                case VarSourceType.VARIABLE:
                    src = valueOf(attr(cmd, 3));
                    break;
                case VarSourceType.MAPID_SELF:
                    src = owner.map?.MapNumber ?? 0;
                    break;
                default:
                    src = attr(cmd, 3) is Script.FloatAttr f ? f.value : intAt(cmd, 3);
                    break;
            }
            var now = getVariable(name);
            double value;
            switch (intAt(cmd, 0))
            {
                case 1: value = now + src; break;
                case 2: value = now - src; break;
                case 3: value = now * src; break;
                case 4: value = src == 0 ? now : now / src; break;
                case 5: value = src == 0 ? now : now % src; break;
                default: value = src; break;
            }
            bool local = isLocal(VariableDefs.VarType.VAR, name);
            owner.owner.data.system.SetVariable(name, value, local ? senderGuid : Guid.Empty, local && senderDynamic);
            owner.mapEngine.eventEngine.checkAllEvent();
        }

        /// <summary>
        /// MLOAD: the spot to go to (SpotAttr; an empty map is this map), then the direction to
        /// face, -1 keeping it.
        /// </summary>
        void execMapMove(Script.Command cmd)
        {
            var spot = attr(cmd, 0) as Script.SpotAttr;
            if (spot == null)
                return;
            var map = spot.mapGuid == Guid.Empty ? owner.map : owner.owner.catalog.getItemFromGuid(spot.mapGuid) as Map;
            var pos = spot.pos;
            if (map != null && spot.id >= 0)
                pos = map.places.FirstOrDefault(x => x.id == spot.id)?.pos ?? pos;
            owner.ReserveMapChange(map?.guId ?? Guid.Empty, pos, intAt(cmd, 1, -1));
        }

        /// <summary>
        /// The direction (0 up, 1 down, 2 left, 3 right) from me toward chr, or away from it when
        /// escape is set, along the longer axis.
        /// </summary>
        public static int calcDir(MapCharacter chr, MapCharacter me, bool escape)
        {
            if (chr == null || me == null)
                return 1;
            var dx = chr.pos.X - me.pos.X;
            var dz = chr.pos.Z - me.pos.Z;
            if (escape)
            {
                dx = -dx;
                dz = -dz;
            }
            if (Math.Abs(dx) > Math.Abs(dz))
                return dx < 0 ? 2 : 3;
            return dz < 0 ? 0 : 1;
        }
    }
}

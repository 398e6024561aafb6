/*
 * Holds the whole game's configuration as one RomItem: start map, party and items, screen and save
 * options, camera and control tuning, system graphics and sounds, glossary texts, and the status,
 * equipment and formula tables. Nearly every field starts with a usable default, and the nested
 * classes group related fields. Cast statuses use a numbering in which each consumption status
 * takes two numbers, and GetCastStatusParamInfo(int) and GetCastStatusParamInfoIndexes follow the
 * same scheme. The Initialize methods rebuild the status, equipment and slot tables from built-in
 * values and from glossary strings read at call time, so the glossary should be filled in first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Resource;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// The settings of the whole game: start, screen, system graphics, glossary, the status and
    /// equipment tables and the field controls.
    /// </summary>
    public class GameSettings : RomItem
    {
        public enum AxisMode { HorizonXZ, VerticalXY }
        /// <summary>
        /// The enum has no member for 0, so a default ControlMode value matches none of its names.
        /// </summary>
        public enum ControlMode { CAR = 1 }

        /// <summary>
        /// Every text defaults to an empty string, not null; attackPower, defense and weapon
        /// through accessory are also copied into the tables built by the Initialize methods.
        /// </summary>
        public class Glossary
        {
            [Localizable(LocalizableTargetKind.IndexedCollection)]
            public List<string> attrNames = new List<string>();
            public string nothing = "";
            public string normal = "";
            public string notFoundCast = "";
            public string notFoundItem = "";
            public string notFoundSkill = "";
            public string noCast = "";
            public string noItem = "";
            public string noSkill = "";
            public string noSaveData = "";
            public string saveData = "";
            public string saved = "";
            public string escaped = "";
            public string autoSave = "";
            public string expendableItem = "";
            public string valuableItem = "";
            public string weapon = "";
            public string shield = "";
            public string head = "";
            public string armor = "";
            public string accessory = "";
            public string attackPower = "";
            public string elementAttackPower = "";
            public string defense = "";
            public string evasion = "";
            public string moneyName = "";
            public string itemRange0 = "";
            public string Arrow = "";
            public string removeItem = "";
            public string sellComplete = "";
            public string tradeComplete = "";
            public string inventoryFull = "";
            public string change_member_party_to_reserve = "";
            public string change_member_reserve_to_party = "";
            public string battle_poison = "";
            public string battle_recover_poison = "";
            public string battle_sleep = "";
            public string battle_recover_sleep = "";
            public string battle_paralysis = "";
            public string battle_recover_paralysis = "";
            public string battle_confusion = "";
            public string battle_recover_confusion = "";
            public string battle_fascination = "";
            public string battle_recover_fascination = "";
            public string battle_recover_dead = "";
        }

        public class SystemGraphics
        {
            /// <summary>
            /// These font ids stay Guid.Empty until they are set.
            /// </summary>
            public Guid defaultMessageFont;
            public Guid defaultLayoutFont;
            public Guid mapBattleDamageFont;
        }

        /// <summary>
        /// Gravity is negative (-9.8 by default), pointing down along the vertical axis, while
        /// jumpPower (5) is a positive push against it.
        /// </summary>
        public class ControlSettings
        {
            public float steeringSpeed = 1;
            public bool carSteeringMode;
            public float brakeForce = 1;
            public float gravity = -9.8f;
            public float jumpPower = 5;
        }

        public class ActionSettings
        {
            public class Player
            {
                public float accel = 1;
                public float friction = 1;
                public float maxSpeed = 6;
                public float dashSpeed = 2;
                public float decSpeed = 1;
                public float decSpeedInAir = 1;
                public bool unuseInertia = true;
                public bool disableDive;
            }

            // The event each action key shoots, one per key (Input.actionCnt); Empty shoots none.
            public List<Guid> actionSourceTypeIds = new List<Guid> { Guid.Empty, Guid.Empty, Guid.Empty };
            public Player player = new Player();
            /// <summary>
            /// These are half sizes, so at the defaults the battle area spans 20 by 20.
            /// </summary>
            public float battleAreaHalfWidth = 10;
            public float battleAreaHalfHeight = 10;
        }

        // The old battle camera: a start and an end pose and a time for each battle scene.
        public class BattleCameraSettings
        {
            /// <summary>
            /// The first pair is start and normal, not a start and end pair like the rows below it.
            /// </summary>
            public ThirdPersonCameraSettings start = new ThirdPersonCameraSettings(), normal = new ThirdPersonCameraSettings();
            public ThirdPersonCameraSettings attackStart = new ThirdPersonCameraSettings(), attackEnd = new ThirdPersonCameraSettings();
            public ThirdPersonCameraSettings skillStart = new ThirdPersonCameraSettings(), skillEnd = new ThirdPersonCameraSettings();
            public ThirdPersonCameraSettings itemStart = new ThirdPersonCameraSettings(), itemEnd = new ThirdPersonCameraSettings();
            public ThirdPersonCameraSettings resultStart = new ThirdPersonCameraSettings(), resultEnd = new ThirdPersonCameraSettings();
            public ThirdPersonCameraSettings wipeStart = new ThirdPersonCameraSettings(), wipeEnd = new ThirdPersonCameraSettings();
            /// <summary>
            /// Every time defaults to 0 until it is set.
            /// </summary>
            public float startTime, attackTime, skillTime, itemTime, resultTime, wipeTime;
        }

        public class Meta
        {
            public string subTitle = "";
        }

        public class StartItem
        {
            public Guid item;
            public int num;
        }

        // The system sound effects: a SoundResource each, Guid.Empty for none.
        public class SystemSoundEffects
        {
            public Guid decide, cancel, select, buy, item, skill, save, menuOpen, menuClose, jump;
        }

        public class Formula
        {
            public string name = "";
            public string formula = "";
        }

        /// <summary>
        /// Worked example: with a.atk 100, b.def 40 and a.eatk 0, the first part is max(40 - 10, 0)
        /// = 30, the element part adds 0, and the rand factor gives about 27 to 30; the max keeps
        /// the first part from going below zero.
        /// </summary>
        public const string DEFAULT_FORMULA = "(max(a.atk / 2.5 - b.def / 4, 0) + a.eatk * b.edef) * rand(0.9, 1)";

        public Meta meta = new Meta();
        public Guid startMap;
        // The cell the hero starts on (X, Z; Y is the height) and the direction it faces (0 to 3).
        public Vector3 startPos;
        /// <summary>
        /// Defaults to 1 of the four directions.
        /// </summary>
        public int startDir = 1;
        public List<Guid> party = new List<Guid>();
        // The casts waiting in reserve when the game starts.
        public List<Guid> reserves = new List<Guid>();
        public List<StartItem> items = new List<StartItem>();
        public int money;
        public int screenWidth = 1280;
        public int screenHeight = 720;
        public int saveSlotNum = 8;
        public int SaveDataStartIndex = 1;
        public bool autoSave;
        public int MaxLevel = 99;
        public bool showFollowers = true;
        public bool hideStart;
        public bool visibleVirtualPad;
        public bool isTpsMode;
        public ThirdPersonCameraSettings tpCamera = new ThirdPersonCameraSettings();
        public ThirdPersonCameraSettings fpCameraForConvert = new ThirdPersonCameraSettings();
        public BattleCameraSettings battleCamera = new BattleCameraSettings();
        public AxisMode axisMode;
        public ControlSettings controlSettings = new ControlSettings();
        public ActionSettings actionSettings = new ActionSettings();
        public bool UseFieldBattle, ShowFieldBattleDamage, UseReservesReleaseConditionProcessing;
        /// <summary>
        /// Defaults to 99999 when nothing else sets a cap.
        /// </summary>
        public int defaultMaxDamage = 99999;
        public int careCenterMaxCount;
        // How many stacks of items the bag holds.
        public int inventoryMaxCount = 999;
        public Guid battleWinBgm;
        public SystemSoundEffects systemSe = new SystemSoundEffects();
        public bool RoundWalkDirectionToCardinal, Radicon, smoothCameraControl, hideCursorOnMoving, EncountStepIncludeHeight;
        public float npcDefaultWalkSpeed = 1;
        public float FollowerDistance = 1;
        public bool rotateMiniMapPlayerIcon;
        public float maxStepHeight = 0.5f;
        public float terrainSize = 1;
        public bool UseAutoMapping;
        /// <summary>
        /// These use System.Drawing.Color, while damageNumColors uses the XNA Color type; the two
        /// are not interchangeable.
        /// </summary>
        public System.Drawing.Color MapMovableColor = System.Drawing.Color.White;
        public System.Drawing.Color MapNonMovableColor = System.Drawing.Color.Gray;
        public System.Drawing.Color MapInvisibleColor = System.Drawing.Color.Black;
        public Glossary glossary = new Glossary();
        public SystemGraphics systemGraphics = new SystemGraphics();
        public string gameFont = "";
        public bool gameFontUseOldMethod;
        public VariableDefs varDefs = new VariableDefs();
        public List<Guid> commonEvents = new List<Guid>();
        public List<Guid> sourceEvents = new List<Guid>();
        public object TagManager;
        public bool useLevelDependenceOfBattleRewards = true;
        public bool showOnlyFoundCast, showOnlyFoundItem, showOnlyFoundSkill;
        public Guid DialogueAnimation;
        public Guid pageIconsON, pageIconsOFF;
        // HP damage, MP damage, critical, HP heal, MP heal.
        public Color[] damageNumColors = { Color.White, Color.MediumPurple, Color.Yellow, Color.LimeGreen, Color.Aqua };

        public Guid GraphicMessageWindow, GraphicMenuWindow, GraphicInformationPanel, GraphicChoiceWindow, GraphicSelectableFrame, GraphicSelectedFrame;
        public Guid GraphicBattleCommand3D, GraphicBattleStatus3D, GraphicDamageNumberSprite, GraphicMenuCusorSprite, GraphicBattleMessageCursorSprite;
        public Guid GraphicBattleStatusBG, GraphicBattleStatusBGEffect, GraphicEquipIconsSprite, GraphicExpBar, GraphicExpBarMax, GraphicExpPanel;
        public Guid GraphicInputCancelSprite, GraphicInputDeleteSprite, GraphicInputEndSprite, GraphicInputType0Sprite, GraphicInputType1Sprite;
        public Guid GraphicInputType2Sprite, GraphicInputType3Sprite, GraphicLvPanel, GraphicMenuCloseSprite, GraphicMenuPageLeftSprite;
        public Guid GraphicMenuPageRightSprite, GraphicBattleResult, GraphicStatusBar, GraphicStatusBarPanel, GraphicGameSprite;
        public Guid GraphicVRCtrlPartsSprite, GraphicVRCtrlPartsBSprite, GraphicVrpadASprite, GraphicVrpadBSprite, GraphicVrpadXSprite, GraphicVrpadYSprite;
        public Guid GraphicVrpadUpSprite, GraphicVrpadDownSprite, GraphicVrpadLeftSprite, GraphicVrpadRightSprite, GraphicVrpadRButtonSprite;
        public Guid GraphicVrpadLButtonSprite, GraphicVrpadRTSprite, GraphicVrpadLTSprite, GraphicVrpadRStickSprite, GraphicVrpadRStickBaseSprite;
        public Guid GraphicVrpadRThumbSprite, GraphicVrpadLStickSprite, GraphicVrpadLStickBaseSprite, GraphicVrpadLThumbSprite;
        public Guid GraphicVrpadStartSprite, GraphicVrpadBackSprite, GraphicVrpadHomeSprite;
        /// <summary>
        /// Each Icon.Ref starts as a new empty instance, so these fields are not null by default.
        /// </summary>
        public Icon.Ref GraphicEscapeSprite = new Icon.Ref(), GraphicReturnSprite = new Icon.Ref(), GraphicNewSprite = new Icon.Ref(), GraphicMapPlayerIconSprite = new Icon.Ref();
        public List<Icon.Ref> GraphicEventIconSprites = new List<Icon.Ref>();

        public List<StatusParamInfo> CastStatusParamInfoList = new List<StatusParamInfo>();
        /// <summary>
        /// Unlike the list above, this has no initializer and stays null until
        /// InitializeEquipParamInfoList runs.
        /// </summary>
        public List<EquipParamInfo> EquipParamInfoList;
        /// <summary>
        /// Null until InitializeEquipPositionInfoList runs.
        /// </summary>
        public List<string> EquipPositionInfoList;
        public List<Formula> FormulaList = new List<Formula>();
        /// <summary>
        /// InitializeCastStatusParamInfoList sets these from its first two entries.
        /// </summary>
        public Guid maxHPStatusID, maxMPStatusID;

        /// <summary>
        /// Reads index 2, the critical entry in the order noted on damageNumColors; an array
        /// shorter than three would throw.
        /// </summary>
        public Color GetCriticalColor()
        {
            return damageNumColors[2];
        }

        // Status numbers count the statuses in list order; a consumption status has a second
        // number, right after its own, for its current value (isConsumption is then true).
        public StatusParamInfo GetCastStatusParamInfo(int index, out bool isConsumption)
        {
            // With the default list (mhp and mmp are consumption, the rest are not), index 0 gives
            // mhp, 1 gives mhp with isConsumption true, 2 gives mmp, 3 gives mmp with the flag,
            // and 4 gives atk.
            isConsumption = false;
            foreach (var info in CastStatusParamInfoList)
            {
                // The index counts down once per number used; a negative start never reaches 0, so
                // it falls through to null.
                if (index-- == 0)
                    return info;
                // The short-circuit decrements a second time only for a consumption status, giving
                // it its extra number.
                if (info.Consumption && index-- == 0)
                {
                    isConsumption = true;
                    return info;
                }
            }
            // An index past the last number also ends here, with isConsumption false.
            return null;
        }

        public StatusParamInfo GetCastStatusParamInfo(int index)
        {
            // Same lookup, with the consumption flag discarded.
            return GetCastStatusParamInfo(index, out _);
        }

        public StatusParamInfo GetCastStatusParamInfo(Guid id, bool consumptionOnly = false)
        {
            // Returns the first entry with that id; when consumptionOnly is true, entries without
            // Consumption are skipped, so a non-consumption id gives null.
            return CastStatusParamInfoList.FirstOrDefault(x => x.guId == id && (x.Consumption || !consumptionOnly));
        }

        public StatusParamInfo GetCastStatusParamInfo(string key)
        {
            // The == comparison is exact and case-sensitive; an unknown key gives null.
            return CastStatusParamInfoList.FirstOrDefault(x => x.Key == key);
        }

        public List<int> GetCastStatusParamInfoIndexes()
        {
            // Count of entries plus count of consumption entries: the default list gives 6 + 2 =
            // 8, so 0 to 7, which are exactly the numbers GetCastStatusParamInfo(int) resolves.
            return Enumerable.Range(0, CastStatusParamInfoList.Count + CastStatusParamInfoList.Count(x => x.Consumption)).ToList();
        }

        // The text of the shared formula of that name; create adds it with the default text.
        public string GetFormula(string name, bool create)
        {
            // Takes the first formula with that name; if there is none and create is false, the
            // method returns null.
            var formula = FormulaList.Find(x => x.name == name);
            // With create set, a missing name gets a new entry holding DEFAULT_FORMULA, and that
            // text is returned.
            if (formula == null && create)
                FormulaList.Add(formula = new Formula { name = name, formula = DEFAULT_FORMULA });
            return formula?.formula;
        }

        public void InitializeCastStatusParamInfoList()
        {
            // Local helper that builds one entry; consumption defaults to false with an empty
            // consumption name.
            StatusParamInfo status(string key, string name, bool consumption = false, string consumptionName = "")
                => new StatusParamInfo { Key = key, Name = name, Consumption = consumption, ConsumptionName = consumptionName };
            // Replaces the whole list, so any entries already there, custom ones included, are
            // dropped.
            CastStatusParamInfoList = new List<StatusParamInfo>
            {
                status("mhp", "Max HP", true, "HP"), status("mmp", "Max MP", true, "MP"),
                status("atk", glossary.attackPower), status("def", glossary.defense), status("mgc", "Magic"), status("spd", "Speed"),
            };
            // The two ids are read from positions 0 and 1, so mhp and mmp must stay first in the
            // list above.
            maxHPStatusID = CastStatusParamInfoList[0].guId;
            maxMPStatusID = CastStatusParamInfoList[1].guId;
        }

        public void InitializeEquipParamInfoList()
        {
            // Replaces the list with two entries: the weapon hangs on the R_itemhook bone and the
            // shield on L_itemhook.
            EquipParamInfoList = new List<EquipParamInfo>
            {
                new EquipParamInfo { Type = EquipParamInfo.EquipType.Weapon, JointBoneName = "R_itemhook" },
                new EquipParamInfo { Type = EquipParamInfo.EquipType.Shield, JointBoneName = "L_itemhook" },
            };
        }

        public void InitializeEquipPositionInfoList()
        {
            // Slot names follow the fixed order weapon, shield, head, armor, accessory, copied
            // from the glossary at call time, so later glossary edits do not reach this list until
            // it is rebuilt.
            EquipPositionInfoList = new List<string> { glossary.weapon, glossary.shield, glossary.head, glossary.armor, glossary.accessory };
        }
    }
}

using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;

namespace Mellero.Engine {

    public partial class DataConverter {
        /// <summary>
        /// Picks the battle background and centre for the start map. If the start map cannot be
        /// resolved it falls back to the first map in the catalog, and if the chosen background is
        /// missing it uses the built-in 3D battle background.
        /// </summary>
        private static void getStartBattleBg(global::Mellero.Common.Catalog catalog, out global::Mellero.Common.Rom.Map battleBg, out Vector3 center) {
            // This only seeds the background when no map resolves. An existing map always
            // overrides it through getBattleBg.
            global::System.Guid guid = global::Mellero.Common.Rom.Map.doConvertBattleBg(catalog, global::System.Guid.Empty);
            global::Mellero.Common.Rom.Map map = catalog.getItemFromGuid(catalog.getGameSettings(true).startMap, false) as global::Mellero.Common.Rom.Map ?? catalog.getFilteredItemList<global::Mellero.Common.Rom.Map>()[0] as global::Mellero.Common.Rom.Map;
            global::Mellero.Common.Rom.Map.BattleSetting battleSetting = map?.mapBattleSetting;
            center = BattleCharacterPosition.DEFAULT_BATTLE_FIELD_CENTER;
            // battleSetting is null exactly when map is null, so this check also guards the centre
            // read below.
            if (map != null)
                guid = map.getBattleBg(catalog, battleSetting);
            battleBg = catalog.getItemFromGuid(guid, false) as global::Mellero.Common.Rom.Map;
            if (battleBg == null)
                battleBg = catalog.getItemFromGuid(global::Mellero.Common.Rom.Map.DEFAULT_3D_BATTLEBG, false) as global::Mellero.Common.Rom.Map;
            // The map's own centre values are used only when a map was found and the background is
            // not read-only. Built-in backgrounds keep the default battle field centre.
            if (battleBg != null && !battleBg.isReadOnly() && map != null)
                center = new Vector3((float)battleSetting.battleBgCenterX, 0.0f, (float)battleSetting.battleBgCenterZ);
        }

        /// <summary>
        /// Every interface and controller graphic slot in the game settings is replaced with its
        /// built-in common texture when the slot is empty or its GUID no longer resolves in the
        /// catalog. Valid user choices are left untouched, so running this again changes nothing.
        /// </summary>
        private static void convertSystemResources(global::Mellero.Common.Catalog catalog) {
            global::Mellero.Common.Rom.GameSettings gameSettings = catalog.getGameSettings(true);
            System.Guid guid1 = gameSettings.GraphicMessageWindow;
            global::Mellero.Common.Rom.RomItem itemFromGuid1 = catalog.getItemFromGuid(guid1, false);
            if (guid1 == System.Guid.Empty || itemFromGuid1 == null)
                gameSettings.GraphicMessageWindow = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MESSAGE_WINDOW);
            System.Guid guid2 = gameSettings.GraphicMenuWindow;
            global::Mellero.Common.Rom.RomItem itemFromGuid2 = catalog.getItemFromGuid(guid2, false);
            if (guid2 == System.Guid.Empty || itemFromGuid2 == null)
                gameSettings.GraphicMenuWindow = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_WINDOW);
            System.Guid guid3 = gameSettings.GraphicInformationPanel;
            global::Mellero.Common.Rom.RomItem itemFromGuid3 = catalog.getItemFromGuid(guid3, false);
            if (guid3 == System.Guid.Empty || itemFromGuid3 == null)
                gameSettings.GraphicInformationPanel = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.REPORT_PANEL);
            System.Guid guid4 = gameSettings.GraphicChoiceWindow;
            global::Mellero.Common.Rom.RomItem itemFromGuid4 = catalog.getItemFromGuid(guid4, false);
            if (guid4 == System.Guid.Empty || itemFromGuid4 == null)
                gameSettings.GraphicChoiceWindow = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.CHOICE);
            System.Guid guid5 = gameSettings.GraphicSelectableFrame;
            global::Mellero.Common.Rom.RomItem itemFromGuid5 = catalog.getItemFromGuid(guid5, false);
            if (guid5 == System.Guid.Empty || itemFromGuid5 == null)
                gameSettings.GraphicSelectableFrame = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_SELECT_CHR);
            System.Guid guid6 = gameSettings.GraphicSelectedFrame;
            global::Mellero.Common.Rom.RomItem itemFromGuid6 = catalog.getItemFromGuid(guid6, false);
            if (guid6 == System.Guid.Empty || itemFromGuid6 == null)
                gameSettings.GraphicSelectedFrame = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_CMD_CHOICE);
            System.Guid guid7 = gameSettings.GraphicBattleCommand3D;
            global::Mellero.Common.Rom.RomItem itemFromGuid7 = catalog.getItemFromGuid(guid7, false);
            if (guid7 == System.Guid.Empty || itemFromGuid7 == null)
                gameSettings.GraphicBattleCommand3D = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_3D_COMMMAND);
            System.Guid guid8 = gameSettings.GraphicBattleStatus3D;
            global::Mellero.Common.Rom.RomItem itemFromGuid8 = catalog.getItemFromGuid(guid8, false);
            if (guid8 == System.Guid.Empty || itemFromGuid8 == null)
                gameSettings.GraphicBattleStatus3D = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_3D_STATUS);
            // Sprite slots hold an Icon.Ref rather than a bare GUID. The replacement points at the
            // common texture with both byte indices at 0.
            System.Guid guId1 = gameSettings.GraphicEscapeSprite.guId;
            global::Mellero.Common.Rom.RomItem itemFromGuid9 = catalog.getItemFromGuid(guId1, false);
            if (guId1 == System.Guid.Empty || itemFromGuid9 == null)
                gameSettings.GraphicEscapeSprite = new global::Mellero.Common.Resource.Icon.Ref(global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MAP_GIMMICK_ICON), (byte)0, (byte)0);
            System.Guid guId2 = gameSettings.GraphicReturnSprite.guId;
            global::Mellero.Common.Rom.RomItem itemFromGuid10 = catalog.getItemFromGuid(guId2, false);
            if (guId2 == System.Guid.Empty || itemFromGuid10 == null)
                gameSettings.GraphicReturnSprite = new global::Mellero.Common.Resource.Icon.Ref(global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_CMD_RUNAWAY), (byte)0, (byte)0);
            System.Guid guId3 = gameSettings.GraphicNewSprite.guId;
            global::Mellero.Common.Rom.RomItem itemFromGuid11 = catalog.getItemFromGuid(guId3, false);
            if (guId3 == System.Guid.Empty || itemFromGuid11 == null)
                gameSettings.GraphicNewSprite = new global::Mellero.Common.Resource.Icon.Ref(global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_NEW), (byte)0, (byte)0);
            System.Guid damageNumberSprite = gameSettings.GraphicDamageNumberSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid12 = catalog.getItemFromGuid(damageNumberSprite, false);
            // Unlike the other slots, an empty damage number graphic is filled only for projects
            // last saved before editor 2.1.0.0. In newer projects an empty value is kept as it is.
            // A GUID that is set but no longer resolves is always replaced.
            if (damageNumberSprite == System.Guid.Empty && global::Mellero.Common.Util.isLowerEditorVersion(global::Mellero.Common.Util.getLastEditorVersion(catalog), new global::Mellero.Common.Util.EditorVersion(2, 1, 0, 0)) || itemFromGuid12 == null && damageNumberSprite != System.Guid.Empty)
                gameSettings.GraphicDamageNumberSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_NUMBER);
            System.Guid guid9 = gameSettings.GraphicMenuCusorSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid13 = catalog.getItemFromGuid(guid9, false);
            if (guid9 == System.Guid.Empty || itemFromGuid13 == null)
                gameSettings.GraphicMenuCusorSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_CURSOR);
            System.Guid guid10 = gameSettings.GraphicBattleMessageCursorSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid14 = catalog.getItemFromGuid(guid10, false);
            if (guid10 == System.Guid.Empty || itemFromGuid14 == null)
                gameSettings.GraphicBattleMessageCursorSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MESSAGE_ICON);
            System.Guid guid11 = gameSettings.GraphicBattleStatusBG;
            global::Mellero.Common.Rom.RomItem itemFromGuid15 = catalog.getItemFromGuid(guid11, false);
            if (guid11 == System.Guid.Empty || itemFromGuid15 == null)
                gameSettings.GraphicBattleStatusBG = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_NAME);
            System.Guid guid12 = gameSettings.GraphicBattleStatusBGEffect;
            global::Mellero.Common.Rom.RomItem itemFromGuid16 = catalog.getItemFromGuid(guid12, false);
            if (guid12 == System.Guid.Empty || itemFromGuid16 == null)
                gameSettings.GraphicBattleStatusBGEffect = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_NAMEPANEL);
            System.Guid guid13 = gameSettings.GraphicEquipIconsSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid17 = catalog.getItemFromGuid(guid13, false);
            if (guid13 == System.Guid.Empty || itemFromGuid17 == null)
                gameSettings.GraphicEquipIconsSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.EQUIP_ICON);
            System.Guid guid14 = gameSettings.GraphicExpBar;
            global::Mellero.Common.Rom.RomItem itemFromGuid18 = catalog.getItemFromGuid(guid14, false);
            if (guid14 == System.Guid.Empty || itemFromGuid18 == null)
                gameSettings.GraphicExpBar = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.GAUGE);
            System.Guid guid15 = gameSettings.GraphicExpBarMax;
            global::Mellero.Common.Rom.RomItem itemFromGuid19 = catalog.getItemFromGuid(guid15, false);
            if (guid15 == System.Guid.Empty || itemFromGuid19 == null)
                gameSettings.GraphicExpBarMax = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.GAUGE_BG);
            System.Guid guid16 = gameSettings.GraphicExpPanel;
            global::Mellero.Common.Rom.RomItem itemFromGuid20 = catalog.getItemFromGuid(guid16, false);
            if (guid16 == System.Guid.Empty || itemFromGuid20 == null)
                gameSettings.GraphicExpPanel = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.REPORT_PANEL_WHITE);
            System.Guid guid17 = gameSettings.GraphicInputCancelSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid21 = catalog.getItemFromGuid(guid17, false);
            if (guid17 == System.Guid.Empty || itemFromGuid21 == null)
                gameSettings.GraphicInputCancelSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_CANCEL_BUTTON);
            System.Guid guid18 = gameSettings.GraphicInputDeleteSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid22 = catalog.getItemFromGuid(guid18, false);
            if (guid18 == System.Guid.Empty || itemFromGuid22 == null)
                gameSettings.GraphicInputDeleteSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_DEL_BUTTON);
            System.Guid guid19 = gameSettings.GraphicInputEndSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid23 = catalog.getItemFromGuid(guid19, false);
            if (guid19 == System.Guid.Empty || itemFromGuid23 == null)
                gameSettings.GraphicInputEndSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_EXIT_BUTTON);
            System.Guid guid20 = gameSettings.GraphicInputType0Sprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid24 = catalog.getItemFromGuid(guid20, false);
            if (guid20 == System.Guid.Empty || itemFromGuid24 == null)
                gameSettings.GraphicInputType0Sprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_SNKAKU);
            System.Guid guid21 = gameSettings.GraphicInputType1Sprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid25 = catalog.getItemFromGuid(guid21, false);
            if (guid21 == System.Guid.Empty || itemFromGuid25 == null)
                gameSettings.GraphicInputType1Sprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_TEREFON);
            System.Guid guid22 = gameSettings.GraphicInputType2Sprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid26 = catalog.getItemFromGuid(guid22, false);
            if (guid22 == System.Guid.Empty || itemFromGuid26 == null)
                gameSettings.GraphicInputType2Sprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_CHOICE);
            System.Guid guid23 = gameSettings.GraphicInputType3Sprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid27 = catalog.getItemFromGuid(guid23, false);
            if (guid23 == System.Guid.Empty || itemFromGuid27 == null)
                gameSettings.GraphicInputType3Sprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_BG);
            System.Guid guid24 = gameSettings.GraphicLvPanel;
            global::Mellero.Common.Rom.RomItem itemFromGuid28 = catalog.getItemFromGuid(guid24, false);
            if (guid24 == System.Guid.Empty || itemFromGuid28 == null)
                gameSettings.GraphicLvPanel = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.REPORT_PANEL_GREEN);
            System.Guid guid25 = gameSettings.GraphicMenuCloseSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid29 = catalog.getItemFromGuid(guid25, false);
            if (guid25 == System.Guid.Empty || itemFromGuid29 == null)
                gameSettings.GraphicMenuCloseSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_CLOSE);
            System.Guid guid26 = gameSettings.GraphicMenuPageLeftSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid30 = catalog.getItemFromGuid(guid26, false);
            if (guid26 == System.Guid.Empty || itemFromGuid30 == null)
                gameSettings.GraphicMenuPageLeftSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_LEFT_ARROW);
            System.Guid guid27 = gameSettings.GraphicMenuPageRightSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid31 = catalog.getItemFromGuid(guid27, false);
            if (guid27 == System.Guid.Empty || itemFromGuid31 == null)
                gameSettings.GraphicMenuPageRightSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_RIGHT_ARROW);
            System.Guid guid28 = gameSettings.GraphicBattleResult;
            global::Mellero.Common.Rom.RomItem itemFromGuid32 = catalog.getItemFromGuid(guid28, false);
            if (guid28 == System.Guid.Empty || itemFromGuid32 == null)
                gameSettings.GraphicBattleResult = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.CHARACTERSBOARDSURFACE);
            System.Guid guid29 = gameSettings.GraphicStatusBar;
            global::Mellero.Common.Rom.RomItem itemFromGuid33 = catalog.getItemFromGuid(guid29, false);
            if (guid29 == System.Guid.Empty || itemFromGuid33 == null)
                gameSettings.GraphicStatusBar = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.PROGRESS);
            System.Guid guid30 = gameSettings.GraphicStatusBarPanel;
            global::Mellero.Common.Rom.RomItem itemFromGuid34 = catalog.getItemFromGuid(guid30, false);
            if (guid30 == System.Guid.Empty || itemFromGuid34 == null)
                gameSettings.GraphicStatusBarPanel = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.DAMAGEAREA);
            System.Guid guid31 = gameSettings.GraphicGameSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid35 = catalog.getItemFromGuid(guid31, false);
            if (guid31 == System.Guid.Empty || itemFromGuid35 == null)
                gameSettings.GraphicGameSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.TITLE);
            System.Guid guid32 = gameSettings.GraphicVRCtrlPartsSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid36 = catalog.getItemFromGuid(guid32, false);
            if (guid32 == System.Guid.Empty || itemFromGuid36 == null)
                gameSettings.GraphicVRCtrlPartsSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VR_PART01);
            System.Guid guid33 = gameSettings.GraphicVRCtrlPartsBSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid37 = catalog.getItemFromGuid(guid33, false);
            if (guid33 == System.Guid.Empty || itemFromGuid37 == null)
                gameSettings.GraphicVRCtrlPartsBSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VR_PART02);
            System.Guid guid34 = gameSettings.GraphicVrpadASprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid38 = catalog.getItemFromGuid(guid34, false);
            if (guid34 == System.Guid.Empty || itemFromGuid38 == null)
                gameSettings.GraphicVrpadASprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_A);
            System.Guid guid35 = gameSettings.GraphicVrpadBSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid39 = catalog.getItemFromGuid(guid35, false);
            if (guid35 == System.Guid.Empty || itemFromGuid39 == null)
                gameSettings.GraphicVrpadBSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_B);
            System.Guid guid36 = gameSettings.GraphicVrpadXSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid40 = catalog.getItemFromGuid(guid36, false);
            if (guid36 == System.Guid.Empty || itemFromGuid40 == null)
                gameSettings.GraphicVrpadXSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_X);
            System.Guid guid37 = gameSettings.GraphicVrpadYSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid41 = catalog.getItemFromGuid(guid37, false);
            if (guid37 == System.Guid.Empty || itemFromGuid41 == null)
                gameSettings.GraphicVrpadYSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_Y);
            System.Guid guid38 = gameSettings.GraphicVrpadUpSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid42 = catalog.getItemFromGuid(guid38, false);
            if (guid38 == System.Guid.Empty || itemFromGuid42 == null)
                gameSettings.GraphicVrpadUpSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_UP);
            System.Guid guid39 = gameSettings.GraphicVrpadDownSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid43 = catalog.getItemFromGuid(guid39, false);
            if (guid39 == System.Guid.Empty || itemFromGuid43 == null)
                gameSettings.GraphicVrpadDownSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_DOWN);
            System.Guid guid40 = gameSettings.GraphicVrpadLeftSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid44 = catalog.getItemFromGuid(guid40, false);
            if (guid40 == System.Guid.Empty || itemFromGuid44 == null)
                gameSettings.GraphicVrpadLeftSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LEFT);
            System.Guid guid41 = gameSettings.GraphicVrpadRightSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid45 = catalog.getItemFromGuid(guid41, false);
            if (guid41 == System.Guid.Empty || itemFromGuid45 == null)
                gameSettings.GraphicVrpadRightSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RIGHT);
            System.Guid guid42 = gameSettings.GraphicVrpadRButtonSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid46 = catalog.getItemFromGuid(guid42, false);
            if (guid42 == System.Guid.Empty || itemFromGuid46 == null)
                gameSettings.GraphicVrpadRButtonSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RB);
            System.Guid guid43 = gameSettings.GraphicVrpadLButtonSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid47 = catalog.getItemFromGuid(guid43, false);
            if (guid43 == System.Guid.Empty || itemFromGuid47 == null)
                gameSettings.GraphicVrpadLButtonSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LB);
            System.Guid guid44 = gameSettings.GraphicVrpadRTSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid48 = catalog.getItemFromGuid(guid44, false);
            if (guid44 == System.Guid.Empty || itemFromGuid48 == null)
                gameSettings.GraphicVrpadRTSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RT);
            System.Guid guid45 = gameSettings.GraphicVrpadLTSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid49 = catalog.getItemFromGuid(guid45, false);
            if (guid45 == System.Guid.Empty || itemFromGuid49 == null)
                gameSettings.GraphicVrpadLTSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LT);
            System.Guid guid46 = gameSettings.GraphicVrpadRStickSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid50 = catalog.getItemFromGuid(guid46, false);
            if (guid46 == System.Guid.Empty || itemFromGuid50 == null)
                gameSettings.GraphicVrpadRStickSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RSTICK);
            System.Guid guid47 = gameSettings.GraphicVrpadRStickBaseSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid51 = catalog.getItemFromGuid(guid47, false);
            if (guid47 == System.Guid.Empty || itemFromGuid51 == null)
                gameSettings.GraphicVrpadRStickBaseSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RSTICK_BASE);
            System.Guid guid48 = gameSettings.GraphicVrpadRThumbSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid52 = catalog.getItemFromGuid(guid48, false);
            if (guid48 == System.Guid.Empty || itemFromGuid52 == null)
                gameSettings.GraphicVrpadRThumbSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RTHUMB);
            System.Guid guid49 = gameSettings.GraphicVrpadLStickSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid53 = catalog.getItemFromGuid(guid49, false);
            if (guid49 == System.Guid.Empty || itemFromGuid53 == null)
                gameSettings.GraphicVrpadLStickSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LSTICK);
            System.Guid guid50 = gameSettings.GraphicVrpadLStickBaseSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid54 = catalog.getItemFromGuid(guid50, false);
            if (guid50 == System.Guid.Empty || itemFromGuid54 == null)
                gameSettings.GraphicVrpadLStickBaseSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LSTICK_BASE);
            System.Guid guid51 = gameSettings.GraphicVrpadLThumbSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid55 = catalog.getItemFromGuid(guid51, false);
            if (guid51 == System.Guid.Empty || itemFromGuid55 == null)
                gameSettings.GraphicVrpadLThumbSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LTHUMB);
            System.Guid guid52 = gameSettings.GraphicVrpadStartSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid56 = catalog.getItemFromGuid(guid52, false);
            if (guid52 == System.Guid.Empty || itemFromGuid56 == null)
                gameSettings.GraphicVrpadStartSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_START);
            System.Guid guid53 = gameSettings.GraphicVrpadBackSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid57 = catalog.getItemFromGuid(guid53, false);
            if (guid53 == System.Guid.Empty || itemFromGuid57 == null)
                gameSettings.GraphicVrpadBackSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_BACK);
            System.Guid guid54 = gameSettings.GraphicVrpadHomeSprite;
            global::Mellero.Common.Rom.RomItem itemFromGuid58 = catalog.getItemFromGuid(guid54, false);
            // This is the same empty-or-unresolved rule as the slots above, written as an early
            // return. It must stay the last slot, or any slot added after it is skipped whenever
            // the home sprite is valid.
            if (!(guid54 == System.Guid.Empty) && itemFromGuid58 != null)
                return;
            gameSettings.GraphicVrpadHomeSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_HOME);
        }

        /// <summary>
        /// Converts every face portrait into a slice animation set. The face is deleted first and
        /// added back only when the conversion returns null, so a face that cannot be converted is
        /// never lost.
        /// </summary>
        public static void convertFaceToSliceAnimationSet(global::Mellero.Common.Catalog catalog) {
            foreach (global::Mellero.Common.Resource.Face face in catalog.getFilteredItemList(typeof(global::Mellero.Common.Resource.Face), true)) {
                catalog.deleteItem(face);
                if (global::Mellero.Common.Resource.SliceAnimationSet.convert(face) == null)
                    catalog.addItem(face, global::Mellero.Common.Catalog.OVERWRITE_RULES.ALWAYS);
            }
        }

        /// <summary>
        /// Clears map links that point to missing or wrong-kind resources. A reflection must be a
        /// cube texture, a LUT must be a LUT texture, and an environment effect must be a particle
        /// with useEnvEffect set. A link that resolves to some other kind of item is cleared the
        /// same as a missing one.
        /// </summary>
        private static void convertMapSettings(global::Mellero.Common.Catalog catalog) {
            List<global::Mellero.Common.Resource.Texture> cubeTextures = new List<global::Mellero.Common.Resource.Texture>();
            List<global::Mellero.Common.Resource.Texture> lutTextures = new List<global::Mellero.Common.Resource.Texture>();
            List<global::Mellero.Common.Resource.Particle> envEffectParticles = new List<global::Mellero.Common.Resource.Particle>();
            // The valid targets are collected once up front, so each map's checks are list lookups
            // rather than catalog queries.
            foreach (var itemTemp in catalog.getFilteredItemList(typeof(global::Mellero.Common.Resource.Texture), true)) {
                global::Mellero.Common.Resource.Texture resTexure = itemTemp as global::Mellero.Common.Resource.Texture;
                if (resTexure != null) {
                    if (resTexure.shape == global::Mellero.Common.Resource.Texture.Shape.Cube)
                        cubeTextures.Add(resTexure);
                    if (resTexure.shape == global::Mellero.Common.Resource.Texture.Shape.LUT)
                        lutTextures.Add(resTexure);
                }
            }
            foreach (var itemTemp in catalog.getFilteredItemList(typeof(global::Mellero.Common.Resource.Particle), true)) {
                global::Mellero.Common.Resource.Particle item = itemTemp as global::Mellero.Common.Resource.Particle;
                if (item != null && item.useEnvEffect)
                    envEffectParticles.Add(item);
            }
            foreach (var itemTemp in catalog.getFilteredItemList(typeof(global::Mellero.Common.Rom.Map), true)) {
                global::Mellero.Common.Rom.Map map = itemTemp as global::Mellero.Common.Rom.Map;
                if (map.skyModel != System.Guid.Empty && catalog.getItemFromGuid(map.skyModel, false) == null)
                    map.skyModel = System.Guid.Empty;
                // Several maps can share one RenderSettings item. It may be checked more than
                // once, but clearing is idempotent.
                var rs = catalog.getItemFromGuid(map.RenderSettings, false) as global::Mellero.Common.Rom.RenderSettings;
                // An empty reflection also fails this lookup, and is simply set to empty again.
                if (cubeTextures.Find(x => x.guId == map.renderParams.reflection) == null) {
                    map.renderParams.reflection = System.Guid.Empty;
                }
                if (rs != null && cubeTextures.Find(x => x.guId == rs.Reflection) == null) {
                    rs.Reflection = System.Guid.Empty;
                }
                if (lutTextures.Find(x => x.guId == map.renderParams.lut) == null) {
                    map.renderParams.lut = System.Guid.Empty;
                }
                if (rs != null && lutTextures.Find(x => x.guId == rs.lut) == null) {
                    rs.lut = System.Guid.Empty;
                }
                // Unlike reflection and LUT, this compares against the empty GUID first, so an
                // empty effect is never looked up.
                if (map.EnvEffectGuid != System.Guid.Empty && envEffectParticles.Find(x => x.guId == map.EnvEffectGuid) == null) {
                    map.EnvEffectGuid = Guid.Empty;
                }
                // Maps loaded from ROM version 9 or older have the map name display switched off.
                if (global::Mellero.Common.Catalog.sLoadRomVersion <= 9) {
                    map.displayMapName = false;
                }
            }
        }

        /// <summary>
        /// Fills in Y positions and rotations that older data did not store, and repairs battle
        /// background links. A single MapData is created lazily on the first map that needs terrain
        /// sampling and is then re-bound to each later map, so no terrain is built when nothing
        /// needs converting.
        /// </summary>
        public static void convertMapObjectsPosition(global::Mellero.Common.Catalog catalog) {
            List<global::Mellero.Common.Rom.Map> cubeTextures = catalog.getFilteredItemList(typeof(global::Mellero.Common.Rom.Map), true).Cast<global::Mellero.Common.Rom.Map>().ToList();
            MapData mapData = null;
            foreach (global::Mellero.Common.Rom.Map map in cubeTextures) {
                // Re-binding must happen before any sampling, or heights would be read from the
                // previous map's terrain.
                if (mapData != null)
                    mapData.setRomWithoutGraphics(map);
                foreach (global::Mellero.Common.Rom.Map.MapObjectRef mapObject in map.getMapObjects()) {
                    if (!mapObject.posyLoaded) {
                        if (mapData == null) {
                            mapData = new MapData(null);
                            mapData.setRomWithoutGraphics(map);
                        }
                        // Terrain height comes back in world units. Dividing by the map's height
                        // scale stores it in the map's own units. For example, a height of 6 with
                        // a scale factor of 2 is stored as 3.
                        mapObject.pos.Y = mapData.getTerrainHeight((int)mapObject.pos.X, (int)mapObject.pos.Z) / map.mapHeightScaleFactor;
                    }
                }
                foreach (global::Mellero.Common.Rom.Map.EventRef eventObject in map.getEvents()) {
                    if (!eventObject.posyLoaded) {
                        if (mapData == null) {
                            mapData = new MapData(null);
                            mapData.setRomWithoutGraphics(map);
                        }
                        // Height is sampled at the integer cell first. Only then is the position
                        // moved to the cell centre, so for example X 4 becomes 4.5. Reversing
                        // these steps would sample at the shifted position.
                        eventObject.pos.Y = mapData.getAdjustedHeight((float)(int)eventObject.pos.X, (int)eventObject.pos.Z);
                        eventObject.pos.X += 0.5f;
                        eventObject.pos.Z += 0.5f;
                        // Marking the event as loaded keeps a second run from adding the 0.5
                        // offset again.
                        eventObject.posyLoaded = true;
                    }
                    if (!eventObject.rotateLoaded) {
                        global::Mellero.Common.Rom.Event item = catalog.getItemFromGuid<global::Mellero.Common.Rom.Event>(eventObject.guId);
                        // Events with no sheets are left unmarked, so they are tried again on the
                        // next conversion.
                        if (item != null && item.sheetList.Count > 0) {
                            int direction = item.FirstSheet.direction;
                            foreach (global::Mellero.Common.Rom.Event.Sheet sheet in item.sheetList) {
                                // Sheets facing the same way as the first sheet get -1. The shared
                                // facing moves onto the placed event's rotation below, so it is
                                // not applied twice.
                                if (sheet.direction == direction)
                                    sheet.direction = -1;
                                // Sheets whose graphic is a map object have their direction fixed.
                                if (catalog.getItemFromGuid(sheet.graphic, false) is global::Mellero.Common.Resource.MapObject)
                                    sheet.fixDirection = true;
                            }
                            // The direction is turned into radians, then into degrees around Y.
                            // For example, π/2 becomes 90.
                            eventObject.rotate = new Microsoft.Xna.Framework.Vector3(0.0f, MapCharacter.convertDirectionToRadian(direction) * 180f / 3.1415927f, 0.0f);
                            eventObject.rotateLoaded = true;
                        }
                    }
                }
                // A map that uses itself as its battle background is skipped. Otherwise the old
                // reference is converted, and the converted GUID is kept only if it resolves to a
                // map.
                if (map.mapBattleSetting.battleBg != map.guId) {
                    System.Guid guid = global::Mellero.Common.Rom.Map.doConvertBattleBg(catalog, map.mapBattleSetting.battleBg);
                    if (catalog.getItemFromGuid(guid, false) is global::Mellero.Common.Rom.Map)
                        map.mapBattleSetting.battleBg = guid;
                    else if (!(catalog.getItemFromGuid(map.mapBattleSetting.battleBg, false) is global::Mellero.Common.Rom.Map)) {
                        map.mapBattleSetting.battleBg = map.guId;
                        map.mapBattleSetting.battleBgCenterX = map.Width / 2;
                        map.mapBattleSetting.battleBgCenterZ = map.Height / 2;
                    }
                }
            }
            if (mapData == null)
                return;
            // The shared MapData exists only if some map needed sampling, and it is destroyed once
            // after all maps are done.
            mapData.Destroy();
        }

        /// <summary>
        /// Loads the built-in collision shapes once and caches them for the rest of the process.
        /// The cache is set before loading, so a missing file or a failed load leaves an empty or
        /// partial dictionary that is never retried.
        /// </summary>
        private static Dictionary<System.Guid, global::Mellero.Common.Resource.MapObject> getSgbSystemCollision() {
            if (DataConverter.sSgbSystemCollision != null)
                return DataConverter.sSgbSystemCollision;
            DataConverter.sSgbSystemCollision = new Dictionary<System.Guid, global::Mellero.Common.Resource.MapObject>();
            try {
                string fileName = global::Mellero.Common.BinaryReaderWrapper.getExecDir(true) + "lib\\sysresource\\convert\\SGBResources.sgr";
                if (!System.IO.File.Exists(fileName))
                    return DataConverter.sSgbSystemCollision;
                // Loading an sgr overwrites these global settings, so they are saved here and
                // restored in the finally block. Without this, the project conversion in progress
                // would continue with the resource file's version and source mode.
                int loadRomVersion = global::Mellero.Common.Catalog.sLoadRomVersion;
                global::Mellero.Common.Resource.ResourceSource currentSourceMode = global::Mellero.Common.Resource.ResourceItem.sCurrentSourceMode;
                try {
                    // A separate catalog keeps the resource file's items out of the project's
                    // catalog.
                    global::Mellero.Common.Catalog catalog = new global::Mellero.Common.Catalog(false);
                    using (System.IO.FileStream inStreamm = System.IO.File.OpenRead(fileName))
                        catalog.loadSgr((System.IO.Stream)inStreamm, global::Mellero.Common.Catalog.OVERWRITE_RULES.NOT_OVERWRITE, true);
                    foreach (global::Mellero.Common.Resource.MapObject filteredItem in catalog.getFilteredItemList(typeof(global::Mellero.Common.Resource.MapObject), true)) {
                        // Only map objects that have a collision map are kept. When GUIDs repeat,
                        // the first one loaded wins.
                        if (filteredItem.collisionMap != null && !DataConverter.sSgbSystemCollision.ContainsKey(filteredItem.guId))
                            DataConverter.sSgbSystemCollision.Add(filteredItem.guId, filteredItem);
                    }
                }
                finally {
                    global::Mellero.Common.Catalog.sLoadRomVersion = loadRomVersion;
                    global::Mellero.Common.Resource.ResourceItem.sCurrentSourceMode = currentSourceMode;
                }
            }
            catch (System.Exception) {
            }
            return DataConverter.sSgbSystemCollision;
        }
    }
}

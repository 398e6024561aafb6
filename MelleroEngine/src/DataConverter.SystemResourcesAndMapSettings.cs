/*
 * Conversions that repair and upgrade a catalog's game settings, maps and resources, each a static
 * method that takes the catalog and edits its items in place. System graphics in the game settings
 * that are empty or point at no catalog item are replaced with built-in common textures. Maps have
 * dangling sky, reflection, LUT and environment-effect references cleared, and Face items are
 * turned into slice animation sets where that conversion succeeds. Map objects and events with no
 * stored height are placed on the terrain through one shared MapData, which is re-pointed at each
 * map in turn and destroyed at the end, and missing battle backgrounds fall back to the map
 * itself. The start battle background and its field center are resolved from the start map, and a
 * lazily filled static cache maps guids of bundled MapObjects that have a collision map to those
 * objects.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;

namespace Mellero.Engine {

    public partial class DataConverter {
        /// <summary>
        /// Resolves the battle background map for the game's start map, and the point in it used as
        /// the battle field center. battleBg can still come out null if neither the map's
        /// background nor DEFAULT_3D_BATTLEBG resolves to a Map; center then keeps the default.
        /// </summary>
        private static void getStartBattleBg(global::Mellero.Common.Catalog catalog, out global::Mellero.Common.Rom.Map battleBg, out Vector3 center) {
            // This guid is the background used when no map can be found at all; when a map is
            // found it is overwritten below with the map's own choice.
            global::System.Guid guid = global::Mellero.Common.Rom.Map.doConvertBattleBg(catalog, global::System.Guid.Empty);
            // The start map comes from the game settings. If that guid resolves to nothing or to
            // something other than a Map, the first Map in the catalog's filtered list is used
            // instead.
            global::Mellero.Common.Rom.Map map = catalog.getItemFromGuid(catalog.getGameSettings(true).startMap, false) as global::Mellero.Common.Rom.Map ?? catalog.getFilteredItemList<global::Mellero.Common.Rom.Map>()[0] as global::Mellero.Common.Rom.Map;
            // Stays null when no map was found, so later steps must test map before reading
            // battleSetting.
            global::Mellero.Common.Rom.Map.BattleSetting battleSetting = map?.mapBattleSetting;
            // The default center is kept unless the checks below find a usable, editable
            // background together with a map whose battle setting supplies the coordinates.
            center = BattleCharacterPosition.DEFAULT_BATTLE_FIELD_CENTER;
            if (map != null)
                guid = map.getBattleBg(catalog, battleSetting);
            // The guid may name an item that is gone or is not a Map; the as-cast then yields null
            // and triggers the fallback below.
            battleBg = catalog.getItemFromGuid(guid, false) as global::Mellero.Common.Rom.Map;
            // Falls back to the built-in 3D battle background when the chosen guid did not resolve
            // to a Map.
            if (battleBg == null)
                battleBg = catalog.getItemFromGuid(global::Mellero.Common.Rom.Map.DEFAULT_3D_BATTLEBG, false) as global::Mellero.Common.Rom.Map;
            // The stored center is used only for a background that is not read-only; a read-only
            // background keeps the default. Example: battleBgCenterX 12 and battleBgCenterZ 20
            // give the center (12, 0, 20), with Y always 0.
            if (battleBg != null && !battleBg.isReadOnly() && map != null)
                center = new Vector3((float)battleSetting.battleBgCenterX, 0.0f, (float)battleSetting.battleBgCenterZ);
        }

        /// <summary>
        /// Walks every system graphic slot in the game settings and repairs it in place. Each block
        /// reads one slot, looks up its guid in the catalog, and replaces it with the matching
        /// common texture guid when the slot is empty or its item no longer exists. Every block
        /// reads and writes only its own slot, so the blocks do not depend on each other's order.
        /// The damage number sprite follows its own rule, and the escape, return and new sprites
        /// hold icon references rather than plain guids.
        /// </summary>
        private static void convertSystemResources(global::Mellero.Common.Catalog catalog) {
            global::Mellero.Common.Rom.GameSettings gameSettings = catalog.getGameSettings(true);
            // The lookup is done even for an empty guid; the Empty test in the condition covers
            // that case, so either a missing value or a dangling one leads to the default.
            System.Guid messageWindow = gameSettings.GraphicMessageWindow;
            global::Mellero.Common.Rom.RomItem messageWindowItem = catalog.getItemFromGuid(messageWindow, false);
            // Example: a message window guid pointing at a texture that was deleted from the
            // project finds no item, so the slot is reset to the built-in message window texture.
            if (messageWindow == System.Guid.Empty || messageWindowItem == null)
                gameSettings.GraphicMessageWindow = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MESSAGE_WINDOW);
            System.Guid menuWindow = gameSettings.GraphicMenuWindow;
            global::Mellero.Common.Rom.RomItem menuWindowItem = catalog.getItemFromGuid(menuWindow, false);
            if (menuWindow == System.Guid.Empty || menuWindowItem == null)
                gameSettings.GraphicMenuWindow = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_WINDOW);
            System.Guid informationPanel = gameSettings.GraphicInformationPanel;
            global::Mellero.Common.Rom.RomItem informationPanelItem = catalog.getItemFromGuid(informationPanel, false);
            if (informationPanel == System.Guid.Empty || informationPanelItem == null)
                gameSettings.GraphicInformationPanel = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.REPORT_PANEL);
            System.Guid choiceWindow = gameSettings.GraphicChoiceWindow;
            global::Mellero.Common.Rom.RomItem choiceWindowItem = catalog.getItemFromGuid(choiceWindow, false);
            if (choiceWindow == System.Guid.Empty || choiceWindowItem == null)
                gameSettings.GraphicChoiceWindow = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.CHOICE);
            System.Guid selectableFrame = gameSettings.GraphicSelectableFrame;
            global::Mellero.Common.Rom.RomItem selectableFrameItem = catalog.getItemFromGuid(selectableFrame, false);
            if (selectableFrame == System.Guid.Empty || selectableFrameItem == null)
                gameSettings.GraphicSelectableFrame = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_SELECT_CHR);
            System.Guid selectedFrame = gameSettings.GraphicSelectedFrame;
            global::Mellero.Common.Rom.RomItem selectedFrameItem = catalog.getItemFromGuid(selectedFrame, false);
            if (selectedFrame == System.Guid.Empty || selectedFrameItem == null)
                gameSettings.GraphicSelectedFrame = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_CMD_CHOICE);
            System.Guid battleCommand3D = gameSettings.GraphicBattleCommand3D;
            global::Mellero.Common.Rom.RomItem battleCommand3DItem = catalog.getItemFromGuid(battleCommand3D, false);
            if (battleCommand3D == System.Guid.Empty || battleCommand3DItem == null)
                gameSettings.GraphicBattleCommand3D = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_3D_COMMMAND);
            System.Guid battleStatus3D = gameSettings.GraphicBattleStatus3D;
            global::Mellero.Common.Rom.RomItem battleStatus3DItem = catalog.getItemFromGuid(battleStatus3D, false);
            if (battleStatus3D == System.Guid.Empty || battleStatus3DItem == null)
                gameSettings.GraphicBattleStatus3D = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_3D_STATUS);
            // The icon-reference slots are checked through the guid of their Ref. When repaired,
            // the whole Ref is replaced by a new one built on the common texture guid with both
            // byte arguments set to 0, so any earlier byte values are not kept.
            System.Guid escapeSprite = gameSettings.GraphicEscapeSprite.guId;
            global::Mellero.Common.Rom.RomItem escapeSpriteItem = catalog.getItemFromGuid(escapeSprite, false);
            if (escapeSprite == System.Guid.Empty || escapeSpriteItem == null)
                gameSettings.GraphicEscapeSprite = new global::Mellero.Common.Resource.Icon.Ref(global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MAP_GIMMICK_ICON), (byte)0, (byte)0);
            System.Guid returnSprite = gameSettings.GraphicReturnSprite.guId;
            global::Mellero.Common.Rom.RomItem returnSpriteItem = catalog.getItemFromGuid(returnSprite, false);
            if (returnSprite == System.Guid.Empty || returnSpriteItem == null)
                gameSettings.GraphicReturnSprite = new global::Mellero.Common.Resource.Icon.Ref(global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_CMD_RUNAWAY), (byte)0, (byte)0);
            System.Guid newSprite = gameSettings.GraphicNewSprite.guId;
            global::Mellero.Common.Rom.RomItem newSpriteItem = catalog.getItemFromGuid(newSprite, false);
            if (newSprite == System.Guid.Empty || newSpriteItem == null)
                gameSettings.GraphicNewSprite = new global::Mellero.Common.Resource.Icon.Ref(global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_NEW), (byte)0, (byte)0);
            System.Guid damageNumberSprite = gameSettings.GraphicDamageNumberSprite;
            global::Mellero.Common.Rom.RomItem damageNumberSpriteItem = catalog.getItemFromGuid(damageNumberSprite, false);
            if (damageNumberSprite == System.Guid.Empty && global::Mellero.Common.Util.isLowerEditorVersion(global::Mellero.Common.Util.getLastEditorVersion(catalog), new global::Mellero.Common.Util.EditorVersion(2, 1, 0, 0)) || damageNumberSpriteItem == null && damageNumberSprite != System.Guid.Empty)
                gameSettings.GraphicDamageNumberSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_NUMBER);
            // This block and the ones after it return to the plain rule: an empty or dangling guid
            // gets the common texture.
            System.Guid menuCusorSprite = gameSettings.GraphicMenuCusorSprite;
            global::Mellero.Common.Rom.RomItem menuCusorSpriteItem = catalog.getItemFromGuid(menuCusorSprite, false);
            if (menuCusorSprite == System.Guid.Empty || menuCusorSpriteItem == null)
                gameSettings.GraphicMenuCusorSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_CURSOR);
            System.Guid battleMessageCursorSprite = gameSettings.GraphicBattleMessageCursorSprite;
            global::Mellero.Common.Rom.RomItem battleMessageCursorSpriteItem = catalog.getItemFromGuid(battleMessageCursorSprite, false);
            if (battleMessageCursorSprite == System.Guid.Empty || battleMessageCursorSpriteItem == null)
                gameSettings.GraphicBattleMessageCursorSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MESSAGE_ICON);
            System.Guid battleStatusBG = gameSettings.GraphicBattleStatusBG;
            global::Mellero.Common.Rom.RomItem battleStatusBGItem = catalog.getItemFromGuid(battleStatusBG, false);
            if (battleStatusBG == System.Guid.Empty || battleStatusBGItem == null)
                gameSettings.GraphicBattleStatusBG = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_NAME);
            System.Guid battleStatusBGEffect = gameSettings.GraphicBattleStatusBGEffect;
            global::Mellero.Common.Rom.RomItem battleStatusBGEffectItem = catalog.getItemFromGuid(battleStatusBGEffect, false);
            if (battleStatusBGEffect == System.Guid.Empty || battleStatusBGEffectItem == null)
                gameSettings.GraphicBattleStatusBGEffect = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.BATTLE_NAMEPANEL);
            System.Guid equipIconsSprite = gameSettings.GraphicEquipIconsSprite;
            global::Mellero.Common.Rom.RomItem equipIconsSpriteItem = catalog.getItemFromGuid(equipIconsSprite, false);
            if (equipIconsSprite == System.Guid.Empty || equipIconsSpriteItem == null)
                gameSettings.GraphicEquipIconsSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.EQUIP_ICON);
            System.Guid expBar = gameSettings.GraphicExpBar;
            global::Mellero.Common.Rom.RomItem expBarItem = catalog.getItemFromGuid(expBar, false);
            if (expBar == System.Guid.Empty || expBarItem == null)
                gameSettings.GraphicExpBar = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.GAUGE);
            System.Guid expBarMax = gameSettings.GraphicExpBarMax;
            global::Mellero.Common.Rom.RomItem expBarMaxItem = catalog.getItemFromGuid(expBarMax, false);
            if (expBarMax == System.Guid.Empty || expBarMaxItem == null)
                gameSettings.GraphicExpBarMax = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.GAUGE_BG);
            System.Guid expPanel = gameSettings.GraphicExpPanel;
            global::Mellero.Common.Rom.RomItem expPanelItem = catalog.getItemFromGuid(expPanel, false);
            if (expPanel == System.Guid.Empty || expPanelItem == null)
                gameSettings.GraphicExpPanel = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.REPORT_PANEL_WHITE);
            System.Guid inputCancelSprite = gameSettings.GraphicInputCancelSprite;
            global::Mellero.Common.Rom.RomItem inputCancelSpriteItem = catalog.getItemFromGuid(inputCancelSprite, false);
            if (inputCancelSprite == System.Guid.Empty || inputCancelSpriteItem == null)
                gameSettings.GraphicInputCancelSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_CANCEL_BUTTON);
            System.Guid inputDeleteSprite = gameSettings.GraphicInputDeleteSprite;
            global::Mellero.Common.Rom.RomItem inputDeleteSpriteItem = catalog.getItemFromGuid(inputDeleteSprite, false);
            if (inputDeleteSprite == System.Guid.Empty || inputDeleteSpriteItem == null)
                gameSettings.GraphicInputDeleteSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_DEL_BUTTON);
            System.Guid inputEndSprite = gameSettings.GraphicInputEndSprite;
            global::Mellero.Common.Rom.RomItem inputEndSpriteItem = catalog.getItemFromGuid(inputEndSprite, false);
            if (inputEndSprite == System.Guid.Empty || inputEndSpriteItem == null)
                gameSettings.GraphicInputEndSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_EXIT_BUTTON);
            System.Guid inputType0Sprite = gameSettings.GraphicInputType0Sprite;
            global::Mellero.Common.Rom.RomItem inputType0SpriteItem = catalog.getItemFromGuid(inputType0Sprite, false);
            if (inputType0Sprite == System.Guid.Empty || inputType0SpriteItem == null)
                gameSettings.GraphicInputType0Sprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_SNKAKU);
            System.Guid inputType1Sprite = gameSettings.GraphicInputType1Sprite;
            global::Mellero.Common.Rom.RomItem inputType1SpriteItem = catalog.getItemFromGuid(inputType1Sprite, false);
            if (inputType1Sprite == System.Guid.Empty || inputType1SpriteItem == null)
                gameSettings.GraphicInputType1Sprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_TEREFON);
            System.Guid inputType2Sprite = gameSettings.GraphicInputType2Sprite;
            global::Mellero.Common.Rom.RomItem inputType2SpriteItem = catalog.getItemFromGuid(inputType2Sprite, false);
            if (inputType2Sprite == System.Guid.Empty || inputType2SpriteItem == null)
                gameSettings.GraphicInputType2Sprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_CHOICE);
            System.Guid inputType3Sprite = gameSettings.GraphicInputType3Sprite;
            global::Mellero.Common.Rom.RomItem inputType3SpriteItem = catalog.getItemFromGuid(inputType3Sprite, false);
            if (inputType3Sprite == System.Guid.Empty || inputType3SpriteItem == null)
                gameSettings.GraphicInputType3Sprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.INPUT_BG);
            System.Guid lvPanel = gameSettings.GraphicLvPanel;
            global::Mellero.Common.Rom.RomItem lvPanelItem = catalog.getItemFromGuid(lvPanel, false);
            if (lvPanel == System.Guid.Empty || lvPanelItem == null)
                gameSettings.GraphicLvPanel = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.REPORT_PANEL_GREEN);
            System.Guid menuCloseSprite = gameSettings.GraphicMenuCloseSprite;
            global::Mellero.Common.Rom.RomItem menuCloseSpriteItem = catalog.getItemFromGuid(menuCloseSprite, false);
            if (menuCloseSprite == System.Guid.Empty || menuCloseSpriteItem == null)
                gameSettings.GraphicMenuCloseSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_CLOSE);
            System.Guid menuPageLeftSprite = gameSettings.GraphicMenuPageLeftSprite;
            global::Mellero.Common.Rom.RomItem menuPageLeftSpriteItem = catalog.getItemFromGuid(menuPageLeftSprite, false);
            if (menuPageLeftSprite == System.Guid.Empty || menuPageLeftSpriteItem == null)
                gameSettings.GraphicMenuPageLeftSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_LEFT_ARROW);
            System.Guid menuPageRightSprite = gameSettings.GraphicMenuPageRightSprite;
            global::Mellero.Common.Rom.RomItem menuPageRightSpriteItem = catalog.getItemFromGuid(menuPageRightSprite, false);
            if (menuPageRightSprite == System.Guid.Empty || menuPageRightSpriteItem == null)
                gameSettings.GraphicMenuPageRightSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.MENU_RIGHT_ARROW);
            System.Guid battleResult = gameSettings.GraphicBattleResult;
            global::Mellero.Common.Rom.RomItem battleResultItem = catalog.getItemFromGuid(battleResult, false);
            if (battleResult == System.Guid.Empty || battleResultItem == null)
                gameSettings.GraphicBattleResult = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.CHARACTERSBOARDSURFACE);
            System.Guid statusBar = gameSettings.GraphicStatusBar;
            global::Mellero.Common.Rom.RomItem statusBarItem = catalog.getItemFromGuid(statusBar, false);
            if (statusBar == System.Guid.Empty || statusBarItem == null)
                gameSettings.GraphicStatusBar = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.PROGRESS);
            System.Guid statusBarPanel = gameSettings.GraphicStatusBarPanel;
            global::Mellero.Common.Rom.RomItem statusBarPanelItem = catalog.getItemFromGuid(statusBarPanel, false);
            if (statusBarPanel == System.Guid.Empty || statusBarPanelItem == null)
                gameSettings.GraphicStatusBarPanel = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.DAMAGEAREA);
            System.Guid gameSprite = gameSettings.GraphicGameSprite;
            global::Mellero.Common.Rom.RomItem gameSpriteItem = catalog.getItemFromGuid(gameSprite, false);
            if (gameSprite == System.Guid.Empty || gameSpriteItem == null)
                gameSettings.GraphicGameSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.TITLE);
            // The VR control and pad slots below follow the same rule, one common texture per
            // button, stick or part.
            System.Guid vrCtrlPartsSprite = gameSettings.GraphicVRCtrlPartsSprite;
            global::Mellero.Common.Rom.RomItem vrCtrlPartsSpriteItem = catalog.getItemFromGuid(vrCtrlPartsSprite, false);
            if (vrCtrlPartsSprite == System.Guid.Empty || vrCtrlPartsSpriteItem == null)
                gameSettings.GraphicVRCtrlPartsSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VR_PART01);
            System.Guid vrCtrlPartsBSprite = gameSettings.GraphicVRCtrlPartsBSprite;
            global::Mellero.Common.Rom.RomItem vrCtrlPartsBSpriteItem = catalog.getItemFromGuid(vrCtrlPartsBSprite, false);
            if (vrCtrlPartsBSprite == System.Guid.Empty || vrCtrlPartsBSpriteItem == null)
                gameSettings.GraphicVRCtrlPartsBSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VR_PART02);
            System.Guid vrpadASprite = gameSettings.GraphicVrpadASprite;
            global::Mellero.Common.Rom.RomItem vrpadASpriteItem = catalog.getItemFromGuid(vrpadASprite, false);
            if (vrpadASprite == System.Guid.Empty || vrpadASpriteItem == null)
                gameSettings.GraphicVrpadASprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_A);
            System.Guid vrpadBSprite = gameSettings.GraphicVrpadBSprite;
            global::Mellero.Common.Rom.RomItem vrpadBSpriteItem = catalog.getItemFromGuid(vrpadBSprite, false);
            if (vrpadBSprite == System.Guid.Empty || vrpadBSpriteItem == null)
                gameSettings.GraphicVrpadBSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_B);
            System.Guid vrpadXSprite = gameSettings.GraphicVrpadXSprite;
            global::Mellero.Common.Rom.RomItem vrpadXSpriteItem = catalog.getItemFromGuid(vrpadXSprite, false);
            if (vrpadXSprite == System.Guid.Empty || vrpadXSpriteItem == null)
                gameSettings.GraphicVrpadXSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_X);
            System.Guid vrpadYSprite = gameSettings.GraphicVrpadYSprite;
            global::Mellero.Common.Rom.RomItem vrpadYSpriteItem = catalog.getItemFromGuid(vrpadYSprite, false);
            if (vrpadYSprite == System.Guid.Empty || vrpadYSpriteItem == null)
                gameSettings.GraphicVrpadYSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_Y);
            System.Guid vrpadUpSprite = gameSettings.GraphicVrpadUpSprite;
            global::Mellero.Common.Rom.RomItem vrpadUpSpriteItem = catalog.getItemFromGuid(vrpadUpSprite, false);
            if (vrpadUpSprite == System.Guid.Empty || vrpadUpSpriteItem == null)
                gameSettings.GraphicVrpadUpSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_UP);
            System.Guid vrpadDownSprite = gameSettings.GraphicVrpadDownSprite;
            global::Mellero.Common.Rom.RomItem vrpadDownSpriteItem = catalog.getItemFromGuid(vrpadDownSprite, false);
            if (vrpadDownSprite == System.Guid.Empty || vrpadDownSpriteItem == null)
                gameSettings.GraphicVrpadDownSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_DOWN);
            System.Guid vrpadLeftSprite = gameSettings.GraphicVrpadLeftSprite;
            global::Mellero.Common.Rom.RomItem vrpadLeftSpriteItem = catalog.getItemFromGuid(vrpadLeftSprite, false);
            if (vrpadLeftSprite == System.Guid.Empty || vrpadLeftSpriteItem == null)
                gameSettings.GraphicVrpadLeftSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LEFT);
            System.Guid vrpadRightSprite = gameSettings.GraphicVrpadRightSprite;
            global::Mellero.Common.Rom.RomItem vrpadRightSpriteItem = catalog.getItemFromGuid(vrpadRightSprite, false);
            if (vrpadRightSprite == System.Guid.Empty || vrpadRightSpriteItem == null)
                gameSettings.GraphicVrpadRightSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RIGHT);
            System.Guid vrpadRButtonSprite = gameSettings.GraphicVrpadRButtonSprite;
            global::Mellero.Common.Rom.RomItem vrpadRButtonSpriteItem = catalog.getItemFromGuid(vrpadRButtonSprite, false);
            if (vrpadRButtonSprite == System.Guid.Empty || vrpadRButtonSpriteItem == null)
                gameSettings.GraphicVrpadRButtonSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RB);
            System.Guid vrpadLButtonSprite = gameSettings.GraphicVrpadLButtonSprite;
            global::Mellero.Common.Rom.RomItem vrpadLButtonSpriteItem = catalog.getItemFromGuid(vrpadLButtonSprite, false);
            if (vrpadLButtonSprite == System.Guid.Empty || vrpadLButtonSpriteItem == null)
                gameSettings.GraphicVrpadLButtonSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LB);
            System.Guid vrpadRTSprite = gameSettings.GraphicVrpadRTSprite;
            global::Mellero.Common.Rom.RomItem vrpadRTSpriteItem = catalog.getItemFromGuid(vrpadRTSprite, false);
            if (vrpadRTSprite == System.Guid.Empty || vrpadRTSpriteItem == null)
                gameSettings.GraphicVrpadRTSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RT);
            System.Guid vrpadLTSprite = gameSettings.GraphicVrpadLTSprite;
            global::Mellero.Common.Rom.RomItem vrpadLTSpriteItem = catalog.getItemFromGuid(vrpadLTSprite, false);
            if (vrpadLTSprite == System.Guid.Empty || vrpadLTSpriteItem == null)
                gameSettings.GraphicVrpadLTSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LT);
            System.Guid vrpadRStickSprite = gameSettings.GraphicVrpadRStickSprite;
            global::Mellero.Common.Rom.RomItem vrpadRStickSpriteItem = catalog.getItemFromGuid(vrpadRStickSprite, false);
            if (vrpadRStickSprite == System.Guid.Empty || vrpadRStickSpriteItem == null)
                gameSettings.GraphicVrpadRStickSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RSTICK);
            System.Guid vrpadRStickBaseSprite = gameSettings.GraphicVrpadRStickBaseSprite;
            global::Mellero.Common.Rom.RomItem vrpadRStickBaseSpriteItem = catalog.getItemFromGuid(vrpadRStickBaseSprite, false);
            if (vrpadRStickBaseSprite == System.Guid.Empty || vrpadRStickBaseSpriteItem == null)
                gameSettings.GraphicVrpadRStickBaseSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RSTICK_BASE);
            System.Guid vrpadRThumbSprite = gameSettings.GraphicVrpadRThumbSprite;
            global::Mellero.Common.Rom.RomItem vrpadRThumbSpriteItem = catalog.getItemFromGuid(vrpadRThumbSprite, false);
            if (vrpadRThumbSprite == System.Guid.Empty || vrpadRThumbSpriteItem == null)
                gameSettings.GraphicVrpadRThumbSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_RTHUMB);
            System.Guid vrpadLStickSprite = gameSettings.GraphicVrpadLStickSprite;
            global::Mellero.Common.Rom.RomItem vrpadLStickSpriteItem = catalog.getItemFromGuid(vrpadLStickSprite, false);
            if (vrpadLStickSprite == System.Guid.Empty || vrpadLStickSpriteItem == null)
                gameSettings.GraphicVrpadLStickSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LSTICK);
            System.Guid vrpadLStickBaseSprite = gameSettings.GraphicVrpadLStickBaseSprite;
            global::Mellero.Common.Rom.RomItem vrpadLStickBaseSpriteItem = catalog.getItemFromGuid(vrpadLStickBaseSprite, false);
            if (vrpadLStickBaseSprite == System.Guid.Empty || vrpadLStickBaseSpriteItem == null)
                gameSettings.GraphicVrpadLStickBaseSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LSTICK_BASE);
            System.Guid vrpadLThumbSprite = gameSettings.GraphicVrpadLThumbSprite;
            global::Mellero.Common.Rom.RomItem vrpadLThumbSpriteItem = catalog.getItemFromGuid(vrpadLThumbSprite, false);
            if (vrpadLThumbSprite == System.Guid.Empty || vrpadLThumbSpriteItem == null)
                gameSettings.GraphicVrpadLThumbSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_LTHUMB);
            System.Guid vrpadStartSprite = gameSettings.GraphicVrpadStartSprite;
            global::Mellero.Common.Rom.RomItem vrpadStartSpriteItem = catalog.getItemFromGuid(vrpadStartSprite, false);
            if (vrpadStartSprite == System.Guid.Empty || vrpadStartSpriteItem == null)
                gameSettings.GraphicVrpadStartSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_START);
            System.Guid vrpadBackSprite = gameSettings.GraphicVrpadBackSprite;
            global::Mellero.Common.Rom.RomItem vrpadBackSpriteItem = catalog.getItemFromGuid(vrpadBackSprite, false);
            if (vrpadBackSprite == System.Guid.Empty || vrpadBackSpriteItem == null)
                gameSettings.GraphicVrpadBackSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_BACK);
            System.Guid vrpadHomeSprite = gameSettings.GraphicVrpadHomeSprite;
            global::Mellero.Common.Rom.RomItem vrpadHomeSpriteItem = catalog.getItemFromGuid(vrpadHomeSprite, false);
            // The last slot is written as an early return, which is the inverse of the same test:
            // the method returns when the guid is set and resolves, and otherwise falls through to
            // assign the default.
            if (!(vrpadHomeSprite == System.Guid.Empty) && vrpadHomeSpriteItem != null)
                return;
            gameSettings.GraphicVrpadHomeSprite = global::Mellero.Common.Resource.Texture.GetCommonTextureGuid(global::Mellero.Common.Resource.Texture.CommonTexture.VRPAD_HOME);
        }

        /// <summary>
        /// Replaces each Face resource in the catalog through SliceAnimationSet.convert. Every face
        /// is removed first. When convert returns null, the original face is added back, so faces
        /// that cannot be converted stay in the catalog.
        /// </summary>
        public static void convertFaceToSliceAnimationSet(global::Mellero.Common.Catalog catalog) {
            // The list is requested by type; each entry is cast to Face by the foreach.
            foreach (global::Mellero.Common.Resource.Face face in catalog.getFilteredItemList(typeof(global::Mellero.Common.Resource.Face), true)) {
                // Deletion happens before conversion, so a face is removed from the catalog for
                // the whole time its conversion runs.
                catalog.deleteItem(face);
                // A null result means the conversion failed. ALWAYS overwrite lets the face be
                // restored under its own guid whatever is stored there now.
                if (global::Mellero.Common.Resource.SliceAnimationSet.convert(face) == null)
                    catalog.addItem(face, global::Mellero.Common.Catalog.OVERWRITE_RULES.ALWAYS);
            }
        }

        /// <summary>
        /// Clears map and render-settings references that do not point at a resource of the right
        /// kind. It first gathers cube textures, LUT textures and particles flagged for environment
        /// effects, then checks every map's sky model, reflection, LUT and environment effect
        /// against them. It also turns off the map name display when loading a rom of version 9 or
        /// lower.
        /// </summary>
        private static void convertMapSettings(global::Mellero.Common.Catalog catalog) {
            // Reflections must name a cube texture and LUTs must name a LUT texture, so textures
            // are sorted by shape into these two lists once, before the per-map loop.
            List<global::Mellero.Common.Resource.Texture> cubeTextures = new List<global::Mellero.Common.Resource.Texture>();
            List<global::Mellero.Common.Resource.Texture> lutTextures = new List<global::Mellero.Common.Resource.Texture>();
            List<global::Mellero.Common.Resource.Particle> envEffectParticles = new List<global::Mellero.Common.Resource.Particle>();
            foreach (var itemTemp in catalog.getFilteredItemList(typeof(global::Mellero.Common.Resource.Texture), true)) {
                global::Mellero.Common.Resource.Texture resTexure = itemTemp as global::Mellero.Common.Resource.Texture;
                if (resTexure != null) {
                    // A texture has one shape, so it lands in at most one of the two lists;
                    // textures of other shapes are in neither.
                    if (resTexure.shape == global::Mellero.Common.Resource.Texture.Shape.Cube)
                        cubeTextures.Add(resTexure);
                    if (resTexure.shape == global::Mellero.Common.Resource.Texture.Shape.LUT)
                        lutTextures.Add(resTexure);
                }
            }
            // Only particles with useEnvEffect set count as valid environment effects for a map.
            foreach (var itemTemp in catalog.getFilteredItemList(typeof(global::Mellero.Common.Resource.Particle), true)) {
                global::Mellero.Common.Resource.Particle item = itemTemp as global::Mellero.Common.Resource.Particle;
                if (item != null && item.useEnvEffect)
                    envEffectParticles.Add(item);
            }
            foreach (var itemTemp in catalog.getFilteredItemList(typeof(global::Mellero.Common.Rom.Map), true)) {
                global::Mellero.Common.Rom.Map map = itemTemp as global::Mellero.Common.Rom.Map;
                // The sky model is checked only for existence, not for type: any catalog item with
                // that guid keeps the reference.
                if (map.skyModel != System.Guid.Empty && catalog.getItemFromGuid(map.skyModel, false) == null)
                    map.skyModel = System.Guid.Empty;
                // A map's RenderSettings guid may resolve to nothing or to another type; rs is
                // then null and its two checks are skipped.
                var rs = catalog.getItemFromGuid(map.RenderSettings, false) as global::Mellero.Common.Rom.RenderSettings;
                // An empty reflection finds no texture and is written back as Empty, so no change.
                // A guid naming a texture that is not a cube, or nothing at all, is cleared. Find
                // is a linear scan, so the cost grows with maps times textures.
                if (cubeTextures.Find(x => x.guId == map.renderParams.reflection) == null) {
                    map.renderParams.reflection = System.Guid.Empty;
                }
                // The render settings item gets the same cube-texture check as the map's own
                // render parameters.
                if (rs != null && cubeTextures.Find(x => x.guId == rs.Reflection) == null) {
                    rs.Reflection = System.Guid.Empty;
                }
                // Same rule for the LUT: it is kept only if it names a texture whose shape is LUT.
                if (lutTextures.Find(x => x.guId == map.renderParams.lut) == null) {
                    map.renderParams.lut = System.Guid.Empty;
                }
                // The render settings' LUT gets the same check as the map's.
                if (rs != null && lutTextures.Find(x => x.guId == rs.lut) == null) {
                    rs.lut = System.Guid.Empty;
                }
                // An empty environment effect is skipped outright. A set one is cleared unless it
                // names a particle with useEnvEffect set; a particle without that flag counts as
                // invalid.
                if (map.EnvEffectGuid != System.Guid.Empty && envEffectParticles.Find(x => x.guId == map.EnvEffectGuid) == null) {
                    map.EnvEffectGuid = Guid.Empty;
                }
                // sLoadRomVersion is static catalog state describing the rom being loaded. For
                // version 9 or lower, every map has its name display switched off.
                if (global::Mellero.Common.Catalog.sLoadRomVersion <= 9) {
                    map.displayMapName = false;
                }
            }
        }

        /// <summary>
        /// Fills in positions, rotations and battle backgrounds that older data did not store.
        /// Heights come from terrain sampled through a MapData, which is created on first need and
        /// reused for every later map. Event rotation comes from the direction of the event's first
        /// sheet. Any battle background that does not resolve is converted, or falls back to the
        /// map itself.
        /// </summary>
        public static void convertMapObjectsPosition(global::Mellero.Common.Catalog catalog) {
            // Despite its name, this list holds every Map in the catalog, cast from the filtered
            // item list.
            List<global::Mellero.Common.Rom.Map> cubeTextures = catalog.getFilteredItemList(typeof(global::Mellero.Common.Rom.Map), true).Cast<global::Mellero.Common.Rom.Map>().ToList();
            // The MapData is shared across all maps. It stays null until some object or event
            // needs a height, so catalogs that need no height fixes never build one.
            MapData mapData = null;
            foreach (global::Mellero.Common.Rom.Map map in cubeTextures) {
                // Once a MapData exists, it must be pointed at the current map before any lookup;
                // otherwise heights would be read from the previous map's terrain.
                if (mapData != null)
                    mapData.setRomWithoutGraphics(map);
                // Only map objects whose Y was not loaded are placed. Their posyLoaded flag is not
                // set here.
                foreach (global::Mellero.Common.Rom.Map.MapObjectRef mapObject in map.getMapObjects()) {
                    if (!mapObject.posyLoaded) {
                        // The first map that needs a height creates the MapData and loads itself
                        // into it; later maps were already loaded by the step at the top of the
                        // loop.
                        if (mapData == null) {
                            mapData = new MapData(null);
                            mapData.setRomWithoutGraphics(map);
                        }
                        // Height is sampled at the truncated integer X and Z, then divided by the
                        // map's height scale factor to get the stored Y. Example: pos (3.7, ?,
                        // 5.2) samples cell (3, 5); a terrain height of 8 with a scale factor of 2
                        // gives Y = 4.
                        mapObject.pos.Y = mapData.getTerrainHeight((int)mapObject.pos.X, (int)mapObject.pos.Z) / map.mapHeightScaleFactor;
                    }
                }
                foreach (global::Mellero.Common.Rom.Map.EventRef eventObject in map.getEvents()) {
                    // Events without a loaded Y get the same lazy MapData creation as map objects.
                    if (!eventObject.posyLoaded) {
                        if (mapData == null) {
                            mapData = new MapData(null);
                            mapData.setRomWithoutGraphics(map);
                        }
                        // The adjusted height is sampled at the integer X and Z before the
                        // half-unit shift below, so the height comes from the cell the event
                        // started in.
                        eventObject.pos.Y = mapData.getAdjustedHeight((float)(int)eventObject.pos.X, (int)eventObject.pos.Z);
                        // X and Z are moved by half a unit after sampling. Example: an event at
                        // (4, ?, 7) ends at (4.5, Y, 7.5).
                        eventObject.pos.X += 0.5f;
                        eventObject.pos.Z += 0.5f;
                        // Marking the Y as loaded keeps the half-unit shift from being applied
                        // again if this conversion runs on the same event later.
                        eventObject.posyLoaded = true;
                    }
                    // The rotation is derived only once per event ref, tracked by rotateLoaded.
                    if (!eventObject.rotateLoaded) {
                        // The ref's guid names the Event item that holds the sheets.
                        global::Mellero.Common.Rom.Event item = catalog.getItemFromGuid<global::Mellero.Common.Rom.Event>(eventObject.guId);
                        // An event that is missing or has no sheets is skipped without setting
                        // rotateLoaded, so it is tried again on a later run.
                        if (item != null && item.sheetList.Count > 0) {
                            // The first sheet's direction becomes the event's rotation; the sheets
                            // then stop carrying it themselves.
                            int direction = item.FirstSheet.direction;
                            foreach (global::Mellero.Common.Rom.Event.Sheet sheet in item.sheetList) {
                                // Sheets that faced the same way as the first sheet get -1,
                                // including the first sheet itself; sheets with other directions
                                // keep their value.
                                if (sheet.direction == direction)
                                    sheet.direction = -1;
                                // Sheets whose graphic is a MapObject resource get fixDirection
                                // set, whatever direction they had.
                                if (catalog.getItemFromGuid(sheet.graphic, false) is global::Mellero.Common.Resource.MapObject)
                                    sheet.fixDirection = true;
                            }
                            // The direction is turned into radians by MapCharacter and then into
                            // degrees (times 180, divided by pi), placed on the Y axis only.
                            // Example: a direction giving pi/2 radians becomes a Y rotation of 90.
                            eventObject.rotate = new Microsoft.Xna.Framework.Vector3(0.0f, MapCharacter.convertDirectionToRadian(direction) * 180f / 3.1415927f, 0.0f);
                            eventObject.rotateLoaded = true;
                        }
                    }
                }
                // A map whose battle background is itself needs no repair. Every other value is
                // run through doConvertBattleBg.
                if (map.mapBattleSetting.battleBg != map.guId) {
                    System.Guid guid = global::Mellero.Common.Rom.Map.doConvertBattleBg(catalog, map.mapBattleSetting.battleBg);
                    // The converted guid is taken only if it resolves to a Map.
                    if (catalog.getItemFromGuid(guid, false) is global::Mellero.Common.Rom.Map)
                        map.mapBattleSetting.battleBg = guid;
                    else if (!(catalog.getItemFromGuid(map.mapBattleSetting.battleBg, false) is global::Mellero.Common.Rom.Map)) {
                        // When neither the converted nor the stored guid names a Map, the map
                        // becomes its own battle background.
                        map.mapBattleSetting.battleBg = map.guId;
                        // The center is then set to the middle of the map. Example: a 32 by 48 map
                        // gives centers X 16 and Z 24.
                        map.mapBattleSetting.battleBgCenterX = map.Width / 2;
                        map.mapBattleSetting.battleBgCenterZ = map.Height / 2;
                    }
                }
            }
            // The MapData is destroyed once, after all maps are done, and only if some map needed
            // it.
            if (mapData == null)
                return;
            mapData.Destroy();
        }

        /// <summary>
        /// Returns a guid-keyed table of the MapObjects in the bundled SGBResources.sgr file that
        /// have a collision map. The table is built once and cached in the static field. Later
        /// calls return the same dictionary even when the file was missing or loading failed
        /// partway.
        /// </summary>
        private static Dictionary<System.Guid, global::Mellero.Common.Resource.MapObject> getSgbSystemCollision() {
            // The cache is reused for the life of the process; there is no reload.
            if (DataConverter.sSgbSystemCollision != null)
                return DataConverter.sSgbSystemCollision;
            // The empty dictionary is cached before any loading, so a missing file or an exception
            // leaves an empty or partly filled table cached for good.
            DataConverter.sSgbSystemCollision = new Dictionary<System.Guid, global::Mellero.Common.Resource.MapObject>();
            try {
                // The path is built from the executable directory with backslash separators.
                string fileName = global::Mellero.Common.BinaryReaderWrapper.getExecDir(true) + "lib\\sysresource\\convert\\SGBResources.sgr";
                // A missing file gives an empty table, which stays cached.
                if (!System.IO.File.Exists(fileName))
                    return DataConverter.sSgbSystemCollision;
                // The static rom version and resource source mode are saved here because they are
                // restored in the finally below, so loading this bundled file does not leave them
                // changed for the caller.
                int loadRomVersion = global::Mellero.Common.Catalog.sLoadRomVersion;
                global::Mellero.Common.Resource.ResourceSource currentSourceMode = global::Mellero.Common.Resource.ResourceItem.sCurrentSourceMode;
                try {
                    // A separate catalog is used so the bundled items are never added to the
                    // caller's catalog.
                    global::Mellero.Common.Catalog catalog = new global::Mellero.Common.Catalog(false);
                    // The stream is closed by the using block once loadSgr returns or throws.
                    using (System.IO.FileStream inStreamm = System.IO.File.OpenRead(fileName))
                        catalog.loadSgr((System.IO.Stream)inStreamm, global::Mellero.Common.Catalog.OVERWRITE_RULES.NOT_OVERWRITE, true);
                    // Only MapObjects are read from the bundled catalog, and only those with a
                    // collision map go into the table.
                    foreach (global::Mellero.Common.Resource.MapObject filteredItem in catalog.getFilteredItemList(typeof(global::Mellero.Common.Resource.MapObject), true)) {
                        // On a duplicate guid the first object found is kept and later ones are
                        // ignored.
                        if (filteredItem.collisionMap != null && !DataConverter.sSgbSystemCollision.ContainsKey(filteredItem.guId))
                            DataConverter.sSgbSystemCollision.Add(filteredItem.guId, filteredItem);
                    }
                }
                finally {
                    // The finally block runs before the outer catch, so the global state is
                    // restored even when loading throws.
                    global::Mellero.Common.Catalog.sLoadRomVersion = loadRomVersion;
                    global::Mellero.Common.Resource.ResourceItem.sCurrentSourceMode = currentSourceMode;
                }
            }
            catch (System.Exception) {
            }
            // Callers get the cached dictionary in all cases; an exception during loading is
            // swallowed by the empty catch, and whatever entries were added before it remain.
            return DataConverter.sSgbSystemCollision;
        }
    }
}

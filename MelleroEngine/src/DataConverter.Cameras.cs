/*
 * Converts a catalog's older camera settings into Camera items, in a fixed order. It builds a
 * default camera from the start map, then a series of battle cameras, then a camera for each map
 * that has third-person settings. It then makes event cameras by rewriting script commands, adds a
 * skit default camera, and resets battle camera easing when the catalog was last saved by an
 * editor older than 1.7.1. Each camera comes from Camera.createNewCamera and is filled in only
 * when that call returns false; the default and battle cameras then go through a local helper that
 * deletes other uncategorised cameras with the same name and types. The default camera's Guid is
 * kept and reused as the fallback camera for maps, so the default step must run before the map
 * loop.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public partial class DataConverter
    {
        /// <summary>
        /// Runs the whole migration against catalog and changes it in place: it adds Camera items,
        /// deletes duplicates, writes each map's mapCamera field and edits event script command
        /// lists. It returns before creating anything when neither the settings' start map nor any
        /// Map item exists.
        /// </summary>
        static private void convertOldToNewCamera(Catalog catalog)
        {
            // Reused as the out target of every createNewCamera call, so after each step it holds
            // the camera just requested, and that is what removeDuplicated is told to keep.
            Camera camNew = null;
            // Stays Guid.Empty unless the default step leaves a non-null camera; maps with no
            // camera of their own later receive this value.
            Guid defaultCamId = Guid.Empty;
            // Reused three ways: the start map, then the battle background map set by
            // getStartBattleBg, then the current item of the map loop.
            Map startMap = null;
            Mellero.Common.Rom.GameSettings settings = catalog.getGameSettings();
            // Shared eye-height offset handed to each conversion; every group overwrites or
            // adjusts it before use, and its value carries from one battle camera to the next.
            Vector3 camOffset = new Vector3(0, 0, 0);

            /// 移動前のカメラセッティングの@default を移動する
            startMap = catalog.getItemFromGuid(settings.startMap) as Map;

            // A start-map Guid that resolves to no Map item is handled the same as an unset one.
            if (startMap == null)
            {
                // スタートマップに指定されていない！
                var mapItems = catalog.getFilteredItemList<Map>();
                // Falls back to the first Map in the filtered list; with no maps at all the method
                // returns here, so no default, battle, map, event or skit camera is made.
                if (mapItems.Count > 0)
                    startMap = mapItems[0] as Map;
                else
                    return;
            }


            // Configuration runs only when createNewCamera returns false; on true the block is
            // skipped and camNew is passed on exactly as the call returned it.
            if (!Camera.createNewCamera(catalog, Camera.NAME_DEFAULT, "#cam_default",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Normal, startMap.guId, out camNew))
            {
                // A start map without third-person settings gets fixed built-in values instead of
                // map data.
                if (startMap.tpCamera == null)
                {
                    // デフォルトカメラ
                    var tpCameraSettings = new ThirdPersonCameraSettings();
                    tpCameraSettings.distance = 22;
                    tpCameraSettings.eyeHeight = 0.6f;
                    tpCameraSettings.fov = 10;
                    tpCameraSettings.angle.X = -40;

                    // The eye height moves into the separate offset while the settings' own offset
                    // is zeroed, so the height is counted once; with these values camOffset
                    // becomes (0, 0.6, 0).
                    camOffset.Y = tpCameraSettings.eyeHeight;
                    tpCameraSettings.offset.X = tpCameraSettings.offset.Y = tpCameraSettings.offset.Z = 0;

                    // Start and end settings are the same object and both targets are TargetNull
                    // with Guid.Empty, so this camera follows no character or map position.
                    camNew.convertOldCameraToNewCamera(1, Camera.TargetType.TargetNull, Camera.TargetType.TargetNull, 
                                                       Guid.Empty, Guid.Empty, camOffset,
                                                       tpCameraSettings, tpCameraSettings);
                }
                else
                {
                    // Map設定のカメラを適用
                    var tpCam = startMap.tpCamera;
                    // The map's offset is zeroed for the same reason as the default branch: its
                    // eye height is passed through camOffset instead.
                    tpCam.offset.X = tpCam.offset.Y = tpCam.offset.Z = 0;

                    camOffset.Y = startMap.tpCamera.eyeHeight;

                    camNew.convertOldCameraToNewCamera(1, Camera.TargetType.TargetNull, Camera.TargetType.TargetNull,
                                                       Guid.Empty, Guid.Empty, camOffset,
                                                       tpCam, tpCam);
                }
            }
            // Deletes every Camera except _cam that has the same node type, camera type and name
            // and whose category is the empty string; a camera with any non-empty category
            // survives even if it matches otherwise.
            var removeDuplicated = new Action<Camera, string, Camera.NodeType, Camera.CameraType>((_cam, _name, _nodeType, _camType) => {
                // リストに2つ以上紐づいているカテゴリが空のカメラを削除します。2つ目以降というのがポイント
                foreach (var c in catalog.getFilteredItemList(typeof(Camera), true))
                {
                    var cc = c as Camera;
                    // The reference test cc != _cam keeps the camera just created or returned, so
                    // a group of matching cameras shrinks to that one.
                    if (cc != _cam && cc.nodeType == _nodeType && cc.camType == _camType && cc.Name == _name && cc.category == "")
                    {
                        catalog.deleteItem(cc);
                    }
                }
            });
            // こっち場合は重複していることはない
            removeDuplicated(camNew, Camera.NAME_DEFAULT, Camera.NodeType.CameraNode, Camera.CameraType.Normal);

            // A null camNew leaves defaultCamId at Guid.Empty, and that empty Guid then flows into
            // maps that have no camera of their own.
            if (camNew != null)
                defaultCamId = camNew.guId;

            /// バトルカメラの設定を移動する

            // バトル開始のカメラを設定する
            getStartBattleBg(catalog, out startMap, out camOffset);
            // Every battle camera below is tied to this one map Guid, which is the battle
            // background map when one was found and otherwise the settings' start map.
            var initMapGuid = startMap == null ? settings.startMap : startMap.guId;
            // Only the Y of the background offset is kept, then the battle start eye height is
            // added: a background Y of 1 and an eyeHeight of 0.5 give (0, 1.5, 0). This one offset
            // is reused for every converted battle camera.
            camOffset.Z = camOffset.X = 0;
            camOffset.Y += catalog.getGameSettings().battleCamera.start.eyeHeight;

            if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_START, "#cam_battle",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
            {
                // The battle start camera runs for startTime and goes from the start settings to
                // the normal settings.
                camNew.convertOldCameraToNewCamera(settings.battleCamera.startTime,
                                                   Camera.TargetType.TargetNull, Camera.TargetType.TargetNull,
                                                   Guid.Empty, Guid.Empty, camOffset, settings.battleCamera.start, settings.battleCamera.normal);
                // The same (0, 0.5, 0) shift follows the conversion of the start, wait, attack,
                // skill, item and result cameras; the wipe camera does not get it.
                camNew.addPosition(new Vector3(0, 0.5f, 0));
            }
            removeDuplicated(camNew, Camera.NAME_BATTLE_START, Camera.NodeType.CameraNode, Camera.CameraType.Battle);

            if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_WAIT, "#cam_battle",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
            {
                // The wait camera also uses startTime, but its start and end are both the normal
                // settings.
                camNew.convertOldCameraToNewCamera(settings.battleCamera.startTime,
                                                   Camera.TargetType.TargetNull, Camera.TargetType.TargetNull,
                                                   Guid.Empty, Guid.Empty, camOffset, settings.battleCamera.normal, settings.battleCamera.normal);
                camNew.addPosition(new Vector3(0, 0.5f, 0));
            }
            removeDuplicated(camNew, Camera.NAME_BATTLE_WAIT, Camera.NodeType.CameraNode, Camera.CameraType.Battle);

            // Looked up only after the battle start step, so a camera created there can be found;
            // the skill and item cameras append its last key frame.
            var battleStartCam = Camera.findBattleCamera(catalog, Camera.NAME_BATTLE_START); // 戦闘開始以外のカメラは、戦闘開始カメラからGuidを引っ張る

            if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_ATTACK, "#cam_battle",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
            {
                // The attack, skill, item, result and wipe cameras each take their own time value
                // and start/end settings pair from the battle camera settings.
                camNew.convertOldCameraToNewCamera(settings.battleCamera.attackTime,
                                                   Camera.TargetType.TargetNull, Camera.TargetType.TargetNull,
                                                   Guid.Empty, Guid.Empty, camOffset, settings.battleCamera.attackStart, settings.battleCamera.attackEnd);
                camNew.addPosition(new Vector3(0, 0.5f, 0));
            }
            removeDuplicated(camNew, Camera.NAME_BATTLE_ATTACK, Camera.NodeType.CameraNode, Camera.CameraType.Battle);

            if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_USE_SKILL, "#cam_battle",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
            {
                camNew.convertOldCameraToNewCamera(settings.battleCamera.skillTime,
                                                   Camera.TargetType.TargetNull, Camera.TargetType.TargetNull,
                                                   Guid.Empty, Guid.Empty, camOffset, settings.battleCamera.skillStart, settings.battleCamera.skillEnd);
                camNew.addPosition(new Vector3(0, 0.5f, 0));
                // Added after the conversion and shift, so the skill camera's list ends on the
                // battle start camera's final key frame.
                camNew.keyFrameList.Add(battleStartCam.getLastKeyFrame());
            }
            removeDuplicated(camNew, Camera.NAME_BATTLE_USE_SKILL, Camera.NodeType.CameraNode, Camera.CameraType.Battle);

            if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_USE_ITEM, "#cam_battle",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
            {
                camNew.convertOldCameraToNewCamera(settings.battleCamera.itemTime,
                                                   Camera.TargetType.TargetNull, Camera.TargetType.TargetNull,
                                                   Guid.Empty, Guid.Empty, camOffset, settings.battleCamera.itemStart, settings.battleCamera.itemEnd);
                camNew.addPosition(new Vector3(0, 0.5f, 0));
                // Same ending as the skill camera: the item camera's list closes on the battle
                // start camera's last key frame.
                camNew.keyFrameList.Add(battleStartCam.getLastKeyFrame());
            }
            removeDuplicated(camNew, Camera.NAME_BATTLE_USE_ITEM, Camera.NodeType.CameraNode, Camera.CameraType.Battle);

            if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_RESULT, "#cam_battle",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
            {
                camNew.convertOldCameraToNewCamera(settings.battleCamera.resultTime,
                                                   Camera.TargetType.TargetNull, Camera.TargetType.TargetNull,
                                                   Guid.Empty, Guid.Empty, camOffset, settings.battleCamera.resultStart, settings.battleCamera.resultEnd);
                camNew.addPosition(new Vector3(0, 0.5f, 0));

                // 切り替えてから今までと若干表示位置変わっても気づかないようにするため…
                var diffHeight = camNew.keyFrameList[0].position.Y;
                // With a single key frame the divisor is zero, but the step is added only after
                // the last write, so that lone frame keeps its height.
                var stepDiffHeight = -diffHeight / (camNew.keyFrameList.Count - 1);
                for (var i = 0; i < camNew.keyFrameList.Count; i++)
                {
                    camNew.keyFrameList[i].position.Y = diffHeight;
                    diffHeight += stepDiffHeight;
                }
            }
            removeDuplicated(camNew, Camera.NAME_BATTLE_RESULT, Camera.NodeType.CameraNode, Camera.CameraType.Battle);

            if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_WIPE, "#cam_battle",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
            {
                // The wipe camera takes the shared offset but no extra shift.
                camNew.convertOldCameraToNewCamera(settings.battleCamera.wipeTime,
                                                   Camera.TargetType.TargetNull, Camera.TargetType.TargetNull,
                                                   Guid.Empty, Guid.Empty, camOffset, settings.battleCamera.wipeStart, settings.battleCamera.wipeEnd);
            }
            removeDuplicated(camNew, Camera.NAME_BATTLE_WIPE, Camera.NodeType.CameraNode, Camera.CameraType.Battle);

            {
                // With XNA's row-vector order the Z factor applies first, then X, then Y; the
                // zero-degree factors are identity, so this is a plain 180° turn about Y.
                var rotateUp = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(0)) *
                               Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(0)) *
                               Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(180));

                if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_CHANGE, "#cam_battle",
                                            Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
                {
                    // Key frames at 0 and 40 carry identical values, so the change camera holds
                    // one pose for the whole span.
                    camNew.createKeyFrame(0, rotateUp.Rotation, new Vector3(0, 0, -2), new Vector3(15, 1, 0), 
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.2f, 0));
                    camNew.createKeyFrame(40, rotateUp.Rotation, new Vector3(0, 0, -2), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.2f, 0));
                }
                removeDuplicated(camNew, Camera.NAME_BATTLE_CHANGE, Camera.NodeType.CameraNode, Camera.CameraType.Battle);
            }

            {
                // A 76° turn about X only; the leave camera below uses the same rotation and
                // values.
                var rotateBack = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(0)) *
                                 Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(76)) *
                                 Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(0));
                if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_ENTER, "#cam_battle",
                                            Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
                {
                    // Enter and leave share every argument, so both hold the same static pose from
                    // frame 0 to frame 40.
                    camNew.createKeyFrame(0, rotateBack.Rotation, new Vector3(4, 0, 2), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                    camNew.createKeyFrame(40, rotateBack.Rotation, new Vector3(4, 0, 2), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                }
                removeDuplicated(camNew, Camera.NAME_BATTLE_ENTER, Camera.NodeType.CameraNode, Camera.CameraType.Battle);
            }
            {
                var rotateForth = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(0)) *
                                  Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(76)) *
                                  Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(0));
                if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_LEAVE, "#cam_battle",
                                            Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
                {
                    camNew.createKeyFrame(0, rotateForth.Rotation, new Vector3(4, 0, 2), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                    camNew.createKeyFrame(40, rotateForth.Rotation, new Vector3(4, 0, 2), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                }
                removeDuplicated(camNew, Camera.NAME_BATTLE_LEAVE, Camera.NodeType.CameraNode, Camera.CameraType.Battle);
            }
            {
                // The first frame of the capture-item camera is turned -45° about Y at position
                // (-4, 0, 4).
                var rotateNage = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(0)) *
                                 Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(0)) *
                                 Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(-45));
                if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_USE_CAPTURE_ITEM, "#cam_battle",
                                            Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
                {
                    camNew.createKeyFrame(0, rotateNage.Rotation, new Vector3(-4, 0, 4), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));

                    // The end frame is rebuilt as identity, so across frames 0 to 40 the camera
                    // swings from -45° to 0° about Y and moves to (0, 0, 4).
                    rotateNage = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(0)) *
                                 Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(0)) *
                                 Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(0));
                    camNew.createKeyFrame(40, rotateNage.Rotation, new Vector3(0, 0, 4), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                }
                removeDuplicated(camNew, Camera.NAME_BATTLE_USE_CAPTURE_ITEM, Camera.NodeType.CameraNode, Camera.CameraType.Battle);
            }
            {
                // Identity rotation; only the first vector changes, Z going from 10 at frame 0 to
                // 5 at frame 40.
                var rotateCap = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(0)) *
                                Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(0)) *
                                Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(0));
                if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_CAPTURE, "#cam_battle",
                                            Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
                {
                    camNew.createKeyFrame(0, rotateCap.Rotation, new Vector3(0, 0, 10), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                    camNew.createKeyFrame(40, rotateCap.Rotation, new Vector3(0, 0, 5), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                }
                removeDuplicated(camNew, Camera.NAME_BATTLE_CAPTURE, Camera.NodeType.CameraNode, Camera.CameraType.Battle);
            }
            {
                // The check-capture, success and failed cameras all use identity rotation with the
                // same (0, 0, 5) values at both frames, so each is a static hold.
                var rotateChkCap = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(0)) *
                                   Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(0)) *
                                   Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(0));
                if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_CHECK_CAPTURE, "#cam_battle",
                                            Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
                {
                    camNew.createKeyFrame(0, rotateChkCap.Rotation, new Vector3(0, 0, 5), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                    camNew.createKeyFrame(40, rotateChkCap.Rotation, new Vector3(0, 0, 5), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                }
                removeDuplicated(camNew, Camera.NAME_BATTLE_CHECK_CAPTURE, Camera.NodeType.CameraNode, Camera.CameraType.Battle);
            }
            {
                var rotateCapSuccess = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(0)) *
                                       Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(0)) *
                                       Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(0));
                if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_CAPTURE_SUCCESS, "#cam_battle",
                                            Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
                {
                    camNew.createKeyFrame(0, rotateCapSuccess.Rotation, new Vector3(0, 0, 5), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                    camNew.createKeyFrame(40, rotateCapSuccess.Rotation, new Vector3(0, 0, 5), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                }
                removeDuplicated(camNew, Camera.NAME_BATTLE_CAPTURE_SUCCESS, Camera.NodeType.CameraNode, Camera.CameraType.Battle);
            }
            {
                var rotateCapFailed = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(0)) *
                                      Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(0)) *
                                      Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(0));
                if (!Camera.createNewCamera(catalog, Camera.NAME_BATTLE_CAPTURE_FAILED, "#cam_battle",
                                            Camera.NodeType.CameraNode, Camera.CameraType.Battle, initMapGuid, out camNew))
                {
                    camNew.createKeyFrame(0, rotateCapFailed.Rotation, new Vector3(0, 0, 5), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                    camNew.createKeyFrame(40, rotateCapFailed.Rotation, new Vector3(0, 0, 5), new Vector3(15, 1, 0),
                                          Camera.TargetType.TargetNull, Guid.Empty, new Vector3(0, 0.6f, 0));
                }
                removeDuplicated(camNew, Camera.NAME_BATTLE_CAPTURE_FAILED, Camera.NodeType.CameraNode, Camera.CameraType.Battle);
            }


            /// マップ上のカメラ設定をマップ => シーン => キーフレーム カメラに変換します

            /// マップ、スクリプト上のカメラ設定をマップデフォルト、イベントアクションのカメラに変換します。
            var maps = catalog.getFilteredItemList(typeof(Map), true);
            // Starts from the map default cameras the catalog already has; the loop adds to this
            // list, and createMapDefaultCamera receives it for each map.
            var mapCameras = Camera.getMapDefaultCameras(catalog); // 同じカメラの重複を避ける

            foreach (var m in maps)
            {
                startMap = m as Map;
                // Maps with their own third-person settings get a dedicated camera; others without
                // a mapCamera fall back to the default camera; every map then goes through
                // createMapDefaultCamera.
                if (startMap.tpCamera != null)
                {
                    // Each map asks for the same NAME_MAP name, told apart by its own map Guid.
                    if (!Camera.createNewCamera(catalog, Camera.NAME_MAP, "#cam_map",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Normal, startMap.guId, out camNew))
                    {
                        var tpCam = startMap.tpCamera;
                        tpCam.offset.X = tpCam.offset.Y = tpCam.offset.Z = 0;

                        camOffset = new Vector3(0.0f, startMap.tpCamera.eyeHeight, 0);

                        camNew.convertOldCameraToNewCamera(1, Camera.TargetType.TargetNull, Camera.TargetType.TargetNull,
                                                           Guid.Empty, Guid.Empty, camOffset,
                                                           tpCam, tpCam);
                    }
                    // Assigned whichever way createNewCamera returned, so the map always points at
                    // the camera from this call.
                    startMap.mapCamera = camNew.guId;

                    // The Contains check keeps one camera from being listed twice when the same
                    // object comes back again.
                    if (!mapCameras.Contains(camNew))
                        mapCameras.Add(camNew);
                }
                else if (startMap.mapCamera == Guid.Empty)
                {
                    // Only an empty mapCamera is replaced, and the replacement can itself be
                    // Guid.Empty when no default camera was made.
                    startMap.mapCamera = defaultCamId;
                }
                // map
                Camera.createMapDefaultCamera(startMap, catalog, defaultCamId, mapCameras);
            }


            // コマンド間でカウントをするので、同時変換は嫌
            var events = catalog.getFilteredItemList(typeof(Event), true);
            // Shared by every event and sheet, so event cameras are numbered cam_event0,
            // cam_event1 and so on across the whole catalog run.
            var camIndex = 0;
            foreach (var e in events)
            {
                // Each sheet's script is converted on its own, with its own lazy map lookup and
                // carried values.
                foreach (var s in ((Event)e).sheetList)
                {
                    // A sheet whose script Guid resolves to no Script is left untouched.
                    var script = catalog.getItemFromGuid(s.script) as Script;
                    Map evMap = null;
                    // Looks up the map holding this event only when a camera command needs it;
                    // only a non-null result is cached, so a failed search is repeated at the next
                    // camera command.
                    var GetEventContainsMap = new Action(() => {
                        if (evMap == null)
                            evMap = Mellero.Common.Util.searchEventContainsMap(catalog, e.guId);
                    });

                    if (script != null)
                    {
                        // These values carry from command to command within one script:
                        // MAP_CAMERA_CHANGE stores distance, fov, height and near clip for a
                        // following CAMERA_CHANGE, and CAMERA_CHANGE leaves a target that a later
                        // MAP_CAMERA_CHANGE reuses.
                        float dist = 0f;
                        float fov = 0f;
                        float height = 0f;
                        float nearClip = 0f;
                        var targetType = Camera.TargetType.TargetNull;
                        Guid targetGuid = Guid.Empty;

                        // The loop index is moved by hand when commands are removed or inserted,
                        // so commands.Count is checked again on each pass.
                        for (var i = 0; i < script.commands.Count; i++)
                        {
                            var cmd = script.commands[i];
                            switch (cmd.type)
                            {
                                case Script.Command.FuncType.MAP_CAMERA_RESTORE:
                                    // 特に問題ないので、なにもしません
                                    break;
                                case Script.Command.FuncType.MAP_CAMERA_CHANGE:
                                    GetEventContainsMap();
                                    // Without a containing map the command stays as it was and no
                                    // camera index is used.
                                    if (evMap == null)
                                        break;

                                    // A MAP_CAMERA_CHANGE followed at once by CAMERA_CHANGE
                                    // becomes no camera of its own; its first four values are kept
                                    // for the CAMERA_CHANGE.
                                    if (i + 1 < script.commands.Count && script.commands[i + 1].type == Script.Command.FuncType.CAMERA_CHANGE)
                                    {
                                        // 1.2.0まではCAMERA_CHANGEはMAP_CAMERA_CHANGE用のカメラをたたくので、取り除いておく
                                        dist = cmd.attrList[0].GetFloat();
                                        fov = cmd.attrList[1].GetFloat();
                                        height = cmd.attrList[2].GetFloat();
                                        nearClip = cmd.attrList[3].GetFloat();
                                        script.commands.RemoveAt(i);
                                        // After the removal the CAMERA_CHANGE has moved into slot
                                        // i, so i-- plus the loop's i++ lands on it: with [A, MCC,
                                        // CC] and i = 1, the list becomes [A, CC] and the next
                                        // pass reads index 1.
                                        i--;
                                        break;
                                    }

                                    // The index is taken before createNewCamera, so it is used up
                                    // even when that call returns true and the command is kept.
                                    var cameraName = "cam_event" + camIndex;
                                    camIndex++;

                                    camNew = null;
                                    // A true result leaves the original command in the script with
                                    // no replacement.
                                    if (Camera.createNewCamera(catalog, cameraName, "#cam_event",
                                                        Camera.NodeType.MapNode, Camera.CameraType.Normal, evMap.guId, out camNew))
                                        break;

                                    {
                                        var tpCam = new ThirdPersonCameraSettings();
                                        int attrCount = 0;
                                        tpCam.offset.X = tpCam.offset.Y = tpCam.offset.Z = 0;
                                        // Attributes 0 to 3 fill distance, fov, eye height and
                                        // near clip, and the same values are kept for a later
                                        // CAMERA_CHANGE in this script.
                                        tpCam.distance = dist = cmd.attrList[attrCount++].GetFloat();
                                        tpCam.fov = fov = cmd.attrList[attrCount++].GetFloat();
                                        tpCam.eyeHeight = height = cmd.attrList[attrCount++].GetFloat();
                                        tpCam.nearClip = nearClip = cmd.attrList[attrCount++].GetFloat();
                                        // Attribute 4 is multiplied by 60 before conversion, so a
                                        // value of 1.5 becomes 90.
                                        var time = cmd.attrList[attrCount++].GetFloat() * 60f;
                                        // まずすべてのイベント時にカメラ操作を有効にしておくアクションを挿入しておく
                                        var active = true;
                                        // Attribute 5 is skipped without being read.
                                        attrCount++;

                                        // ORs in the bit with value 4 and leaves the flag's other
                                        // bits as they were.
                                        camNew.flag |= 4u;

                                        camOffset = new Vector3(0.0f, tpCam.eyeHeight, 0);

                                        // The target comes from an earlier CAMERA_CHANGE in this
                                        // script, or TargetNull with Guid.Empty when none came
                                        // before.
                                        camNew.convertOldCameraToNewCamera(time, targetType, targetType, targetGuid, targetGuid, camOffset, tpCam, tpCam);

                                        // The old command is removed and the new one inserted at
                                        // the same index, so the loop goes on with the command
                                        // that followed the original.
                                        script.commands.RemoveAt(i);

                                        Script.Command cam = new Script.Command();
                                        cam.type = Script.Command.FuncType.CAMERA_SCIENE_CHANGE;
                                        cam.pushAttr(camNew.guId);
                                        cam.pushAttr(active);
                                        // The replacement carries the new camera's Guid and true;
                                        // the CAMERA_CHANGE path pushes false in the same slot.
                                        script.commands.Insert(i, cam);
                                    }
                                    break;
                                case Script.Command.FuncType.CAMERA_CHANGE:
                                    GetEventContainsMap();
                                    // Without a containing map the command stays as it was and no
                                    // camera index is used.
                                    if (evMap == null)
                                        break;

                                    var eventName = "cam_event" + camIndex;
                                    camIndex++;

                                    if (Camera.createNewCamera(catalog, eventName, "#cam_event",
                                                        Camera.NodeType.MapNode, Camera.CameraType.Normal, evMap.guId, out camNew))
                                        break;

                                    {
                                        var tpCam = new ThirdPersonCameraSettings();
                                        tpCam.offset.X = tpCam.offset.Y = tpCam.offset.Z = 0;

                                        int attrCount = 0;
                                        // The layout is 0 and 1 integers, 2 a time value, 3 a
                                        // target selector, 4 the target itself, and 5 to 7 the
                                        // angle on X, Y and Z; the first two integers are read but
                                        // not used again.
                                        var posX = cmd.attrList[attrCount++].GetInt();
                                        var posY = cmd.attrList[attrCount++].GetInt();
                                        var time = cmd.attrList[attrCount++].GetFloat() * 60f;
                                        // Selector 1 targets a character by the Guid in attribute
                                        // 4; selector 2 targets a map place; any other value means
                                        // no target.
                                        var targetSelect = cmd.attrList[attrCount++].GetInt();
                                        var showImage = false;
                                        var targetPos = Vector3.Zero;
                                        if (targetSelect == 1)
                                        {
                                            targetType = Camera.TargetType.TargetCharacter;
                                            targetGuid = cmd.attrList[attrCount].GetGuid();
                                        }
                                        else if (targetSelect == 2)
                                        {
                                            var spot = cmd.attrList[attrCount] as Script.SpotAttr;
                                            // A missing SpotAttr, or a spot whose id matches no
                                            // place on the map, ends with no target rather than an
                                            // error.
                                            var targetObj = spot != null ? evMap.places.FirstOrDefault(p => p.id == spot.id) : null;
                                            if (targetObj != null)
                                            {
                                                showImage = true;
                                                targetPos = targetObj.pos;
                                                targetType = Camera.TargetType.TargetMapPos;
                                                targetGuid = evMap.guId;
                                            }
                                            else
                                            {
                                                targetType = Camera.TargetType.TargetNull;
                                                targetGuid = Guid.Empty;
                                            }
                                        }
                                        else
                                        {
                                            targetType = Camera.TargetType.TargetNull;
                                            targetGuid = Guid.Empty;
                                        }
                                        // Steps past attribute 4 whatever the selector was, so the
                                        // angles are always read from attributes 5 to 7.
                                        attrCount++;

                                        tpCam.angle.X = cmd.attrList[attrCount++].GetFloat();
                                        tpCam.angle.Y = cmd.attrList[attrCount++].GetFloat();
                                        tpCam.angle.Z = cmd.attrList[attrCount++].GetFloat();

                                        // These come from a preceding MAP_CAMERA_CHANGE in the
                                        // same script and stay at zero when there was none.
                                        tpCam.distance = dist;
                                        tpCam.fov = fov;
                                        tpCam.eyeHeight = height;
                                        tpCam.nearClip = nearClip;

                                        camOffset = new Vector3(0.0f, tpCam.eyeHeight, 0);

                                        // Dividing by 60 undoes the earlier multiply, so frame
                                        // equals the raw attribute: a value of 2 gives time 120
                                        // and frame 2.
                                        var frame = time / 60f;

                                        camNew.convertOldCameraToNewCamera(time, targetType, targetType, targetGuid, targetGuid,
                                                                           showImage ? Vector3.Zero : camOffset, tpCam, tpCam);
                                        if (showImage)
                                        {
                                            foreach (var k in camNew.keyFrameList)
                                                k.position += targetPos;
                                        }
                                        // The wait field and the optional WAIT command both take
                                        // the raw attribute value, not the multiplied time.
                                        camNew.wait = frame;

                                        script.commands.RemoveAt(i);

                                        Script.Command cam = new Script.Command();
                                        cam.type = Script.Command.FuncType.CAMERA_SCIENE_CHANGE;
                                        cam.pushAttr(camNew.guId);
                                        cam.pushAttr(false);
                                        script.commands.Insert(i, cam);

                                        // A WAIT command goes right after the replacement only
                                        // when the value is positive, and i++ steps past it so it
                                        // is not visited as input.
                                        if (frame > 0)
                                        {
                                            Script.Command cmdWait = new Script.Command();
                                            cmdWait.type = Script.Command.FuncType.WAIT;
                                            cmdWait.pushAttr(frame);
                                            cmdWait.pushAttr(1, false);
                                            script.commands.Insert(i + 1, cmdWait);
                                            i++;
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }

            /// ゲーム開始時にカメラ操作有効/ 通常シーンのカメラを作成
            if (!Camera.createNewCamera(catalog, Camera.NAME_DEFAULT, "#cam_skit_default",
                                        Camera.NodeType.CameraNode, Camera.CameraType.Skit, Camera.EMPTY_MAP_GUID, out camNew))
            {
                // A fresh skit-type default camera, tied to Camera.EMPTY_MAP_GUID, gets its key
                // frames from createSkitDefaultKeyFrame; no duplicate removal follows this one.
                camNew.createSkitDefaultKeyFrame();
            }


            /// シーン(エディタ）のイージングの挙動が変わったのでシーン中のKeyFrameのeasingビットフラグを反転させます
            /// 1.7.1未満に適用
            var lastVer = Mellero.Common.Util.getLastEditorVersion(catalog);
            // Catalogs last saved by an editor older than 1.7.1 go through the easing step; newer
            // ones skip it.
            var prev_1_7_1 = new Mellero.Common.Util.EditorVersion(1, 7, 1, 0);
            if (Mellero.Common.Util.isLowerEditorVersion(lastVer, prev_1_7_1))
            {
                // Walks the full item list and keeps only Battle-type cameras, including the ones
                // created earlier in this method.
                var scenes = catalog.getFullList().Where(x =>
                {
                    var xx = x as Camera;
                    return xx != null && xx.camType == Camera.CameraType.Battle;
                }).Cast<Camera>();

                foreach(var s in scenes)
                {
                    // Writes the same fixed flag value to every battle camera, whatever easing it
                    // had before.
                    s.easing = (Camera.KeyFrame.Flag)20;
                }
            }
        }
    }
}

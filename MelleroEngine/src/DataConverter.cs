/*
 * Upgrades a loaded Catalog in place so that data saved by older ROM and editor versions fits the
 * current data model. doConvert is the single entry point. It first clears the static sample-game
 * battle-map state and runs the sample-game steps for old ROMs. It then converts every event and
 * replaces legacy Hero, Monster, Item, Skill and Effect entries with Cast, NItem, NSkill and
 * NSprite entries, followed by a long chain of per-version adjustments. Each step is gated on
 * Catalog.sLoadRomVersion or on the last editor version stored in the catalog, and later steps
 * read the lists that earlier ones rebuild, so step order matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Numerics;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.BasePreset;
using static Mellero.Common.Rom.LayoutProperties;
using static Mellero.Common.Rom.BasePreset.BasePresetSettings;
using static Mellero.Common.Rom.Condition;
using static Mellero.Common.Rom.Job;
using static Mellero.Common.Rom.MenuSettings;
using static Mellero.Common.Rom.NItem;
using static Mellero.Common.Rom.NSkill;
using static Mellero.Common.Rom.NSkill.SuccessfulEffectSettings.ECallTypeFlags;
using LNode = Mellero.Common.Rom.LayoutProperties.LayoutNode;
using Resource = Mellero.Common.Resource;

namespace Mellero.Engine
{
	public partial class DataConverter
	{
		/// <summary>
		/// Mutates the catalog directly and returns nothing. Cast, Hero and Monster source events
		/// are collected before the Hero and Monster entries are deleted further down, because
		/// those entries are still needed to build the events. castSourceEventList is kept until
		/// the guIdCast assignment, which checks map event references against it.
		/// </summary>
		public static void doConvert(Catalog catalog)
		{
			// These static collections are filled by the sample-game helpers, so clearing them
			// first keeps data from a previous load out of this one.
			sSgbBattleMapGuids.Clear();
			sSgbBattleMapOriginalHeight.Clear();
			// ROM versions up to 9 get the sample-game battle-map handling; their SGB1 sounds and
			// particles are taken over by the packs, and SGB1 monster stamps get SGB1's scale. The
			// matching steps near the end of this method use the same condition.
			if (Catalog.sLoadRomVersion <= 9)
			{
				addSgbBattleMaps(catalog);
				remapSGB1Sounds(catalog);
				remapSGB1Particles(catalog);
				rescaleSGB1MonsterStamps(catalog);
			}
			convertMapHeightFactor(catalog);
			convertMapObjectsPosition(catalog);
			applySgbObjectStackHeight(catalog);
			EventUtil.newSheetName = "EventSheet";
			// このロードで作成されたイベント達
			List<Event> castSourceEventList = new();
			// 登場人物からイベントを作成
			foreach (Cast cast in catalog.getFilteredItemList(typeof(Cast), true))
			{
				// Keeps the message loop responsive during long conversions. The loops below call
				// it the same way.
				MessagePump.Pump();
				Event souceEvent = cast.getSourceEvent(catalog);
				souceEvent.name = cast.name;
				castSourceEventList.Add(souceEvent);
				// An existing level-up table is kept; one is only generated from levelGrowthRate
				// when the list is empty.
				if (cast.LevelUpExpList.Count == 0)
				{
					Party.InitializeLevelUpExpList(cast.levelGrowthRate, cast.LevelUpExpList);
				}
			}
			foreach (RomItem item in catalog.getFilteredItemList(typeof(Hero), true))
			{
				Hero hero = (Hero)item;
				castSourceEventList.Add(hero.getSourceEvent(catalog));
			}
			foreach (RomItem item in catalog.getFilteredItemList(typeof(Monster), true))
			{
				Monster monster = (Monster)item;
				castSourceEventList.Add(monster.getSourceEvent(catalog));
			}
			foreach (Resource.Character character in catalog.getFilteredItemList(typeof(Resource.Character), true))
			{
				MessagePump.Pump();
				// For ROMs older than 52, 2D character sheets have their direction rows reordered,
				// and the image file is rewritten in place for the character and for each of its
				// sub animation sets.
				if (Catalog.sLoadRomVersion < 52 && character.getDisplayType() == Resource.Character2DAnimSet.DisplayType._2D)
				{
					Action<Resource.Character2DAnimSet> changeOrderOfImage = (anim) =>
					{
						if (anim.directionType == Resource.Character2DAnimSet.DirectionType._8_Direction)
						{
							// Eight-direction sheets are left as they are. Four-direction sheets
							// use commonOrder, and every other direction type uses directionOrder
							// with eight rows.
							return;
						}

						Bitmap bmp;
						// The source bitmap is disposed before Save so that the file it was loaded
						// from is no longer held open when it is overwritten at the same path.
						using (Bitmap originalBitmap = new Bitmap(anim.path))
						{
							bmp = new Bitmap(originalBitmap.Width, originalBitmap.Height);
							using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
							{
								var commonOrder = new int[] { 2, 0, 1, 3 };
								var directionOrder = new int[] { 4, 5, 6, 7, 0, 1, 2, 3 };
								var order = (anim.directionType == Resource.Character2DAnimSet.DirectionType._4_Direction) ? commonOrder : directionOrder;
								var width = originalBitmap.Width;
								// Row height is the sheet height divided by the row count. For
								// example, a 256 pixel tall four-direction sheet gives 64 pixel
								// rows.
								var height = (anim.directionType == Resource.Character2DAnimSet.DirectionType._4_Direction) ? originalBitmap.Height / 4 : originalBitmap.Height / 8;
								var count = 0;
								foreach (var y in order)
								{
									// Source row count is drawn into destination row order[count].
									// With commonOrder {2,0,1,3}, old row 0 becomes row 2, row 1
									// becomes row 0, row 2 becomes row 1, and row 3 stays.
									// directionOrder swaps the two halves, so row 0 becomes row 4.
									g.DrawImage(originalBitmap, new Rectangle(0, order[count] * height, width, height), new Rectangle(0, count * height, width, height), GraphicsUnit.Pixel);
									count++;
								}
							}
						}
						bmp.Save(anim.path, ImageFormat.Png);
						bmp.Dispose();
					};
					changeOrderOfImage(character);
					foreach (Resource.Character2DAnimSet anim in character.subItemList)
					{
						changeOrderOfImage(anim);
					}
				}
			}

			// When no variable definitions were loaded, the variable index list is filled through
			// VariableUtils using the name given here.
			if (!catalog.getGameSettings(true).varDefs.loaded)
			{
				VariableUtils.addUsingVariableIndexList(catalog, "NoName");
			}
			// 全イベントから変換が必要なものを調べて変換する
			foreach (RomItem item in catalog.getFilteredItemList(typeof(Event), true))
			{
				// Each event runs through every event-level converter in this fixed order before
				// any item types are replaced.
				MessagePump.Pump();
				Event eve = (Event)item;
				convertMovementRestrictionEvent(catalog, eve);
				locationConvertToSpot(catalog, eve);
				funcCameraConvertToNewFunc(catalog, eve);
				funcDialogueConvert(catalog, eve);
				funcCommandConvert(catalog, eve);
				collisitonConditionConvert(catalog, eve);
			}
			if (Catalog.sLoadRomVersion < 52)
			{
				foreach (Resource.SliceAnimationSet anim in catalog.getFilteredItemList(typeof(Resource.SliceAnimationSet), true))
				{
					// Only DLC slice animations still at scale 20 are rescaled to 100. Their DLC
					// textures turn off sRGB only when their parent item has exactly this name.
					if (anim.dlcGuid != Guid.Empty && anim.Scale == 20)
					{
						anim.Scale = 100;
						foreach (var item in anim.items)
						{
							var texture = (item.texture.getResource(null) as Resource.Texture);
							if (texture.Srgb && texture.dlcGuid != Guid.Empty)
							{
								if (((RomItem)texture.Parent)?.Name == "2Dフェイス")
								{
									texture.Srgb = false;
								}
							}
						}
					}
				}
			}
			var lastEditorVersion = Util.getLastEditorVersion(catalog);
			if (Util.isLowerEditorVersion(lastEditorVersion, new Util.EditorVersion(1, 7, 1, 0)))
			{
				foreach (var item in catalog.getFilteredItemList(typeof(Resource.Texture), true))
				{
					((Resource.Texture)item).sliderMargin = 2;
				}
			}

			GameSettings gameSettings = catalog.getGameSettings(true);
			// A first-person start map is switched to third-person mode. The default FPS-style
			// third-person camera is used, and the old first-person fov and eye height are carried
			// over.
			if (catalog.getItemFromGuid(gameSettings.startMap) is Map startMap && startMap.cameraModeForConvert == Map.CameraControlMode.FirstPerson)
			{
				gameSettings.tpCamera = ThirdPersonCameraSettings.getDefaultForFps();
				gameSettings.tpCamera.fov = gameSettings.fpCameraForConvert.fov;
				gameSettings.tpCamera.eyeHeight = gameSettings.fpCameraForConvert.eyeHeight;
				gameSettings.isTpsMode = true;
				gameSettings.hideStart = true;
				gameSettings.controlSettings.steeringSpeed = 2f;
				gameSettings.controlSettings.carSteeringMode = false;
			}
			List<RomItem> monsters;
			{
				// This list is read once, so it only holds casts that existed before the Hero and
				// Monster loops below. Casts created by those loops are not in it.
				List<RomItem> casts = catalog.getFilteredItemList(typeof(Cast), true);
				foreach (RomItem item in catalog.getFilteredItemList(typeof(Hero), true))
				{
					bool convertedItem = false;
					foreach (Cast cast in casts)
					{
						// A Cast converted earlier records its source in srcGuid. It takes over
						// the legacy item's Guid so lookups by that Guid reach the Cast, and the
						// legacy item is deleted. Without a match, a new Cast is built from the
						// item.
						if (item.guId == cast.srcGuid)
						{
							cast.guId = item.guId;
							catalog.deleteItem(item);
							convertedItem = true;
							break;
						}
					}
					if (!convertedItem)
					{
						Cast cast = new Cast((Hero)item, catalog);
						catalog.deleteItem(item);
						catalog.addItem(cast);
					}
				}
				monsters = catalog.getFilteredItemList(typeof(Monster), true);
				// One dictionary is shared across every assignConvertedMonsterAttribute call in
				// this loop.
				Dictionary<string, Guid> srcGuidAndConvertedCastGuid = new();
				foreach (RomItem item in monsters)
				{
					bool convertedItem = false;
					foreach (Cast cast in casts)
					{
						if (item.guId == cast.srcGuid)
						{
							cast.guId = item.guId;
							catalog.deleteItem(item);
							convertedItem = true;
							break;
						}
					}
					if (!convertedItem)
					{
						Cast cast = new Cast((Monster)item, catalog);
						catalog.deleteItem(item);
						catalog.addItem(cast);
						assignConvertedMonsterAttribute(catalog, cast, (Monster)item, srcGuidAndConvertedCastGuid);
					}
				}

				// Moves a 3D graphic into graphic only when its Guid resolves to a
				// GfxResourceBase. Only casts from the list read before conversion are visited.
				foreach (Cast cast in casts)
				{
					if (cast.graphic3d != Guid.Empty && catalog.getItemFromGuid(cast.graphic3d) is Resource.GfxResourceBase)
					{
						// 3Dスプライトの移行と3Dマップオブジェクトの廃止
						cast.graphic = cast.graphic3d;
						cast.graphic3d = Guid.Empty;
					}
				}

				// Items and skills follow the same pattern as heroes: adopt the Guid of a matching
				// converted entry, otherwise build a new one and delete the old.
				List<RomItem> nitems = catalog.getFilteredItemList(typeof(NItem), true);
				foreach (RomItem item in catalog.getFilteredItemList(typeof(Item), true))
				{
					bool convertedItem = false;
					foreach (NItem nitem in nitems)
					{
						if (item.guId == nitem.srcGuid)
						{
							nitem.guId = item.guId;
							catalog.deleteItem(item);
							convertedItem = true;
							break;
						}
					}
					if (!convertedItem)
					{
						NItem nitem = new NItem((Item)item);
						catalog.deleteItem(item);
						catalog.addItem(nitem);
					}
				}

				List<RomItem> nskills = catalog.getFilteredItemList(typeof(NSkill), true);
				foreach (RomItem item in catalog.getFilteredItemList(typeof(Skill), true))
				{
					bool convertedItem = false;
					foreach (NSkill nskill in nskills)
					{
						if (item.guId == nskill.srcGuid)
						{
							nskill.guId = item.guId;
							catalog.deleteItem(item);
							convertedItem = true;
							break;
						}
					}
					if (!convertedItem)
					{
						NSkill nskill = new NSkill((Skill)item);
						catalog.deleteItem(item);
						catalog.addItem(nskill);
					}
				}
				if (Catalog.sLoadRomVersion < 59)
				{
					foreach (NSkill nskill in catalog.getFilteredItemList(typeof(NSkill), true))
					{
						// For ROMs older than 59, entries in the enemy effect's recovery list are
						// moved onto its assign list, and the recovery list is emptied.
						if (nskill.enemyEffect != null)
						{
							// 以前までの効果対象が敵のスキルは単体なので、付与の効果対象プロパティになるようにする
							nskill.enemyEffect.EditAssignList.AddRange(nskill.enemyEffect.EditRecoveryList);
							nskill.enemyEffect.EditRecoveryList.Clear();
						}
					}
				}

				if (Catalog.sLoadRomVersion < 64)
				{
					createDefaultAttribute(catalog);
					createDefaultCondition(catalog);
				}

				// 戦闘時った系アイコンが拡張されているのでその対応
				bool useNewIcon = false;
				// Resolves the Guid that replaces this built-in system icon.
				Guid sysIconGuid = Resource.Icon.SystemIconReplaceDic[new Guid("ee379aa0-cc30-4d1f-897f-e6771cd9ef3d")];
				foreach (NItem item in catalog.getFilteredItemList(typeof(NItem), true))
				{
					// The row remap below runs only if at least one item already uses row 8 or
					// higher on that icon sheet.
					if (item.icon.guId == sysIconGuid && item.icon.y >= 8)
					{
						useNewIcon = true;
						break;
					}
				}

				if (useNewIcon)
				{
					foreach (NItem item in catalog.getFilteredItemList(typeof(NItem), true))
					{
						if (item.icon.guId == sysIconGuid)
						{
							// The else-if chain moves each item at most once, so an item moved
							// from row 8 to row 6 is not remapped again to row 5. Example: (x 2,
							// row 6) becomes (x 11, row 5), and (x 0, row 7) becomes (x 11, row
							// 3).
							if (item.icon.y == 6)
							{
								item.icon.y = 5;
								item.icon.x += 9;
							}
							else if (item.icon.y == 7)
							{
								item.icon.y = 3;
								item.icon.x += 11;
							}
							else if (item.icon.y == 8)
							{
								item.icon.y = 6;
							}
						}
					}
				}

				// アイコンのDivideが間違っていたら正規化(DivideX*DivideYが0の状態があるため)
				foreach (Resource.Icon icon in catalog.getFilteredItemList(typeof(Resource.Icon), true))
				{
					// Icons with a non-positive divide count are recomputed from the image in 32
					// pixel cells. A 320 by 64 image gives DivideX 10 and DivideY 2.
					if (icon.DivideX <= 0 || icon.DivideY <= 0)
					{
						using (var image = Image.FromFile(icon.SourcePath))
						{
							icon.SetSize(image);
							icon.DivideX = image.Width / 32;
							icon.DivideY = image.Height / 32;
						}
					}
				}

				convertOldToNewCamera(catalog);
				convertSystemResources(catalog);
				convertMapSettings(catalog);
				// Sprites are listed before the Effect conversion, so sprites created from effects
				// below are not in this list. Those sprites are already placed in the SGB1 set.
				List<RomItem> sprites = catalog.getFilteredItemList(typeof(Resource.NSprite), true);
				{
					List<RomItem> effect = catalog.getFilteredItemList(typeof(Effect), true);
					if (effect.Count > 0)
					{
						string name_set = "SGB1";
						// An SGB1 system sprite set is reused if it exists; otherwise one is
						// created with a system source.
						Resource.NSpriteSet setSGB = catalog.getFilteredItemList(typeof(Resource.NSpriteSet), true).Find(x => x.name == name_set && ((Resource.NSpriteSet)x).isSystemResource()) as Resource.NSpriteSet;
						if (setSGB is null)
						{
							setSGB = new Resource.NSpriteSet();
							setSGB.name = name_set;
							setSGB.source = Resource.ResourceSource.SYSTEM;
							catalog.addItem(setSGB);
						}
						foreach (var motion in effect)
						{
							// An effect is converted only when no sprite already names it as
							// srcGuid.
							if (sprites.Find(x => motion.guId == ((Resource.NSprite)x).srcGuid) is null)
							{
								var sprite = new Resource.NSprite((Effect)motion);
								var cnt = 0;
								// Counts leading digits so they can be stripped from the name. For
								// example, "012Fire" becomes "Fire".
								foreach (char chara in motion.name)
								{
									if (!char.IsNumber(chara))
										break;
									cnt++;
								}
								catalog.deleteItem(motion);
								sprite.name = motion.name.Substring(cnt);
								// The sprite keeps the effect's Guid, so lookups by the old Guid
								// now find the sprite.
								sprite.guId = motion.guId;
								catalog.addItem(sprite);
								var sprite_motion = new Resource.NSpriteSet.Motion();
								sprite_motion.name = sprite.name;
								sprite_motion.sprite.setGuid(sprite.guId);
								setSGB.motions.Add(sprite_motion);
							}
						}
					}

					List<RomItem> sprite_sets = catalog.getFilteredItemList(typeof(Resource.NSpriteSet), true);
					{
						Resource.NSpriteSet setDefault = null;
						foreach (RomItem sprite in sprites)
						{

							// A sprite counts as unreferenced until a motion in any existing set
							// points at it.
							bool contain = true;
							foreach (RomItem set in sprite_sets)
							{
								foreach (Resource.NSpriteSet.Motion motion in ((Resource.NSpriteSet)set).motions)
								{
									if (motion.sprite.getGuid() == sprite.guId)
										contain = false;
								}
								if (!contain)
									break;
							}

							// スプライト専用のセットに支配されんようにの
							if (contain)
							{
								// The default "Sprite" set is created at most once per load, on
								// the first unreferenced sprite, and is placed under the root
								// folder with signature 4399.
								if (setDefault is null)
								{
									setDefault = new Resource.NSpriteSet();
									setDefault.name = createNewName("Sprite", sprite_sets);
									catalog.addItem(setDefault);
									catalog.getRootFolderFromSignature(4399).AddChild(setDefault);
								}
								// Collects the sprites already in the default set so createNewName
								// receives them when it names the new motion.
								List<RomItem> new_motions = new List<RomItem>(setDefault.motions.Count);
								foreach (Resource.NSpriteSet.Motion motion in setDefault.motions)
								{
									new_motions.Add(motion.sprite.getResource(catalog));
								}

								Resource.NSpriteSet.Motion new_motion = new Resource.NSpriteSet.Motion();
								setDefault.motions.Add(new_motion);
								new_motion.name = createNewName(sprite.name, new_motions);
								new_motion.sprite.setResource(sprite as Resource.NSprite);
							}
						}
					}
				}

				disableDeferrdRendering(catalog);

				foreach (Job job in catalog.getFilteredItemList(typeof(Job), true))
				{
					// For ROMs older than 62, job dexterity and poison damage reduction are
					// zeroed. Empty experience tables are generated in the same way as for casts.
					if (Catalog.sLoadRomVersion < 62)
					{
						job.Dexterity = 0;
						job.PoisonDamageReductionPercent = 0;
					}
					if (job.LevelUpExpList.Count == 0)
					{
						Party.InitializeLevelUpExpList(job.levelGrowthRate, job.LevelUpExpList);
					}
				}

				if (Catalog.sLoadRomVersion < 64)
				{
					Folder rootMaterial = catalog.getRootFolderFromSignature(4400);
					foreach (Folder folder in catalog.getFilteredItemList(typeof(Folder), true))
					{
						// Folders with signature 4400 that have no parent and are not the root
						// folder itself are moved under that root.
						if (folder.Signature == 4400 && folder.Parent == null && rootMaterial != folder)
						{
							rootMaterial.AddChild(folder);
						}
					}
					foreach (Map map in catalog.getFilteredItemList<Map>())
					{
						// Adds every event, object, light, place and stair to allMapObjects. The
						// Contains check keeps entries that are already present from being added
						// twice.
						foreach (var mapObjects in new IList[] { map.events, map.mapobjects, map.localLights, map.places, map.stairs })
						{
							foreach (Map.MapObjectBase mapObject in mapObjects)
							{
								if (!map.allMapObjects.Contains(mapObject))
								{
									map.allMapObjects.Add(mapObject);
								}
							}
						}
					}
				}
				if (Catalog.sLoadRomVersion < 67)
				{
					gameSettings.visibleVirtualPad = false;
				}
				if (Catalog.sLoadRomVersion < 68)
				{
					foreach (Map map in catalog.getFilteredItemList<Map>())
					{
						foreach (Map.EventRef eventRef in map.events)
						{
							// For ROMs older than 68, the break ends the scan of a map after its
							// first cast-backed reference without a guIdCast. So at most one
							// reference per map gets a new guIdCast.
							if (eventRef.guIdCast == Guid.Empty)
							{
								if (castSourceEventList.Exists(x => x.guId == eventRef.guId))
								{
									eventRef.guIdCast = Guid.NewGuid();
									break;
								}
							}
						}
					}
				}
				else
				{
					foreach (Map map in catalog.getFilteredItemList<Map>())
					{
						MessagePump.Pump();
						// Only event Guids placed two or more times on the same map are
						// considered.
						IEnumerable<IGrouping<Guid, Map.EventRef>> results = map.events.GroupBy(x => x.guId)
							    .Where(x => x.Count() >= 2);
						foreach (var input in results)
						{
							foreach (Map.EventRef ev in input)
							{
								// Within each duplicated group, only the first cast-backed
								// reference without a guIdCast gets a new one. Example: three
								// references to the same cast event, all empty, leave one with a
								// new guIdCast and two unchanged.
								if (ev.guIdCast == Guid.Empty)
								{
									if (castSourceEventList.Exists(x => x.guId == ev.guId))
									{
										ev.guIdCast = Guid.NewGuid();
										break;
									}
								}
							}
						}
					}
				}
				if (Catalog.sLoadRomVersion < 73)
				{
					foreach (NSkill nskill in catalog.getFilteredItemList<NSkill>())
					{
						// OnlyForDown is cleared on skills whose friend effect has no dead
						// condition.
						if (!nskill.FriendEffect.HasDeadCondition(catalog))
						{
							nskill.OnlyForDown = false;
						}
					}
				}
				if (Catalog.sLoadRomVersion < 74)
				{
					// ｄｅｘを他のステータスたちに合わせて正規化
					foreach (NItem nitem in catalog.getFilteredItemList(typeof(NItem), true))
					{
						// Nonzero dexterity is shifted down by 95 and zero stays zero. For
						// example, 100 becomes 5 and 95 becomes 0.
						nitem.Dexterity = (nitem.Dexterity == 0)
							? 0
							: nitem.Dexterity - 95;
					}
				}

				ClearUnknownMotionName(catalog);
				resolveMapNumber(catalog);
				adjustCompatibleMotionNames(catalog);
				convertLayoutDialogueFacePosition(catalog);
				disableLayoutActionChangeMember(catalog);
				convertItemTrashAction(catalog);
				convertExitGameAction(catalog);
				convertChoicesSubContainerSize(catalog);
				convertChoicesMenuContainerSize(catalog);
				convertInputStringTextures(catalog);
				convertTextPanelEffect(catalog);
				convertTextPanelWordWrap(catalog);
				convertLayoutUseClipping(catalog);
				// The reaction script on each sheet of an item's scriptOnNew event has its trigger
				// set to none.
				if (Catalog.sLoadRomVersion <= 74)
				{
					foreach (var item in catalog.getFilteredItemList(typeof(NItem), true))
					{
						Event eve = catalog.getItemFromGuid((item as NItem).scriptOnNew) as Event;
						if (eve != null)
						{
							foreach (var sheet in eve.sheetList)
							{
								var script = catalog.getItemFromGuid(sheet.script) as Script;
								if (script != null)
								{
									// リアクションは未設定時トリガーなしにする
									script.trigger = Script.Trigger.NOTHING;
								}
							}
						}
					}
				}
				if (Util.isLowerEditorVersion(lastEditorVersion, new Util.EditorVersion(2, 6, 0, 0)))
				{
					fixNonCapsuleRigidBodyMass(catalog);
				}
				convertDictionary(catalog);
				convertContorlAndEventProperty(catalog);
				if (Util.isLowerEditorVersion(lastEditorVersion, new Util.EditorVersion(1, 2, 4, 0)))
				{
					gameSettings.useLevelDependenceOfBattleRewards = false;
				}

				convertPositionWithPositionTag(catalog);
				convertHideSettingsForBattleCommand(catalog);

				convertDuplicateEvents(catalog);

				// Defaults are needed when the status list is null, empty, or its first entry has
				// no key. The short-circuit order keeps Count and [0] from being read on a null or
				// empty list.
				bool addDefaultStatusParamInfo = gameSettings.CastStatusParamInfoList == null || gameSettings.CastStatusParamInfoList.Count == 0 || gameSettings.CastStatusParamInfoList[0].Key == null;
				if (addDefaultStatusParamInfo)
				{
					// ステータスパラメータの設定が未初期化の場合は、デフォルトの状態でキャスト情報を初期化
					var castItems = catalog.getFilteredItemList(typeof(Cast), true);
					var jobs = catalog.getFilteredItemList(typeof(Job), true);
					var nItems = catalog.getFilteredItemList(typeof(NItem), true);
					var nSkills = catalog.getFilteredItemList(typeof(NSkill), true);
					var conditions = catalog.getFilteredItemList(typeof(Condition), true);

					// The game-wide list is initialized first because each owner's
					// InitializeStatusParam or InitializeEffectParamSettings is given
					// gameSettings.
					gameSettings.InitializeCastStatusParamInfoList();

					foreach (Cast cast in castItems)
					{
						if (addDefaultStatusParamInfo)
						{
							cast.InitializeStatusParam(gameSettings);
						}
					}

					foreach (Job job in jobs)
					{
						if (addDefaultStatusParamInfo)
						{
							job.InitializeStatusParam(gameSettings);
						}
					}

					foreach (NItem nItem in nItems)
					{
						if (addDefaultStatusParamInfo)
						{
							nItem.InitializeEffectParamSettings(gameSettings);
						}
					}

					foreach (NSkill nSkill in nSkills)
					{
						if (addDefaultStatusParamInfo)
						{
							nSkill.FriendEffect.InitializeEffectParamSettings(gameSettings);
							nSkill.EnemyEffect.InitializeEffectParamSettings(gameSettings);
						}
					}

					foreach (Condition condition in conditions)
					{
						if (addDefaultStatusParamInfo)
						{
							condition.InitializeEffectParamSettings(gameSettings);
						}
					}
				}

				// 体力・魔力の消費量ダメージ／回復の色を設定して保存する
				var castStatusHPParamInfo = gameSettings.GetCastStatusParamInfo(gameSettings.maxHPStatusID, true);
				if (castStatusHPParamInfo is not null)
				{
					castStatusHPParamInfo.ConsumptionDamageColor = gameSettings.damageNumColors[0];
					castStatusHPParamInfo.ConsumptionHealColor = gameSettings.damageNumColors[3];
				}
				var castStatusMPParamInfo = gameSettings.GetCastStatusParamInfo(gameSettings.maxMPStatusID, true);
				if (castStatusMPParamInfo is not null)
				{
					castStatusMPParamInfo.ConsumptionDamageColor = gameSettings.damageNumColors[1];
					castStatusMPParamInfo.ConsumptionHealColor = gameSettings.damageNumColors[4];
				}

				// Both equipment lists are initialized before the check below, which reads
				// EquipPositionInfoList.Count.
				if (gameSettings.EquipPositionInfoList == null)
				{
					gameSettings.InitializeEquipPositionInfoList();
				}

				if (gameSettings.EquipParamInfoList == null)
				{
					gameSettings.InitializeEquipParamInfoList();
				}

				if (Util.isLowerEditorVersion(lastEditorVersion, new Util.EditorVersion(2, 0, 0, 0)) && gameSettings.EquipPositionInfoList.Count > 0)
				{
					foreach (RomItem item in catalog.getFilteredItemList(typeof(Cast), true))
					{
						((Cast)item).ConvertOldEquipmentSettings();
					}
					// The weapon and shield joint bones are renamed only if an entry of that type
					// exists.
					EquipParamInfo equipWeaponParamInfo = gameSettings.EquipParamInfoList.FirstOrDefault(x => x.Type == EquipParamInfo.EquipType.Weapon);
					if (equipWeaponParamInfo is not null)
					{
						// シーリングコートの腕関係モジュールの修正に伴って武器の拳ボーン名をR_wristからR_itemhookに変更
						equipWeaponParamInfo.JointBoneName = "R_itemhook";
					}
					EquipParamInfo equipShieldParamInfo = gameSettings.EquipParamInfoList.FirstOrDefault(x => x.Type == EquipParamInfo.EquipType.Shield);
					if (equipShieldParamInfo is not null)
					{
						// シーリングコートの腕関係モジュールの修正に伴って盾の拳ボーン名をL_wristからL_itemhookに変更
						equipShieldParamInfo.JointBoneName = "L_itemhook";
					}

				}

				var layoutProperties = catalog.getLayoutProperties();
				if (layoutProperties != null)
				{
					// Every usage value that has no root folder yet gets one built from the
					// layouts that use it. Usages with no layouts stay without a key.
					foreach (LayoutNode.UsageInGame usage in Enum.GetValues(typeof(LayoutNode.UsageInGame)))
					{
						if (!layoutProperties.dicRootFolder.ContainsKey(usage)) // キーが無い場合のみ
						{
							List<LayoutNode> find = layoutProperties.FindAllLayoutsWithUsage(usage);
							if (find.Count > 0)
							{
								// Ascending NodeIndex, so the wrappers are added to the folder in
								// node order.
								find.Sort((a, b) => a.NodeIndex - b.NodeIndex);

								var folder = new Folder();
								foreach (LayoutNode node in find)
								{
									LayoutNodeWrapper wrapper = new LayoutNodeWrapper(node);
									folder.AddChild(wrapper);
								}

								layoutProperties.dicRootFolder.Add(usage, folder);
							}
						}
					}
				}

				// 計算式の共有をブラッシュアップ
				if (gameSettings.FormulaList.Count == 0)
				{
					gameSettings.GetFormula("", true);

					foreach (RomItem item in catalog.getFullList())
					{
						if (item is Cast cast)
						{
							// キャストに設定されている「(max(a.atk / 2.5 - b.def / 4, 0) + a.eatk * b.edef) * rand(0.9, 1)」はデフォルトの処理と同じなので、空白に設定する
							if (cast.RawFormula == "(max(a.atk / 2.5 - b.def / 4, 0) + a.eatk * b.edef) * rand(0.9, 1)")
							{
								cast.RawFormula = "";
							}
						}
						else if (item is NItem nItem)
						{
							foreach (var effectParam in nItem.EffectParamSettings.GetEtcEffectParamList())
							{
								// 基本効果補助設定を持つアイテムが「(max(a.atk / 2.5 - b.def / 4, 0) + a.eatk * b.edef) * rand(0.9, 1)」を設定していたら空白に更新
								if (effectParam is FormulaEffectParamBase formulaParam && formulaParam.Formula == "(max(a.atk / 2.5 - b.def / 4, 0) + a.eatk * b.edef) * rand(0.9, 1)")
								{
									formulaParam.RawFormula = "";
								}
							}
						}
					}
				}

				if (Util.isLowerEditorVersion(lastEditorVersion, new Util.EditorVersion(1, 13, 2, 0)))
				{
					// Picks the slice animation sets with lighting off that are referenced by any
					// graphics resource. A set referenced several times is visited again, but the
					// !Srgb check makes the repeat do nothing.
					foreach (Resource.SliceAnimationSet anim in catalog.getFullList().Where(x =>
					{
						if (x is Resource.GfxResourceBase gfxResourceBase)
						{
							if (gfxResourceBase.gfxResourceId.getResource(null) is Resource.SliceAnimationSet animSet)
							{
								return !animSet.UseLighting;
							}
						}

						return false;
					}).Select(x => (Resource.SliceAnimationSet)((Resource.GfxResourceBase)x).gfxResourceId.getResource(null)))
					{
						foreach (var item in anim.items)
						{
							var resource = item.texture.getResource(null);
							if (resource is Resource.Texture texture && !texture.Srgb)
							{
								texture.Srgb = true;
								// Also updates the texture object when one is loaded, so it
								// matches the flag.
								texture.getTexture()?.setSrgb(true);
							}
						}
					}
				}

				// フォントリソースが足らなかったら作る
				CreateFontResource(lastEditorVersion, catalog, gameSettings);

				// マップタグをシーン分のシートに変換
				convertManagedTagData(lastEditorVersion, catalog, gameSettings);

				if (Util.isLowerEditorVersion(lastEditorVersion, new Util.EditorVersion(2, 0, 0, 2)))
				{
					// エミッタの制御は無効にする
					foreach (var p in catalog.getFiltered<Resource.Particle>().Where(x => x.UseEmitterControl))
					{
						p.UseEmitterControl = false;
					}
				}

				// スクロールバーの初期位置設定を追加したので設定に合わせる
				convertLayoutScrollBarInitialValue(catalog);

				// 説明拡張文章列を作成
				convertDescriptionExtension(catalog);

				if (Util.isLowerEditorVersion(lastEditorVersion, new Util.EditorVersion(2, 3, 0, 0)))
				{
					// 敵グループ用の共通戦闘時イベントのGuid変換
					foreach (var ep in catalog.getFiltered<EnemyParty>())
					{
						ep.ShareBattleEventsGuid = Guid.Empty;
					}
				}

				//　サンプルゲームバトルステージの軽量化に伴う対応 ( Ver1.9 Sample対応 )
				if (Catalog.sLoadRomVersion <= 9)
				{
					// These final sample-game steps use the same ROM version 9 or lower condition
					// as the steps at the start of the method.
					addSgbMapTransparencyGuardEvent(catalog);
				}

				//　サンプルゲームバトルステージの軽量化に伴う対応 ( Ver1.9 Sample対応 )
				if (Catalog.sLoadRomVersion <= 9)
				{
					gameSettings.showFollowers = false;
				}

				//　サンプルゲームバトルステージの軽量化に伴う対応 ( Ver1.9 Sample対応 )
				if (Catalog.sLoadRomVersion <= 9)
				{
					applySgbBattleCameraPreset(catalog);
					liftSgbBattleMapGroundObjects(catalog);
					liftSgbFortressStoneBridges(catalog);
				}

				//　サンプルゲームGRANBOOMの軽量化に伴う対応 ( Ver1.9 Sample対応 )
				if (Catalog.sLoadRomVersion <= 9)
				{
					// Runs after all the generic conversions above, so the adjustments for that
					// sample game apply to already converted data.
					ConvertForGranboom(catalog);
					fixGranboomWoodenTableStamp(catalog);
				}
			}
		}
	}
}

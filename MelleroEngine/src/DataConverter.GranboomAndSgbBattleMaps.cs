/*
 * Applies data fixes during conversion. For the Granboom game settings it patches fixed events,
 * scripts and one graphic. For SGB data it swaps the uncategorized camera groups for preset ones,
 * imports battle maps from .sgr files, adds a map-change guard event and may create font resources
 * for older editor versions. addSgbBattleMaps flattens or raises each target map's central tiles
 * and records the old heights in sSgbBattleMapOriginalHeight. It lists imported maps in
 * sSgbBattleMapGuids. The two lift methods read both, so they only have an effect after the import
 * has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using static Mellero.Common.Util;
using static Mellero.Common.Rom.Camera;
using static Mellero.Common.Rom.Event;
using static Mellero.Common.Rom.Map;
using static Mellero.Common.Rom.Script;
using static Mellero.Common.Rom.Script.Command;

namespace Mellero.Engine
{
	public partial class DataConverter
	{
		/// <summary>
		/// Category given to every battle map that addSgbBattleMaps imports.
		/// </summary>
		private const string SGB_BATTLE_MAP_FOLDER_NAME = "SGB BattleMap";
		// Transparency guard variables
		private const string SGB_GUARD_VAR_CURRENT = "SgbMapChangeWatcherCurrentMapId";
		private const string SGB_GUARD_VAR_LAST = "SgbMapChangeWatcherLastMapId";
		/// <summary>
		/// Added to a ground height so a lifted object ends up 0.02 above that height instead of
		/// exactly on it.
		/// </summary>
		private const float SGB_BATTLE_MAP_GROUND_OBJECT_LIFT = 0.02f;

		/// <summary>
		/// Returns at once unless the game settings GUID matches. Each patch looks up one fixed
		/// item and is skipped if that item is missing. The patches that insert commands first
		/// check for an earlier insertion, so running the conversion again does not stack
		/// duplicates.
		/// </summary>
		private static void ConvertForGranboom(Catalog catalog)
		{
			var key = catalog.getGameSettings(true).guId;
			if (key != GRANBOOM_GAME_SETTINGS_GUID)
			{
				return;
			}

			// 因果牢獄のフォントが大きいので、フォント倍率を下げる
			var re = catalog.getItemFromGuid(new Guid("e757da55-9063-400f-bc6a-08822ce09dce")) as Event;
			if (re != null && re.sheetList.Count > 0)
			{
				var s = catalog.getItemFromGuid(re.sheetList[0].script) as Common.Rom.Script;
				if (s != null)
				{
					// Inserts only when the script is empty or does not already start with a
					// font-scale command.
					if (s.commands.Count <= 0 || s.commands[0].type != Common.Rom.Script.Command.FuncType.CMD_SETTING_FONT_SCALE)
					{
						var cmd = new Common.Rom.Script.Command();
						cmd.type = Common.Rom.Script.Command.FuncType.CMD_SETTING_FONT_SCALE;
						cmd.pushAttr(0.8f); // font scale
						cmd.pushAttr(1);
						cmd.pushAttr(1);

						// Index 0 makes the new command run before the sheet's existing commands.
						s.commands.Insert(0, cmd);
					}
				}
			}

			// 21_数字の貫入の「キャラ表示切替」にて、非表示時のdirを修正
			var re2 = catalog.getItemFromGuid(new Guid("69fe8f20-0cfd-497d-ba28-0f4eb7c8a2f8")) as Event;
			if (re2 != null)
			{
				// Every sheet is scanned, but the break statements stop each sheet after its first
				// matching mode command.
				foreach (var ss in re2.sheetList)
				{
					var ss2 = catalog.getItemFromGuid(ss.script) as Common.Rom.Script;
					if (ss2 != null)
					{
						for (int i = 0; i < ss2.commands.Count; i++)
						{
							var c = ss2.commands[i];
							// The Count >= 2 check keeps the two attribute reads in range for
							// short commands.
							if (c.type == Common.Rom.Script.Command.FuncType.CMD_SET_CHARACTER_MODE
								&& c.attrList.Count >= 2
								&& c.attrList[0].GetInt() == 0
								&& c.attrList[1].GetInt() == 1)
							{
								// A turn command already right after the match means the patch was
								// applied, so nothing is inserted.
								if ((i + 1) < ss2.commands.Count
									&& ss2.commands[i + 1].type == Common.Rom.Script.Command.FuncType.CMD_CHARACTER_TURN)
								{
									// 既に向きを設定している
									break;
								}

								var cmd = new Common.Rom.Script.Command();
								cmd.type = Common.Rom.Script.Command.FuncType.CMD_CHARACTER_TURN;
								cmd.pushFloatAttr(1.0f); // direction
								cmd.pushAttr(false); // permanent

								// The turn goes directly after the matched mode command so it
								// follows that change.
								ss2.commands.Insert(i + 1, cmd);
								break;
							}
						}
					}
				}
			}

			// 石板
			var re3 = catalog.getItemFromGuid(new Guid("cda0bf18-f195-4907-9ab7-43cf8639c3e8")) as Event;
			if (re3 != null)
			{
				// 見えない壁に変更
				foreach (var ss in re3.sheetList)
				{
					// Every sheet of this event loses collision.
					ss.Collidable = false;
				}
			}

			// BGMリスタート
			var re4 = catalog.getItemFromGuid(new Guid("b409dfaa-5f03-40bf-853f-eb40d963353d")) as Event;
			if (re4 != null && re4.sheetList.Count > 0)
			{
				var s = catalog.getItemFromGuid(re4.sheetList[0].script) as Common.Rom.Script;
				if (s != null)
				{
					// Same guard as the font patch: no insert if a BGM switch command is already
					// first.
					if (s.commands.Count <= 0 || s.commands[0].type != Common.Rom.Script.Command.FuncType.CMD_BGM_PLAY_SWITCH)
					{
						var cmd = new Common.Rom.Script.Command();
						cmd.type = Common.Rom.Script.Command.FuncType.CMD_BGM_PLAY_SWITCH;
						cmd.pushAttr("Var");
						cmd.pushFloatAttr(5.5f);
						cmd.pushFloatAttr(9.5f);
						cmd.pushAttr(true);
						cmd.pushFloatAttr(0.0f);
						cmd.pushFloatAttr(0.1f);
						cmd.pushAttr(0);
						cmd.pushAttr(true);
						cmd.pushAttr(false);
						cmd.pushAttr(false);
						cmd.pushAttr(false);
						cmd.pushAttr(false);
						cmd.pushAttr(false);
						cmd.pushAttr(false);
						cmd.pushAttr(false);

						s.commands.Insert(0, cmd);
					}
				}
			}
			// Runs for every map, whether or not the three event patches found their items.
			fixGranboomFloorSwitchSurroundings(catalog);
		}

		/// <summary>
		/// For each map, finds events using a floor-switch graphic. Events on the four orthogonally
		/// adjacent tiles that share the switch's Y and have no graphic on any sheet get a custom
		/// 0.1 x 1 x 0.1 collision box. Every switch is compared against every event on the map.
		/// </summary>
		private static void fixGranboomFloorSwitchSurroundings(Catalog catalog)
		{
			// A set gives a constant-time graphic check per sheet.
			var switchGuids = new HashSet<Guid>(sGranboomFloorSwitchGraphicGuids);
			var neighbor4Tiles = new (float dx, float dz)[]
			{
				(-1f, 0f),
				(1f, 0f),
				(0f, -1f),
				(0f, 1f)
			};

			foreach (Map map in catalog.getFilteredItemList<Map>())
			{
				// Each EventRef is resolved once. Refs that do not resolve to an Event are
				// dropped, so they act neither as a switch nor as a neighbour.
				var mapEvents = new List<(EventRef mapEvent, Event evt)>();
				foreach (var mapEvent in map.getEvents())
				{
					var evt = catalog.getItemFromGuid(mapEvent.guId) as Event;
					if (evt != null)
					{
						mapEvents.Add((mapEvent, evt));
					}
				}

				foreach (var (switchMapEvent, switchEvent) in mapEvents)
				{
					// A switch is any event with at least one sheet using one of the listed
					// graphics.
					if (!switchEvent.sheetList.Any(s => switchGuids.Contains(s.graphic)))
					{
						continue;
					}

					foreach (var (dx, dz) in neighbor4Tiles)
					{
						// For example, a switch at X 3, Z 5 checks (2,5), (4,5), (3,4) and (3,6).
						// Exact float equality is used, so only events at exactly those offsets
						// match.
						float neighborX = switchMapEvent.pos.X + dx;
						float neighborZ = switchMapEvent.pos.Z + dz;
						foreach (var (mapEvent, evt) in mapEvents)
						{
							// The check compares event GUIDs, so another placement of the same
							// event is also skipped.
							if (mapEvent.guId == switchMapEvent.guId)
							{
								continue;
							}

							if (mapEvent.pos.X != neighborX || mapEvent.pos.Z != neighborZ)
							{
								continue;
							}

							if (mapEvent.pos.Y != switchMapEvent.pos.Y)
							{
								continue;
							}

							// All returns true for an empty sheet list, but an event with no
							// sheets then has nothing to change.
							if (!evt.sheetList.All(s => s.graphic == Guid.Empty))
							{
								continue;
							}

							foreach (var sheet in evt.sheetList)
							{
								// Collision is set on every sheet, not only the active one.
								sheet.collisionArea.useCustom = true;
								sheet.collisionArea.xWidth = 0.1f;
								sheet.collisionArea.height = 1f;
								sheet.collisionArea.zWidth = 0.1f;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same settings guard as ConvertForGranboom. If the graphic exists, its internal collision
		/// height and vertical offset are both set to 1.
		/// </summary>
		public static void fixGranboomWoodenTableStamp(Catalog catalog)
		{
			var key = catalog.getGameSettings(true).guId;
			if (key != GRANBOOM_GAME_SETTINGS_GUID)
			{
				return;
			}

			var gfx = catalog.getItemFromGuid(new Guid("917d27ea-3a08-4686-9819-8ff50d91a59e")) as Common.Resource.GfxResourceBase;
			if (gfx != null)
			{
				gfx.internalCollision.size.Y = 1;
				gfx.internalCollision.position.Y = 1;
			}
		}

		// SGB: Replaces the uncategorized camera groups with the ones from the BattleCameraC preset.
		private static void applySgbBattleCameraPreset(Catalog catalog)
		{
			// A missing preset file makes the method do nothing. The check runs before any
			// deletion, so existing cameras survive in that case.
			string presetPath = BinaryReaderWrapper.getExecDir(true)
				+ "lib\\sysresource\\presets\\BattleCameraC.rbr";
			if (!File.Exists(presetPath))
			{
				return;
			}

			// The static load version is saved before loading the preset and restored at the end.
			int prevLoadVer = Catalog.sLoadRomVersion;
			// ToList gathers the matches first, so deleteItem does not change the sequence being
			// enumerated.
			List<Common.Rom.Camera> precedingCameras = catalog.getFilteredItemList<Common.Rom.Camera>()
				.Cast<Common.Rom.Camera>()
				.Where(x => x.camType == CameraType.GROUP && x.category == "")
				.ToList();
			foreach (var precedingCamera in precedingCameras)
			{
				catalog.deleteItem(precedingCamera);
			}

			// The preset is read into its own catalog, and only selected items are copied over.
			var presetCatalog = new Catalog(false);
			using (var presetStream = new FileStream(presetPath, FileMode.Open, FileAccess.Read))
			{
				presetCatalog.load(presetStream, Catalog.OVERWRITE_RULES.REPLACE);
			}

			// Grouping by name and taking First keeps only the first group camera for each name in
			// list order.
			foreach (var presetCamera in presetCatalog.getFullList()
				.Where(x => x is Common.Rom.Camera && (x as Common.Rom.Camera).camType == CameraType.GROUP)
				.GroupBy(x => x.name)
				.Select(x => x.First()))
			{
				// A new GUID avoids clashing with existing items. The empty category puts the
				// camera among the uncategorized groups, so the next run deletes and replaces it
				// again.
				presetCamera.guId = System.Guid.NewGuid();
				presetCamera.category = "";
				catalog.addItem(presetCamera, Catalog.OVERWRITE_RULES.REPLACE);
			}

			Catalog.sLoadRomVersion = prevLoadVer;
		}

		// SGB: Loads the battle maps (*.sgr) from the convert folder into a temporary Catalog
		// and imports the maps that are not yet in the main catalog.
		private static void addSgbBattleMaps(Catalog catalog)
		{
			// A missing folder or one with no .sgr files leaves the catalog unchanged.
			string convertDir = BinaryReaderWrapper.getExecDir(true)
				+ "lib\\sysresource\\convert\\SGBBattleMap";
			if (!Directory.Exists(convertDir))
			{
				return;
			}

			string[] sgbPaths = Directory.GetFiles(convertDir, "*.sgr");
			if (sgbPaths.Length == 0)
			{
				return;
			}
			// Case-insensitive sorting fixes the import order. If two files hold the same map
			// GUID, the first file's map wins because of the existence check below.
			Array.Sort(sgbPaths, StringComparer.OrdinalIgnoreCase);

			// Both statics are restored in finally, so they get their old values back even if
			// loading a file throws.
			int prevLoadVer = Catalog.sLoadRomVersion;
			ResourceSource prevSourceMode = ResourceItem.sCurrentSourceMode;
			try
			{
				foreach (var sgbPath in sgbPaths)
				{
					var sgbCatalog = new Catalog(false);
					using (var stream = File.OpenRead(sgbPath))
					{
						// Each file loads into a fresh catalog, so its items stay apart until a
						// map is copied.
						sgbCatalog.loadSgr(stream, Catalog.OVERWRITE_RULES.INORDER, true);
					}

					foreach (Map map in sgbCatalog.getFilteredItemList<Map>())
					{
						// Skips maps already in the main catalog, including maps imported from an
						// earlier file in this loop. Skipped maps are also left out of
						// sSgbBattleMapGuids.
						if (catalog.getItemFromGuid(map.guId) != null)
						{
							continue;
						}
						map.category = SGB_BATTLE_MAP_FOLDER_NAME;
						catalog.addItem(map);

						// Flatten targets: level the central area to its most common height
						// Fortress: raise the central area by 1 terrain step
						sSgbBattleMapGuids.Add(map.guId);
						// Only these two branches record original heights. Any other map has no
						// record, and the lift methods then fall back to its current ground.
						if (SGB_BATTLE_MAP_FLATTEN_TARGETS.Contains(map.guId))
						{
							levelSgbBattleMapCenterHeight(map);
						}
						else if (map.guId == SGB_BATTLE_MAP_FORTRESS)
						{
							raiseSgbBattleMapCenterHeightBySteps(map, 1);
						}
					}
				}
			}
			finally
			{
				Catalog.sLoadRomVersion = prevLoadVer;
				ResourceItem.sCurrentSourceMode = prevSourceMode;
			}
		}

		// Returns the inclusive Ix/Iz range of the central 9x9 tiles of a map.
		private static bool getSgbBattleMapCenterRect(Map map, out int x0, out int x1, out int z0, out int z1)
		{
			// Example: Width 20 gives centerX 10 and X 6..14, which is nine tiles. Width 5 is
			// clamped to 0..4. Width 0 gives x1 = -1 and returns false. For even sizes the centre
			// lies on the higher side.
			const int halfExtent = 4;
			int centerX = map.Width / 2;
			int centerZ = map.Height / 2;
			x0 = Math.Max(0, centerX - halfExtent);
			x1 = Math.Min(map.Width - 1, centerX + halfExtent);
			z0 = Math.Max(0, centerZ - halfExtent);
			z1 = Math.Min(map.Height - 1, centerZ + halfExtent);
			return x0 <= x1 && z0 <= z1;
		}

		// Maps an SGB height scale factor to its height conversion factor.
		private static int sgbHeightConvFactorFromScale(int scaleFactor)
		{
			// Traced: scale 2 gives 2, scale 1 gives 4, any other value gives 1.
			switch (scaleFactor)
			{
				case 2: return 2;
				case 1: return 4;
				default: return 1;
			}
		}

		// Levels the central 9x9 region to its most common height.
		// The original heights are saved first for getSgbBattleMapOriginalGroundHeight.
		private static void levelSgbBattleMapCenterHeight(Map map)
		{
			// An empty rectangle changes nothing and records nothing.
			if (!getSgbBattleMapCenterRect(map, out int x0, out int x1, out int z0, out int z1))
			{
				return;
			}

			// The heights read here are saved before leveling so the lift methods can put objects
			// back at the old ground.
			var originalHeight = new Dictionary<(int, int), int>();
			var countByHeight = new Dictionary<int, int>();
			// This list keeps the order in which heights are first seen, which decides ties below.
			var heightsInOrder = new List<int>();
			for (int ix = x0; ix <= x1; ix++)
			{
				for (int iz = z0; iz <= z1; iz++)
				{
					int h = map.getTerrainHeight(ix, iz);
					originalHeight[(ix, iz)] = h;
					if (!countByHeight.ContainsKey(h))
					{
						countByHeight[h] = 0;
						heightsInOrder.Add(h);
					}
					countByHeight[h]++;
				}
			}
			// Overwrites any earlier record for this map GUID.
			sSgbBattleMapOriginalHeight[map.guId] = originalHeight;

			// The strict > means a tie goes to the height seen first, scanning X then Z. Example:
			// 40 tiles at 12 seen first, 40 at 8 and 1 at 4 gives 12. Index 0 always exists
			// because the rectangle is non-empty.
			int targetHeight = heightsInOrder[0];
			int targetCount = countByHeight[targetHeight];
			foreach (var h in heightsInOrder)
			{
				if (countByHeight[h] > targetCount)
				{
					targetHeight = h;
					targetCount = countByHeight[h];
				}
			}

			for (int ix = x0; ix <= x1; ix++)
			{
				for (int iz = z0; iz <= z1; iz++)
				{
					map.setTerrainHeight(ix, iz, targetHeight);
				}
			}
		}

		// Raises the central 9x9 region by inSteps terrain steps, compensating for the height conversion factor.
		private static void raiseSgbBattleMapCenterHeightBySteps(Map map, int inSteps)
		{
			if (!getSgbBattleMapCenterRect(map, out int x0, out int x1, out int z0, out int z1))
			{
				return;
			}

			var originalHeight = new Dictionary<(int, int), int>();
			for (int ix = x0; ix <= x1; ix++)
			{
				for (int iz = z0; iz <= z1; iz++)
				{
					originalHeight[(ix, iz)] = map.getTerrainHeight(ix, iz);
				}
			}
			// Heights are recorded before raising, which is what the lift methods read.
			sSgbBattleMapOriginalHeight[map.guId] = originalHeight;

			int heightConvF = sgbHeightConvFactorFromScale(map.mapHeightScaleFactor);
			// With inSteps 1: scale 2 gives factor 2 and delta 2; scale 1 gives factor 4 and delta
			// 1; any other scale gives factor 1 and delta 4. Integer division drops any remainder
			// for larger step counts.
			int heightDelta = inSteps * 4 / heightConvF;

			for (int ix = x0; ix <= x1; ix++)
			{
				for (int iz = z0; iz <= z1; iz++)
				{
					map.setTerrainHeight(ix, iz, map.getTerrainHeight(ix, iz) + heightDelta);
				}
			}
		}

		// World height of a tile before leveling; returns inCurrentWorldHeight if it was not recorded.
		private static float getSgbBattleMapOriginalGroundHeight(Map map, int ix, int iz, float inCurrentWorldHeight)
		{
			// Converts the recorded raw height to world units. If the map or tile has no record,
			// the caller's current height comes back unchanged.
			Dictionary<(int, int), int> originalHeightMap;
			if (sSgbBattleMapOriginalHeight.TryGetValue(map.guId, out originalHeightMap)
				&& originalHeightMap.TryGetValue((ix, iz), out int originalH))
			{
				int heightConvF = getSgbHeightConvFactor(map);
				// The float cast keeps the division from truncating.
				return originalH * heightConvF / (float)map.mapHeightScaleFactor;
			}
			return inCurrentWorldHeight;
		}

		// Objects and events in the central area that sit on the current ground are moved to the original ground height plus a small lift.
		public static void liftSgbBattleMapGroundObjects(Catalog catalog)
		{
			// Only maps that are both pin targets and listed in sSgbBattleMapGuids are processed.
			foreach (var mapGuid in SGB_BATTLE_MAP_PIN_ORIGINAL_HEIGHT_TARGETS)
			{
				if (!sSgbBattleMapGuids.Contains(mapGuid))
				{
					continue;
				}
				RomItem item = catalog.getItemFromGuid(mapGuid);
				if (!(item is Map map))
				{
					continue;
				}
				if (!getSgbBattleMapCenterRect(map, out int x0, out int x1, out int z0, out int z1))
				{
					continue;
				}
				// Dividing the raw terrain height by this scale gives the current ground Y that
				// objects are compared against.
				float scale = map.mapHeightScaleFactor;

				bool inArea(float px, float pz)
				{
					// The casts truncate toward zero, so a position such as -0.5 maps to tile 0.
					int ix = (int)px;
					int iz = (int)pz;
					return ix >= x0 && ix <= x1 && iz >= z0 && iz <= z1;
				}

				void adjust(MapObjectBase obj)
				{
					if (!inArea(obj.pos.X, obj.pos.Z))
					{
						return;
					}
					int ix = (int)obj.pos.X;
					int iz = (int)obj.pos.Z;
					float currentSnap = map.getTerrainHeight(ix, iz) / scale;
					// Only objects within 0.001 of the current ground are moved. Anything floating
					// or sunk keeps its Y.
					if (Math.Abs(obj.pos.Y - currentSnap) >= 0.001f)
					{
						return;
					}
					float origin = getSgbBattleMapOriginalGroundHeight(map, ix, iz, currentSnap);
					float newY = origin + SGB_BATTLE_MAP_GROUND_OBJECT_LIFT;
					obj.pos.Y = newY;
				}

				// Map objects and events go through the same area and on-ground checks.
				foreach (var obj in map.getMapObjects())
				{
					adjust(obj);
				}
				foreach (var evt in map.getEvents())
				{
					adjust(evt);
				}
			}
		}

		// On the Fortress map, the two stone bridges are placed at the original ground height plus a small lift.
		public static void liftSgbFortressStoneBridges(Catalog catalog)
		{
			// Does nothing unless the Fortress map was imported.
			if (!sSgbBattleMapGuids.Contains(SGB_BATTLE_MAP_FORTRESS))
			{
				return;
			}
			var item = catalog.getItemFromGuid(SGB_BATTLE_MAP_FORTRESS);
			if (!(item is Map map))
			{
				return;
			}
			float scale = map.mapHeightScaleFactor;
			foreach (var obj in map.getMapObjects())
			{
				// The two bridges are picked by GUID. Unlike the ground-object pass, there is no
				// area or on-ground check, so they move wherever they sit.
				if (obj.guId != SGB_STONE_BRIDGE_W4 && obj.guId != SGB_STONE_BRIDGE_W6)
				{
					continue;
				}
				int ix = (int)obj.pos.X;
				int iz = (int)obj.pos.Z;
				// Off the recorded centre, origin equals the current ground, so the bridge simply
				// sits the lift above the current terrain.
				float currentSnap = map.getTerrainHeight(ix, iz) / scale;
				float origin = getSgbBattleMapOriginalGroundHeight(map, ix, iz, currentSnap);
				float adjusted = origin + SGB_BATTLE_MAP_GROUND_OBJECT_LIFT;
				obj.pos.Y = adjusted;
			}
		}

		// Adds a common event that shows the player once each time the current map ID changes.
		private static void addSgbMapTransparencyGuardEvent(Catalog catalog)
		{
			// An existing event makes the method do nothing, including the variable checks below.
			if (catalog.getItemFromGuid(SGB_MAP_TRANSPARENCY_GUARD_EVENT_GUID) != null)
			{
				return;
			}

			var gs = catalog.getGameSettings(true);
			// The variables are made sure to exist before commands refer to them by name.
			ensureDoubleVariable(gs, SGB_GUARD_VAR_CURRENT);
			ensureDoubleVariable(gs, SGB_GUARD_VAR_LAST);

			var ev = new Event();
			ev.guId = SGB_MAP_TRANSPARENCY_GUARD_EVENT_GUID;
			ev.name = Properties.Resources.str_SgbMapTransparencyGuardEventName;
			ev.addNewSheet(catalog, ev.name, Common.Rom.Script.Trigger.COMMON_AUTO);

			var s = catalog.getItemFromGuid(ev.sheetList[0].script) as Common.Rom.Script;
			var cmds = s.commands;
			// The script sets current to this map's ID. If last differs from current, it shows the
			// player (indent 1) and copies current into last. The body's indent 1 marks it as the
			// branch of the indent-0 if.
			cmds.Add(buildAssignFromSource(SGB_GUARD_VAR_CURRENT, Command.VarSourceType.MAPID_SELF, 0));
			cmds.Add(buildIfVariableNotEqual(SGB_GUARD_VAR_LAST, SGB_GUARD_VAR_CURRENT, 0));
			cmds.Add(buildShowPlayer(1));
			cmds.Add(buildAssignFromVariable(SGB_GUARD_VAR_LAST, SGB_GUARD_VAR_CURRENT, 1));
			cmds.Add(new Command { type = Command.FuncType.CMD_END, indent = 0 });

			catalog.addItem(ev);

			// Registers the event as a common event only once.
			if (!gs.commonEvents.Contains(ev.guId))
			{
				gs.commonEvents.Add(ev.guId);
			}
		}

		/// <summary>
		/// Looks the name up with an empty GUID scope. An existing entry of any type is left as it
		/// is. A new entry gets a unique ID and is filed under the path "SGB".
		/// </summary>
		private static void ensureDoubleVariable(GameSettings gs, string name)
		{
			VariableDefs vd = gs.varDefs;
			if (vd.getVariableEntry(Guid.Empty, name) != null)
			{
				return;
			}
			var entry = new VariableDefs.Entry();
			entry.type = VariableDefs.VarType.DOUBLE;
			entry.name = name;
			entry.id = vd.getUniqueID(Guid.Empty);
			entry.path = "SGB";
			vd.addEntry(entry);
		}

		/// <summary>
		/// The third attribute carries the source type as its integer value, and the last is a
		/// fixed 0.
		/// </summary>
		private static Command buildAssignFromSource(string destVar, Command.VarSourceType src, int indent)
		{
			return new Command
			{
				type = Command.FuncType.CMD_VARIABLE_ASSIGN,
				indent = indent,
				attrList =
				{
					new Common.Rom.Script.IntAttr(0),
					new Common.Rom.Script.VariableAttr(destVar),
					new Common.Rom.Script.IntAttr((int)src),
					new Common.Rom.Script.IntAttr(0),
				},
			};
		}

		private static Command buildAssignFromVariable(string destVar, string srcVar, int indent)
		{
			return new Command
			{
				type = Command.FuncType.CMD_VARIABLE_ASSIGN,
				indent = indent,
				attrList =
				{
					new Common.Rom.Script.IntAttr(0),
					new Common.Rom.Script.VariableAttr(destVar),
					new Common.Rom.Script.IntAttr(2), // variable source
					new Common.Rom.Script.VariableAttr(srcVar),
					new Common.Rom.Script.IntAttr(0), // index
				},
			};
		}

		/// <summary>
		/// The two variables are compared in left, right order using operator code 3.
		/// </summary>
		private static Command buildIfVariableNotEqual(string leftVar, string rightVar, int indent)
		{
			return new Command
			{
				type = Command.FuncType.CMD_IF_VARIABLE,
				indent = indent,
				attrList =
				{
					new Common.Rom.Script.VariableAttr(leftVar),
					new Common.Rom.Script.VariableAttr(rightVar),
					new Common.Rom.Script.IntAttr(3), // != operator
				},
			};
		}

		/// <summary>
		/// Builds a single-attribute player-mode command with the given indent.
		/// </summary>
		private static Command buildShowPlayer(int indent)
		{
			return new Command
			{
				type = Command.FuncType.CMD_SET_PLAYERMODE,
				indent = indent,
				attrList =
				{
					new Common.Rom.Script.IntAttr(0), // show
				},
			};
		}

		// コードが Catalog に依存しているので、本体側に移動させておく
		// Leave it in body because code is dependent on Catalog.
		private static void CreateFontResource(EditorVersion version, Catalog catalog, GameSettings gs)
		{
			if (isLowerEditorVersion(version, new EditorVersion(1, 14, 0, 0)))
			{
				// A configured game font name takes priority. Otherwise a font.ttf in the working
				// directory is used, and with neither nothing changes.
				if (!String.IsNullOrEmpty(gs.gameFont))
				{
					// 指定してあるフォントを適用する
					Common.Resource.Font font = Common.Rom.RomItem.Clone<Common.Resource.Font>(catalog
						.getItemFromGuid(gs.systemGraphics.defaultMessageFont));
					// The message font is cloned with a new GUID and DATA source, and the settings
					// point to the clone. The original font item stays in the catalog.
					font.dlcGuid = Guid.Empty;
					font.name += "_2";
					font.source = ResourceSource.DATA;
					font.guId = System.Guid.NewGuid();
					font.type = Common.Resource.Font.FontType.PATH;
					font.fontFamily = gs.gameFont;
					font.UseGdi = gs.gameFontUseOldMethod;
					catalog.addItem(font);
					gs.systemGraphics.defaultMessageFont = font.guId;

					font = Common.Rom.RomItem.Clone<Common.Resource.Font>(catalog
						.getItemFromGuid(gs.systemGraphics.defaultLayoutFont));
					font.dlcGuid = Guid.Empty;
					font.name += "_2";
					font.source = ResourceSource.DATA;
					font.guId = System.Guid.NewGuid();
					font.type = Common.Resource.Font.FontType.PATH;
					font.fontFamily = gs.gameFont;
					font.UseGdi = gs.gameFontUseOldMethod;
					catalog.addItem(font);
					gs.systemGraphics.defaultLayoutFont = font.guId;
				}
				else if (File.Exists("font.ttf"))
				{
					string dstFontPath = "res\\font\\userfont.ttf";
					Directory.CreateDirectory("res\\font");
					// Overwrite is on, so a copy from an earlier run is replaced.
					File.Copy("font.ttf", dstFontPath, true);

					Common.Resource.Font font = Common.Rom.RomItem.Clone<Common.Resource.Font>(catalog
						.getItemFromGuid(gs.systemGraphics.defaultMessageFont));
					font.dlcGuid = Guid.Empty;
					font.name += "_2";
					font.source = ResourceSource.DATA;
					font.guId = System.Guid.NewGuid();
					// This branch sets only the path. The clone keeps the type and family of the
					// font it came from.
					font.path = dstFontPath;
					catalog.addItem(font);
					gs.systemGraphics.defaultMessageFont = font.guId;

					font = Common.Rom.RomItem.Clone<Common.Resource.Font>(catalog
						.getItemFromGuid(gs.systemGraphics.defaultLayoutFont));
					font.dlcGuid = Guid.Empty;
					font.name += "_2";
					font.source = ResourceSource.DATA;
					font.guId = System.Guid.NewGuid();
					font.path = dstFontPath;
					catalog.addItem(font);
					gs.systemGraphics.defaultLayoutFont = font.guId;
				}
			}
		}
	}

}

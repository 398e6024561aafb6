/*
 * Rewrites the location arguments of some script commands into spot references.
 * locationConvertToSpot walks every script sheet of an event and turns the grid coordinates stored
 * in FADE_BGM and LOAD_CHARACTER commands into Map.Place entries through getOrCreateNewSpot. It
 * then replaces those coordinate attributes in place with a single SpotAttr. Both
 * getOrCreateNewSpot overloads reuse an existing place at the same position where one exists, and
 * otherwise create a new one; the x/z overload first derives the height from the map's terrain.
 */
using System;
using System.Linq;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine {
    public partial class DataConverter {
        static void locationConvertToSpot(Common.Catalog catalog, Event ev) {
            foreach (Event.Sheet sheet in ev.sheetList) {
                Script scriptRom = catalog.getItemFromGuid(sheet.script, false) as Script;
                if (scriptRom == null)
                    continue;
                // The containing map is looked up lazily, at most once per script; if no map
                // contains the event, the break abandons this script's remaining commands.
                Map evMap = null;
                foreach (Script.Command cmd in scriptRom.commands) {
                    int i = 0;
                    if (cmd.type == Script.Command.FuncType.FADE_BGM) {
                        if (cmd.attrList[i] is Script.GuidAttr) {
                            if (evMap == null)
                                evMap = Common.Util.searchEventContainsMap(catalog, ev.guId);
                            if (evMap == null)
                                break;
                            Guid mapGuid = cmd.attrList[i++].GetGuid();
                            Common.Rom.RomItem rom = catalog.getItemFromGuid(mapGuid, false);
                            // An empty or unresolvable map guid falls back to the map that
                            // contains the event.
                            if (mapGuid == Guid.Empty || rom == null)
                                rom = evMap;
                            int locx = cmd.attrList[i++].GetInt();
                            int locz = cmd.attrList[i++].GetInt();
                            // Adding 0.5 puts the spot at the centre of the grid cell, so cell (3,
                            // 7) becomes (3.5, 7.5).
                            Map.Place place = getOrCreateNewSpot(ev, evMap, rom, locx + .5f, locz + .5f);
                            // After three reads i is 3, so both removals hit index 0 (the map
                            // guid, then x), which leaves z at index 0 to be overwritten; three
                            // attributes collapse into one SpotAttr.
                            cmd.attrList.RemoveAt(i - 3);
                            cmd.attrList.RemoveAt(i - 3);
                            cmd.attrList[i - 3] = new Script.SpotAttr(rom.guId, place);
                        }
                    } else if (cmd.type == Script.Command.FuncType.LOAD_CHARACTER) {
                        if (cmd.attrList[i] is Script.IntAttr) {
                            if (evMap == null)
                                evMap = Common.Util.searchEventContainsMap(catalog, ev.guId);
                            if (evMap == null)
                                break;
                            Map rom = evMap;
                            int locx = cmd.attrList[i++].GetInt();
                            int locz = cmd.attrList[i++].GetInt();
                            Map.Place place = getOrCreateNewSpot(ev, evMap, rom, locx + .5f, locz + .5f);
                            // After two reads i is 2, so x is removed and z, now at index 0, is
                            // replaced.
                            cmd.attrList.RemoveAt(i - 2);
                            cmd.attrList[i - 2] = new Script.SpotAttr(Guid.Empty, place);
                        }
                    }
                }
            }
        }

        public static Map.Place getOrCreateNewSpot(Event ev, Map evMap, Common.Rom.RomItem mapRom, float x, float z) {
            // The height stays 1 when mapRom is not a Map.
            float y = 1;

            Map map = mapRom as Map;
            
            if (map != null) {
                // 全く同じ位置に配置されている地点があったら再利用する。
                Map.Place _place = map.places.FirstOrDefault(pl => (pl.pos.X == x && pl.pos.Z == z));
                if (_place != null) return _place;

                // A MapData without graphics is built only to sample the terrain height at (x, z),
                // and it is destroyed right after.
                MapData mapData = new MapData(null);
                mapData.setRomWithoutGraphics(map);

                y = mapData.getAdjustedHeight(x, z);

                mapData.Destroy();
            }

            return getOrCreateNewSpot(ev, evMap, mapRom, x, y, z);
        }

        public static Map.Place getOrCreateNewSpot(Event ev, Map evMap, Common.Rom.RomItem mapRom, float x, float y, float z, int id = -1) {
            Map map = mapRom as Map;
            // 全く同じ位置に配置されている地点があったら再利用する。
            if (map != null) {
                var place = map.places.FirstOrDefault(pl => (pl.pos.X == x && pl.pos.Y == y && pl.pos.Z == z));
                // With no exact position match, a place carrying the given id is moved to the new
                // position and reused.
                if (place == null && id >= 0) {
                    if ((place = map.places.FirstOrDefault(pl => pl.id == id)) != null) {
                        place.pos = new Microsoft.Xna.Framework.Vector3(x, y, z);
                    }
                }
                if (place != null) return place;
            }

            // Without a map, the new place is not added to any map's place list.
            var _place = map != null ? map.addPlace(x, y, z, false) : new Map.Place(map);
            _place.pos = new Microsoft.Xna.Framework.Vector3(x, y, z);
            // A null evMap name concatenates as an empty string, giving "From /" followed by the
            // event name.
            _place.name = "From " + (evMap != null ? evMap.name : null) + "/" + ev.name;

            return _place;
        }
    }
}

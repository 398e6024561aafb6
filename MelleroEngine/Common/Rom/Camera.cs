/*
 * Keyframe cameras stored as catalog items, with helpers that find them by name, kind and map or
 * create missing ones. Map nodes are made by copying keyframes from a map's chosen camera or a
 * default camera. Old third-person settings become keyframes by building a rotation from Euler
 * angles and placing the camera along its rotated Z axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A keyframe camera (a scene): a map node or a camera of its own, played from its keyframes.
    /// </summary>
    public class Camera : RomItem
    {
        public enum CameraType { Normal, Battle, Skit, GROUP }
        public enum NodeType { CameraNode, MapNode }
        public enum TargetType { TargetNull, TargetCharacter, TargetMapPos }

        public class KeyFrame
        {
            [Flags]
            public enum Flag { }

            public float frame;
            public Matrix rotation;
            public Vector3 position;
            public Vector3 lens;    // field of view, near clip, far clip (0: default)
            public TargetType targetType;
            public Guid target;
            public Vector3 offset;
        }

        /// <summary>
        /// Reserved camera names; NAME_MAP is the one the map camera helpers below search for and
        /// create.
        /// </summary>
        public const string NAME_DEFAULT = "@default";
        public const string NAME_MAP = "@map";
        public const string NAME_BATTLE_START = "@battle_start";
        public const string NAME_BATTLE_WAIT = "@battle_wait";
        public const string NAME_BATTLE_ATTACK = "@battle_attack";
        public const string NAME_BATTLE_USE_SKILL = "@battle_use_skill";
        public const string NAME_BATTLE_USE_ITEM = "@battle_use_item";
        public const string NAME_BATTLE_RESULT = "@battle_result";
        public const string NAME_BATTLE_WIPE = "@battle_wipe";
        public const string NAME_BATTLE_CHANGE = "@battle_change";
        public const string NAME_BATTLE_ENTER = "@battle_enter";
        public const string NAME_BATTLE_LEAVE = "@battle_leave";
        public const string NAME_BATTLE_USE_CAPTURE_ITEM = "@battle_use_capture_item";
        public const string NAME_BATTLE_CAPTURE = "@battle_capture";
        public const string NAME_BATTLE_CHECK_CAPTURE = "@battle_check_capture";
        public const string NAME_BATTLE_CAPTURE_SUCCESS = "@battle_capture_success";
        public const string NAME_BATTLE_CAPTURE_FAILED = "@battle_capture_failed";
        public static readonly Guid EMPTY_MAP_GUID = Guid.Empty;

        public CameraType camType;
        public NodeType nodeType;
        public Guid map;
        public uint flag;
        public float wait;
        public KeyFrame.Flag easing;
        public List<KeyFrame> keyFrameList = new List<KeyFrame>();

        // Finds the camera of that name, kind and map, or makes and adds one; true when it existed.
        public static bool createNewCamera(Catalog catalog, string name, string category, NodeType nodeType, CameraType camType, Guid map, out Camera camera)
        {
            // A match needs name, node type, camera type and map all equal; category is not
            // compared, so a found camera keeps whatever category it had.
            camera = catalog.getFilteredItemList(typeof(Camera), true).Cast<Camera>()
                .FirstOrDefault(x => x.name == name && x.nodeType == nodeType && x.camType == camType && x.map == map);
            if (camera != null)
                return true;
            // A new camera starts with no keyframes and is added to the catalog before returning,
            // so the next call with the same key finds it.
            camera = new Camera { name = name, category = category, nodeType = nodeType, camType = camType, map = map };
            catalog.addItem(camera);
            return false;
        }

        public static Camera findBattleCamera(Catalog catalog, string name)
        {
            // Ignores node type and map, so the first battle camera with that name is returned, or
            // null.
            return catalog.getFilteredItemList(typeof(Camera), true).Cast<Camera>().FirstOrDefault(x => x.camType == CameraType.Battle && x.name == name);
        }

        public static List<Camera> getMapDefaultCameras(Catalog catalog)
        {
            // Only CameraNode entries named NAME_MAP; the MapNode copies that
            // createMapDefaultCamera makes are left out.
            return catalog.getFilteredItemList(typeof(Camera), true).Cast<Camera>().Where(x => x.name == NAME_MAP && x.nodeType == NodeType.CameraNode).ToList();
        }

        // Gives the map a map node copied from the camera it uses, or from the default camera.
        public static void createMapDefaultCamera(Map map, Catalog catalog, Guid defaultCamId, List<Camera> mapCameras)
        {
            // The map's own camera is looked up by Guid in mapCameras first; the default id is
            // used only when that fails, and as gives null if it names something other than a
            // Camera.
            var source = mapCameras.Find(x => x.guId == map.mapCamera) ?? catalog.getItemFromGuid(defaultCamId) as Camera;
            // Nothing happens with no source, or when the map already has its map node, so an
            // existing node's keyframes are never added to again.
            if (source == null || createNewCamera(catalog, NAME_MAP, "#cam_map", NodeType.MapNode, CameraType.Normal, map.guId, out var camera))
                return;
            // AddRange copies references, so both cameras share the same KeyFrame objects and a
            // change to one, such as addPosition, shows in the other.
            camera.keyFrameList.AddRange(source.keyFrameList);
        }

        public void createKeyFrame(float frame, Matrix rotation, Vector3 position, Vector3 lens, TargetType targetType, Guid target, Vector3 offset)
        {
            keyFrameList.Add(new KeyFrame { frame = frame, rotation = rotation, position = position, lens = lens, targetType = targetType, target = target, offset = offset });
        }

        // Two keyframes, at 0 and at time, from the start and end settings of an old camera.
        public void convertOldCameraToNewCamera(float time, TargetType startTargetType, TargetType endTargetType, Guid startTarget, Guid endTarget,
                                                Vector3 offset, ThirdPersonCameraSettings start, ThirdPersonCameraSettings end)
        {
            createKeyFrame(0, start, startTargetType, startTarget, offset);
            createKeyFrame(time, end, endTargetType, endTarget, offset);
        }

        void createKeyFrame(float frame, ThirdPersonCameraSettings settings, TargetType targetType, Guid target, Vector3 offset)
        {
            // Angles are degrees; with XNA's row vectors the product applies the Z rotation first,
            // then X, then Y.
            var rotation = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.ToRadians(settings.angle.Z)) *
                           Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.ToRadians(settings.angle.X)) *
                           Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.ToRadians(settings.angle.Y));
            // The camera stands distance away along the rotated Z axis.
            var position = new Vector3(rotation.M31, rotation.M32, rotation.M33) * settings.distance + settings.offset;
            // Far clip is left 0, the default; with all angles 0 the rotation is identity and the
            // position is (0, 0, distance) plus the settings offset.
            createKeyFrame(frame, rotation, position, new Vector3(settings.fov, settings.nearClip, 0), targetType, target, offset);
        }

        public void createSkitDefaultKeyFrame()
        {
            // Distance 22, field of view 10 and an X angle of -40; eye height goes into the
            // keyframe's offset, not the settings offset.
            var settings = new ThirdPersonCameraSettings { distance = 22, eyeHeight = 0.6f, fov = 10 };
            settings.angle.X = -40;
            createKeyFrame(0, settings, TargetType.TargetNull, Guid.Empty, new Vector3(0, settings.eyeHeight, 0));
        }

        public void addPosition(Vector3 move)
        {
            // Only positions move; rotation, lens and target are unchanged, and keyframes shared
            // with another camera move there too.
            foreach (var keyFrame in keyFrameList)
                keyFrame.position += move;
        }

        public KeyFrame getLastKeyFrame()
        {
            // The last one added, not necessarily the highest frame; null when the list is empty.
            return keyFrameList.LastOrDefault();
        }
    }
}

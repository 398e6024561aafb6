/*
 * Makes catalog items answer to fixed SGB1 GUIDs and adjusts SGB1 HD monster graphics and
 * rigid-body physics. Named items from sound pack 1 and effect pack 1 are re-keyed in place to
 * their SGB1 GUID, while general sounds and one wall graphic are cloned under the SGB1 GUID
 * instead. Each remap entry is skipped when its SGB1 GUID already resolves or its named source is
 * missing. Monster stamp rescaling sets each matching set's scale to 50 and halves the collision
 * of the graphics that use it.
 */
namespace Mellero.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Mellero.Common;
    using Mellero.Common.GameData;
    using Mellero.Common.Resource;
    using Mellero.Common.Rom;

public partial class DataConverter
{
    public static void remapSGB1Sounds(Catalog catalog)
    {
        // Keys ignore case, and a later item with the same name overwrites an earlier one, so only
        // the last one seen per name can be remapped.
        var sp1Dic = new Dictionary<string, SoundResource>(StringComparer.OrdinalIgnoreCase);
        var sysResDic = new Dictionary<string, SoundResource>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in catalog.getFilteredItemList<SoundResource>().Cast<SoundResource>())
        {
            sysResDic[item.name] = item;
            if (item.dlcGuid == Catalog.sSoundPack1DlcGuid)
            {
                sp1Dic[item.name] = item;
            }
        }

        foreach (var keyValue in sSgb1SoundGuidToSP1Name)
        {
            var sgb1Guid = keyValue.Key;
            var name = keyValue.Value;
            // An SGB1 GUID that already resolves needs no remapping, which also keeps a second run
            // from re-keying another item.
            if (catalog.getItemFromGuid(sgb1Guid) != null)
            {
                continue;
            }

            if (!sp1Dic.TryGetValue(name, out var target))
            {
                continue;
            }

            var oldGuid = target.guId;
            // The same object is renamed rather than copied, so the item stops answering to its
            // old GUID.
            target.guId = sgb1Guid;

            var dictionary = new Dictionary<Guid, RomItem>();
            dictionary[oldGuid] = target;
            // The catalog receives the old GUID paired with the renamed item, so its DLC item
            // dictionary can follow the change.
            catalog.ChangeDLCItemDic(dictionary);

            var parent = target.Parent;
            if (parent != null)
            {
                // The parent lists children by GUID, so the old GUID must be swapped in place or
                // the parent would point at an id that no longer exists.
                var index = parent.ChildIds.IndexOf(oldGuid);
                if (index >= 0)
                {
                    parent.ChildIds[index] = sgb1Guid;
                }
            }

            // 別の音が同じ名前を持っていたら見つからなくなる
            sp1Dic.Remove(name);
        }

        foreach (var keyValue in sSgb1SoundGuidToSysResName)
        {
            var sgb1Guid = keyValue.Key;
            var name = keyValue.Value;
            if (catalog.getItemFromGuid(sgb1Guid) != null)
            {
                continue;
            }

            if (!sysResDic.TryGetValue(name, out var target))
            {
                continue;
            }

            // General sounds are cloned instead of re-keyed, so the source keeps its own GUID and
            // the copy answers to the SGB1 GUID.
            var clone = RomItem.Clone<SoundResource>(target);
            clone.guId = sgb1Guid;
            catalog.addItem(clone);
        }
    }

    public static void remapSGB1Particles(Catalog catalog)
    {
        var ef1Dic = new Dictionary<string, GfxResourceBase>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in catalog.getFilteredItemList<GfxResourceBase>().Cast<GfxResourceBase>())
        {
            if (item.dlcGuid == Catalog.sEffectPack1DlcGuid)
            {
                ef1Dic[item.name] = item;
            }
        }

        // Same in-place re-keying as for sound pack 1, but limited to effect pack 1 graphics and
        // without removing used names.
        foreach (var keyValue in sSgb1ParticleGuidToEffectPack1Name)
        {
            var sgb1Guid = keyValue.Key;
            var name = keyValue.Value;
            if (catalog.getItemFromGuid(sgb1Guid) != null)
            {
                continue;
            }

            if (!ef1Dic.TryGetValue(name, out var target))
            {
                continue;
            }

            var oldGuid = target.guId;
            target.guId = sgb1Guid;

            var dictionary = new Dictionary<Guid, RomItem>();
            dictionary[oldGuid] = target;
            catalog.ChangeDLCItemDic(dictionary);

            var parent = target.Parent;
            if (parent != null)
            {
                var index = parent.ChildIds.IndexOf(oldGuid);
                if (index >= 0)
                {
                    parent.ChildIds[index] = sgb1Guid;
                }
            }
        }

        {
            // SGB1のワープパネル壁
            if (catalog.getItemFromGuid(sSgb1LightWallRotateGuid) == null
                && catalog.getItemFromGuid(sSgb1LightWallGuid) is GfxResourceBase source)
            {
                // The rotated wall is a copy of the plain wall under its own GUID; the map pass
                // below turns every placement of it by 90 degrees.
                var item = RomItem.Clone<GfxResourceBase>(source);
                item.guId = sSgb1LightWallRotateGuid;
                catalog.addItem(item);

                foreach (Map m in catalog.getFilteredItemList<Map>())
                {
                    foreach (var obj in m.getMapObjects())
                    {
                        if (obj.guId != sSgb1LightWallRotateGuid)
                        {
                            continue;
                        }

                        var r = obj.rotate;
                        // The modulo keeps the angle within 0 to 359, for example 300 becomes 390
                        // and then 30.
                        r.Y = (r.Y + 90) % 360;
                        obj.rotate = r;
                    }

                    foreach (var eve in m.getEvents())
                    {
                        // Events are matched through their catalog definition, and an event whose
                        // sheets draw the rotated wall gets the same 90-degree turn.
                        if (!(catalog.getItemFromGuid(eve.guId) is Event item2))
                        {
                            continue;
                        }

                        if (item2.sheetList.Any(s => s.graphic == sSgb1LightWallRotateGuid))
                        {
                            var r = eve.rotate;
                            r.Y = (r.Y + 90) % 360;
                            eve.rotate = r;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Only slice animation sets from the SGB1 HD DLC whose textures sit under a monster folder are
    /// changed.
    /// </summary>
    public static void rescaleSGB1MonsterStamps(Catalog catalog)
    {
        // バトル用モンスター立ち絵を強制的にSGB1基準のscaleにする
        foreach (var item in catalog.getFilteredItemList(typeof(SliceAnimationSet), true))
        {
            if (!(item is SliceAnimationSet sas))
            {
                continue;
            }

            if (sas.dlcGuid != Catalog.sSgb1hdDlcGuid)
            {
                continue;
            }

            if (!isSgbMonsterStamp(catalog, sas))
            {
                continue;
            }

            // 事前にSGB1で決められていたscaleにする
            sas.Scale = 50;
            // これに合わせてcollisionも更新する
            rescaleSgbMonsterCollision(catalog, sas);
        }
    }

    /// <summary>
    /// Static bodies and capsules keep their mass; every other shape gets 1.
    /// </summary>
    static void fixNonCapsuleRigidBodyMass(Catalog catalog)
    {
        // 剛体のmass=0だとクッソ重いのをカプセル以外は1にする
        foreach (var item in catalog.getFilteredItemList(typeof(PhysicsSetup), true))
        {
            foreach (var ci in (item as PhysicsSetup).list)
            {
                if (ci.type != CollisionInfo.Type.STATIC && ci.shape != CollisionInfo.Shape.CAPSULE)
                {
                    ci.mass = 1f;
                }
            }
        }
    }

    static void rescaleSgbMonsterCollision(Catalog catalog, SliceAnimationSet sas)
    {
        // The list is built once per call, and each call rescales only the graphics whose resource
        // id is this set's GUID.
        var allGraphics = catalog.getFilteredItemList(typeof(GfxResourceBase), true).Cast<GfxResourceBase>().ToList();
        // モンスターに使われているコリジョン情報のスケールも立ち絵に合わせて修正しなければならない
        foreach (var grb in allGraphics.Where(x => x.gfxResourceId.getGuid() == sas.guId))
        {
            if (grb.useInternalCollision)
            {
                // 楽なケース
                grb.internalCollision.position *= 0.5f;
                grb.internalCollision.size *= 0.5f;
                continue;
            }
            if (!(grb.physicsId.getResource() is PhysicsSetup physics))
            {
                // physics.xmlがない
                continue;
            }

            // If two graphics shared this physics, both calls would halve it, giving a quarter;
            // shared physics is therefore left unchanged.
            if (allGraphics.Count(x => x.physicsId.getGuid() == physics.guId) == 1)
            {
                // 二度拡縮してしまわないようにこのPhysicsを共有しているのが1つだけのときのみ更新する
                foreach (var ci in physics.list)
                {
                    ci.position = ci.position * 0.5f;
                    ci.size = ci.size * 0.5f;
                }
            }
        }
    }

    /// <summary>
    /// A texture counts as a monster stamp when any path segment equals "monster" in any case, for
    /// example "chara/Monster/a.png" after both separators are treated alike.
    /// </summary>
    static bool isSgbMonsterStamp(Catalog catalog, SliceAnimationSet sas)
    {
        // テクスチャのパスにmonsterが入っているSASはモンスター関連である

        return sas.items.Any(item => {
            var texture = catalog.getItemFromGuid(item.texture.getGuid()) as Texture;
            return texture is Texture && !string.IsNullOrEmpty(texture.path) && texture.path.Replace('/', '\\').Split('\\').Any(s => s.Equals("monster", StringComparison.OrdinalIgnoreCase));
        });
    }
}
}

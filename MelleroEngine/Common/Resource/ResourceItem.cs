using System;
using Newtonsoft.Json;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    public enum ResourceSource
    {
        DATA,
        SYSTEM,
    }

    /// <summary>
    /// A file-based item (image, sound, model, ...). Items read while a system resource file is
    /// being loaded are marked SYSTEM through sCurrentSourceMode.
    /// </summary>
    public class ResourceItem : RomItem
    {
        public static ResourceSource sCurrentSourceMode = ResourceSource.DATA;

        public ResourceSource source = sCurrentSourceMode;
        public Guid dlcGuid;
        public string path = "";
        public bool ForceExportByLocalize;

        public bool isSystemResource()
        {
            return source == ResourceSource.SYSTEM;
        }
    }

    /// <summary>
    /// A reference to a catalog item by Guid, resolved in the given catalog or Catalog.sInstance.
    /// </summary>
    public class ResourceRef<T> where T : RomItem
    {
        [JsonProperty]
        Guid guid;

        public Guid getGuid()
        {
            return guid;
        }

        public void setGuid(Guid guid)
        {
            this.guid = guid;
        }

        public T getResource(Catalog catalog = null)
        {
            return (catalog ?? Catalog.sInstance)?.getItemFromGuid<T>(guid);
        }

        public void setResource(T item)
        {
            guid = item?.guId ?? Guid.Empty;
        }
    }
}

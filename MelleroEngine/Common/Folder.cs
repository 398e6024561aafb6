using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;

namespace Mellero.Common
{
    /// <summary>
    /// A folder of the catalog's tree: it lists its children by Guid. Signature names the kind of
    /// item the tree holds.
    /// </summary>
    public class Folder : RomItem
    {
        public short Signature;
        public List<Guid> ChildIds = new List<Guid>();

        public List<RomItem> Childs => ChildIds.Select(x => ownerCatalog?.getItemFromGuid(x)).Where(x => x != null).ToList();

        public void AddChild(RomItem item)
        {
            item.Parent?.ChildIds.Remove(item.guId);
            ChildIds.Add(item.guId);
        }

        // The items below this folder, without the folders; recursive also takes those of subfolders.
        public IEnumerable<RomItem> AllItems(bool recursive)
        {
            foreach (var child in Childs)
            {
                if (!(child is Folder folder))
                    yield return child;
                else if (recursive)
                    foreach (var item in folder.AllItems(true))
                        yield return item;
            }
        }
    }
}

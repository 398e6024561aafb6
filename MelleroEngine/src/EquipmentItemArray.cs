/*
 * An NItem array converts implicitly into this indexer-only wrapper, which keeps that same array,
 * so later changes to it show through.
 */
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    // A read-only view of a hero's equipment slots.
    public class EquipmentItemArray
    {
        readonly NItem[] items;

        EquipmentItemArray(NItem[] items)
        {
            this.items = items;
        }

        public int Length => items.Length;

        public NItem this[int index] => items[index];

        public static implicit operator EquipmentItemArray(NItem[] items)
        {
            return new EquipmentItemArray(items);
        }
    }
}

/*
 * A cast's drop entry; rows left at Guid.Empty are filtered out by Cast.FilteredDropItems.
 */
using System;

namespace Mellero.Common.Rom
{
    public class DropInfo
    {
        public Guid item;
    }
}

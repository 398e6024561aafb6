using System;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A database item that runs an event of its own.
    /// </summary>
    public interface IDatabaseItem
    {
        Guid EventRef { get; }
    }
}

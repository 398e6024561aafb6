using System;

namespace Mellero.Engine
{
    // An attribute a character carries, by its Guid.
    public class AttributeInfo
    {
        public Guid attribute;
    }
}

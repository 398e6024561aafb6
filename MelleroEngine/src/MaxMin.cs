using System;

namespace Mellero.Engine
{
    /// <summary>
    /// The smallest and largest of the values set since the last Reset.
    /// </summary>
    public class MaxMin<T> where T : IComparable<T>
    {
        public T Min;
        public T Max;
        public bool HasValue;

        public void Set(T value)
        {
            if (!HasValue || value.CompareTo(Min) < 0)
                Min = value;
            if (!HasValue || value.CompareTo(Max) > 0)
                Max = value;
            HasValue = true;
        }

        public void Reset()
        {
            Min = Max = default(T);
            HasValue = false;
        }
    }
}

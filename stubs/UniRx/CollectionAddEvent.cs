// Stand-in for UniRx.CollectionAddEvent<T>: the index and item of a ReactiveCollection add.
using System;

namespace UniRx
{
    public struct CollectionAddEvent<T> : IEquatable<CollectionAddEvent<T>>
    {
        public int Index { get; private set; }
        public T Value { get; private set; }

        public CollectionAddEvent(int index, T value) : this()
        {
            Index = index;
            Value = value;
        }

        /// <summary>
        /// GetHashCode is not overridden in this stub, unlike UniRx, which combines Index and
        /// Value.
        /// </summary>
        public bool Equals(CollectionAddEvent<T> other)
        {
            return Index == other.Index && System.Collections.Generic.EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        public override string ToString() { return "Index:" + Index + " Value:" + Value; }
    }
}

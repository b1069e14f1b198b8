// Stand-in for UniRx.Tuple<T1> (UniRx's own .NET 3.5 tuple): an immutable value holder compared by its items.
using System;
using System.Collections.Generic;

namespace UniRx
{
    [Serializable]
    public struct Tuple<T1> : IEquatable<Tuple<T1>>
    {
        public T1 Item1 { get { return item1; } }
        private readonly T1 item1;

        public Tuple(T1 item1) { this.item1 = item1; }

        public bool Equals(Tuple<T1> other) { return EqualityComparer<T1>.Default.Equals(item1, other.item1); }
        public override bool Equals(object obj) { return obj is Tuple<T1> && Equals((Tuple<T1>)obj); }
        public override int GetHashCode()
        {
            int h = 17;
            h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1);
            return h;
        }
        public override string ToString() { return "(" + item1 + ")"; }
        public static bool operator ==(Tuple<T1> a, Tuple<T1> b) { return a.Equals(b); }
        public static bool operator !=(Tuple<T1> a, Tuple<T1> b) { return !a.Equals(b); }
    }
}

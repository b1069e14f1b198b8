// Stand-in for UniRx.Tuple<T1, T2> (UniRx's own .NET 3.5 tuple): an immutable value holder compared by its items.
using System;
using System.Collections.Generic;

namespace UniRx
{
    [Serializable]
    public struct Tuple<T1, T2> : IEquatable<Tuple<T1, T2>>
    {
        public T1 Item1 { get { return item1; } }
        private readonly T1 item1;
        public T2 Item2 { get { return item2; } }
        private readonly T2 item2;

        public Tuple(T1 item1, T2 item2) { this.item1 = item1; this.item2 = item2; }

        public bool Equals(Tuple<T1, T2> other) { return EqualityComparer<T1>.Default.Equals(item1, other.item1) && EqualityComparer<T2>.Default.Equals(item2, other.item2); }
        public override bool Equals(object obj) { return obj is Tuple<T1, T2> && Equals((Tuple<T1, T2>)obj); }
        public override int GetHashCode()
        {
            int h = 17;
            h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1);
            h = h * 31 + EqualityComparer<T2>.Default.GetHashCode(item2);
            return h;
        }
        public override string ToString() { return "(" + item1 + ", " + item2 + ")"; }
        public static bool operator ==(Tuple<T1, T2> a, Tuple<T1, T2> b) { return a.Equals(b); }
        public static bool operator !=(Tuple<T1, T2> a, Tuple<T1, T2> b) { return !a.Equals(b); }
    }
}

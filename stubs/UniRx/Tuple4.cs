// Stand-in for UniRx.Tuple<T1, T2, T3, T4> (UniRx's own .NET 3.5 tuple): an immutable value holder compared by its items.
using System;
using System.Collections.Generic;

namespace UniRx
{
    [Serializable]
    public struct Tuple<T1, T2, T3, T4> : IEquatable<Tuple<T1, T2, T3, T4>>
    {
        public T1 Item1 { get { return item1; } }
        private readonly T1 item1;
        public T2 Item2 { get { return item2; } }
        private readonly T2 item2;
        public T3 Item3 { get { return item3; } }
        private readonly T3 item3;
        public T4 Item4 { get { return item4; } }
        private readonly T4 item4;

        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4) { this.item1 = item1; this.item2 = item2; this.item3 = item3; this.item4 = item4; }

        public bool Equals(Tuple<T1, T2, T3, T4> other) { return EqualityComparer<T1>.Default.Equals(item1, other.item1) && EqualityComparer<T2>.Default.Equals(item2, other.item2) && EqualityComparer<T3>.Default.Equals(item3, other.item3) && EqualityComparer<T4>.Default.Equals(item4, other.item4); }
        public override bool Equals(object obj) { return obj is Tuple<T1, T2, T3, T4> && Equals((Tuple<T1, T2, T3, T4>)obj); }
        public override int GetHashCode()
        {
            int h = 17;
            h = h * 31 + EqualityComparer<T1>.Default.GetHashCode(item1);
            h = h * 31 + EqualityComparer<T2>.Default.GetHashCode(item2);
            h = h * 31 + EqualityComparer<T3>.Default.GetHashCode(item3);
            h = h * 31 + EqualityComparer<T4>.Default.GetHashCode(item4);
            return h;
        }
        public override string ToString() { return "(" + item1 + ", " + item2 + ", " + item3 + ", " + item4 + ")"; }
        public static bool operator ==(Tuple<T1, T2, T3, T4> a, Tuple<T1, T2, T3, T4> b) { return a.Equals(b); }
        public static bool operator !=(Tuple<T1, T2, T3, T4> a, Tuple<T1, T2, T3, T4> b) { return !a.Equals(b); }
    }
}

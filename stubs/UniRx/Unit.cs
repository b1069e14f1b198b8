// Stand-in for UniRx.Unit: the value-less event payload.
using System;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();

        public bool Equals(Unit other) { return true; }
        public override bool Equals(object obj) { return obj is Unit; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return "()"; }
        public static bool operator ==(Unit a, Unit b) { return true; }
        public static bool operator !=(Unit a, Unit b) { return false; }
    }
}

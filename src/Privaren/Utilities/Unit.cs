/*
 * Unit carries no data; every Unit equals any other Unit.
 */
namespace Privaren.Utilities
{
    public struct Unit : System.IEquatable<Unit>
    {
        public static readonly Unit Default = default(Unit);

        public bool Equals(Unit other)
        {
            return true;
        }
    }
}

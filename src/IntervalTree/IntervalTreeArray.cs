/*
 * Internal enums naming a node's side (or none) and its red/black colour.
 */
namespace IntervalTree
{
    internal enum NodeDirection
    {
        LEFT,
        RIGHT,
        NONE
    }

    internal enum NodeColor
    {
        RED,
        BLACK
    }
}

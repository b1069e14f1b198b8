// The game's helpers over sequences of score-positioned values.
using System.Collections.Generic;

namespace MusicScore
{
    public static class ScorePositionedExtensions
    {
        /// <summary>
        /// Of neighbouring items at the same position only the last is kept (a later change at the
        /// same position replaces the earlier one); the sequence is expected in position order.
        /// </summary>
        public static IEnumerable<ScorePositioned<T>> UniqueAdjacentPositions<T>(this IEnumerable<ScorePositioned<T>> items)
        {
            ScorePositioned<T> pending = null;
            foreach (var item in items)
            {
                if (pending != null && pending.Position.CompareTo(item.Position) != 0)
                {
                    yield return pending;
                }
                pending = item;
            }
            if (pending != null)
            {
                yield return pending;
            }
        }
    }
}

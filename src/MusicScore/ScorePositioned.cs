// The game's pairing of a value with the score position where it applies.
namespace MusicScore
{
    public class ScorePositioned<T>
    {
        public readonly ScorePosition Position;
        public readonly T Item;

        public ScorePositioned(ScorePosition position, T item)
        {
            Position = position;
            Item = item;
        }

        public override string ToString()
        {
            return string.Format("[{0} at {1}]", Item, Position);
        }
    }
}

namespace MusicScore
{
    /// <summary>
    /// Denotes a music change event that has a staff index.
    /// </summary>
    /// <typeparam name="T">Data type to hold the value.</typeparam>
    public class MusicChangeEvent<T> : MeasureTickable, IStaffIndexable
    {
        public readonly T Item;

        public MusicChangeEvent(T item, int staff, int tick) : base(tick, 0) 
        {
            Item = item;
            Staff = staff;
        }

        /// <summary>
        /// Zero-based staff index.
        /// </summary>
        public int Staff { get; }

        public override string ToString()
        {
            return string.Format("[{0}, Tick={1}, Staff={2}]", Item, OnsetTick, Staff);
        }
    }
}

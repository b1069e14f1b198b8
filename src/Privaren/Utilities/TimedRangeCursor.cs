// The game's cursor over a window of timed items (exercise events, score regions) that moves with playback.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Privaren.Utilities
{
    /// <summary>
    /// Keeps the items of a list (sorted by start time) that overlap a time range. Each update of the
    /// range tells the observer which items came into it and which left it; CurrentData holds the items
    /// inside, in list order.
    /// </summary>
    public class TimedRangeCursor<T> : IDisposable where T : class, ITimed
    {
        public interface IObserver
        {
            void Added(T added);
            void Removed(T removed);
        }

        private readonly IList<T> _items;
        private IObserver _observer;
        private readonly List<T> _current = new List<T>();

        public TimedRangeCursor(IList<T> items, IObserver observer)
        {
            _items = items ?? new List<T>();
            _observer = observer;
            CurrentData = _current.AsReadOnly();
        }

        public ReadOnlyCollection<T> CurrentData { get; private set; }

        /// <summary>Moves the window; items that overlap it are kept, the others removed.</summary>
        public void UpdateRange(TimeRange range)
        {
            var inside = new List<T>();
            foreach (var item in _items)
            {
                if (item.Time.Start >= range.End)
                    break;
                if (item.Time.End > range.Start || item.Time.Start >= range.Start)
                    inside.Add(item);
            }

            foreach (var item in _current)
                if (!inside.Contains(item) && _observer != null)
                    _observer.Removed(item);
            foreach (var item in inside)
                if (!_current.Contains(item) && _observer != null)
                    _observer.Added(item);

            _current.Clear();
            _current.AddRange(inside);
        }

        /// <summary>Removes every item still inside (the observer hears of each) and stops reporting.</summary>
        public void Dispose()
        {
            if (_observer != null)
                foreach (var item in _current)
                    _observer.Removed(item);
            _current.Clear();
            _observer = null;
        }
    }
}

// The game's cursor over timed items (lyric lines, syllables, exercise events) that follows a playback position.
using System;
using System.Collections.Generic;

namespace Privaren.Utilities
{
    /// <summary>
    /// Walks a list of timed items sorted by start time. Each update says which item is playing
    /// at the given time (Current, null between items), which item comes next, and whether either
    /// changed since the previous update.
    /// </summary>
    public class TimedCursor<T> where T : class, ITimed
    {
        public struct State
        {
            public readonly T Current;
            public readonly T Next;
            public readonly bool ContainsChanges;

            public State(T current, T next, bool containsChanges)
            {
                Current = current;
                Next = next;
                ContainsChanges = containsChanges;
            }
        }

        private readonly IList<T> _items;
        private int _index;
        private T _current;
        private T _next;

        public TimedCursor(IList<T> items)
        {
            _items = items ?? new List<T>();
        }

        public IList<T> Items
        {
            get { return _items; }
        }

        /// <summary>Moves to the given time; time may also go backwards (seeking).</summary>
        public State UpdatePosition(TimeSpan time)
        {
            if (_index > 0 && (_index >= _items.Count || _items[_index].Time.Start > time))
            {
                _index = 0;
            }
            // _index: the first item that has not ended yet at this time
            while (_index < _items.Count && _items[_index].Time.End <= time)
            {
                _index++;
            }
            T current = null;
            T next = null;
            if (_index < _items.Count)
            {
                if (_items[_index].Time.Start <= time)
                {
                    current = _items[_index];
                    next = _index + 1 < _items.Count ? _items[_index + 1] : null;
                }
                else
                {
                    next = _items[_index];
                }
            }
            bool changed = !ReferenceEquals(current, _current) || !ReferenceEquals(next, _next);
            _current = current;
            _next = next;
            return new State(current, next, changed);
        }
    }
}

using System;
using System.Collections.Generic;
using Privaren.Utilities;

/// <summary>
/// Safe representation of lyrics in GP files.
/// </summary>
public class GpLyricsCursor
{
    // Immutable lyrics.
    readonly TimedCursor<MeasureLyricsPartition> _partitions_cursor;
    TimedCursor<GpLyricSyllable> _syllables_cursor;
    MeasureLyricsPartition _prev_partition;

    public struct CurrentPhrase
    {
        public readonly string Highlighted;
        public readonly string Unhighlighted;
        internal CurrentPhrase(string highlighted, string unhighlighted)
        {
            Highlighted = highlighted;
            Unhighlighted = unhighlighted;
        }
    }

    public struct StateChanges
    {
        /// <summary>
        /// If parameter is not null, then it holds the current phrase. The currently sung syllable will be the last
        /// in the highlighted part of the text.
        /// </summary>
        public readonly CurrentPhrase? CurrentPhraseChanges;
        public readonly bool CurrentPhraseActive;
        /// <summary>
        /// Null means that next phrase has stayed the same.
        /// </summary>
        public readonly string NextPhraseChanges;
        public readonly bool NextPhraseActive;

        internal StateChanges(CurrentPhrase? current_phrase_changes, bool current_phrase_active, string next_phrase_changes, bool next_phrase_active)
        {
            CurrentPhraseChanges = current_phrase_changes;
            CurrentPhraseActive = current_phrase_active;
            NextPhraseChanges = next_phrase_changes;
            NextPhraseActive = next_phrase_active;
        }
    }

    internal GpLyricsCursor(List<MeasureLyricsPartition> partitions)
    {
        _partitions_cursor = new TimedCursor<MeasureLyricsPartition>(partitions);
    }

    /// <summary>
    /// Call method with any time and get the updated states.
    /// </summary>
    /// <param name="time">Current time within song.</param>
    /// <returns>Lyrics state.</returns>
    public StateChanges UpdateTimePosition(TimeSpan time)
    {
        var lrc_state = _partitions_cursor.UpdatePosition(time);

        CurrentPhrase? current_phrase;

        if (lrc_state.ContainsChanges)
        {
            if (lrc_state.Current != null)
            {
                // On a phrase change, a new syllable cursor replaces the old one, so syllable
                // timing starts fresh for the new phrase.
                _syllables_cursor = new TimedCursor<GpLyricSyllable>(lrc_state.Current.Syllables);
                current_phrase = ObtainCurrentPhrase(lrc_state.Current, time);
            }
            else
            {
                current_phrase = null;
            }
        }
        else
        {
            // With no phrase change, only the syllable cursor moves. The result is null unless a
            // different syllable has become current.
            current_phrase = ObtainCurrentPhrase(lrc_state.Current, time);
        }

        // Next-phrase text is sent only when the next partition object changes, found by
        // reference. It is null when unchanged or when there is no next phrase, so
        // NextPhraseActive tells those two apart.
        string next_phrase = ReferenceEquals(lrc_state.Next, _prev_partition) ? null : lrc_state.Next?.GetTextString();
        _prev_partition = lrc_state.Next;

        return new StateChanges(current_phrase, lrc_state.Current != null, next_phrase, lrc_state.Next != null);
    }

    CurrentPhrase? ObtainCurrentPhrase(MeasureLyricsPartition prt, TimeSpan time)
    {
        // The syllable cursor stays null until a phrase first becomes current.
        if (_syllables_cursor == null || prt == null)
        {
            return null;
        }

        var state = _syllables_cursor.UpdatePosition(time);

        // Callers receive a phrase only on the update where the sung syllable changes; on every
        // other update they get null.
        if (!state.ContainsChanges || state.Current == null)
        {
            return null;
        }
        
        return prt.Split(state.Current);
    }
}

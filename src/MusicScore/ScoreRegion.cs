/*
 * Represents a named and typed span of score notes. Its time runs from the start note's audio
 * onset to the latest audio end among its notes, and its fret array is built lazily. The public
 * constructor links each note back to the region and computes the time range. ForChordChartData
 * instead makes a region with only a name, the strumming type, client data and an explicit time
 * range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MusicScore {
    public class ScoreRegion : ITimed, IClienDataHolder {
        List<int> _frets;
        sbyte[] _fretArray;  // this is internal cache so that we don't have alloc a new arry every time we access Frets property

        public readonly string Name;

        public ClientDataContainer ClientData { get; private set; }

        public readonly ScoreRegionType RegionType;

        public readonly Note StartNote;

        public readonly Note EndNote;

        public readonly List<Note> Notes;

        ScoreRegion(string name = null, ScoreRegionType type = ScoreRegionType.StrummingArea) {
            Name = name;
            RegionType = type;
        }

        public ScoreRegion(string name,
                           ScoreRegionType type,
                           Note startNote,
                           Note endNote,
                           List<Note> notes) {
            ClientData = new ClientDataContainer(true, 2);
            Name = name;
            RegionType = type;
            StartNote = startNote;
            EndNote = endNote;
            Notes = notes;
            foreach (Note n in notes) {
                // Any region the note belonged to before is replaced by this one.
                n.ScoreRegion = this;
            }
            // Notes must be non-empty and StartNote non-null, because UpdateTimeRange reads both.
            UpdateTimeRange();
        }

        public static ScoreRegion ForChordChartData(string name, TimeRange timeRange) {
            // Notes, StartNote and EndNote stay null here, so UpdateTimeRange and Frets, which
            // read them, cannot be used on such a region.
            return new ScoreRegion(name, ScoreRegionType.StrummingArea) { ClientData = new ClientDataContainer(true, 2), Time = timeRange };
        }

        public virtual TimeRange Time { get; private set; }

        public void UpdateTimeRange() {
            // The end comes from the latest note end, not from EndNote. Time is stored, so this
            // must be called again after any note's audio times change.
            Time = TimeRange.FromStartAndEnd(StartNote.AudioOnset, Notes.Max(n => n.AudioEnd));
        }

        public sbyte[] Frets {
            get {
                // The array is built once, from only the notes with strings and frets. Later
                // changes to Notes are not reflected, and every caller gets the same array
                // instance.
                if (_fretArray == null) {
                    var notes = Notes.Where(Utilities.IsNoteWithStringsAndFrets).ToList();
                    _fretArray = Utilities.GetFrets(notes);

                }
                return _fretArray;
            }
        }

        public override string ToString() {
            return String.Format("Time range: {0}, notes: {1}", Time, Notes != null ? Notes.Count : 0);
        }
    }
}

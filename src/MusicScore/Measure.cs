/*
 * Builds one measure of a part from its MusicXML element. Each item is turned, in document order,
 * into a measure element: a note, a backup or forward, or a staff-indexed change event for a clef,
 * key, harmony, tempo or octave shift. Onset ticks are then assigned over the whole list.
 * Divisions, staff count and time signature start from the previous measure, which also supplies
 * each staff's starting key, clef and carried octave shift when none sits at tick 0 here, and gets
 * its open ties linked. Queries return the latest change of a type at a tick, and a static routine
 * decides printed accidentals.
 */
using MusicXMLUtils.Structure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MusicScore
{
    public class Measure : ITimeSignature
    {
        /// <summary>
        /// Cached notes of MeasureElementsList, rebuilt lazily by Notes and cleared whenever an
        /// element is pushed.
        /// </summary>
        ReadOnlyCollection<Note> _notes;
        /// <summary>
        /// Every element in push order, which is MusicXML document order during construction;
        /// MeasureElements is a read-only view over this same list, so elements added later by
        /// AddHarmony also appear through it.
        /// </summary>
        private readonly List<MeasureTickable> MeasureElementsList = new List<MeasureTickable>();

        /// <summary>
        /// Starts at one staff, is replaced by the previous measure's count, and then by any staves
        /// value found in the attributes.
        /// </summary>
        public readonly int Staves = 1;

        public readonly ReadOnlyCollection<MeasureTickable> MeasureElements;
        public readonly TimeSignature TimeSignature;
        public readonly int TicksPerQuarter;
        /// <summary>
        /// One key per staff, indexed by staff, filled at the end of construction.
        /// </summary>
        public readonly List<KeySignature> StartKeys;
        public readonly List<Clef> StartClefs;
        /// <summary>
        /// Per-staff octave shift carried in from earlier measures; stays null until some staff has
        /// a non-stop shift, and is then padded with nulls to Staves entries.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        List<OctaveShift> _activeOctaveShifts;

        /// <summary>
        /// Taken from the last direction in this measure that carries a rehearsal mark; null if
        /// there is none.
        /// </summary>
        public readonly string RehearsalMark;

        /// <summary>
        /// When tabclef is given, it replaces every clef whose sign is TAB, keeping the staff index
        /// of the clef it replaces.
        /// </summary>
        public Measure(ScorePartwisePartMeasure pm, Measure prevMeasure, Clef tabclef = null)
        {
            // Without a previous measure, TicksPerQuarter stays 0 and TimeSignature null unless
            // this measure's attributes set them.
            if (prevMeasure != null)
            {
                TicksPerQuarter = prevMeasure.TicksPerQuarter;
                Staves = prevMeasure.Staves;
                TimeSignature = new TimeSignature(prevMeasure.TimeSignature);
            }

            // Fingerings are handed to successive notes until a note brings its own list or a
            // backup resets them.
            var fingerIter = new FingeringIterator();
            // Text directions gathered since the last note; null while none are pending.
            List<string> textDirections = null;

            foreach (var msItem in pm.Items)
            {
                if (msItem is Attributes)
                {
                    var attr = msItem as Attributes;
                    // Divisions must precede the notes that use them, since each Note below is
                    // built with the TicksPerQuarter current at that point.
                    if (attr.DivisionsSpecified)
                    {
                        TicksPerQuarter = (int)attr.Divisions;
                    }

                    var staves = attr.Staves.ToInt();
                    if (staves.HasValue)
                    {
                        Staves = staves.Value;
                    }

                    if (attr.Clef != null)
                    {
                        foreach (var clef in attr.Clef)
                        {
                            if (clef.Sign == ClefSign.TAB && tabclef != null)
                                PushChangeEventAtCurrentPosition(new MusicChangeEvent<Clef>(tabclef, clef.StaffIndex(), 0));
                            else
                                PushChangeEventAtCurrentPosition(new MusicChangeEvent<Clef>(clef, clef.StaffIndex(), 0));
                        }
                    }

                    if (attr.Time != null)
                    {
                        foreach (var t in attr.Time)
                        {
                            // A time element missing beats or beat type falls back to the previous
                            // measure's value, then to 4. For example, with no previous measure
                            // and no beat type the denominator becomes 4. With several time
                            // elements, the last one wins.
                            var beats = (t?.GetBeats() ?? prevMeasure?.Numerator) ?? 4;
                            var beatType = (t?.GetBeatType() ?? prevMeasure?.Denominator) ?? 4;

                            TimeSignature = new TimeSignature(beats, beatType);
                        }
                    }

                    if (attr.Key != null)
                    {
                        foreach (var k in attr.Key)
                        {
                            // Keys are kept as raw MusicXML Key events and are only converted to
                            // KeySignature when the start keys are computed.
                            PushChangeEventAtCurrentPosition(new MusicChangeEvent<Key>(k, k.StaffIndex(), 0));
                        }
                    }
                }
                else if (msItem is MusicXMLUtils.Structure.Note)
                {
                    var note = msItem as MusicXMLUtils.Structure.Note;
                    // Pending text directions go to this note and are then cleared, so each text
                    // attaches to the next note only.
                    var n = new Note(note, TicksPerQuarter, textDirections);
                    textDirections = null;
                    // Example: a note with fingerings 1, 3, 5 followed by three notes with none
                    // gets 1. The next two get 3 and 5, and the third gets null.
                    fingerIter.UpdateFingeringsFromNote(note);
                    n.Finger = fingerIter.GetFingering()?.GetFingering();
                    PushChangeEventAtCurrentPosition(n);
                }
                else if (msItem is MusicXMLUtils.Structure.Backup)
                {
                    var backup = msItem as MusicXMLUtils.Structure.Backup;
                    // A backup returns to an earlier point in the measure, so any fingerings still
                    // pending from the previous voice are dropped.
                    PushChangeEventAtCurrentPosition(new Backup(backup));
                    fingerIter.Reset();
                }
                else if (msItem is MusicXMLUtils.Structure.Forward)
                {
                    var forward = msItem as MusicXMLUtils.Structure.Forward;
                    PushChangeEventAtCurrentPosition(new Forward(forward));
                }
                else if (msItem is MusicXMLUtils.Structure.Harmony)
                {
                    var harmony = msItem as MusicXMLUtils.Structure.Harmony;
                    // The staff comes from the MusicXML element. The tick, like that of every
                    // event built here, is 0 until UpdateOnsetTicks runs.
                    PushChangeEventAtCurrentPosition(new HarmonyEvent(new Harmony(harmony), harmony.StaffIndex(), 0));
                }
                else if (msItem is MusicXMLUtils.Structure.Direction)
                {
                    var dirs = (msItem as MusicXMLUtils.Structure.Direction);

                    DirectionType[] dirTypes = dirs?.DirectionType;
                    var addedTempo = false;
                    if (dirTypes != null)
                    {
                        var staff = dirs.StaffIndex();
                        // add tempo changes
                        foreach (Metronome m in dirTypes.GetMetronomes())
                        {
                            // A metronome mark that cannot be converted is logged and skipped, so
                            // one bad mark does not stop the measure from loading.
                            try
                            {
                                var ev = new MusicChangeEvent<Tempo>(
                                    m.ToTempo(),
                                    staff,
                                    0);
                                PushChangeEventAtCurrentPosition(ev);
                                addedTempo = true;
                            }
                            catch (InvalidMusicScoreException ex)
                            {
                                MusicScoreLogger.Log.Warning(ex.ToString());
                            }
                        }
                        

                        // add changes for octave shifts
                        foreach (var shift in dirTypes.GetOctaveShifts())
                        {
                            PushChangeEventAtCurrentPosition(new MusicChangeEvent<OctaveShift>(shift, staff, 0));
                        }

                        // add text directions
                        var texts = dirTypes.GetTextDirections()
                            .Select(t => t?.Value?.TrimEnd('\r', '\n')) // trim trailing carriage return and linebreak chars
                            .Where(t => !string.IsNullOrEmpty(t)) // remove null or empty strings
                            .ToList();

                        // Texts from several directions before the same note accumulate into one
                        // list.
                        if (texts.Count > 0)
                        {
                            if (textDirections == null)
                                textDirections = texts;
                            else
                                textDirections.AddRange(texts);
                        }

                        // add rehearsal mark
                        var rehearsalMark = dirTypes.GetRehearsalMark();
                        if (rehearsalMark != null)
                        {
                            RehearsalMark = rehearsalMark;
                        }
                    }

                    // A direction's sound tempo is used only when none of its metronome marks
                    // produced a tempo, so one direction never yields both.
                    if (!addedTempo && dirs?.Sound?.TempoSpecified == true)
                    {
                        var tempo = new Tempo((double)dirs.Sound.Tempo);
                        PushChangeEventAtCurrentPosition(new MusicChangeEvent<Tempo>(
                            tempo,
                            dirs.StaffIndex(), 
                            0));
                    }
                }
                else if (msItem is Sound)
                {
                    var sound = msItem as Sound;
                    // A standalone sound element carries no staff, so its tempo is placed on staff
                    // 0.
                    var tempo = sound.GetTempoIfAny();

                    if (tempo != null)
                        PushChangeEventAtCurrentPosition(new MusicChangeEvent<Tempo>(tempo, 0, 0));
                }
            }

            // Onset ticks are computed only now, over the full list. The key, clef and
            // octave-shift lookups below compare OnsetTick, so they must follow this call.
            MeasureElementsList.UpdateOnsetTicks();

            // generate start keys and clefs
            StartKeys = new List<KeySignature>();
            StartClefs = new List<Clef>();

            for (int i = 0; i < Staves; ++i)
            {
                var key = getKeyAtStaff(i, prevMeasure);
                // Staff 0 is handled first, so StartKeys[0] always exists when a later staff
                // without any key copies it. Staff 0 itself defaults to 0 fifths, major.
                if (key == null)
                    key = (i == 0) ? new KeySignature(0, "major") : new KeySignature(StartKeys[0]);
                StartKeys.Add(key);

                StartClefs.Add(getClef(i, prevMeasure));
            }

            // Records the shifts carried into this measure, so GetActiveOctaveShiftAtTick can
            // answer before a staff's first shift event here.
            updateActiveOctaveShifts(prevMeasure);

            // Ties left open in the previous measure are linked into this one before this
            // measure's own ties are linked.
            CreateTiedNoteReferences(prevMeasure);
            MeasureElements = MeasureElementsList.AsReadOnly();
        }

        public ReadOnlyCollection<Note> Notes
        {
            get
            {
                // After a push the cache is empty. During construction, it is first rebuilt when
                // tie linking reads Notes.
                if (_notes == null)
                    _notes = MeasureElementsList.OfType<Note>().ToList().AsReadOnly();

                return _notes;
            }
        }

        List<OctaveShift> ActiveOctaveShifts { get => _activeOctaveShifts; set => _activeOctaveShifts = value; }

        /// <summary>
        /// Add measure element with parent and adding reference to notes list.
        /// </summary>
        void PushChangeEventAtCurrentPosition(MeasureTickable newMeasureElt)
        {
            // Each element gets its parent before entering the list. Clearing the note cache keeps
            // Notes consistent with the list.
            newMeasureElt.ParentMeasure = this;
            MeasureElementsList.Add(newMeasureElt);
            _notes = null;
        }

        /// <summary>
        /// Appends after construction without calling UpdateOnsetTicks, so the event keeps the tick
        /// it already has and sits at the end of the list whatever that tick is.
        /// </summary>
        public void AddHarmony(HarmonyEvent he) => PushChangeEventAtCurrentPosition(he);

        public override string ToString()
        {
            return string.Format("[Measure: MeasureElements={0}]"
                , MeasureElementsList.JoinIEnumerableToString());
        }

        #region convenience

        public int Numerator => TimeSignature.Numerator;

        public int Denominator => TimeSignature.Denominator;

        /// <summary>
        /// Builds a new list on every call, in list order rather than sorted by tick.
        /// </summary>
        public List<MusicChangeEvent<Tempo>> TempoChanges => MeasureElementsList.OfType<MusicChangeEvent<Tempo>>().ToList();
        #endregion
        #region conversion

        /// <summary>
        /// Fills a user-specified list with <see cref="MeasureTickable"/> elements of specific type
        /// </summary>
        /// <typeparam name="T">Type of elements to be filled into list</typeparam>
        /// <param name="destList">User-specified list to be filled</param>
        public void GetElements<T>(List<T> destList) where T : MeasureTickable
        {
            // Delegates the type filtering to Utilities over the whole element list; destList is
            // filled, not replaced.
            Utilities.FilterTypesFromMeasureElements(MeasureElementsList, destList);
        }

        /// <summary>
        /// Returns duration of one bar in ticks using <see cref="TimeSignature"/> &amp; <see cref="TicksPerQuarter"/>
        /// </summary>
        public int DurationInTicks => TimeSignature.GetMeasureDurationInTicks(TicksPerQuarter);

        /// <summary>
        /// Convert ticks to number of quarter durations elapsed.
        /// e.g. given TicksPerQuater = 960. Upon receiving ticks=1920, returns beats=2.0
        /// </summary>
        public float TicksToBeats(int ticks)
        {
            // With TicksPerQuarter at 0, this float division yields infinity or NaN instead of
            // throwing.
            return ((float)ticks / (float)TicksPerQuarter);
        }

        /// <summary>
        /// Returns latest change event in measure at a given tick position. <br/>
        /// Return null if none exists. <br/>
        /// Detects if T is a specific change event type such as Key, TimeSignature, Clef, etc.
        /// </summary>
        public T GetLatestChangeEventAtTick<T>(int tick, int staff) where T : class, new()
        {
            // Linear scan that ignores other staves and events after tick.
            MusicChangeEvent<T> latestChange = null;
            foreach (var element in MeasureElementsList)
            {
                var change = element as MusicChangeEvent<T>;
                if (change != null && change.Staff == staff && change.OnsetTick <= tick)
                {
                    // Equal onsets pass the <= test, so of two events on the same staff at the
                    // same tick, the one later in the list wins.
                    if (latestChange == null || latestChange.OnsetTick <= change.OnsetTick)
                    {
                        latestChange = change;
                    }
                }
            }
            // Null when nothing matches, which the init helpers below treat as a cue to look at an
            // earlier source.
            return latestChange == null ? null : latestChange.Item;
        }

        /// <summary>
        /// Gets all MusicChangeEvents that are tempos, sorted by their score position.
        /// </summary>
        /// <param name="measures">The list of measures in which to find Tempos.</param>
        /// <returns>List of ScorePositioned<Tempo> pairs</returns>
        public static IEnumerable<ScorePositioned<Tempo>> GetTempos(IEnumerable<Measure> measures)
        {
            // Counts every entry, nulls included, so a tempo's measure index matches the measure's
            // position in the input sequence.
            var measureIndex = 0;
            var tempos = new List<ScorePositioned<Tempo>>();
            foreach (var measure in measures)
            {
                if (measure != null)
                {
                    foreach (var tempo in measure.TempoChanges)
                    {
                        var pos = measure.TicksToScorePosition(measureIndex, tempo.OnsetTick);
                        tempos.Add(new ScorePositioned<Tempo>(pos, tempo.Item));
                    }
                }
                ++measureIndex;
            }
            // List.Sort is not stable, so the relative order of tempos at the same position is not
            // guaranteed.
            tempos.Sort((a, b) => { ScorePosition pos = a.Position; return pos.CompareTo(b.Position); });
            return tempos;
        }

        /// <summary>
        /// Converts a tick offset within this measure to a score position.
        /// </summary>
        public ScorePosition TicksToScorePosition(int measureIndex, int ticks)
        {
            return this.TicksInBarToScorePosition(measureIndex, ticks, TicksPerQuarter);
        }
        #endregion
        #region measure init helpers
        /// <summary>
        /// Uses the clef at tick 0 here, else the clef active at the previous measure's end, else a
        /// treble clef for staff 0 and a bass clef for any other staff.
        /// </summary>
        Clef getClef(int staff, Measure prevMeasure)
        {
            var clef = GetLatestChangeEventAtTick<Clef>(0, staff);
            // The count check keeps a staff that first appears in this measure from indexing past
            // the previous measure's StartClefs inside GetActiveClefAtTick.
            if (clef == null && prevMeasure != null && staff < prevMeasure.StartClefs.Count)
            {
                clef = prevMeasure.GetActiveClefAtTick(prevMeasure.DurationInTicks, staff);
            }

            return clef ?? (staff == 0 ? Clef.CreateTrebleClef() : Clef.CreateBassClef());
        }

        /// <summary>
        /// Returns null rather than a default so the constructor can choose one. Only key changes
        /// with onset at or before tick 0 in this measure count here.
        /// </summary>
        KeySignature getKeyAtStaff(int staff, Measure prevMeasure)
        {
            var keysig = GetLatestChangeEventAtTick<Key>(0, staff);
            if (keysig != null)
            {
                return keysig.GetKeySignature();
            }
            else if (prevMeasure != null)
            {
                // Takes the previous measure's latest key change up to its end. If it had none,
                // its start key is copied, which was itself carried forward.
                keysig = prevMeasure.GetLatestChangeEventAtTick<Key>(prevMeasure.DurationInTicks, staff);
                if (keysig != null)
                {
                    return keysig.GetKeySignature();
                }
                else if (staff < prevMeasure.StartKeys.Count && prevMeasure.StartKeys[staff] != null)
                {
                    return new KeySignature(prevMeasure.StartKeys[staff]);
                }
            }
            return null;
        }

        /// <summary>
        /// Falls back to the start clef; staffIndex must be below StartClefs.Count, or the list
        /// indexer throws.
        /// </summary>
        public Clef GetActiveClefAtTick(int tick, int staffIndex) => GetLatestChangeEventAtTick<Clef>(tick, staffIndex) ?? StartClefs[staffIndex];

        /// <summary>
        /// May return a stop event found in this measure, but the carried-in entry is never a stop.
        /// Returns null when neither source has a shift.
        /// </summary>
        public OctaveShift GetActiveOctaveShiftAtTick(int tick, int staffIndex)
        {
            var change = GetLatestChangeEventAtTick<OctaveShift>(tick, staffIndex);
            if (change == null && ActiveOctaveShifts != null && ActiveOctaveShifts.Count > staffIndex)
            {
                // we take starting octave shift from active octave shifts if it exists
                change = ActiveOctaveShifts[staffIndex];
            }
            return change;
        }

        /// <summary>
        /// Takes the list by ref because a null list is replaced by a new one. Existing entries are
        /// kept, and only the missing ones are padded with defaultItem.
        /// </summary>
        static void MakeSureListHasAtLeastCount<T>(ref List<T> list, int count, T defaultItem = null) where T : class
        {
            if (list == null)
            {
                list = new List<T>();
            }

            while (list.Count < count)
            {
                list.Add(defaultItem);
            }
        }

        /// <summary>
        /// Uses a shift at tick 0 here, else the previous measure's shift active at its end. A stop
        /// from either source leaves the entry unset, ending the shift.
        /// </summary>
        void updateActiveOctaveShifts(Measure prevMeasure)
        {
            for (int i = 0; i < Staves; i++)
            {
                var change = GetLatestChangeEventAtTick<OctaveShift>(0, i);
                if (change == null && prevMeasure != null)
                {
                    change = prevMeasure.GetActiveOctaveShiftAtTick(prevMeasure.DurationInTicks, i);
                }
                if (change != null && change.Type != UpDownStopContinue.Stop)
                {
                    // we do not ever set active octave shift to Stop type, it's just not active
                    MakeSureListHasAtLeastCount(ref _activeOctaveShifts, Staves);
                    ActiveOctaveShifts[i] = change;
                }
            }
        }
        #endregion
        #region stem related
        /// <summary>
        /// Generate tied note references in measures
        /// </summary>
        /// <param name="prevMeasure">Previous Measure</param>
        public void CreateTiedNoteReferences(Measure prevMeasure)
        {
            // Open ties in the previous measure are matched against this measure's notes. Only
            // during that pass can a tie without a partner be dropped.
            if(prevMeasure != null)
            {
                prevMeasure.LinkTiedNotes(this);
            }

            // With no next measure here, ties still unmatched stay on their notes for the
            // following measure's construction to resolve.
            LinkTiedNotes(null);
        }

        void LinkTiedNotes(Measure nextMeasure)
        {
            // Ties to drop are collected and removed after the inner loop, since removing them
            // during the indexed loop over n.Ties would skip the tie after each removal.
            List<Tie> removableTies = new List<Tie>(2);

            for (int i = 0; i < Notes.Count; i++)
            {
                var n = Notes[i];
                if (n.Ties == null)
                    continue;

                removableTies.Clear();

                for (int t = 0; t < n.Ties.Count; ++t)
                {
                    var tie = n.Ties[t];
                    if (tie.TiedNote != null) // already disposed this tie
                        continue;

                    // Searches this measure's notes that follow the current one first.
                    var isTieDisposed = n.AddTiedNoteReferenceIfExists(tie, Notes, i+1, true);
                    if(!isTieDisposed && nextMeasure != null)
                    {
                        var nm_notes = nextMeasure.Notes;
                        // If nothing is found, searches the next measure from its first note.
                        isTieDisposed = n.AddTiedNoteReferenceIfExists(tie, nm_notes, 0, false);
                        if (!isTieDisposed)
                        {
                            // Dropped only when both searches failed with a next measure present.
                            removableTies.Add(tie);
                        }
                    }
                }

                foreach(var tie in removableTies)
                {
                    n.Ties.Remove(tie);
                }

                // An empty list is replaced by null, which the loop's null check treats as a note
                // without ties.
                if (n.Ties.Count == 0)
                    n.Ties = null;
            }
        }

        /// <summary>
        /// Sets each MusicXML note's accidental to the one that must be printed, given the key and
        /// the earlier notes in the sequence. The state spans the whole sequence, so an accidental
        /// shown once still applies to the same staff position anywhere later in notes.
        /// </summary>
        public static void GenerateAccidentals(int fifths, IEnumerable<global::MusicXMLUtils.Structure.Note> notes)
        {
            // Fixed reference pitch; step differences to it serve as dictionary keys, and these
            // keys tell octaves apart, since the initial state adds one per octave.
            Pitch tonicPitch = new Pitch();
            Dictionary<int, AccidentalValue> currentAccidentals = getInitialAccidentalState(fifths, tonicPitch);

            foreach (var note in notes)
            {
                var npitch = note.Pitch();
                // Rests and notes ending a tie never print an accidental, and they leave the state
                // unchanged.
                if(npitch == null || note.Ties().Any(t => t.Type == StartStop.Stop))
                {
                    note.Accidental = null;
                    continue;
                }

                var accidentalForPitch = npitch.GetAccidentalForPitch();
                int d = npitch.StepDifferenceTo(tonicPitch);

                // Example with two sharps: a note on a sharpened position without alteration
                // prints a natural and clears the entry, so a repeat of it prints nothing. A later
                // sharp there finds no entry, prints the sharp and adds it back. With no entry and
                // no alteration, the note's Accidental is left as it was.
                if (currentAccidentals.TryGetValue(d, out AccidentalValue accidentalVal))
                {
                    if (accidentalForPitch != null && accidentalForPitch.Value == accidentalVal)
                    {
                        note.Accidental = null;
                    }
                    else if (accidentalForPitch == null)
                    {
                        note.Accidental = new Accidental(AccidentalValue.Natural);
                        currentAccidentals.Remove(d);
                    }
                    else
                    {
                        note.Accidental = accidentalForPitch;
                        currentAccidentals[d] = accidentalForPitch.Value;
                    }
                }
                else if (accidentalForPitch != null)
                {
                    note.Accidental = accidentalForPitch;
                    currentAccidentals.Add(d, accidentalForPitch.Value);
                }

            }
        }

        /// <summary>
        /// Pre-fills the state with the key signature: the first |fifths| steps of the sharp or
        /// flat order, each in octaves 1 to 7, altered by +1 or -1. Example: fifths = -3 takes
        /// three flat steps and gives 21 entries, all Flat.
        /// </summary>
        private static Dictionary<int, AccidentalValue> getInitialAccidentalState(int fifths, Pitch tonicPitch)
        {
            var currentAccidentals = new Dictionary<int, AccidentalValue>();
            var useSharps = KeySignature.UseSharps(fifths);
            var initialAccidentals = (useSharps ? Utilities.KeySignatureSharps : Utilities.KeySignatureFlats).ToList().Take(Math.Abs(fifths));

            AccidentalValue av = (useSharps ? AccidentalValue.Sharp : AccidentalValue.Flat);

            foreach (var acc in initialAccidentals)
            {
                for (int i = 1; i < 8; ++i)
                {
                    var p = new Pitch(acc, i, useSharps ? 1 : -1);
                    int d = p.StepDifferenceTo(tonicPitch);
                    currentAccidentals.Add(d, av);
                }
            }
            return currentAccidentals;
        }
        #endregion

        /// <summary>
        /// Hands out the fingerings of a note one after another.
        /// </summary>
        private class FingeringIterator
        {
            /// <summary>
            /// Position in the fingering list of the last note that had fingerings; null once
            /// exhausted or reset.
            /// </summary>
            LinkedListNode<MusicXMLUtils.Structure.Fingering> _current;

            public void UpdateFingeringsFromNote(MusicXMLUtils.Structure.Note note)
            {
                // A note without fingerings leaves the position untouched, so later notes keep
                // drawing from the earlier list.
                var fingerings = new LinkedList<MusicXMLUtils.Structure.Fingering>(note.GetFingerings());
                if (fingerings.Count > 0)
                {
                    _current = fingerings.First;
                }
            }

            public void Reset()
            {
                _current = null;
            }

            public MusicXMLUtils.Structure.Fingering GetFingering()
            {
                var fingering = _current?.Value;
                // Advances after reading, so each fingering is handed out once.
                _current = _current?.Next;
                return fingering;
            }
        }
    }
}

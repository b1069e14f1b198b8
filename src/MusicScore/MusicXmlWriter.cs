/*
 * Turns an in-memory score into a partwise MusicXML document and then into bytes.
 * ScoreToXmlDocument first overwrites each part's Id with a sequential "P" number. It then writes
 * the declaration, the doctype and the root, and for each part a part-list entry and a part
 * element. Each measure gets an attributes block, then one element per measure element, chosen by
 * that element's runtime type through the private Write helpers. Those helpers append children in
 * the order they are called, so the call order sets the child order in the output.
 * XmlDocumentToByteArray is the separate step that turns the finished document into bytes.
 */
using MusicScore;
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace MusicScore
{
    /// <summary>
    /// Provides a class to write MusicXML easily.
    /// </summary>
    public static class MusicXmlWriter
    {
        #region Default & static XML version

        /// <summary>
        /// Gets the static default MusicXML version (3.0).
        /// </summary>
        private const string XML_VERSION = "3.0";

        #endregion

        #region Private serialize methods

        /// <summary>
        /// Creates the attribute through xmlDoc so it belongs to that document, then appends it to
        /// the node. Appending an attribute with a name the node already has replaces the old value
        /// rather than adding a second one.
        /// </summary>
        private static void WriteAttribute(XmlDocument xmlDoc, XmlNode node, string attributeName, string innerText)
        {
            XmlAttribute xmlAttribute = xmlDoc.CreateAttribute(attributeName);
            xmlAttribute.Value = innerText;
            node.Attributes.Append(xmlAttribute);
        }

        /// <summary>
        /// Creates an element, appends it as the last child of parentNode and returns it so callers
        /// can nest further children. With nodeText null the element stays empty, as for the chord,
        /// dot and beat-unit-dot markers; with an empty string it also stays empty.
        /// </summary>
        private static XmlNode WriteNode(XmlDocument xmlDoc, XmlNode parentNode, string nodeName, string nodeText = null)
        {
            XmlElement element = xmlDoc.CreateElement(nodeName);
            if (nodeText != null) element.InnerText = nodeText;
            parentNode.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Null and Normal both give an empty string, so a notehead element written for Normal has
        /// no text; only X gives "x".
        /// </summary>
        private static string GetStringFromNoteHead(NoteHead? noteHead)
        {
            if (!noteHead.HasValue) return string.Empty;
            if (noteHead.Value == NoteHead.X)
            {
                return "x";
            }
            return string.Empty;
        }

        /// <summary>
        /// Null gives an empty string, and None or any value outside the four listed cases gives
        /// "none".
        /// </summary>
        private static string GetStringFromStemValue(MusicXMLUtils.Structure.StemValue? stemValue)
        {
            if (!stemValue.HasValue) return string.Empty;
            switch (stemValue)
            {
                case MusicXMLUtils.Structure.StemValue.Up:
                    return "up";
                case MusicXMLUtils.Structure.StemValue.Down:
                    return "down";
                case MusicXMLUtils.Structure.StemValue.Double:
                    return "double";
                case MusicXMLUtils.Structure.StemValue.None:
                    return "none";
                default:
                    return "none";
            }
        }

        /// <summary>
        /// Maps each Fingering value to a MusicXML fingering number, from NoFinger as 0 up to
        /// LittleFinger as 5, so Index gives 2. Null or any other value gives null, and the caller
        /// then writes no fingering element.
        /// </summary>
        private static int? GetXmlFretDigits(Fingering? recommendedFingering)
        {
            switch (recommendedFingering)
            {
                case Fingering.NoFinger:
                    return 0;
                case Fingering.Thumb:
                    return 1;
                case Fingering.Index:
                    return 2;
                case Fingering.MiddleFinger:
                    return 3;
                case Fingering.RingFinger:
                    return 4;
                case Fingering.LittleFinger:
                    return 5;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Uses the text from the enum member's XML enum attribute, so the output matches the
        /// schema spelling rather than the C# member name.
        /// </summary>
        private static string GetStringFromAccidentalValue(MusicXMLUtils.Structure.AccidentalValue noteAccidentalValue)
        {
            return EnumHelpers.GetXmlEnumAttributeValueFromEnum(noteAccidentalValue);
        }

        private static string GetStringFromBeamValue(MusicXMLUtils.Structure.BeamValue beamValue)
        {
            return EnumHelpers.GetXmlEnumAttributeValueFromEnum(beamValue);
        }

        #endregion

        #region Public serialize methods

        /// <summary>
        /// Mutates the input score: parts are renumbered by enumeration order, so three parts
        /// become "P1", "P2" and "P3" whatever Ids they had before. Every later id, including the
        /// instrument ids, is built from these values, so this must run before anything else is
        /// written.
        /// </summary>
        private static void AssignIdToEachPart(Score score)
        {
            int idCounter = 1;
            foreach (Part p in score.Parts)
            {
                p.Id = "P" + idCounter;
                ++idCounter;
            }
        }

        /// <summary>
        /// Writes only the first entry of MidiInstrument. It is skipped entirely when the array is
        /// null or empty, its first slot is null, or that slot has no MidiProgram.
        /// </summary>
        private static void WriteMidiInstrumentForPart(XmlDocument xmlDoc, Part p, XmlNode xmlParent)
        {
            if (p.MidiInstrument != null && p.MidiInstrument.Length > 0 && p.MidiInstrument[0] != null &&
                !string.IsNullOrEmpty(p.MidiInstrument[0].MidiProgram))
            {
                int instrCounter = 0;
                // A null or empty MidiName becomes an empty string, so midi-name is always
                // written, possibly with no text.
                var midiInstrumentName = !string.IsNullOrEmpty(p.MidiInstrument[instrCounter].MidiName)
                    ? p.MidiInstrument[instrCounter].MidiName : string.Empty;
                var midiInstrumentId = !string.IsNullOrEmpty(p.MidiInstrument[instrCounter].MidiProgram)
                    ? p.MidiInstrument[instrCounter].MidiProgram : string.Empty;
                var volume = p.MidiInstrument[instrCounter].Volume.ToString();
                var pan = p.MidiInstrument[instrCounter].Pan.ToString();

                XmlNode midiInstrumentNode = WriteNode(xmlDoc, xmlParent, "midi-instrument");
                // The id joins the part Id with an instrument suffix: part "P2" gives "P2-I1".
                // This is the same id the score instrument gets, so the two entries refer to the
                // same instrument.
                WriteAttribute(xmlDoc, midiInstrumentNode,
                    "id", p.Id + "-I" + (instrCounter + 1));
                WriteNode(xmlDoc, midiInstrumentNode, "midi-name",
                    midiInstrumentName);
                WriteNode(xmlDoc, midiInstrumentNode, "midi-program",
                    midiInstrumentId);
                WriteNode(xmlDoc, midiInstrumentNode, "volume", volume);
                WriteNode(xmlDoc, midiInstrumentNode, "pan", pan);
            }
        }

        /// <summary>
        /// Like the MIDI writer, this looks only at the first ScoreInstrument entry and writes
        /// nothing unless that entry has a non-empty InstrumentName.
        /// </summary>
        private static void WriteScoreInstrumentForPart(XmlDocument xmlDoc, Part p, XmlNode xmlParent)
        {
            if (p.ScoreInstrument != null && p.ScoreInstrument.Length > 0 && p.ScoreInstrument[0] != null &&
                !string.IsNullOrEmpty(p.ScoreInstrument[0].InstrumentName))
            {
                int instrCounter = 0;

                XmlNode scoreInstrumentNode = WriteNode(xmlDoc, xmlParent, "score-instrument");
                WriteAttribute(xmlDoc, scoreInstrumentNode,
                    "id", p.Id + "-I" + (instrCounter + 1));
                WriteNode(xmlDoc, scoreInstrumentNode, "instrument-name",
                    p.ScoreInstrument[instrCounter].InstrumentName);
            }
        }

        /// <summary>
        /// Returns an <see cref="XmlDocument"/> object that represents score.
        /// </summary>
        /// <param name="score">The score to write.</param>  
        public static XmlDocument ScoreToXmlDocument(Score score)
        {
            // Ids must be assigned before anything else, because both the score-part and part
            // elements and the instrument ids read p.Id.
            AssignIdToEachPart(score);

            // Xml Document
            XmlDocument xmlDoc = new XmlDocument();
            // declaration
            XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-16", "no");
            // The declaration has to be the first child of the document, ahead of the doctype and
            // the root element.
            xmlDoc.AppendChild(xmlDeclaration);
            // Document Type
            XmlDocumentType docType = xmlDoc.CreateDocumentType("score-partwise", null, null, null);
            // The doctype names score-partwise but has no public or system identifier.
            xmlDoc.AppendChild(docType);
            // Score - partwise
            XmlElement scorePartwiseElement = xmlDoc.CreateElement("score-partwise");
            WriteAttribute(xmlDoc, scorePartwiseElement, "version", XML_VERSION);
            xmlDoc.AppendChild(scorePartwiseElement);

            // movement-title is optional in the output: a null or empty title leaves it out.
            if (!String.IsNullOrEmpty(score.MovementTitle))
                WriteNode(xmlDoc, scorePartwiseElement, "movement-title", score.MovementTitle);
            
            #region

            // The single part-list comes before every part element because the loop below appends
            // each part after it on the root.
            XmlNode partlistNode = WriteNode(xmlDoc, scorePartwiseElement, "part-list");

            // Write information in the metdata for each part
            foreach (Part p in score.Parts)
            {
                // Reset for each part, so staff details are written once per part, into the first
                // measure that reaches the check at the end of the loop.
                bool staffDetailsWritten = false;
                XmlNode scorePartNode = WriteNode(xmlDoc, partlistNode, "score-part");
                WriteAttribute(xmlDoc, scorePartNode, "id", p.Id);
                WriteNode(xmlDoc, scorePartNode, "part-name", p.PartName.Value);
                // The part element goes on the root while its score-part entry goes in part-list,
                // and both share the same id.
                XmlNode partNode = WriteNode(xmlDoc, scorePartwiseElement, "part");
                WriteAttribute(xmlDoc, partNode, "id", p.Id);

                // Score instrument is written before MIDI instrument because both are appended to
                // score-part and their order becomes the child order.
                WriteScoreInstrumentForPart(xmlDoc, p, scorePartNode);
                WriteMidiInstrumentForPart(xmlDoc, p, scorePartNode);

                // Measure numbers restart at 1 in every part and count measures in list order, not
                // any number stored on the measure.
                int measureCounter = 1;
                foreach (Measure measure in p.Measures)
                {
                    // measure
                    XmlNode measureNode = WriteNode(xmlDoc, partNode, "measure");
                    WriteAttribute(xmlDoc, measureNode, "number", measureCounter.ToString());

                    #region Note Attributes
                    // attributes
                    XmlNode attributesNode = WriteNode(xmlDoc, measureNode, "attributes");
                    // An attributes block with divisions, key, time and staves is written at the
                    // start of every measure, even when nothing changed from the previous one.
                    WriteNode(xmlDoc, attributesNode, "divisions", measure.Attributes.Divisions.ToString());
                    // key
                    XmlNode keyNode = WriteNode(xmlDoc, attributesNode, "key");
                    WriteNode(xmlDoc, keyNode, "fifths", measure.Attributes.Key.Fifths.ToString());
                    string modeAsString = measure.Attributes.Key.Mode;
                    // A null or empty mode is written as "none" instead of leaving the mode
                    // element out.
                    if (string.IsNullOrEmpty(modeAsString)) { modeAsString = "none"; }
                    WriteNode(xmlDoc, keyNode, "mode", modeAsString);
                    // time
                    XmlNode timeNode = WriteNode(xmlDoc, attributesNode, "time");
                    WriteNode(xmlDoc, timeNode, "beats", measure.Attributes.Time.Beats.ToString());
                    WriteNode(xmlDoc, timeNode, "beat-type", measure.Attributes.Time.BeatType.ToString());
                    // staves
                    WriteNode(xmlDoc, attributesNode, "staves", measure.Attributes.Staves.ToString());
                    #endregion

                    // The rehearsal direction comes right after attributes and before any note,
                    // harmony or other element of the measure.
                    if (measure.RehearsalMark != null)
                    {
                        XmlNode directionNode = WriteNode(xmlDoc, measureNode, "direction");
                        XmlNode dirTypeNode = WriteNode(xmlDoc, directionNode, "direction-type");
                        WriteNode(xmlDoc, dirTypeNode, "rehearsal", measure.RehearsalMark);
                    }

                    // constituents of measure
                    foreach (var item in measure.MeasureElements)
                    {
                        // Each item is tested against every type below in turn, so one item could
                        // produce several elements if it matched more than one test.
                        Note noteEvent = item as Note;
                        if (noteEvent != null)
                        {
                            XmlNode noteNode = WriteNode(xmlDoc, measureNode, "note");
                            // The helpers write the chord marker, pitch, rest, duration, tie,
                            // voice, type, dot, accidental, time-modification, stem, notehead,
                            // staff and beam in that order, so reordering the calls reorders the
                            // XML.
                            WriteChord(noteEvent, xmlDoc, noteNode);
                            WriteNotePitch(noteEvent, xmlDoc, noteNode);
                            WriteRestOpening(noteEvent, xmlDoc, noteNode);
                            WriteDuration(noteEvent, xmlDoc, noteNode);
                            WriteTieStart(noteEvent, xmlDoc, noteNode);
                            WriteVoice(noteEvent, xmlDoc, noteNode);
                            WriteGraphicDurationType(noteEvent, xmlDoc, noteNode);
                            WriteDots(noteEvent, xmlDoc, noteNode);
                            WriteGraphicNoteAccidental(noteEvent, xmlDoc, noteNode);
                            WriteTimeMod(noteEvent, xmlDoc, noteNode);
                            WriteGraphicNoteStem(noteEvent, xmlDoc, noteNode);
                            WriteGraphicNoteHeadAndStem(noteEvent, xmlDoc, noteNode);
                            WriteNode(xmlDoc, noteNode, "staff", MusicXmlIndexHelper.ToMusicXmlIndex(noteEvent.Staff).ToString());
                            WriteBeams(noteEvent, xmlDoc, noteNode);
                            // Starts as null; the first technical item of this note to need it
                            // creates the notations and technical elements, and later items reuse
                            // them.
                            XmlNode technicalElement = null;

                            // Guitar/Bass specific notations
                            if (noteEvent.Bend != null)
                            {
                                // A bend, fingering, string and fret, and hammer-on or pull-off
                                // each go under the same technical element, so each one checks
                                // whether it must be created first.
                                if (technicalElement == null)
                                {
                                    XmlNode notationElement = WriteNode(xmlDoc, noteNode, "notations");
                                    technicalElement = WriteNode(xmlDoc, notationElement, "technical");
                                }
                                XmlNode bendNode = WriteNode(xmlDoc, technicalElement, "bend");
                                WriteNode(xmlDoc, bendNode, "bend-alter", noteEvent.Bend.BendAlter.ToString());
                                // BendType is optional; when set, it adds an empty pre-bend or
                                // release element after bend-alter.
                                if (noteEvent.Bend.BendType != null)
                                {
                                    WriteNode(xmlDoc, bendNode, 
                                        noteEvent.Bend.BendType == SpecialBendTypeSpecifier.PreBend ? "pre-bend" : "release", 
                                        string.Empty);
                                }
                            }

                            if( noteEvent.Finger != null )
                            {
                                // A Finger value that maps to no number writes nothing and creates
                                // no notations element.
                                var fret = GetXmlFretDigits(noteEvent.Finger);
                                if (fret.HasValue)
                                {
                                    if (technicalElement == null)
                                    {
                                        XmlNode notationElement = WriteNode(xmlDoc, noteNode, "notations");
                                        technicalElement = WriteNode(xmlDoc, notationElement, "technical");
                                    }

                                    WriteNode(xmlDoc, technicalElement, "fingering", fret.ToString());
                                }
                            }

                            if( noteEvent.StringAndFret != null )
                            {
                                // StringIndex is held zero-based but MusicXML counts strings from
                                // one, so index 0 is written as string 1; the fret number is
                                // written unchanged.
                                if (technicalElement == null)
                                {
                                    XmlNode notationElement = WriteNode(xmlDoc, noteNode, "notations");
                                    technicalElement = WriteNode(xmlDoc, notationElement, "technical");
                                }

                                // Save OneBased index
                                WriteNode(xmlDoc, technicalElement, "string", (noteEvent.StringAndFret.StringIndex + 1).ToString());
                                WriteNode(xmlDoc, technicalElement, "fret", noteEvent.StringAndFret.Fret.ToString());
                            }

                            // Each connector is handled on its own, and a note can carry several,
                            // each with its own number and start or stop type.
                            if (noteEvent.NoteConnectors != null)
                            {
                                foreach (NoteConnector noteConnector in noteEvent.NoteConnectors)
                                {
                                    // Hammer-ons and pull-offs go under technical, with the
                                    // element name taken from the style.
                                    if (noteConnector.IsHammerOnOrPullOff())
                                    {
                                        if (technicalElement == null)
                                        {
                                            XmlNode notationElement = WriteNode(xmlDoc, noteNode, "notations");
                                            technicalElement = WriteNode(xmlDoc, notationElement, "technical");
                                        }
                                        XmlNode hammerOnNode = WriteNode(xmlDoc, technicalElement, NoteConnector.ToXmlString(noteConnector.Style), string.Empty);
                                        WriteAttribute(xmlDoc, hammerOnNode, "number",
                                            noteConnector.Number.ToString());
                                        WriteAttribute(xmlDoc, hammerOnNode, "type",
                                            NoteConnector.ToXmlString(noteConnector.Type));
                                    }

                                    // A slide is not a technical item: it goes straight under
                                    // notations, next to technical rather than inside it.
                                    if (noteConnector.Style == NoteConnector.ConnectorStyle.Slide)
                                    {

                                            // Reuses the note's first existing notations child,
                                            // such as one already created for technical items, and
                                            // creates one only when none exists.
                                            XmlNode notationElement = noteNode.SelectSingleNode("notations");
                                            if (notationElement == null)
                                            {
                                                notationElement = WriteNode(xmlDoc, noteNode, "notations");
                                            }
                                            XmlNode connectorNode = WriteNode(xmlDoc, notationElement, NoteConnector.ToXmlString(noteConnector.Style), string.Empty);
                                            WriteAttribute(xmlDoc, connectorNode, "number",
                                                noteConnector.Number.ToString());
                                            WriteAttribute(xmlDoc, connectorNode, "type",
                                                NoteConnector.ToXmlString(noteConnector.Type));
                                    }
                                }
                            }
                        }

                        // A harmony writes root, kind and optional bass, with the step text
                        // produced by DisplayString.
                        HarmonyEvent harmonyEvent = item as HarmonyEvent;
                        if (harmonyEvent != null)
                        {
                            XmlNode harmonyNode = WriteNode(xmlDoc, measureNode, "harmony");

                            // Handle Harmony root
                            XmlNode rootNode = WriteNode(xmlDoc, harmonyNode, "root");
                            WriteNode(xmlDoc, rootNode, "root-step", MusicXMLUtilsExtensions.DisplayString(harmonyEvent.Harmony.RootPitch.Step));
                            // A root with an alter of 0 gets no root-alter element; 1 or -1 is
                            // written as given.
                            if (harmonyEvent.Harmony.RootPitch.Alter != 0) // Zero alter is not necessary to be written
                            {
                                WriteNode(xmlDoc, rootNode, "root-alter", harmonyEvent.Harmony.RootPitch.Alter.ToString());
                            }

                            // Write harmony content kind
                            WriteNode(xmlDoc, harmonyNode, "kind", Utilities.GetChordTypeMusicXmlString(harmonyEvent.Harmony.ChordType));

                            // Handle harmony bass
                            if (harmonyEvent.Harmony.BassPitch != null)
                            {
                                XmlNode bassNode = WriteNode(xmlDoc, harmonyNode, "bass");
                                WriteNode(xmlDoc, bassNode, "bass-step", MusicXMLUtilsExtensions.DisplayString(harmonyEvent.Harmony.BassPitch.Step));
                                if (harmonyEvent.Harmony.BassPitch.Alter != 0)
                                {
                                    WriteNode(xmlDoc, bassNode, "bass-alter", harmonyEvent.Harmony.BassPitch.Alter.ToString()); 
                                }
                            }
                        }

                        // A tempo change becomes a directive direction placed above the staff,
                        // holding a metronome mark.
                        if (item is MusicChangeEvent<Tempo>)
                        {
                            XmlNode directionNode = WriteNode(xmlDoc, measureNode, "direction");
                            WriteAttribute(xmlDoc, directionNode, "placement", "above");
                            WriteAttribute(xmlDoc, directionNode, "directive",
                                "yes");
                            XmlNode directionTypeNode = WriteNode(xmlDoc, directionNode,
                                "direction-type");

                            var tempoEvent = item as MusicChangeEvent<Tempo>;

                            XmlNode metronomeNode = WriteNode(xmlDoc, directionTypeNode,
                                "metronome");

                            WriteNode(xmlDoc, metronomeNode, "beat-unit",
                                EnumHelpers.GetXmlEnumAttributeValueFromEnum(tempoEvent.ChangedProperty.BeatUnit.GraphicNoteType));

                            // One empty beat-unit-dot is written per dot, so a dotted quarter beat
                            // unit gives one dot element before per-minute.
                            for (int i = 0; i < tempoEvent.ChangedProperty.BeatUnit.DotCount; i++)
                            {
                                WriteNode(xmlDoc, metronomeNode, "beat-unit-dot");
                            }
                            WriteNode(xmlDoc, metronomeNode, "per-minute", tempoEvent.ChangedProperty.BeatsPerMinute.ToString());
                        }

                        // A backup is written with just its duration.
                        if (item is Backup)
                        {
                            Backup backup = item as Backup;
                            XmlNode backupNode = WriteNode(xmlDoc, measureNode, "backup");
                            WriteNode(xmlDoc, backupNode, "duration", backup.Duration.ToString());
                        }

                        // A clef change is written inside an attributes element rather than as a
                        // direction.
                        var clefEvent = item as MusicChangeEvent<MusicXMLUtils.Structure.Clef>;
                        if (clefEvent != null)
                        {
                            XmlNode attributesNodeForNote = null;
                            // A clef at tick 0 joins the attributes block written at the top of
                            // the measure, found by SelectSingleNode. A later clef gets its own
                            // new attributes element at its position among the measure's children.
                            if (clefEvent.OnsetTick == 0)
                            {
                                attributesNodeForNote = measureNode.SelectSingleNode("attributes");
                            }
                            else
                            {
                                attributesNodeForNote = WriteNode(xmlDoc, measureNode, "attributes");
                            }

                            // The staff number for the clef's number attribute comes from
                            // MusicXmlIndexHelper, which turns the event into MusicXML's staff
                            // numbering.
                            WriteSingleClef(clefEvent.ChangedProperty, MusicXmlIndexHelper.GetXmlStaffIndex(clefEvent), xmlDoc, attributesNodeForNote);
                        }

                        // An octave shift becomes a direction whose octave-shift carries the type
                        // text (up, down or stop) and the size text (8 or 15), both from the enum
                        // extension methods.
                        if (item is MusicChangeEvent<OctaveShift>)
                        {
                            OctaveShift shift = ((MusicChangeEvent<OctaveShift>)item).ChangedProperty;

                            XmlNode directionNode = WriteNode(xmlDoc, measureNode, "direction");
                            XmlNode directionTypeNode = WriteNode(xmlDoc, directionNode,
                                "direction-type");

                            XmlNode octaveShiftNode = WriteNode(xmlDoc, directionTypeNode,
                                "octave-shift");

                            WriteAttribute(xmlDoc, octaveShiftNode, "type",
                                shift.Type.GetXmlString());
                            WriteAttribute(xmlDoc, octaveShiftNode, "size",
                                shift.Amount.GetXmlString());

                            // The staff element goes after direction-type inside direction,
                            // matching MusicXML's order for direction children.
                            WriteNode(xmlDoc, directionNode, "staff", MusicXmlIndexHelper.GetXmlStaffIndex((MusicChangeEvent<OctaveShift>)item));
                        }
                    }

                    // Staff details are written only when there is at least one tuning entry and
                    // none has been written for this part yet. They go into this measure's top
                    // attributes block, after staves.
                    if (p.StaffDetails != null && p.StaffDetails.StaffTuning != null && p.StaffDetails.StaffTuning.Length > 0 && !staffDetailsWritten)
                    {
                        XmlNode staffDetailsNode = WriteNode(xmlDoc, attributesNode, "staff-details");
                        // The staff-lines count is the number of tuning entries, so six tunings
                        // give six lines.
                        WriteNode(xmlDoc, staffDetailsNode, "staff-lines", p.StaffDetails.StaffTuning.Length.ToString());

                        for (int i = 0; i < p.StaffDetails.StaffTuning.Length; i++)
                        {
                            XmlNode staffTuningNode = WriteNode(xmlDoc, staffDetailsNode,
                                "staff-tuning");

                            MusicXMLUtils.Structure.StaffTuning staffTuning = p.StaffDetails.StaffTuning[i];
                            WriteAttribute(xmlDoc, staffTuningNode, "line",
                                staffTuning.Line);
                            WriteNode(xmlDoc, staffTuningNode, "tuning-step",
                                staffTuning.TuningStep.ToString());

                            // A tuning-alter of 0 is left out.
                            if (staffTuning.TuningAlter != 0) // Zero is not necessary to write
                            {
                                WriteNode(xmlDoc, staffTuningNode,
                                    "tuning-alter",
                                    staffTuning.TuningAlter.ToString());
                            }

                            // Concatenating with an empty string turns the octave value into text.
                            WriteNode(xmlDoc, staffTuningNode, "tuning-octave",
                                staffTuning.TuningOctave + string.Empty);
                        }

                        if (!string.IsNullOrEmpty(p.StaffDetails.Capo))
                        {
                            WriteNode(xmlDoc, staffDetailsNode, "capo", p.StaffDetails.Capo);
                        }

                        // Setting the flag stops every later measure of the part from writing
                        // staff details again.
                        staffDetailsWritten = true;
                    }

                    // Incremented after the measure's elements so that every measure gets the next
                    // number.
                    ++measureCounter;
                }
            }
            #endregion
                        
            // The returned document is not yet bytes; pass it to XmlDocumentToByteArray to get
            // them.
            return xmlDoc;
        }

        /// <summary>
        /// The chord element is an empty marker and is written only when Chord is true, as the
        /// first child of the note.
        /// </summary>
        private static void WriteChord(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.Chord)
            {
                WriteNode(xmlDoc, xmlParent, "chord");
            }
        }

        /// <summary>
        /// No pitch element is written when NotePitch is null, as with a rest.
        /// </summary>
        private static void WriteNotePitch(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.NotePitch != null)
            {
                XmlNode pitchNode = WriteNode(xmlDoc, xmlParent, "pitch");
                WriteNode(xmlDoc, pitchNode, "step", noteEvent.NotePitch.Step.DisplayString());

                // Alter is written only when AlterSpecified is set, so a pitch can leave out alter
                // entirely.
                if (noteEvent.NotePitch.AlterSpecified)
                {
                    WriteNode(xmlDoc, pitchNode, "alter", noteEvent.NotePitch.Alter.ToString());
                }

                WriteNode(xmlDoc, pitchNode, "octave", noteEvent.NotePitch.OctaveStr);
            }
        }

        /// <summary>
        /// A rest that fills the whole measure gets measure="yes" on the rest element.
        /// </summary>
        private static void WriteRestOpening(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.Rest)
            {
                XmlNode restNode = WriteNode(xmlDoc, xmlParent, "rest");
                if (noteEvent.FullMeasureRest)
                {
                    WriteAttribute(xmlDoc, restNode, "measure",
                        "yes");
                }
            }

        }

        /// <summary>
        /// Duration is written for every note, with no null check, using the note's duration value
        /// as its text.
        /// </summary>
        private static void WriteDuration(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            WriteNode(xmlDoc, xmlParent, "duration", noteEvent.Duration.ToString());
        }

        private static void WriteVoice(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            // Voice 0 writes no voice element.
            if (noteEvent.Voice != 0)
            {
                WriteNode(xmlDoc, xmlParent, "voice", noteEvent.Voice.ToString()); 
            }
            
        }

        private static void WriteGraphicDurationType(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.GraphicDuration != null)
            {
                var durationType =
                    EnumHelpers.GetXmlEnumAttributeValueFromEnum(noteEvent.GraphicDuration.GraphicNoteType);
                WriteNode(xmlDoc, xmlParent, "type", durationType);
            }
        }

        /// <summary>
        /// dotXMlElementName lets the same loop write dots under another element name; the callers
        /// here use the default "dot".
        /// </summary>
        private static void WriteDots(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent, string dotXMlElementName = "dot")
        {
            if (noteEvent.GraphicDuration != null)
            {
                for (int i = 0; i < noteEvent.GraphicDuration.DotCount; i++)
                {
                    WriteNode(xmlDoc, xmlParent, dotXMlElementName);
                }
            }
        }

        /// <summary>
        /// time-modification is written only when there is a graphic duration with a TimeModifier;
        /// three in the time of two gives actual-notes 3 and normal-notes 2.
        /// </summary>
        private static void WriteTimeMod(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.GraphicDuration != null && noteEvent.GraphicDuration.TimeModifier != null)
            {
                MusicXMLUtils.Structure.TimeModification timeModifier = noteEvent.GraphicDuration.TimeModifier;
                XmlNode timeModNode = WriteNode(xmlDoc, xmlParent, "time-modification");
                WriteNode(xmlDoc, timeModNode, "actual-notes", timeModifier.ActualNotes.ToString());
                WriteNode(xmlDoc, timeModNode, "normal-notes", timeModifier.NormalNotes.ToString());
            }
        }

        /// <summary>
        /// One tie element is written per entry in Ties, each with its type attribute.
        /// </summary>
        private static void WriteTieStart(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.Ties != null)
            {
                foreach (var tieEvent in noteEvent.Ties)
                {
                    string tieType = EnumHelpers.GetXmlEnumAttributeValueFromEnum(tieEvent.Type);
                    XmlNode tieNode = WriteNode(xmlDoc, xmlParent, "tie");
                    WriteAttribute(xmlDoc, tieNode, "type", tieType);
                }
            }
        }

        /// <summary>
        /// An accidental whose XML text is null or empty is skipped, not written as an empty
        /// element.
        /// </summary>
        private static void WriteGraphicNoteAccidental(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.NoteAccidental != null)
            {
               var content = GetStringFromAccidentalValue(noteEvent.NoteAccidental.Value);
                // This guards against an enum value that has no XML text.
                if( !string.IsNullOrEmpty(content) )
                    WriteNode(xmlDoc, xmlParent, "accidental", content);
            }
        }
        /// <summary>
        /// The stem element is written whenever NoteStem is set, with its text from
        /// GetStringFromStemValue.
        /// </summary>
        private static void WriteGraphicNoteStem(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.NoteStem !=  null)
            {
                WriteNode(xmlDoc, xmlParent, "stem",
                    GetStringFromStemValue(noteEvent.NoteStem));
            }
        }

        /// <summary>
        /// The notehead element is written whenever Head is set, so a Normal head gives an empty
        /// notehead element.
        /// </summary>
        private static void WriteGraphicNoteHeadAndStem(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.Head != null)
            {
                WriteNode(xmlDoc, xmlParent, "notehead",
                    GetStringFromNoteHead(noteEvent.Head));
            }
        }

        /// <summary>
        /// Each beam gets its own element, with the beam value as text and its level in the number
        /// attribute.
        /// </summary>
        private static void WriteBeams(Note noteEvent, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            if (noteEvent.Beams != null)
            {
                foreach (MusicXMLUtils.Structure.Beam beam in noteEvent.Beams)
                {
                    XmlNode beamNode = WriteNode(xmlDoc, xmlParent, "beam",
                        GetStringFromBeamValue(beam.Value));
                    WriteAttribute(xmlDoc, beamNode, "number", beam.Number + string.Empty);
                }
            }
        }

        /// <summary>
        /// The clef's sign comes from the sign's XML string, and clef-octave-change is written only
        /// when OctaveChange is not 0.
        /// </summary>
        private static void WriteSingleClef(MusicXMLUtils.Structure.Clef clef, string number, XmlDocument xmlDoc, XmlNode xmlParent)
        {
            XmlNode clefNode = WriteNode(xmlDoc, xmlParent, "clef");
            WriteAttribute(xmlDoc, clefNode, "number", number);
            WriteNode(xmlDoc, clefNode, "sign", clef.Sign.GetXmlClefSignString());
            WriteNode(xmlDoc, clefNode, "line", clef.Line.ToString());
            if (clef.OctaveChange != 0)
            {
                WriteNode(xmlDoc, clefNode, "clef-octave-change", clef.OctaveChange.ToString());
            }
        }

        /// <summary>
        /// Saves the Xml into a memory stream and transform the stream into a byte array for the convenience of writing it to the disk.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static byte[] XmlDocumentToByteArray(XmlDocument xmlDoc)
        {
            // Save writes the whole document into the stream, including the declaration, and
            // ToArray copies out its bytes; the encoding follows the UTF-16 declaration.
            var memStream = new MemoryStream();
            xmlDoc.Save(memStream);
            return memStream.ToArray();
        }

        #endregion
    }
}

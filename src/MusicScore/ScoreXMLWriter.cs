/*
 * Turns an in-memory Score into a MusicXML score-partwise XmlDocument, and turns a finished
 * document into bytes. CreateMusicXml first rewrites every part's Id, then for each part writes a
 * score-part entry under part-list and a part element under the root. It walks each part's
 * measures and, inside each measure, the MeasureElements in order, matching each element by type.
 * Small Add* builders append child nodes to the current measure or note node, so the order of the
 * calls sets the order of the output. Every node is created from the one XmlDocument passed down
 * as doc.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using MusicXMLUtils.Structure;
using UnityEngine;
using Utilities;
using Clef = MusicXMLUtils.Structure.Clef;

namespace MusicScore
{
    /// <summary>
    /// Score を musicxml に出力する.
    /// </summary>
    public static class ScoreXMLWriter
    {
        /// <summary>
        /// Node に attribute を追加する.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="node"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        static void AddAttribute(XmlDocument doc, XmlNode node, string name, string value)
        {
            // The attribute is created by doc, so doc must be the document that owns node. If node
            // already has an attribute of this name, XmlAttributeCollection.Append replaces it
            // instead of adding a duplicate.
            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            node.Attributes.Append(attr);
        }

        /// <summary>
        /// Element node を作成して, 親 node に child として付加する.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        /// <param name="name"></param>
        /// <param name="innerText"></param>
        /// <returns></returns>
        static XmlNode AddElement(XmlDocument doc, XmlNode parentNode, string name, string innerText = null)
        {
            // A null innerText leaves the element with no content. Empty markers such as chord,
            // rest, dot and beat-unit-dot are written this way.
            XmlElement element = doc.CreateElement(name);
            if (innerText != null)
            {
                element.InnerText = innerText;
            }
            // Appending to the end is what fixes sibling order, so every caller's sequence of
            // calls becomes the sequence in the document.
            parentNode.AppendChild(element);
            // The new element is returned so callers can nest further children under it, as the
            // measure and note code does.
            return element;
        }

        /// <summary>
        /// Score.xsd の notehead-value に対応する文字列.
        /// </summary>
        /// <param name="head"></param>
        /// <returns></returns>
        static string ToNoteHeadString(NoteHead? head)
        {
            // A null head gives the empty string instead of throwing.
            if (!head.HasValue)
            {
                return string.Empty;
            }
            // Only NoteHead.X has a mapping. Every other value also yields the empty string, and
            // AddNotehead still writes a notehead element, which then has no text.
            switch (head)
            {
                case NoteHead.X:
                    return "x";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Score.xsd の stem-value に対応する文字列.
        /// </summary>
        /// <param name="stem"></param>
        /// <returns></returns>
        static string ToStemString(StemValue? stem)
        {
            if (!stem.HasValue)
            {
                return string.Empty;
            }
            switch (stem)
            {
                case StemValue.up:
                    return "up";
                case StemValue.down:
                    return "down";
                case StemValue.@double:
                    return "double";
                case StemValue.none:
                    return "none";
            }

            // Reached only for values outside the four listed cases, which all fall back to
            // "none".
            return "none";
        }

        /// <summary>
        /// Maps a Fingering to a MusicXML fingering digit: NoThumb is 0, Thumb is 1, First is 2,
        /// and so on up to Fourth at 5. For example, Fingering.Second is written as "3". A null
        /// argument or any unlisted value returns null, and the caller then writes no fingering
        /// element.
        /// </summary>
        static int? ToFingeringNumber(Fingering? fingering)
        {
            switch (fingering)
            {
                case Fingering.NoThumb:
                    return 0;
                case Fingering.Thumb:
                    return 1;
                case Fingering.First:
                    return 2;
                case Fingering.Second:
                    return 3;
                case Fingering.Third:
                    return 4;
                case Fingering.Fourth:
                    return 5;
            }

            return null;
        }

        /// <summary>
        /// Score.xsd の accidental-value に対応する文字列.
        /// </summary>
        /// <param name="accidental"></param>
        /// <returns></returns>
        static string ToAccidentalString(AccidentalValue accidental)
        {
            // The text is whatever GetXmlEnumAttributeValueFromEnum yields for the member.
            // AddAccidental drops the element when that text is empty.
            return accidental.GetXmlEnumAttributeValueFromEnum();
        }

        /// <summary>
        /// Score.xsd の beam-value に対応する文字列.
        /// </summary>
        /// <param name="beam"></param>
        /// <returns></returns>
        static string ToBeamString(BeamValue beam)
        {
            // Same lookup as for accidentals. The result becomes the text of each beam element.
            return beam.GetXmlEnumAttributeValueFromEnum();
        }

        /// <summary>
        /// xml 出力前のパート ID を整理する.
        /// </summary>
        /// <param name="score"></param>
        static void RenumberPartIds(Score score)
        {
            // Ids are assigned in the order of score.Parts, so three parts become "P1", "P2" and
            // "P3". This overwrites the Id on the caller's Score. Every id written later
            // (score-part, part and the "-I1" instrument ids) is read from part.Id after this
            // step.
            int idNum = 1;
            foreach (var part in score.Parts)
            {
                part.Id = "P" + idNum;
                idNum++;
            }
        }

        /// <summary>
        /// midi-instrument を挿入する.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="part"></param>
        /// <param name="parentNode"></param>
        static void AddMidiInstrument(XmlDocument doc, Part part, XmlNode parentNode)
        {
            // Written only when the first MidiInstrument entry exists and has a non-empty
            // MidiProgram. Entries after index 0 are never read.
            if (part.MidiInstrument != null && part.MidiInstrument.Length > 0 && part.MidiInstrument[0] != null &&
                !string.IsNullOrEmpty(part.MidiInstrument[0].MidiProgram))
            {
                // Fixed at 0. It selects the only instrument handled and also produces the "-I1"
                // suffix of the id.
                int INum = 0; // その part の instrument 番号.
                string midiName = !string.IsNullOrEmpty(part.MidiInstrument[INum].MidiName) ? part.MidiInstrument[INum].MidiName : string.Empty;
                string midiProgram = !string.IsNullOrEmpty(part.MidiInstrument[INum].MidiProgram) ? part.MidiInstrument[INum].MidiProgram : string.Empty;
                // Volume and Pan are written as their ToString text, with no range check here.
                string volume = part.MidiInstrument[INum].Volume.ToString();
                string pan = part.MidiInstrument[INum].Pan.ToString();

                XmlNode midiInstNode = AddElement(doc, parentNode, "midi-instrument", null);
                // For part "P2" the id becomes "P2-I1". AddScoreInstrument builds the same id,
                // which is what ties the midi-instrument to its score-instrument.
                AddAttribute(doc, midiInstNode, "id", part.Id + "-I" + (INum + 1).ToString());
                AddElement(doc, midiInstNode, "midi-name", midiName);
                AddElement(doc, midiInstNode, "midi-program", midiProgram);
                AddElement(doc, midiInstNode, "volume", volume);
                AddElement(doc, midiInstNode, "pan", pan);
            }
        }

        /// <summary>
        /// score-instrument を挿入する.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="part"></param>
        /// <param name="parentNode"></param>
        static void AddScoreInstrument(XmlDocument doc, Part part, XmlNode parentNode)
        {
            // Written only when the first ScoreInstrument entry exists and has a non-empty
            // InstrumentName. Later entries are ignored.
            if (part.ScoreInstrument != null && part.ScoreInstrument.Length > 0 && part.ScoreInstrument[0] != null &&
                !string.IsNullOrEmpty(part.ScoreInstrument[0].InstrumentName))
            {
                int INum = 0; // その part の instrument の番号.
                                // instrument なので楽譜上に出力されるのはおかしいが, 他のソフトで開く際に必要とするようなので挿入しておく.
                XmlNode scoreInstNode = AddElement(doc, parentNode, "score-instrument", null);
                // Uses the same id pattern as AddMidiInstrument, for example "P1-I1" for the first
                // part.
                AddAttribute(doc, scoreInstNode, "id", part.Id + "-I" + (INum + 1).ToString());
                AddElement(doc, scoreInstNode, "instrument-name", part.ScoreInstrument[INum].InstrumentName);
            }
        }

        /// <summary>
        /// Written as the version attribute of the score-partwise root.
        /// </summary>
        const string MusicXmlVersion = "3.0";

        /// <summary>
        /// Score から musicxml を生成する.
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        public static XmlDocument CreateMusicXml(Score score)
        {
            // Must run before any node is built, because all the ids written below come from
            // part.Id.
            RenumberPartIds(score);

            XmlDocument xml = new XmlDocument();

            // xml 宣言.
            var xmldecl = xml.CreateXmlDeclaration("1.0", "UTF-16", "no");
            // The declaration names UTF-16. XmlDocument.Save to a stream, as in ToByteArray,
            // encodes using that declared encoding.
            xml.AppendChild(xmldecl);

            // doctype 宣言.
            var doctype = xml.CreateDocumentType("score-partwise", null, null, null);
            // The doctype carries only the root name, because its public id, system id and
            // internal subset are all null.
            xml.AppendChild(doctype);

            // root element.
            var root = xml.CreateElement("score-partwise");
            AddAttribute(xml, root, "version", MusicXmlVersion);
            // XmlDocument requires the doctype to come before the root element, so the
            // declaration, the doctype and the root must be appended in this order.
            xml.AppendChild(root);

            // movement-title.
            if (!string.IsNullOrEmpty(score.MovementTitle))
            {
                // Omitted entirely when the title is null or empty.
                AddElement(xml, root, "movement-title", score.MovementTitle);
            }

            // part-list.

            XmlNode partlist = AddElement(xml, root, "part-list");
            // One pass per part fills two places: a score-part under part-list and a part under
            // the root. Because part-list was appended first, it comes before every part element.
            foreach (var part in score.Parts)
            {
                // Reset for each part. Together with the check after the element loop, this puts
                // staff-details only into the attributes of a part's first measure.
                bool staffDetailsWritten = false;

                // score-part を作る.
                XmlNode scorePartNode = AddElement(xml, partlist, "score-part");
                AddAttribute(xml, scorePartNode, "id", part.Id);
                // PartName is dereferenced without a null check, so every part needs one.
                AddElement(xml, scorePartNode, "part-name", part.PartName.Value);

                // part を作る.
                XmlNode partNode = AddElement(xml, root, "part");
                AddAttribute(xml, partNode, "id", part.Id);
                // score-instrument is appended before midi-instrument, the order MusicXML gives
                // them inside score-part.
                AddScoreInstrument(xml, part, scorePartNode);
                // Both instrument builders return without writing anything when their first array
                // entry is missing or has no name or program.
                AddMidiInstrument(xml, part, scorePartNode);

                // measure を作る.
                int measureNumber = 1; // 小節番号.
                // Measures are written in list order. Each gets the next number from
                // measureNumber, starting again at 1 for every part.
                foreach (Measure measure in part.Measures)
                {
                    XmlNode measureNode = AddElement(xml, partNode, "measure");
                    // Numbers count up from 1 within the part, so the third measure gets
                    // number="3" whatever the Measure itself holds.
                    AddAttribute(xml, measureNode, "number", measureNumber.ToString());

                    // Every measure gets a full attributes block (divisions, key, time, staves),
                    // even when nothing changed. A clef at tick 0 and the part's staff-details are
                    // appended to this same node later.
                    XmlNode attributesNode = AddElement(xml, measureNode, "attributes");
                    AddElement(xml, attributesNode, "divisions", measure.Attributes.Divisions.ToString());

                    XmlNode keyNode = AddElement(xml, attributesNode, "key");
                    AddElement(xml, keyNode, "fifths", measure.Attributes.Key.Fifths.ToString());
                    string mode = measure.Attributes.Key.Mode;
                    // A null or empty mode is written as "none", so the key element always
                    // contains both fifths and mode.
                    if (string.IsNullOrEmpty(mode))
                    {
                        mode = "none";
                    }
                    AddElement(xml, keyNode, "mode", mode);

                    XmlNode timeNode = AddElement(xml, attributesNode, "time");
                    AddElement(xml, timeNode, "beats", measure.Attributes.Time.Beats.ToString());
                    AddElement(xml, timeNode, "beat-type", measure.Attributes.Time.BeatType.ToString());
                    // staves is added right after time, which leaves any clef and staff-details to
                    // follow it inside the block.
                    AddElement(xml, attributesNode, "staves", measure.Attributes.Staves.ToString());

                    // The rehearsal direction is appended right after attributes, so it comes
                    // before all of the measure's elements.
                    if (measure.RehearsalMark != null)
                    {
                        XmlNode rehearsalDirectionNode = AddElement(xml, measureNode, "direction");
                        XmlNode rehearsalDirectionTypeNode = AddElement(xml, rehearsalDirectionNode, "direction-type");
                        AddElement(xml, rehearsalDirectionTypeNode, "rehearsal", measure.RehearsalMark);
                    }

                    // Measure の要素の 順番通りに出力する.
                    foreach (var element in measure.MeasureElements)
                    {
                        // note.
                        Note note = element as Note;
                        // Each type test below is a separate if rather than an else, and an
                        // element that matches none of them writes nothing.
                        if (note != null)
                        {
                            // The builder calls run in MusicXML's required child order for note.
                            // Each builder writes nothing when its data is absent.
                            XmlNode noteNode = AddElement(xml, measureNode, "note");
                            AddChord(note, xml, noteNode);
                            AddPitch(note, xml, noteNode);
                            AddRest(note, xml, noteNode);
                            AddDuration(note, xml, noteNode);
                            AddTies(note, xml, noteNode);
                            AddVoice(note, xml, noteNode);
                            AddType(note, xml, noteNode);
                            AddDots(note, xml, noteNode);
                            AddAccidental(note, xml, noteNode);
                            AddTimeModification(note, xml, noteNode);
                            AddStem(note, xml, noteNode);
                            AddNotehead(note, xml, noteNode);
                            // The note's Staff is converted by MusicXmlIndexHelper.ToMusicXmlIndex
                            // and written after notehead and before the beams.
                            AddElement(xml, noteNode, "staff", MusicXmlIndexHelper.ToMusicXmlIndex(note.Staff).ToString());
                            AddBeams(note, xml, noteNode);

                            // notations
                            XmlNode notationsNode = null;
                            // notations and technical are created lazily by whichever of bend,
                            // fingering, string/fret or hammer-on/pull-off comes first. The null
                            // checks on technicalNode keep a single notations/technical pair per
                            // note.
                            XmlNode technicalNode = null;

                            // ベンド
                            if (note.Bend != null)
                            {
                                if (technicalNode == null)
                                {
                                    notationsNode = AddElement(xml, noteNode, "notations");
                                    technicalNode = AddElement(xml, notationsNode, "technical"); // 現状使用している技法は technical のみなので、ここで生成する
                                }

                                XmlNode bendNode = AddElement(xml, technicalNode, "bend");
                                // bend-alter is written from BendAlter's ToString text.
                                AddElement(xml, bendNode, "bend-alter", note.Bend.BendAlter.ToString());

                                if(note.Bend.BendType != null)
                                {
                                    // A BendType of Pre writes an empty pre-bend element, and any
                                    // other non-null BendType writes release. A null BendType
                                    // writes neither.
                                    AddElement(xml, bendNode, (note.Bend.BendType == SpecialBendTypeSpecifier.Pre) ? "pre-bend" : "release", string.Empty);
                                }
                            }

                            int? fingeringNumber;
                            if (note.Finger != null)
                            {
                                // fingeringNumber stays null for values ToFingeringNumber does not
                                // map, and then no technical node is forced into existence.
                                fingeringNumber = ToFingeringNumber(note.Finger);
                                if (fingeringNumber.HasValue)
                                {
                                    if (technicalNode == null)
                                    {
                                        notationsNode = AddElement(xml, noteNode, "notations");
                                        technicalNode = AddElement(xml, notationsNode, "technical"); // 現状使用している技法は technical のみなので、ここで生成する
                                    }
                                    AddElement(xml, technicalNode, "fingering", fingeringNumber.ToString());
                                } 
                            }

                            if (note.StringAndFret != null)
                            {
                                if (technicalNode == null)
                                {
                                    notationsNode = AddElement(xml, noteNode, "notations");
                                    technicalNode = AddElement(xml, notationsNode, "technical"); // 現状使用している技法は technical のみなので、ここで生成する
                                }
                                // StringIndex is offset by one, so index 0 is written as string
                                // "1". fret follows as its plain value.
                                AddElement(xml, technicalNode, "string", (note.StringAndFret.StringIndex + 1).ToString());
                                AddElement(xml, technicalNode, "fret", note.StringAndFret.Fret.ToString());
                            }

                            // NoteConnector によるスラー, ハンマリングオン, プリングオフ
                            if (note.NoteConnectors != null)
                            {
                                // Connectors are written in list order. The hammer-on/pull-off
                                // test and the slur test are independent, so each one is checked
                                // for every connector.
                                foreach (var connector in note.NoteConnectors)
                                {
                                    if (connector.IsHammerOnOrPullOff())
                                    {
                                        if (technicalNode == null)
                                        {
                                            notationsNode = AddElement(xml, noteNode, "notations");
                                            technicalNode = AddElement(xml, notationsNode, "technical"); // 現状使用している技法は technical のみなので、ここで生成する
                                        }
                                        // The element name comes from
                                        // NoteConnector.ToXmlString(connector.Style), and its
                                        // number and type attributes pair the start of the
                                        // connection with its end.
                                        XmlNode connectorNode = AddElement(xml, technicalNode, NoteConnector.ToXmlString(connector.Style), string.Empty);
                                        AddAttribute(xml, connectorNode, "number", connector.Number.ToString());
                                        AddAttribute(xml, connectorNode, "type", NoteConnector.ToXmlString(connector.Type));
                                    }

                                    // スラー
                                    if (connector.Style == NoteConnector.ConnectorStyle.Slur)
                                    {
                                        // 既存の notations タグがあれば使い回す
                                        XmlNode slurNotationsNode = noteNode.SelectSingleNode("notations") ?? AddElement(xml, noteNode, "notations");

                                        // Slurs go directly under notations, not under technical.
                                        // They follow any technical node already there, and they
                                        // reuse that notations node instead of adding a second
                                        // one.
                                        XmlNode tieOrSlurNode = AddElement(xml, slurNotationsNode, NoteConnector.ToXmlString(connector.Style), string.Empty);
                                        AddAttribute(xml, tieOrSlurNode, "number", connector.Number.ToString());
                                        AddAttribute(xml, tieOrSlurNode, "type", NoteConnector.ToXmlString(connector.Type));
                                    }
                                }
                            }
                        }

                        // harmony.
                        HarmonyEvent harmonyEvent = element as HarmonyEvent;
                        if (harmonyEvent != null)
                        {
                            // A harmony element is appended at the element's position in the
                            // measure, so it sits among the notes in the same order.
                            XmlNode harmonyNode = AddElement(xml, measureNode, "harmony");

                            XmlNode rootNode = AddElement(xml, harmonyNode, "root");
                            AddElement(xml, rootNode, "root-step", harmonyEvent.Harmony.RootPitch.Step.DisplayString());
                            // root-alter is omitted when Alter is 0. For example, an Alter of -1
                            // is written as "-1".
                            if (harmonyEvent.Harmony.RootPitch.Alter != 0)
                            {
                                AddElement(xml, rootNode, "root-alter", harmonyEvent.Harmony.RootPitch.Alter.ToString());
                            }

                            // The kind text comes from Utilities.GetChordTypeMusicXmlString for
                            // the chord type.
                            AddElement(xml, harmonyNode, "kind", Utilities.GetChordTypeMusicXmlString(harmonyEvent.Harmony.ChordType));
                            // bass is written only when the harmony has a BassPitch. Its alter is
                            // omitted at 0, in the same way as for the root.
                            if (harmonyEvent.Harmony.BassPitch != null)
                            {
                                XmlNode bassNode = AddElement(xml, harmonyNode, "bass");
                                AddElement(xml, bassNode, "bass-step", harmonyEvent.Harmony.BassPitch.Step.DisplayString());
                                if (harmonyEvent.Harmony.BassPitch.Alter != 0)
                                {
                                    AddElement(xml, bassNode, "bass-alter", harmonyEvent.Harmony.BassPitch.Alter.ToString());
                                }
                            }
                        }

                        // テンポ (metronome).
                        MusicChangeEvent<Tempo> tempoEvent = element as MusicChangeEvent<Tempo>;
                        if (tempoEvent != null)
                        {
                            XmlNode tempoDirectionNode = AddElement(xml, measureNode, "direction");
                            AddAttribute(xml, tempoDirectionNode, "placement", "above");
                            // The direction is marked placement="above" and directive="yes" for
                            // every tempo change.
                            AddAttribute(xml, tempoDirectionNode, "directive", "yes");

                            XmlNode tempoDirectionTypeNode = AddElement(xml, tempoDirectionNode, "direction-type");
                            XmlNode metronomeNode = AddElement(xml, tempoDirectionTypeNode, "metronome");
                            AddElement(xml, metronomeNode, "beat-unit", tempoEvent.ChangedProperty.BeatUnit.GraphicNoteType.GetXmlEnumAttributeValueFromEnum());
                            // Writes one beat-unit-dot per dot, so a DotCount of 2 gives two empty
                            // beat-unit-dot elements between beat-unit and per-minute. A DotCount
                            // of 0 gives none.
                            for (int dotCount = tempoEvent.ChangedProperty.BeatUnit.DotCount, dotIndex = 0; dotIndex < dotCount; dotIndex++)
                            {
                                AddElement(xml, metronomeNode, "beat-unit-dot", null);
                            }
                            AddElement(xml, metronomeNode, "per-minute", tempoEvent.ChangedProperty.BeatsPerMinute.ToString());
                        }

                        // backup.
                        Backup backup = element as Backup;
                        if (backup != null)
                        {
                            XmlNode backupNode = AddElement(xml, measureNode, "backup");
                            // Duration is read through the MeasureTickable cast, so the member
                            // defined on MeasureTickable is used.
                            AddElement(xml, backupNode, "duration", ((MeasureTickable)backup).Duration.ToString());
                        }

                        // attributes (Clef)
                        MusicChangeEvent<Clef> clefEvent = element as MusicChangeEvent<Clef>;
                        if (clefEvent != null)
                        {
                            XmlNode clefAttributesNode = null;
                            // A clef with OnsetTick 0 joins the measure's first attributes block,
                            // because SelectSingleNode returns the first child named attributes,
                            // and it lands after staves. A clef at any other tick gets its own
                            // attributes element at its place among the measure's elements.
                            if (clefEvent.OnsetTick == 0)
                            {
                                clefAttributesNode = measureNode.SelectSingleNode("attributes");
                            }
                            else
                            {
                                clefAttributesNode = AddElement(xml, measureNode, "attributes");
                            }

                            // The clef's number attribute is the staff index given by
                            // MusicXmlIndexHelper.GetXmlStaffIndex for this event.
                            AddClef(clefEvent.ChangedProperty, MusicXmlIndexHelper.GetXmlStaffIndex(clefEvent), xml, clefAttributesNode);
                        }

                        // direction (OctaveShift)
                        MusicChangeEvent<OctaveShift> octaveShiftEvent = element as MusicChangeEvent<OctaveShift>;
                        if (octaveShiftEvent != null)
                        {
                            var os = octaveShiftEvent.ChangedProperty;

                            XmlNode octaveDirectionNode = AddElement(xml, measureNode, "direction");
                            XmlNode octaveDirectionTypeNode = AddElement(xml, octaveDirectionNode, "direction-type");
                            XmlNode octaveShiftNode = AddElement(xml, octaveDirectionTypeNode, "octave-shift");
                            // The type and size attributes come from GetXmlString on the shift's
                            // Type and Amount.
                            AddAttribute(xml, octaveShiftNode, "type", os.Type.GetXmlString());
                            AddAttribute(xml, octaveShiftNode, "size", os.Amount.GetXmlString());
                            // staff is a child of direction, placed after direction-type, rather
                            // than a child of octave-shift.
                            AddElement(xml, octaveDirectionNode, "staff", MusicXmlIndexHelper.GetXmlStaffIndex(octaveShiftEvent));
                        }
                    }

                    // staff-details
                    if (part.StaffDetails != null && part.StaffDetails.StaffTuning != null && part.StaffDetails.StaffTuning.Length > 0 && !staffDetailsWritten)
                    {
                        // Appended after the element loop, so within the first measure's
                        // attributes it follows staves and any clef at tick 0, which is the order
                        // MusicXML gives them.
                        XmlNode staffDetailsNode = AddElement(xml, attributesNode, "staff-details");
                        // staff-lines equals the number of tuning entries, so a six-entry tuning
                        // writes 6 and then six staff-tuning elements.
                        AddElement(xml, staffDetailsNode, "staff-lines", part.StaffDetails.StaffTuning.Length.ToString());

                        for (int lineIndex = 0; lineIndex < part.StaffDetails.StaffTuning.Length; lineIndex++)
                        {
                            XmlNode staffTuningNode = AddElement(xml, staffDetailsNode, "staff-tuning"); // 1 stringずつ.
                            StaffTuning tuning = part.StaffDetails.StaffTuning[lineIndex];

                            // The line attribute is copied as given. Entries are written in array
                            // order, whatever their line values are.
                            AddAttribute(xml, staffTuningNode, "line", tuning.Line);
                            AddElement(xml, staffTuningNode, "tuning-step", tuning.TuningStep.ToString());
                            // tuning-alter is written only when non-zero, for example -1 for a
                            // flattened string. tuning-octave is always written.
                            if (tuning.TuningAlter != 0)
                            {
                                AddElement(xml, staffTuningNode, "tuning-alter", tuning.TuningAlter.ToString());
                            }
                            AddElement(xml, staffTuningNode, "tuning-octave", tuning.TuningOctave.ToString());
                        }

                        // capo is added after all tuning entries, and only when Capo is a
                        // non-empty string.
                        if (!string.IsNullOrEmpty(part.StaffDetails.Capo))
                        {
                            AddElement(xml, staffDetailsNode, "capo", part.StaffDetails.Capo);
                        }
                        // Set after the first qualifying measure, so later measures of the same
                        // part skip staff-details.
                        staffDetailsWritten = true;
                    }
                    // Incremented after all of the measure's content, so the next measure gets the
                    // next number.
                    measureNumber++;
                }
            }

            return xml;
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 和音かどうか.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddChord(Note note, XmlDocument doc, XmlNode parentNode)
        {
            // An empty chord element marks this note as sounding together with the note before it.
            if (note.Chord)
            {
                AddElement(doc, parentNode, "chord");
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 音高情報.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddPitch(Note note, XmlDocument doc, XmlNode parentNode)
        {
            // Rests have no NotePitch, so no pitch element is written for them.
            if (note.NotePitch != null)
            {
                XmlNode pitchNode = AddElement(doc, parentNode, "pitch");
                AddElement(doc, pitchNode, "step", note.NotePitch.Step.DisplayString());
                // alter is written only when AlterSpecified is set, so an explicit natural can
                // still be written as 0.
                if (note.NotePitch.AlterSpecified)
                {
                    AddElement(doc, pitchNode, "alter", note.NotePitch.Alter.ToString());
                }
                // octave is written from OctaveStr as it stands.
                AddElement(doc, pitchNode, "octave", note.NotePitch.OctaveStr);
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 休符情報.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddRest(Note note, XmlDocument doc, XmlNode parentNode)
        {
            if (note.Rest)
            {
                XmlNode restNode = AddElement(doc, parentNode, "rest");
                // measure="yes" is added only for a full-measure rest, and only when Rest is also
                // set.
                if (note.FullMeasureRest)
                {
                    AddAttribute(doc, restNode, "measure", "yes");
                }
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 音価を追加する.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddDuration(Note note, XmlDocument doc, XmlNode parentNode)
        {
            // Duration is read through the MeasureTickable cast, as for backup, and is written for
            // every note, including chord members and rests.
            AddElement(doc, parentNode, "duration", ((MusicScore.MeasureTickable)note).Duration.ToString());
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 声部を追加する.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddVoice(Note note, XmlDocument doc, XmlNode parentNode)
        {
            // A Voice of 0 omits the voice element.
            if (note.Voice != 0)
            {
                AddElement(doc, parentNode, "voice", note.Voice.ToString());
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// GraphicNoteType を追加する.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddType(Note note, XmlDocument doc, XmlNode parentNode)
        {
            if (note.GraphicDuration != null)
            {
                // The type text is the XML enum attribute value of GraphicNoteType.
                string noteType = note.GraphicDuration.GraphicNoteType.GetXmlEnumAttributeValueFromEnum();
                AddElement(doc, parentNode, "type", noteType);
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 付点.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        /// <param name="dotName"></param>
        static void AddDots(Note note, XmlDocument doc, XmlNode parentNode, string dotName = "dot")
        {
            if (note.GraphicDuration != null)
            {
                // Writes DotCount empty elements, for example two dot elements for a double-dotted
                // note. dotName defaults to "dot" and is not overridden by any caller here.
                for (int i = 0; i < note.GraphicDuration.DotCount; i++)
                {
                    AddElement(doc, parentNode, dotName);
                }
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 連符の時間変更.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddTimeModification(Note note, XmlDocument doc, XmlNode parentNode)
        {
            if (note.GraphicDuration != null)
            {
                // Written only for tuplets. A triplet with ActualNotes 3 and NormalNotes 2 writes
                // actual-notes 3 and normal-notes 2.
                if (note.GraphicDuration.TimeModifier != null)
                {
                    var tm = note.GraphicDuration.TimeModifier;
                    XmlNode timeModificationNode = AddElement(doc, parentNode, "time-modification");
                    AddElement(doc, timeModificationNode, "actual-notes", tm.ActualNotes.ToString());
                    AddElement(doc, timeModificationNode, "normal-notes", tm.NormalNotes.ToString());
                }
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// タイの記述.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddTies(Note note, XmlDocument doc, XmlNode parentNode)
        {
            // タイ.
            if (note.Ties != null)
            {
                // A note can carry more than one tie, for example a stop and then a start when it
                // continues a tie and begins another. Each tie gets its own element.
                foreach (Tie tie in note.Ties)
                {
                    string tieType = tie.Type.GetXmlEnumAttributeValueFromEnum();
                    XmlNode tieNode = AddElement(doc, parentNode, "tie");
                    AddAttribute(doc, tieNode, "type", tieType);
                }
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 臨時記号.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddAccidental(Note note, XmlDocument doc, XmlNode parentNode)
        {
            // accidental.
            if (note.NoteAccidental != null)
            {
                string accidental = ToAccidentalString(note.NoteAccidental.Value);
                // An accidental whose XML text is empty is dropped rather than written as an empty
                // element.
                if (!string.IsNullOrEmpty(accidental))
                {
                    AddElement(doc, parentNode, "accidental", accidental);
                }
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 音符の向き.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddStem(Note note, XmlDocument doc, XmlNode parentNode)
        {
            // stem.
            if (note.NoteStem.HasValue)
            {
                // HasValue is checked first, so ToStemString's null branch is never reached from
                // here.
                AddElement(doc, parentNode, "stem", ToStemString(note.NoteStem));
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 符頭.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddNotehead(Note note, XmlDocument doc, XmlNode parentNode)
        {
            // notehead.
            if (note.Head.HasValue)
            {
                // Only NoteHead.X produces text, and any other head value writes an empty
                // notehead.
                AddElement(doc, parentNode, "notehead", ToNoteHeadString(note.Head));
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 符鉤, 符鉤連結.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddBeams(Note note, XmlDocument doc, XmlNode parentNode)
        {
            // beam.
            if (note.Beams != null)
            {
                // Beams are written in list order, each with its own number attribute, so several
                // beam levels on one note become several beam elements.
                foreach (var beam in note.Beams)
                {
                    XmlNode beamNode = AddElement(doc, parentNode, "beam", ToBeamString(beam.Value));
                    // beam.Number is passed as the attribute text directly.
                    AddAttribute(doc, beamNode, "number", beam.Number);
                }
            }
        }

        /// <summary>
        /// XmlNode の追加を呼び出す.
        /// 音部記号.
        /// </summary>
        /// <param name="clef"></param>
        /// <param name="number"></param>
        /// <param name="doc"></param>
        /// <param name="parentNode"></param>
        static void AddClef(MusicXMLUtils.Structure.Clef clef, string number, XmlDocument doc, XmlNode parentNode)
        {
            XmlNode clefNode = AddElement(doc, parentNode, "clef");
            // The number attribute ties the clef to a staff when the part has several staves.
            AddAttribute(doc, clefNode, "number", number);
            // sign comes from GetXmlClefSignString, and line is written as the plain number.
            AddElement(doc, clefNode, "sign", clef.Sign.GetXmlClefSignString());
            AddElement(doc, clefNode, "line", clef.Line.ToString());
            // clef-octave-change is written only when non-zero, for example -1 for a clef that
            // sounds an octave lower.
            if (clef.OctaveChange != 0)
            {
                AddElement(doc, clefNode, "clef-octave-change", clef.OctaveChange.ToString());
            }
        }

        /// <summary>
        /// .xml形式のバイト列に変換する.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static byte[] ToByteArray(XmlDocument doc)
        {
            MemoryStream ms = new MemoryStream();
            // Saving to a stream encodes the text with the encoding named in the declaration, here
            // UTF-16.
            doc.Save(ms);
            // ToArray copies out only the bytes written, not the stream's spare buffer capacity.
            return ms.ToArray();
        }
    }
}

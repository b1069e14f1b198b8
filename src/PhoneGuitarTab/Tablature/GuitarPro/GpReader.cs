// Part of the game's Guitar Pro model: the reader of .gp3, .gp4 and .gp5 files into a GpFile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>
    /// Reads Guitar Pro 3, 4 and 5 documents (little-endian binary). A file whose version text
    /// can't be read fails with Strings.UnableToReadFileHeader, a version other than 3.00, 4.0x,
    /// 5.00 or 5.10 with Strings.UnsupportedFileVersion, and a value out of range in an effect with
    /// Strings.UnexpectedValueInEffect.
    /// </summary>
    public class GpReader
    {
        /// <summary>
        /// ReadVersion rejects any version text that doesn't start with this text, compared byte
        /// for byte.
        /// </summary>
        private const string VersionPrefix = "FICHIER GUITAR PRO ";
        /// <summary>
        /// The version text is a length byte followed by a field of this many bytes, read whole
        /// whatever the length says.
        /// </summary>
        private const int VersionTextSize = 30;
        /// <summary>
        /// ReadMidiChannels reads exactly this many channel entries, so the array it fills must
        /// hold at least 64. ReadTrack forces a channel outside 0-63 back to 0.
        /// </summary>
        private const int ChannelCount = 64;
        /// <summary>
        /// Every track stores this many tuning values and every beat this many string bits,
        /// whatever the track's string count.
        /// </summary>
        private const int TuningSize = 7;

        /// <summary>
        /// ReadChars decodes every string in the file with this one encoding.
        /// </summary>
        private static readonly Encoding TextEncoding = Encoding.GetEncoding(28591);

        /// <summary>
        /// The reader is never disposed here; the using block in Read owns and closes the stream.
        /// </summary>
        private readonly BinaryReader _reader;
        /// <summary>
        /// ReadVersion sets these before anything else is read. Almost every later read branches on
        /// them, so the order of reads depends on them.
        /// </summary>
        private int _major;
        private int _minor;

        private GpReader(Stream stream)
        {
            _reader = new BinaryReader(stream);
        }

        public static GpFile Read(byte[] data)
        {
            // Null data fails like an unreadable header, not with ArgumentNullException.
            if (data == null)
            {
                throw new InvalidDataException(Strings.UnableToReadFileHeader);
            }
            using (var stream = new MemoryStream(data))
            {
                GpFile file = new GpReader(stream).ReadFile();
                // The raw bytes are kept on the result alongside the parsed model.
                file.FileData = data;
                return file;
            }
        }

        private bool IsGp510
        {
            // Only 5.10 gets here, because ReadVersion accepts no other version 5 minor above 0.
            get { return _major == 5 && _minor >= 10; }
        }

        private GpFile ReadFile()
        {
            var file = new GpFile();
            // ReadVersion runs outside the try, because it already turns its own end-of-stream
            // case into the plain header error.
            ReadVersion(file.Header);
            try
            {
                ReadDocument(file);
            }
            catch (EndOfStreamException e)
            {
                // Running out of bytes anywhere in the body surfaces as one InvalidDataException.
                // Effect errors and any other exceptions pass through unchanged.
                throw new InvalidDataException(Strings.UnableToReadFileHeader + ": the file ends early", e);
            }
            return file;
        }

        private void ReadVersion(Header header)
        {
            string version;
            try
            {
                version = ReadByteSizeString(VersionTextSize);
            }
            catch (EndOfStreamException e)
            {
                throw new InvalidDataException(Strings.UnableToReadFileHeader, e);
            }
            // The length test needs room for the letter and four characters after the prefix: 19 +
            // 5 = 24.
            if (!version.StartsWith(VersionPrefix, StringComparison.Ordinal) || version.Length < VersionPrefix.Length + 5)
            {
                throw new InvalidDataException(Strings.UnableToReadFileHeader);
            }
            // "v5.10" / "L4.06": a letter, major digit, '.', two minor digits
            string number = version.Substring(VersionPrefix.Length + 1);
            int major, minor;
            // For "v5.10" the text after the letter is "5.10", giving major 5 and minor 10.
            // "v4.06" gives 4 and 6, and "v5.1" fails the length test.
            if (number.Length < 4 || number[1] != '.' || !int.TryParse(number.Substring(0, 1), out major) || !int.TryParse(number.Substring(2, 2), out minor))
            {
                throw new InvalidDataException(Strings.UnableToReadFileHeader);
            }
            // Accepted versions are 3.00, any 4.xx, 5.00 and 5.10; 3.01 or 5.05 get the
            // unsupported-version error.
            bool supported = (major == 3 && minor == 0) || major == 4 || (major == 5 && (minor == 0 || minor == 10));
            if (!supported)
            {
                throw new InvalidDataException(Strings.UnsupportedFileVersion + ": " + version);
            }
            _major = major;
            _minor = minor;
            // Only the major number reaches the header; the minor number stays in this reader.
            header.Version = version;
            header.MajorVersion = major;
        }

        private void ReadDocument(GpFile file)
        {
            // Fields are read strictly in file order. A field read in the wrong version branch
            // shifts every later value, so any new branch must keep this sequence.
            Header header = file.Header;
            ReadInfo(header.Tablature);
            if (_major < 5)
            {
                // Before version 5 the triplet feel is a single song-wide byte. Version 5 has a
                // byte per measure, which ReadMeasureHeader reads and drops.
                header.TripletFeel = ReadBool();
            }
            if (_major >= 4)
            {
                // Version 3 has no lyrics block, so Lyrics is not set for it.
                header.Lyrics = ReadLyrics();
            }
            if (IsGp510)
            {
                Skip(4 + 4 + 11); // master volume, unknown, equalizer
            }
            if (_major == 5)
            {
                ReadPageSetup();
                ReadIntByteSizeString(); // tempo name
            }
            AddInfo info = header.AdditionalInfo;
            info.Tempo = ReadInt();
            if (IsGp510)
            {
                ReadBool(); // hide tempo
            }
            if (_major == 5)
            {
                // Version 5 stores the key as a signed byte and the octave as an int. Version 4
                // stores the key as an int and the octave as a signed byte, and version 3 has no
                // octave.
                info.Key = (Key)ReadSByte();
                info.Octave = ReadInt();
            }
            else
            {
                info.Key = (Key)ReadInt();
                if (_major == 4)
                {
                    info.Octave = ReadSByte();
                }
            }
            // Fills the existing info.MidiChannels array in place.
            ReadMidiChannels(info.MidiChannels);
            if (_major == 5)
            {
                info.Directions = ReadDirections();
                ReadInt(); // master reverb
            }
            else
            {
                // Older files get an empty set of directions, so Directions is never null after
                // reading.
                info.Directions = new AddInfo.DirectionMeasures();
            }
            info.MeasuresNumber = ReadInt();
            info.TracksNumber = ReadInt();

            var measures = new Measure[info.MeasuresNumber];
            for (int i = 0; i < measures.Length; i++)
            {
                // Version 5 puts one extra byte before every measure header except the first.
                if (_major == 5 && i > 0)
                {
                    Skip(1);
                }
                // Each header gets the one before it, so an unchanged time signature or key
                // carries over; the first header falls back to 4/4.
                measures[i] = ReadMeasureHeader(i > 0 ? measures[i - 1] : null);
            }
            var tracks = new Track[info.TracksNumber];
            for (int i = 0; i < tracks.Length; i++)
            {
                tracks[i] = ReadTrack(i);
            }
            if (_major == 5)
            {
                // After the tracks, 5.00 skips two bytes and 5.10 skips one.
                Skip(_minor == 0 ? 2 : 1);
            }
            // Pairs are stored measure by measure, then track by track: with 3 tracks, measure 2
            // track 1 sits at 2 * 3 + 1 = 7.
            var pairs = new MeasureTrackPair[measures.Length * tracks.Length];
            for (int m = 0; m < measures.Length; m++)
            {
                for (int t = 0; t < tracks.Length; t++)
                {
                    pairs[m * tracks.Length + t] = ReadMeasureTrackPair(m, t, tracks[t]);
                }
            }
            // The body fields are set only once every measure, track and pair has been read.
            file.Body.Measures = measures;
            file.Body.Tracks = tracks;
            file.Body.MeasureTrackPairs = pairs;
        }

        private void ReadInfo(Tablature tablature)
        {
            tablature.Title = ReadIntByteSizeString();
            tablature.Subtitle = ReadIntByteSizeString();
            tablature.Artist = ReadIntByteSizeString();
            tablature.Album = ReadIntByteSizeString();
            tablature.Words = ReadIntByteSizeString();
            // Only version 5 stores a separate music credit; older files copy the words credit
            // into it.
            tablature.Music = _major == 5 ? ReadIntByteSizeString() : tablature.Words;
            tablature.Copyright = ReadIntByteSizeString();
            tablature.Tab = ReadIntByteSizeString();
            tablature.Instructions = ReadIntByteSizeString();
            // A negative count gives an empty notice and reads no strings.
            int noticeCount = ReadInt();
            var notice = new string[Math.Max(0, noticeCount)];
            for (int i = 0; i < notice.Length; i++)
            {
                notice[i] = ReadIntByteSizeString();
            }
            tablature.Notice = notice;
        }

        private Lyrics ReadLyrics()
        {
            // Five lines are always read, each as a start measure followed by an int-sized string.
            var lyrics = new Lyrics { TrackNumber = ReadInt(), Lines = new string[5], StartingMeasures = new int[5] };
            for (int i = 0; i < 5; i++)
            {
                lyrics.StartingMeasures[i] = ReadInt();
                lyrics.Lines[i] = ReadIntSizeString();
            }
            // A track number of 0 or less means no lyrics, but all five lines have still been
            // consumed.
            return lyrics.TrackNumber > 0 ? lyrics : null;
        }

        private void ReadPageSetup()
        {
            Skip(7 * 4); // page size, margins, score size
            Skip(2); // header and footer flags
            for (int i = 0; i < 10; i++)
            {
                ReadIntByteSizeString();
            }
        }

        private void ReadMidiChannels(MidiChannel[] channels)
        {
            for (int i = 0; i < ChannelCount; i++)
            {
                // Each entry is a 4-byte instrument, six 1-byte values and two skipped bytes, 12
                // bytes in all, so the table takes 768 bytes.
                channels[i] = new MidiChannel
                {
                    Instrument = ReadInt(),
                    Volume = ReadByte(),
                    Balance = ReadByte(),
                    Chorus = ReadByte(),
                    Reverb = ReadByte(),
                    Phaser = ReadByte(),
                    Tremolo = ReadByte()
                };
                Skip(2);
            }
        }

        /// <summary>The 19 sign and jump positions of Guitar Pro 5, each a 1-based measure number (-1 or 0 for none).</summary>
        private AddInfo.DirectionMeasures ReadDirections()
        {
            var d = new AddInfo.DirectionMeasures();
            d.Coda = ReadDirection();
            d.DoubleCoda = ReadDirection();
            d.Segno = ReadDirection();
            d.DoubleSegno = ReadDirection();
            d.Fine = ReadDirection();
            d.DaCapo = ReadDirection();
            d.DaCapoAlCoda = ReadDirection();
            d.DaCapoAlDoubleCoda = ReadDirection();
            d.DaCapoAlFine = ReadDirection();
            d.DaSegno = ReadDirection();
            d.DaSegnoAlCoda = ReadDirection();
            d.DaSegnoAlDoubleCoda = ReadDirection();
            d.DaSegnoAlFine = ReadDirection();
            d.DaDoubleSegno = ReadDirection();
            d.DaDoubleSegnoAlCoda = ReadDirection();
            d.DaDoubleSegnoAlDoubleCoda = ReadDirection();
            d.DaDoubleSegnoAlFine = ReadDirection();
            d.DaCoda = ReadDirection();
            d.DaDoubleCoda = ReadDirection();
            return d;
        }

        private int? ReadDirection()
        {
            int measureNumber = ReadShort();
            // Stored numbers are 1-based and become 0-based indexes: 5 gives 4, while 0 or -1
            // gives null.
            return measureNumber > 0 ? measureNumber - 1 : (int?)null;
        }

        private Measure ReadMeasureHeader(Measure previous)
        {
            // Flag bits: 0x01 numerator, 0x02 denominator, 0x04 repeat start, 0x08 repeat count,
            // 0x10 alternate ending, 0x20 marker, 0x40 key, 0x80 double bar. The fields follow in
            // that order, except that version 5 reads the ending after the marker.
            byte flags = ReadByte();
            var measure = new Measure();
            measure.Numerator = (flags & 0x01) != 0 ? ReadSByte() : (previous != null ? previous.Numerator : 4);
            measure.Denominator = (flags & 0x02) != 0 ? ReadSByte() : (previous != null ? previous.Denominator : 4);
            measure.BeginRepeat = (flags & 0x04) != 0;
            if ((flags & 0x08) != 0)
            {
                // A stored 3 becomes 2 repetitions in version 5 and 3 in older versions; a stored
                // 0 becomes 1 in both.
                int count = ReadSByte();
                // Guitar Pro 5 stores how often the section is played, earlier versions how often it is repeated.
                measure.NumberOfRepetitions = _major == 5 ? Math.Max(count - 1, 1) : Math.Max(count, 1);
            }
            if (_major < 5 && (flags & 0x10) != 0)
            {
                // Older files give the ending's number, which is turned into a bit mask; version 5
                // stores the mask as is.
                measure.NumberAltEnding = EndingToMask(ReadByte());
            }
            if ((flags & 0x20) != 0)
            {
                measure.PresenceMarker = new Marker { Name = ReadIntByteSizeString(), Color = ReadColor() };
            }
            if (_major == 5 && (flags & 0x10) != 0)
            {
                measure.NumberAltEnding = ReadByte();
            }
            if ((flags & 0x40) != 0)
            {
                measure.TonalityMeasure = (Key)ReadSByte();
                measure.IsMinorKey = ReadSByte() != 0;
            }
            else if (previous != null)
            {
                // Without a key in the flags, the key and mode carry over from the previous
                // measure; the first measure keeps the model's defaults.
                measure.TonalityMeasure = previous.TonalityMeasure;
                measure.IsMinorKey = previous.IsMinorKey;
            }
            measure.DoubleBar = (flags & 0x80) != 0;
            if (_major == 5)
            {
                // Beam groups follow only when this header gives the time signature.
                if ((flags & 0x03) != 0)
                {
                    Skip(4); // beam groups
                }
                if ((flags & 0x10) == 0)
                {
                    // A byte is skipped only when the measure has no alternate ending.
                    Skip(1);
                }
                // Version 5's per-measure triplet feel is read and dropped.
                ReadByte(); // triplet feel
            }
            return measure;
        }

        /// <summary>Guitar Pro 3/4 store the number of the ending; the model holds one bit per ending.</summary>
        private static byte EndingToMask(byte ending)
        {
            // Ending 3 gives 1 << 2 = 4; 0, or anything above 8, gives no bit.
            return ending >= 1 && ending <= 8 ? (byte)(1 << (ending - 1)) : (byte)0;
        }

        private Track ReadTrack(int index)
        {
            // Version 5.00 puts a byte before every track; 5.10 puts one only before the first.
            if (_major == 5 && (index == 0 || _minor == 0))
            {
                Skip(1);
            }
            byte flags = ReadByte();
            // Object-initializer members run in the order written, so the flags, name and string
            // count are read in file order.
            var track = new Track
            {
                IsDrumsTrack = (flags & 0x01) != 0,
                Is12StringedGuitarTrack = (flags & 0x02) != 0,
                IsBanjoTrack = (flags & 0x04) != 0,
                Name = ReadByteSizeString(40),
                StringNumber = ReadInt()
            };
            for (int i = 0; i < TuningSize; i++)
            {
                // Seven tuning values are read even for a six-string track, so StringTuning must
                // hold at least seven entries.
                track.StringTuning[i] = ReadInt();
            }
            track.Port = ReadInt();
            // Channels are stored 1-based, so a stored 1 becomes channel 0. ChannelEffects is
            // shifted the same way but its range is not checked.
            track.Channel = ReadInt() - 1;
            track.ChannelEffects = ReadInt() - 1;
            track.FretsNumber = ReadInt();
            track.CapoHeight = ReadInt();
            track.Color = ReadColor();
            if (_major == 5)
            {
                Skip(2); // display flags
                Skip(1); // auto accentuation
                Skip(1); // midi bank
                Skip(1 + 12 + 12); // humanize, three unknown integers, twelve unknown bytes
                Skip(4 + 4 + 4); // sound instrument, unknown, sound bank
                if (_minor == 0)
                {
                    Skip(2 + 1); // effect number, blank
                }
                else
                {
                    Skip(4); // effect number
                    Skip(4); // equalizer
                    ReadIntByteSizeString(); // effect
                    ReadIntByteSizeString(); // effect category
                }
            }
            if (track.Channel < 0 || track.Channel >= ChannelCount)
            {
                // A stored 0 gives -1 and a stored 65 gives 64; both become channel 0.
                track.Channel = 0;
            }
            return track;
        }

        private MeasureTrackPair ReadMeasureTrackPair(int measureIndex, int trackIndex, Track track)
        {
            var pair = new MeasureTrackPair { MeasureIndex = measureIndex, TrackIndex = trackIndex };
            // Version 5 has two voices, each with its own beat count. All voice 0 beats come
            // before voice 1 beats in Beats, and Voice tells them apart; GpChromaTrack uses that
            // to keep only voice 0.
            int voices = _major == 5 ? 2 : 1;
            for (int voice = 0; voice < voices; voice++)
            {
                int beatCount = ReadInt();
                for (int i = 0; i < beatCount; i++)
                {
                    Beat beat = ReadBeat(track);
                    beat.Voice = voice;
                    pair.Beats.Add(beat);
                }
            }
            if (_major == 5)
            {
                ReadByte(); // line break
            }
            return pair;
        }

        private Beat ReadBeat(Track track)
        {
            // Flag bits: 0x01 dotted, 0x02 chord, 0x04 text, 0x08 effects, 0x10 mix table, 0x20
            // tuplet, 0x40 status byte. The status is read first, then the duration, tuplet,
            // chord, text, effects and mix table, in that order.
            byte flags = ReadByte();
            var beat = new Beat();
            if ((flags & 0x40) != 0)
            {
                byte status = ReadByte();
                beat.EmptyBit = status == 0x00;
                // Status 0x00 marks an empty beat and 0x02 a rest; any other status sets neither.
                beat.RestBit = status == 0x02;
            }
            beat.Duration = ReadDuration();
            beat.DottedNotes = (flags & 0x01) != 0;
            if ((flags & 0x20) != 0)
            {
                beat.NTuplet = ReadInt();
            }
            if ((flags & 0x02) != 0)
            {
                // The chord reader needs the track's string count to size its fret array in
                // versions 4 and 5.
                beat.ChordDiagram = ReadChord(track.StringNumber);
            }
            if ((flags & 0x04) != 0)
            {
                beat.Text = ReadIntByteSizeString();
            }
            if ((flags & 0x08) != 0)
            {
                beat.Effects = ReadBeatEffects();
            }
            if ((flags & 0x10) != 0)
            {
                beat.MixTableChange = ReadMixTableChange();
            }
            // One byte lists which strings sound in this beat, and the notes follow in string
            // order.
            byte stringFlags = ReadByte();
            var notes = new List<Note>();
            for (int stringIndex = 0; stringIndex < TuningSize; stringIndex++)
            {
                // string 1 (index 0) is bit 6, string 7 bit 0
                if ((stringFlags & (1 << (6 - stringIndex))) != 0)
                {
                    // With string bits 0x60 the beat holds notes on strings 0 and 1, read in that
                    // order.
                    Note note = ReadNote();
                    note.StringIndex = stringIndex;
                    notes.Add(note);
                    beat.Strings[stringIndex] = true;
                }
            }
            beat.Notes = notes.ToArray();
            if (_major == 5)
            {
                // Version 5 adds a flag word after the notes; bit 0x0800 adds one more byte.
                short flags2 = ReadShort();
                if ((flags2 & 0x0800) != 0)
                {
                    ReadByte(); // beams broken by
                }
            }
            return beat;
        }

        private Duration ReadDuration()
        {
            int value = ReadSByte();
            // The stored signed byte is cast straight to Duration, so only values inside the
            // enum's Whole to HundredTwentyEighth range are accepted.
            if (value < (int)Duration.Whole || value > (int)Duration.HundredTwentyEighth)
            {
                throw new InvalidDataException(Strings.UnexpectedValueInEffect + ": duration " + value);
            }
            return (Duration)value;
        }

        private ChordDiagram ReadChord(int stringCount)
        {
            var chord = new ChordDiagram();
            // There are three layouts. Version 5 uses a fixed block. Versions 3 and 4 have an old
            // format (name, base fret, then six frets only when the base fret is not 0) and a new
            // format whose field sizes differ between 3 and 4.
            if (_major == 5)
            {
                Skip(17);
                chord.Name = ReadByteSizeString(21);
                Skip(4);
                chord.BaseFret = ReadInt();
                chord.Frets = ReadChordFrets(stringCount);
                Skip(32);
                return chord;
            }
            // Bit 0 of the first value picks the format; that value is an int in version 3 and a
            // byte in version 4.
            bool newFormat = _major == 3 ? (ReadInt() & 0x01) != 0 : (ReadByte() & 0x01) != 0;
            if (!newFormat)
            {
                chord.Name = ReadIntByteSizeString();
                chord.BaseFret = ReadInt();
                // With base fret 0 no frets follow, and Frets is not set.
                if (chord.BaseFret != 0)
                {
                    int[] frets = new int[6];
                    for (int i = 0; i < 6; i++)
                    {
                        frets[i] = ReadInt();
                    }
                    chord.Frets = frets;
                }
                return chord;
            }
            if (_major == 3)
            {
                Skip(1 + 3 + 4 * 5 + 1); // sharp, blank, root, type, extension, bass, tonality, add
                chord.Name = ReadByteSizeString(34);
                Skip(4 * 3); // fifth, ninth, eleventh
                chord.BaseFret = ReadInt();
                // The version 3 new format always has six frets, whatever the string count.
                int[] frets = new int[6];
                for (int i = 0; i < 6; i++)
                {
                    frets[i] = ReadInt();
                }
                chord.Frets = frets;
                Skip(4 + 2 * 4 + 2 * 4 + 2 * 4 + 7 + 1); // barres, omissions, blank
                return chord;
            }
            Skip(1 + 3 + 1 + 1 + 1 + 4 + 4 + 1); // sharp, blank, root, type, extension, bass, tonality, add
            chord.Name = ReadByteSizeString(22);
            Skip(3); // fifth, ninth, eleventh
            chord.BaseFret = ReadInt();
            chord.Frets = ReadChordFrets(stringCount);
            Skip(1 + 5 + 5 + 5 + 7 + 1 + 7 + 1); // barres, omissions, blank, fingerings, show fingering
            return chord;
        }

        private int[] ReadChordFrets(int stringCount)
        {
            // Seven fret values are always consumed, and only the first stringCount of them,
            // clamped to 0-7, are kept. A six-string track drops the seventh value, and a negative
            // count keeps none.
            var frets = new int[Math.Min(Math.Max(stringCount, 0), TuningSize)];
            for (int i = 0; i < TuningSize; i++)
            {
                int fret = ReadInt();
                if (i < frets.Length)
                {
                    frets[i] = fret;
                }
            }
            return frets;
        }

        private BeatEffects ReadBeatEffects()
        {
            var effects = new BeatEffects();
            byte flags1 = ReadByte();
            // Version 3 has only one flag byte. With flags2 at 0 there, its tremolo bar, rasgueado
            // and pick-stroke effects stay off.
            byte flags2 = _major >= 4 ? ReadByte() : (byte)0;
            effects.Vibrato = (flags1 & 0x01) != 0;
            effects.WideVibrato = (flags1 & 0x02) != 0;
            effects.FadeIn = (flags1 & 0x10) != 0;
            if ((flags1 & 0x20) != 0)
            {
                effects.SlapEffect = ReadByte();
                if (_major == 3)
                {
                    ReadInt(); // tremolo bar value or slap parameter
                }
            }
            if ((flags2 & 0x04) != 0)
            {
                effects.TremoloBar = ReadBend();
            }
            if ((flags1 & 0x40) != 0)
            {
                int first = ReadSByte();
                int second = ReadSByte();
                // Version 5 stores the up stroke first; older versions store the down stroke
                // first. In version 4 the bytes 3 then 0 give a thirty-second down stroke and no
                // up stroke.
                int down = _major == 5 ? second : first;
                int up = _major == 5 ? first : second;
                effects.DownStroke = StrokeToDuration(down);
                effects.UpStroke = StrokeToDuration(up);
            }
            effects.Rasgueado = (flags2 & 0x01) != 0;
            if ((flags2 & 0x02) != 0)
            {
                int pick = ReadSByte();
                // Values 0 to 2 are cast straight to PickStroke; anything else fails.
                if (pick < 0 || pick > 2)
                {
                    throw new InvalidDataException(Strings.UnexpectedValueInEffect + ": pick stroke " + pick);
                }
                effects.PickStroke = (PickStroke)pick;
            }
            return effects;
        }

        /// <summary>Stroke speeds are stored 1 (128th) to 6 (quarter); 0 means no stroke.</summary>
        private static Duration StrokeToDuration(int stroke)
        {
            switch (stroke)
            {
                case 0: return Duration.Unknown;
                case 1: return Duration.HundredTwentyEighth;
                case 2: return Duration.SixtyFourth;
                case 3: return Duration.ThirtySecond;
                case 4: return Duration.Sixteenth;
                case 5: return Duration.Eighth;
                case 6: return Duration.Quarter;
                default:
                    throw new InvalidDataException(Strings.UnexpectedValueInEffect + ": stroke " + stroke);
            }
        }

        private MixTableChange ReadMixTableChange()
        {
            var change = new MixTableChange();
            // All raw values are read first because the file stores every duration byte after the
            // tempo. ReadMixItem then reads one duration for each value that is 0 or more.
            int instrument = ReadSByte();
            if (_major == 5)
            {
                Skip(16); // sound instrument
            }
            int volume = ReadSByte();
            int balance = ReadSByte();
            int chorus = ReadSByte();
            int reverb = ReadSByte();
            int phaser = ReadSByte();
            int tremolo = ReadSByte();
            if (_major == 5)
            {
                ReadIntByteSizeString(); // tempo name
            }
            // Tempo is an int, unlike the signed-byte values above, and a negative tempo also
            // means unchanged.
            int tempo = ReadInt();
            // A negative value means unchanged and gives null, and the instrument never has a
            // duration byte. With volume 10, tempo 120 and the rest negative, two duration bytes
            // are read: volume's, then tempo's.
            change.Instrument = instrument >= 0 ? new MixTableItem { NewValue = instrument } : null;
            change.Volume = ReadMixItem(volume);
            change.Balance = ReadMixItem(balance);
            change.Chorus = ReadMixItem(chorus);
            change.Reverb = ReadMixItem(reverb);
            change.Phaser = ReadMixItem(phaser);
            change.Tremolo = ReadMixItem(tremolo);
            change.Tempo = ReadMixItem(tempo);
            if (tempo >= 0 && IsGp510)
            {
                // The hide-tempo byte exists only when the tempo changes, and only in 5.10.
                ReadBool(); // hide tempo
            }
            if (_major >= 4)
            {
                ReadByte(); // applies-to-all-tracks flags
            }
            if (_major == 5)
            {
                ReadByte(); // wah
                if (IsGp510)
                {
                    // 5.10 adds two more strings, which are read and dropped.
                    ReadIntByteSizeString();
                    ReadIntByteSizeString();
                }
            }
            return change;
        }

        private MixTableItem ReadMixItem(int value)
        {
            // A negative value reads nothing more, which keeps the later duration reads aligned.
            if (value < 0)
            {
                return null;
            }
            return new MixTableItem { NewValue = value, Duration = ReadSByte() };
        }

        private Note ReadNote()
        {
            // Flag bits: 0x01 own duration, 0x04 ghost, 0x08 effects, 0x10 dynamic, 0x20 note type
            // and fret, 0x40 accent, 0x80 fingering. Reads go type, dynamic, fret, fingering, then
            // version 5's extra fields, then effects.
            byte flags = ReadByte();
            var note = new Note
            {
                IsGhostNote = (flags & 0x04) != 0,
                IsAccentuated = (flags & 0x40) != 0
            };
            if (_major < 5 && (flags & 0x01) != 0)
            {
                // Before version 5 the own-duration bytes come here; version 5 stores them as 8
                // bytes later.
                Skip(2); // own duration and tuplet
            }
            if ((flags & 0x20) != 0)
            {
                byte type = ReadByte();
                // Type 2 marks a tie and 3 a dead note; other types set neither.
                note.IsTieNote = type == 2;
                note.IsDeadNote = type == 3;
            }
            if ((flags & 0x10) != 0)
            {
                note.Dynamic = ReadSByte();
            }
            if ((flags & 0x20) != 0)
            {
                // Without bit 0x20 the fret keeps its default.
                note.FretNumber = ReadSByte();
            }
            if ((flags & 0x80) != 0)
            {
                // Left-hand then right-hand fingering, each a signed byte cast to Fingering
                // without a range check.
                note.FingeringLeftHand = (Fingering)ReadSByte();
                note.FingeringRightHand = (Fingering)ReadSByte();
            }
            if (_major == 5)
            {
                if ((flags & 0x01) != 0)
                {
                    Skip(8); // duration percent
                }
                // Version 5 always has a second flag byte, and only its bit 0x02 is used.
                byte flags2 = ReadByte();
                note.IsSwapAccidentals = (flags2 & 0x02) != 0;
            }
            if ((flags & 0x08) != 0)
            {
                note.Effects = ReadNoteEffects();
            }
            return note;
        }

        private NoteEffects ReadNoteEffects()
        {
            var effects = new NoteEffects();
            byte flags1 = ReadByte();
            // As in ReadBeatEffects, version 3 has one flag byte, so its flags2 effects stay off;
            // its only slide comes from flags1 bit 0x04.
            byte flags2 = _major >= 4 ? ReadByte() : (byte)0;
            effects.HammerOnPullOff = (flags1 & 0x02) != 0;
            effects.LetRing = (flags1 & 0x08) != 0;
            if (_major == 3 && (flags1 & 0x04) != 0)
            {
                effects.Slide = Slide.ShiftSlide;
            }
            if ((flags1 & 0x01) != 0)
            {
                effects.Bend = ReadBend();
            }
            if ((flags1 & 0x10) != 0)
            {
                // Only the grace note's fret is kept.
                effects.GraceNoteFret = ReadSByte();
                Skip(_major == 5 ? 4 : 3); // dynamic, transition, duration (and flags)
            }
            effects.Staccato = (flags2 & 0x01) != 0;
            effects.PalmMute = (flags2 & 0x02) != 0;
            effects.Vibrato = (flags2 & 0x40) != 0;
            if ((flags2 & 0x04) != 0)
            {
                effects.TremoloPicking = true;
                // The tremolo-picking byte is read and dropped; only the flag is kept.
                ReadByte();
            }
            if ((flags2 & 0x08) != 0)
            {
                // Version 5 stores a bit mask and version 4 a signed value; both map to one Slide.
                effects.Slide = _major == 5 ? SlideFromMask(ReadByte()) : SlideFromValue(ReadSByte());
            }
            if ((flags2 & 0x10) != 0)
            {
                effects.Harmonic = true;
                int harmonic = ReadSByte();
                if (_major == 5)
                {
                    // In version 5, harmonic type 2 carries three more bytes and type 3 carries
                    // one; other types carry none.
                    if (harmonic == 2)
                    {
                        Skip(3);
                    }
                    else if (harmonic == 3)
                    {
                        Skip(1);
                    }
                }
            }
            if ((flags2 & 0x20) != 0)
            {
                effects.Trill = true;
                // Two bytes follow and are skipped; only the flag is kept.
                Skip(2);
            }
            return effects;
        }

        private static Slide SlideFromValue(int value)
        {
            switch (value)
            {
                case -2: return Slide.SlideIntoFromAbove;
                case -1: return Slide.SlideIntoFromBelow;
                case 0: return Slide.None;
                case 1: return Slide.ShiftSlide;
                case 2: return Slide.LegatoSlide;
                case 3: return Slide.SlideOutDownwards;
                case 4: return Slide.SlideOutUpwards;
                default:
                    throw new InvalidDataException(Strings.UnexpectedValueInEffect + ": slide " + value);
            }
        }

        private static Slide SlideFromMask(byte mask)
        {
            // The lowest set bit wins: mask 0x06 gives LegatoSlide, and a mask with none of the
            // six bits gives None.
            if ((mask & 0x01) != 0) return Slide.ShiftSlide;
            if ((mask & 0x02) != 0) return Slide.LegatoSlide;
            if ((mask & 0x04) != 0) return Slide.SlideOutDownwards;
            if ((mask & 0x08) != 0) return Slide.SlideOutUpwards;
            if ((mask & 0x10) != 0) return Slide.SlideIntoFromBelow;
            if ((mask & 0x20) != 0) return Slide.SlideIntoFromAbove;
            return Slide.None;
        }

        private Bend ReadBend()
        {
            int type = ReadSByte();
            // The type byte is checked against BendType's None to ReleaseDown range before the
            // cast.
            if (type < (int)BendType.None || type > (int)BendType.ReleaseDown)
            {
                throw new InvalidDataException(Strings.UnexpectedValueInEffect + ": bend type " + type);
            }
            var bend = new Bend { Type = (BendType)type, Value = ReadInt() };
            int count = ReadInt();
            // The count is capped at 256 before the array is made, so a larger count fails with
            // the effect error rather than allocating.
            if (count < 0 || count > 256)
            {
                throw new InvalidDataException(Strings.UnexpectedValueInEffect + ": bend points " + count);
            }
            bend.Points = new BendPoint[count];
            for (int i = 0; i < count; i++)
            {
                // Each point takes nine bytes: a position int, a value int and a vibrato byte.
                bend.Points[i] = new BendPoint { Position = ReadInt(), Value = ReadInt(), Vibrato = ReadBool() };
            }
            return bend;
        }

        private Color ReadColor()
        {
            // Arguments are evaluated left to right, so the three bytes fill the Color's
            // parameters in file order; a fourth byte is skipped.
            var color = new Color(ReadByte(), ReadByte(), ReadByte());
            Skip(1);
            return color;
        }

        // ---- primitives (little endian) ----

        private byte ReadByte()
        {
            return _reader.ReadByte();
        }

        private sbyte ReadSByte()
        {
            return _reader.ReadSByte();
        }

        private bool ReadBool()
        {
            return _reader.ReadByte() != 0;
        }

        private short ReadShort()
        {
            return _reader.ReadInt16();
        }

        private int ReadInt()
        {
            return _reader.ReadInt32();
        }

        private void Skip(int count)
        {
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing. The
            // length check turns that short read into EndOfStreamException, which ReadFile reports
            // as a file that ends early.
            byte[] skipped = _reader.ReadBytes(count);
            if (skipped.Length != count)
            {
                throw new EndOfStreamException();
            }
        }

        private string ReadChars(int count)
        {
            // A negative length gets the header error instead of reaching ReadBytes.
            if (count < 0)
            {
                throw new InvalidDataException(Strings.UnableToReadFileHeader + ": negative text length");
            }
            byte[] bytes = _reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException();
            }
            return TextEncoding.GetString(bytes);
        }

        /// <summary>A length byte followed by a field of fixed size.</summary>
        private string ReadByteSizeString(int size)
        {
            int length = ReadByte();
            string field = ReadChars(size);
            // The whole field is consumed whatever the length: length 5 in a 40-byte field reads
            // 41 bytes and keeps 5 characters. A length above the field size is cut to the size.
            return field.Substring(0, Math.Min(length, size));
        }

        /// <summary>An int giving the size of what follows, a length byte, then the characters.</summary>
        private string ReadIntByteSizeString()
        {
            // The int counts the length byte as well, hence the minus one: an int of 6 followed by
            // length 5 reads 5 characters. When the two disagree, the larger count is read and
            // only length characters are kept.
            int size = ReadInt() - 1;
            int length = ReadByte();
            string field = ReadChars(Math.Max(size, length));
            return field.Substring(0, Math.Min(length, field.Length));
        }

        /// <summary>An int length followed by the characters.</summary>
        private string ReadIntSizeString()
        {
            // Used for the lyric lines; a negative length fails in ReadChars.
            return ReadChars(ReadInt());
        }
    }
}

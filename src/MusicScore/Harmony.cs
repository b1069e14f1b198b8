using System.Xml.Serialization;
using MusicXMLUtils.Structure;

namespace MusicScore
{
    public class Harmony
    {
        readonly MusicXMLUtils.Structure.Harmony _harmony;

        public Harmony(MusicXMLUtils.Structure.Harmony h)
        {
            _harmony = h;
            // some harmonies have the same root and bass, discard the "useless" bass
            if (Root?.RootStep?.Value == Bass?.BassStep?.Value)
            {
                Bass = null;
            }
        }

        /// <summary>
        /// Starts from an empty harmony element; the setters then fill it in.
        /// </summary>
        public Harmony(KindValue kind, Root root, Bass bass)
        {
            _harmony = new MusicXMLUtils.Structure.Harmony();
            ChordType = kind;
            Root = root;
            Bass = bass;
        }

        /// <summary>
        /// Copies root and bass, so changing the copy never touches the reference.
        /// </summary>
        public Harmony(Harmony reference)
        {
            _harmony = new MusicXMLUtils.Structure.Harmony();
            ChordType = reference.ChordType;
            if (reference.Root != null)
                Root = new Root(reference.Root);
            if (reference.Bass != null)
                Bass = new Bass(reference.Bass);
        }


        public KindValue ChordType {
            get => _harmony.GetSingleKindValue();
            set => _harmony.SetSingleKindValue(value);
        }

        public Root Root {
            get => _harmony.GetSingleRoot();
            set => _harmony.SetSingleRoot(value);
        }

        public Bass Bass {
            get => _harmony.GetSingleBass();
            set => _harmony.SetSingleBass(value);
        }

        /// <summary>
        /// The root as a pitch (step and alteration; a chord root has no octave). Null without a root;
        /// setting null removes the root.
        /// </summary>
        public Pitch RootPitch {
            get => Root?.RootStep == null ? null : new Pitch { Step = Root.RootStep.Value, Alter = Root.RootAlter != null ? Root.RootAlter.Value : 0m };
            set => Root = value == null ? null : new Root(value.Step, value.Alter);
        }

        /// <summary>
        /// The bass as a pitch (step and alteration). Null without a bass; setting null removes the bass.
        /// </summary>
        public Pitch BassPitch {
            get => Bass?.BassStep == null ? null : new Pitch { Step = Bass.BassStep.Value, Alter = Bass.BassAlter != null ? Bass.BassAlter.Value : 0m };
            set => Bass = value == null ? null : new Bass(value.Step, value.Alter);
        }

        /// <summary>
        /// Returns the live element, not a copy; changes made to it show up in this Harmony.
        /// </summary>
        public MusicXMLUtils.Structure.Harmony ToXmlHarmony() => _harmony;

        public string GetDisplayString()
        {
            return _harmony.ToDisplayString();
        }
    }

    public class HarmonyEvent : MusicChangeEvent<Harmony>
    {
        public HarmonyEvent(Harmony h, int staff, int tick) : base(h,staff,tick) { }
    }
}

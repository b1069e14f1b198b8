/*
 * Records one tie on a note: its start or stop kind, fixed at construction, and the linked note,
 * null until tie linking in Measure resolves it.
 */
using System;
using MusicXMLUtils.Structure;

namespace MusicScore
{
    public class Tie
    {
        public Tie(StartStop kind)
        {
            Type = kind;
            TiedNote = null;
        }

        public StartStop Type {
            get;
            private set;
        }

        public Note TiedNote {
            get;
            set;
        }

        public override string ToString()
        {
            return string.Format("[Tie: Type={0}, TiedNote={1}]"
                , Type, TiedNote);
        }
    }
}

// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
using System.Collections.Generic;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>The beats of one track in one measure (the voices one after the other).</summary>
    public class MeasureTrackPair
    {
        public MeasureTrackPair()
        {
            Beats = new List<Beat>();
        }

        public int MeasureIndex { get; set; }

        public int TrackIndex { get; set; }

        public List<Beat> Beats { get; set; }
    }
}

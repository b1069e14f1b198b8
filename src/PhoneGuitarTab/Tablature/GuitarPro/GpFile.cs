// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
using System.Collections.Generic;
using System.Linq;
using MusicRepresentations;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A Guitar Pro document: the header (song info, tempo, MIDI channels) and the body (tracks, measures, beats).</summary>
    public partial class GpFile
    {
        public GpFile()
        {
            Header = new Header();
            Body = new Body();
        }

        public Header Header { get; set; }

        public Body Body { get; set; }

        /// <summary>Stored measure indices in play order (repeats, alternative endings and jumps unrolled).</summary>
        public int[] RolledOutMeasureIndices()
        {
            return RepeatsResolver.RolloutMeasureIndices(Body.Measures, Header.AdditionalInfo.Directions).ToArray();
        }
    }
}

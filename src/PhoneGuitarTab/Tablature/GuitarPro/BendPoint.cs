// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A point of a bend: position 0-60 along the note and value in 1/50 semitone (100 = a whole tone).</summary>
    public class BendPoint
    {
        public int Position { get; set; }

        public int Value { get; set; }

        public bool Vibrato { get; set; }

        public override string ToString()
        {
            return string.Format("({0}, {1})", Position, Value);
        }
    }
}

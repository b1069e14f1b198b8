// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A colour as stored in a Guitar Pro file.</summary>
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;

        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }
    }
}

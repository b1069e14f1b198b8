// The game's fingers of the fretting hand, as MusicXML fingering numbers 0-5 name them.
namespace MusicScore
{
    public enum Fingering
    {
        NoFinger,
        Thumb,
        Index,
        MiddleFinger,
        RingFinger,
        LittleFinger,
        Tied, // a tied note: keeps the finger of the note it continues
        // the names the fingering estimation uses
        Undefined = NoFinger,
        Middle = MiddleFinger,
        Ring = RingFinger,
        Pinkie = LittleFinger
    }
}

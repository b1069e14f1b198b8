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
        LittleFinger
    }
}

// The game's twelve pitch classes, numbered as MIDI note % 12 (C = 0).
public enum PitchClass
{
    C,
    CSharp,
    D,
    DSharp,
    E,
    F,
    FSharp,
    G,
    GSharp,
    A,
    ASharp,
    B
}

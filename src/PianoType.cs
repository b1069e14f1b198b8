/// <summary>
/// What the player answered on the piano setup screen during onboarding ("What is your piano
/// setup?"). Unknown until answered; NoInstrument when the player has no piano or keyboard.
/// </summary>
public enum PianoType
{
    Unknown,
    Acoustic,
    Electric,
    Midi,
    NoInstrument
}

// The game's kinds of vocal onset written in exercise annotations ("/onset glottal").
public enum OnsetNotationType
{
    Glottal,
    Asperate,
    Smooth
}

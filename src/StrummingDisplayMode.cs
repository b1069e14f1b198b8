// The game's ways of finding the strum arrows of a score: none, parsed from up-bow/down-bow marks, detected from timing, or both.
public enum StrummingDisplayMode
{
    Off,
    Parse,
    Detect,
    ParseAndDetect,
    Normal
}

// The game's flags for where a note stands in a connection (slide, hammer-on, pull-off): starting it, ending it, or both.
using System;

namespace MusicScore
{
    [Flags]
    public enum Connection
    {
        None = 0,
        Start = 1,
        Stop = 2
    }
}

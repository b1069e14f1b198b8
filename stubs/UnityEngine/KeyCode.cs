// Stand-in for UnityEngine.KeyCode (the Unity engine's key names): the keys the game names, with the engine's numbers.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        G = 103,
        R = 114,
        V = 118,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        AltGr = 313
    }
}

// Stand-in for UnityEngine.GUIText (the Unity engine's old screen text component): draws nothing here. The game
// only declares fields of this type and never calls a member.
namespace UnityEngine
{
    public class GUIText : Behaviour
    {
    }
}

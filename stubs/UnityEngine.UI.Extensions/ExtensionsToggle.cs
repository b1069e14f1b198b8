// Stand-in for the namespace UnityEngine.UI.Extensions (Unity UI Extensions): the game only imports the namespace, so this one small
// toggle-like Selectable is all it holds.
namespace UnityEngine.UI.Extensions
{
    public class ExtensionsToggle : Selectable
    {
        public bool IsOn;
    }
}

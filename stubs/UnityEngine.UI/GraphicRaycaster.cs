// Stand-in for UnityEngine.UI.GraphicRaycaster: the raycaster of a Canvas; nothing is on screen, so it finds nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics = true;
    }
}

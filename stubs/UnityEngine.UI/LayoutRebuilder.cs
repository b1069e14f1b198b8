// Stand-in for UnityEngine.UI.LayoutRebuilder: asks the layout components under a RectTransform to recompute their sizes (nothing is arranged on screen).
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            foreach (var group in layoutRoot.GetComponentsInChildren<LayoutGroup>())
            {
                group.CalculateLayoutInputHorizontal();
                group.CalculateLayoutInputVertical();
                group.SetLayoutHorizontal();
                group.SetLayoutVertical();
            }
        }

        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}

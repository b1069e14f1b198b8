/*
 * Paints every Graphic on this object and its children, inactive ones included, with
 * HighlightColor or DefaultColor in one call. The set of graphics is collected once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drasaren.DSPUtilities.UI
{
    public class ButtonHighlighter : MonoBehaviour
    {
        public Color DefaultColor = Color.white;
        public Color HighlightColor = Color.magenta;

        private Graphic[] graphics;

        private void Awake()
        {
            graphics = GetComponentsInChildren<Graphic>(true);
        }

        public void Highlight(bool shouldHighlight)
        {
            // Before Awake has run there is no array, so the call does nothing.
            if (graphics == null) return;

            var color = shouldHighlight ? HighlightColor : DefaultColor;

            foreach (var graphic in graphics)
            {
                graphic.color = color;
            }
        }
    }
}

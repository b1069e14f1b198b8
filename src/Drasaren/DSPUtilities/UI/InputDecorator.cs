/*
 * Switches an input field's look between a default style and an error style. Awake takes the Image
 * on this object as Fill and records its colour and Border's colour. Error turns only the border
 * red, and Default restores both recorded colours.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drasaren.DSPUtilities.UI
{
    public class InputDecorator : MonoBehaviour
    {
        public Image Border;

        private Color[] defaultColors;

        public Image Fill { get; private set; }

        public EStyle Style { get; private set; }

        public enum EStyle
        {
            Default, Error
        }

        private void Awake()
        {
            Fill = GetComponent<Image>();

            // Index 0 holds the fill colour and index 1 the border colour, which the Default case
            // reads back.
            defaultColors = new[] { Fill.color, Border.color };
        }

        public void SetStyle(EStyle style)
        {
            switch (style)
            {
                case EStyle.Default:
                    Fill.color = defaultColors[0];
                    Border.color = defaultColors[1];
                    break;

                case EStyle.Error:
                    // Fill is left as it is, so any fill colour set earlier stays while in the
                    // error style.
                    Border.color = Colors.Red;
                    break;
            }

            Style = style;
        }
    }
}

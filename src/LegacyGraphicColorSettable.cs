/*
 * Adapts a UI Graphic to IColorSettable by assigning each received color, alpha included, straight
 * to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LegacyGraphicColorSettable : IColorSettable {
	public Graphic graphic;
	public LegacyGraphicColorSettable(Graphic newGraphic) {
		graphic = newGraphic;
	}
	public void SetColor(Color newColor) {
		graphic.color = newColor;
	}
}

/*
 * Unity component, placed under its AddComponentMenu path, holding just two GUIText fields.
 */
using UnityEngine;

[AddComponentMenu("Drasaren/DSP/MeterTrackerTesting")]
public class MeterTrackerTesting : MonoBehaviour
{
	//debug gui references
	public GUIText infoGuiTextReference;
	public GUIText outputGuiTextReference;
}

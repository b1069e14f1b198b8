/*
 * Holds two public GUIText references, one for info and one for output, and has no behaviour.
 */
using UnityEngine;

public class DifficultyAnalysis : MonoBehaviour
{
	public GUIText infoGuiTextReference;
	public GUIText outputGuiTextReference;
}

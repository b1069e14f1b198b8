/*
 * Unity component whose only contents are two public GUIText fields, with no methods.
 */
using UnityEngine;

public class AlignmentAndStructureOptimization : MonoBehaviour
{
	//debug gui references
	public GUIText infoGuiTextReference;
	public GUIText outputGuiTextReference;
}

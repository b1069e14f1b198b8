/*
 * Unity component with two public GUIText fields, set in the Inspector, and no methods.
 */
using UnityEngine;

public class ParameterOptimization: MonoBehaviour
{

	//debug gui references
	public GUIText infoGuiTextReference;
	public GUIText outputGuiTextReference;
}

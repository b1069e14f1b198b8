/*
 * Holds a dot's fill image and the string and fret it marks.
 */
using UnityEngine.UI;
using UnityEngine;

public class FretboardDot : MonoBehaviour
{
	public Image Filler;
	public int StringNum;
	public int FretNum;
}

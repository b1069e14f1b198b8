/*
 * Holds a fretboard dot's fill image plus the string and fret it marks.
 */
using UnityEngine;
using UnityEngine.UI;

public class FretboardDot : MonoBehaviour
{
    public Image Filler;

    public int StringNum;
    public int FretNum;
}

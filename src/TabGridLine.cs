/*
 * Grid line type that adds nothing to TabBackgroundLine.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabGridLine : TabBackgroundLine
{
}

/*
 * Declares a menu page that takes all of its behavior from SimpleMenuPage and adds none of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuitarNeckPopup : SimpleMenuPage<GuitarNeckPopup>
{

}

/*
 * Unity component holding references to an info and an output GUIText.
 */
using Drasaren.SignalProcessingDevelopment;
using UnityEngine;


public class DifficultyAnalysis : MonoBehaviour
{
  public GUIText infoGuiTextReference;
  public GUIText outputGuiTextReference;
}

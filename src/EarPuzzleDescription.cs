/*
 * Builds a puzzle description as a row of text pieces and relation icons. It splits the text on
 * bracket tokens, spawns a child for each piece, and tracks the children so the next Initialize
 * destroys them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EarPuzzleDescription : MonoBehaviour
{
  public Text TextModel;
  public EarPuzzleConnectionIcon IconModel;

  private const float IconScale = 0.7f;

  private readonly List<GameObject> objects = new List<GameObject>();

  public void Initialize(string text)
  {
    Clear();

    // The capturing group keeps the tokens in the result, so "A [+] B" yields "A ", "[+]" and "
    // B". Empty strings can also appear, and these still become text children.
    var split = System.Text.RegularExpressions.Regex.Split(text, "(\\[[\\-\\+\\=]\\])");
    for (int i = 0; i < split.Length; i++)
    {
      var element = split[i];
      switch (element)
      {
        case "[+]":
          MakeIcon(EarPuzzleConnectionType.MinorThan);
          break;
        case "[-]":
          MakeIcon(EarPuzzleConnectionType.GreaterThan);
          break;
        case "[=]":
          MakeIcon(EarPuzzleConnectionType.Equal);
          break;
        default:
          var textInstance = gameObject.InstantiateAndPrepare(TextModel, true, null);
          textInstance.text = element;
          objects.Add(textInstance.gameObject);
          break;
      }
    }
  }

  private void MakeIcon(EarPuzzleConnectionType newValue)
  {
    var icon = gameObject.InstantiateAndPrepare(IconModel, true, null);
    icon.transform.localScale = new Vector3(IconScale, IconScale, 1);
    icon.Initialize(newValue);
    objects.Add(icon.gameObject);
  }

  private void Clear()
  {
    foreach (var o in objects)
    {
      Destroy(o);
    }
  }
}

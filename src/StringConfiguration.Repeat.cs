/*
 * Fills a fixed set of text slots with string names.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class StringConfiguration : MonoBehaviour
{
  [SerializeField] List<GameObject> strings;
  
  public int GetMaxStringSize()
  {
    return strings.Count;
  }
  
  public void SetStrings(List<string> stringStrings)
  {
    // Names beyond the slot count are ignored and unused slots are hidden; for example, with 6
    // slots and 4 names, slots 0 to 3 are shown and slots 4 and 5 are hidden.
    for (int i = 0; i < strings.Count; i++)
    {
      if(stringStrings.Count > i)
      {
        strings[i].SetActive(true);
        SetStringText(strings[i], stringStrings[i]);
      }
      else
      {
        strings[i].SetActive(false);
      }
    }
  }
  
  void SetStringText(GameObject go, string text)
  {
    go.GetComponent<Text>().text = text;
  }
}

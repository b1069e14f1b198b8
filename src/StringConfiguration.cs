/*
 * Shows one label per given string character on a fixed pool of string objects and hides the
 * leftover pool entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StringConfiguration : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> strings;

    public int GetMaxStringSize()
    {
        return strings.Count;
    }

    public void SetStrings(List<string> stringChars)
    {
        // With 6 objects and 4 characters, objects 0–3 show text and 4–5 are hidden; characters
        // beyond the pool size are ignored.
        for (int i = 0; i < strings.Count; i++)
        {
            if (stringChars.Count > i)
            {
                strings[i].SetActive(true);
                SetStringText(strings[i], stringChars[i]);
            }
            else
            {
                strings[i].SetActive(false);
            }
        }
    }

    private void SetStringText(GameObject stringObject, string text)
    {
        stringObject.GetComponent<Text>().text = text;
    }
}

/*
 * Lays out a row of text labels at given x positions by rebuilding, on each call, a pool of copies
 * of a hidden prototype. Afterwards the labels can be recoloured by index or cleared.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TextTimeGrid : MonoBehaviour
{
    [SerializeField]
    GameObject textPrototype;

    GameObject[] textsPool;
    TextMesh[] textMeshReferences;

    void Start()
    {
        textPrototype.SetActive(false);
    }

    public void SetTexts(IList<string> textItems, IList<float> xCoordinates, float yCoordinate = 0)
    {
        // The previous labels are destroyed before new ones are made from the prototype, one per
        // text item. xCoordinates is then indexed in step with the pool.
        textsPool.DestroyActiveDynamicItems();
        DynamicItemUtils.GetDynamicItemsFromPrototype(ref textsPool, textPrototype, textItems.Count, true, false);
        textMeshReferences = textsPool.GetComponentFromEach<TextMesh>();
        
        for (int i = 0; i < textsPool.Length; i++)
        {
            Transform itemTransform = textsPool[i].transform;
            itemTransform.localPosition = new Vector3(xCoordinates[i], yCoordinate);
            itemTransform.localEulerAngles = Vector3.zero;
            textMeshReferences[i].text = textItems[i];
        }
    }

    public void SetTextColor(int index, Color newColor)
    {
        if (textMeshReferences != null)
        {
            // The index is into the labels from the latest SetTexts call, in the order the texts
            // were given.
            textMeshReferences[index].color = newColor;
        }
    }

    public void ClearTexts()
    {
        textsPool.DestroyActiveDynamicItems();
        // Dropping the references makes SetTextColor do nothing until SetTexts runs again.
        textMeshReferences = null;
    }
}

/*
 * Shows a row of text labels at given x positions, rebuilt from a hidden prototype on each
 * SetTexts call. SetTextColor recolors one label and ClearTexts removes them all.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextTimeGrid : MonoBehaviour
{
	[SerializeField] private GameObject		textPrototype;
	private					 GameObject[]	textsPool;
	private					 TextMesh[]		textMeshReferences;

	private void Start()
		{
		textPrototype.SetActive(false);
		}

	public void SetTexts(IList<string> texts, IList<float> xPositions, float yPosition = 0.0f)
		{
		// The old labels are destroyed first, so each call replaces the whole row. xPositions must
		// have at least as many entries as texts.
		GameObjectUtils.DestroyAll(textsPool);
		GameObjectUtils.CreateCopies(ref textsPool, textPrototype, texts.Count, true, false);
		textMeshReferences = GameObjectUtils.GetComponentFromEach<TextMesh>(textsPool);

		for (int i = 0; i < textsPool.Length; i++)
			{
			var t = textsPool[i].transform;
			t.localPosition   = new Vector3(xPositions[i], yPosition);
			t.localEulerAngles = Vector3.zero;

			textMeshReferences[i].text = texts[i];
			}
		}

	public void SetTextColor(int textIndex, Color newColor)
		{
		// Does nothing before the first SetTexts or after ClearTexts, when there are no label
		// references.
		if (textMeshReferences != null)
			textMeshReferences[textIndex].color = newColor;
		}

	public void ClearTexts()
		{
		GameObjectUtils.DestroyAll(textsPool);
		textMeshReferences = null;
		}
}

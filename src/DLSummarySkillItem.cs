/*
 * Shows one skill string and exposes the padding of its required LayoutGroup. Each read or write
 * of Padding looks up the component again.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutGroup))]
public class DLSummarySkillItem : MonoBehaviour
{
	public Text ContentText;

	public RectOffset Padding
	{
		get { return GetComponent<LayoutGroup>().padding; }
		set { GetComponent<LayoutGroup>().padding = value; }
	}

	public void Initialize(string skill)
	{
		ContentText.text = skill;
	}
}

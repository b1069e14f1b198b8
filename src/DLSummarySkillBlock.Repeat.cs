/*
 * Shows a title and then one instantiated skill item for each string, in order.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;

public class DLSummarySkillBlock : MonoBehaviour
{
	public DLSummarySkillItem SkillItemPrefab;
	public Text Title;

	public void Initialize(string title, params string[] contentItems)
	{
		Title.text = title;

		for (int i = 0; i < contentItems.Length; i++)
		{
			var item = ObjectEx.InstantiateAndPrepare(transform, SkillItemPrefab);
			item.Initialize(contentItems[i]);

			if (i == 0)
			{
				// Only the first item gets a top padding of 10. This changes the padding object of
				// its LayoutGroup in place, through the getter.
				item.Padding.top = 10;
			}
		}
	}
}

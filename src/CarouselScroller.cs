/*
 * Swaps the scroll view's existing item views for slides built from the activation carousel data,
 * but only if at least one carousel entry holds any text. Entries become slides in ascending key
 * order, each with a title and subtitle, and the item list is refreshed once all slides are added.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CarouselScroller : AutoScrollingSnappingScrollView
{
    public CarouselSlide SlidePrefab;

	public CarouselScroller()
	{
	}
	
	protected override void Awake()
	{
		base.Awake();
		if (VariableDeclarations.Activation.CarouselData.Values.Any(slide => slide.Value.Count > 0))
		{
			foreach (var itemView in ItemViews)
			{
				Destroy(itemView.gameObject);
			}
			ItemViews.Clear();
			InstantiateSlides(VariableDeclarations.Activation.CarouselData);
		}
	}

    private void InstantiateSlides(Dictionary<int, VariableOverride<Dictionary<string, string>>> carouselData)
    {
        foreach (var pair in carouselData.OrderBy(entry => entry.Key))
        {
            var slideTexts = pair.Value.Value;

            // The single & runs both lookups. The loop stops at the first entry that has neither a
            // title nor a subtitle, so any later entries are skipped even if they hold text.
            if (!slideTexts.TryGetValue("title", out string title) & !slideTexts.TryGetValue("subtitle", out string subtitle))
                break;

            var slide = Instantiate(SlidePrefab, ScrollRect.content, false);
            slide.SetTexts(title, subtitle);
            ItemViews.Add(slide.transform);
        }
        UpdateItems();
    }
}

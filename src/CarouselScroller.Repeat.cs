/*
 * Replaces the scroll view's authored items with slides built from the cached carousel data, but
 * only when at least one entry holds values; otherwise the existing items stay.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CarouselScroller : AutoScrollingSnappingScrollView
{
    #region Inspector fields
    public CarouselSlide SlidePrefab;
    #endregion Inspector fields

    #region Lifecycle
    protected override void Awake()
    {
        base.Awake();

        if (GlobalGameState.Instance.CarouselData.Values.Any(Q => Q.Value.Count > 0))
        {
            foreach (Transform t in ItemViews)
            {
                Destroy(t.gameObject);
            }

            ItemViews.Clear();
            InstantiateSlides(GlobalGameState.Instance.CarouselData);
        }
    }
    #endregion Lifecycle

    private void InstantiateSlides(Dictionary<int, CachedValue<Dictionary<string, string>>> data)
    {
        // Slides follow ascending key order, not dictionary order.
        foreach (KeyValuePair<int, CachedValue<Dictionary<string, string>>> datum in data.OrderBy(x => x.Key))
        {
            Dictionary<string, string> slideData = datum.Value.Value;

            string title, subTitle;

            // Both lookups always run because of the non-short-circuit &. The loop stops at the
            // first entry lacking both keys, dropping it and every later entry. An entry with only
            // one key still gets a slide, with null for the other text.
            if (!slideData.TryGetValue("title", out title) & !slideData.TryGetValue("subtitle", out subTitle))
            {
                break;
            }

            CarouselSlide slide = Instantiate(SlidePrefab, ScrollRect.content, false);
            slide.SetTexts(title, subTitle);

            ItemViews.Add(slide.transform);
        }

        // Runs once after all slides are added, so the base view works from the new item list.
        UpdateItems();
    }
}

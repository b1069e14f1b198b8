/*
 * Paged list of past weekly challenges that fetches pages from the REST client. Every frame it
 * loads banners for rows inside the camera view and clears rows outside it. Scrollbar travel is
 * accumulated so that unused assets are unloaded and garbage collected after about two pages'
 * worth of scrolling.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


public class ChallengeHistoryListView : PagedListView<ChallengeHistoryListRow, WeeklyChallenge>
{
    public Fader NoResults;

    UnityEngine.Vector3[] worldCorners = new UnityEngine.Vector3[4];

    Vector2 lastPos = Vector2.zero;

    float scrollbarValueDelta;
    float lastScrollbarValue;

    float pageDelta = -1f;

    

    void OnEnable()
    {
        if (Items.Count == 0)
        {
            ShowMore();
        }
    }

    public override void ShowMore()
    {
        base.ShowMore();
        WeeklyChallengeRestClient.GetWeeklyChallenges(Items.Count, PageSize, delegate (List<WeeklyChallenge> challenges)
        {
            ShowMoreFinished(challenges);
            // Fraction of the scrollbar covering two pages: a page size of 10 with 40 items loaded
            // gives 0.5.
            pageDelta = (PageSize * 2f) / Items.Count;
        });
    }

    protected override void Update()
    {
        base.Update();

        foreach (var item in Items)
        {
            if (item.RectTransform.IsInCameraView(ref lastPos, ref worldCorners) == false)
            {
                item.Clear();
            }
            else
            {
                item.Refresh();
            }
        }

        if (scrollbarValueDelta > pageDelta)
        {
            UnloadUnusedAssets();
            scrollbarValueDelta = 0;
        }

        scrollbarValueDelta += Mathf.Abs(ScrollRect.verticalScrollbar.value - lastScrollbarValue);

        lastScrollbarValue = ScrollRect.verticalScrollbar.value;
    }

    public void UnloadUnusedAssets(bool all = false)
    {
        // With all set, every row is cleared, not just the off-screen ones.
        if (all)
        {
            foreach (var item in Items)
            {
                item.Clear();
            }
        }

        UnityEngine.Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    void ShowMoreFinished(List<WeeklyChallenge> challenges)
    {
        // More pages are offered only when a full page came back, so getting 7 of 10 ends paging.
        ShowItems(challenges, challenges != null && challenges.Count == PageSize);
    }

    protected override void ShowNoResults()
    {
        NoResults.Show();
    }

    protected override void HideNoResults()
    {
        NoResults.Hide();
    }
}

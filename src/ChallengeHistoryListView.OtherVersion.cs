/*
 * Paged list of past weekly challenges that fetches pages from WeeklyChallengeService and manages
 * banner memory while the list scrolls. Each frame, rows that are visible along one axis are
 * refreshed, which loads their banners, and all other rows are cleared. Scrollbar movement is
 * summed, and once it exceeds about two pages' share of the scrollbar range, unused assets are
 * unloaded and a garbage collection runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChallengeHistoryListView : PagedListView<ChallengeHistoryListRow, WeeklyChallenge>
{
    public Fader NoResults;

    private float scrollbarValueDelta;

    private float lastScrollbarValue;

    private Vector3[] worldCorners = new Vector3[4];

    private Vector2 lastPos = Vector2.zero;

    private float pageDelta = -1f;

    private void OnEnable()
    {
        // A page is requested only when no rows exist, so re-enabling keeps rows that are already
        // loaded.
        if (base.Items.Count == 0)
        {
            ShowMore();
        }
    }

    public override void ShowMore()
    {
        base.ShowMore();
        WeeklyChallengeService.GetChallengeHistory(base.Items.Count, base.PageSize, delegate(List<WeeklyChallenge> data)
        {
            ShowMoreFinished(data);
            // Gives the scrollbar fraction spanned by two pages. Example: with PageSize 10 and 40
            // items loaded, it is 20 / 40 = 0.5. Until the first page returns it stays -1, so the
            // unload check below passes every frame.
            pageDelta = (float)base.PageSize * 2f / (float)base.Items.Count;
        });
    }

    protected override void Update()
    {
        base.Update();
        using (List<ChallengeHistoryListRow>.Enumerator enumerator = base.Items.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ChallengeHistoryListRow current = enumerator.Current;
                if (current.RectTransform.IsVisible1D(ref lastPos, ref worldCorners, 1))
                {
                    current.Refresh();
                }
                else
                {
                    current.Clear();
                }
            }
        }
        // The check runs before this frame's movement is added, so unloading happens one frame
        // after the threshold is crossed.
        if (scrollbarValueDelta > pageDelta)
        {
            UnloadUnusedAssets();
            scrollbarValueDelta = 0f;
        }
        scrollbarValueDelta += Mathf.Abs(base.ScrollRect.verticalScrollbar.value - lastScrollbarValue);
        lastScrollbarValue = base.ScrollRect.verticalScrollbar.value;
    }

    public void UnloadUnusedAssets(bool forceUnload = false)
    {
        // A forced unload first clears every row's banner so the textures are no longer referenced
        // when unused assets are released.
        if (forceUnload)
        {
            foreach (ChallengeHistoryListRow item in base.Items)
            {
                item.Clear();
            }
        }
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    private void ShowMoreFinished(List<WeeklyChallenge> data)
    {
        // The second argument is true only for a non-null page holding exactly PageSize items.
        ShowItems(data, data != null && data.Count == base.PageSize);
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

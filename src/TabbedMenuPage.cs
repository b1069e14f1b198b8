/*
 * Switches the active child tab of an animated page. When no tab is shown yet or the page object
 * is inactive, the tab is swapped at once. Otherwise TabContent fades out, the tab is swapped, and
 * it fades back in. The caller's showAction must set CurrentTab; the new tab is then activated and
 * stretched to fill its anchors.
 */
using System;
using System.Collections;
using UnityEngine;

public class TabbedMenuPage<T> : AnimatedMenuPage<T> where T : TabbedMenuPage<T>
{
    public MenuButtonManager ButtonManager;
    public ContentAnimator TabContent;

    protected GameObject CurrentTab { get; set; }

    protected void ShowTab(Action showAction)
    {
        // A coroutine cannot start on an inactive object, so the swap happens here without a fade.
        if (CurrentTab == null || !gameObject.activeSelf)
        {
            SwitchTabs(showAction);
        }
        else
        {
            // This stops every coroutine on the page, including an earlier reload that is still
            // waiting, so only the latest tab request completes.
            StopAllCoroutines();
            StartCoroutine(ReloadCoroutine(showAction));
        }
    }

    protected virtual IEnumerator ReloadCoroutine(Action showAction)
    {
        TabContent.Hide();
        while (TabContent.AnimationState != FadeState.Out)
            yield return null;
        SwitchTabs(showAction);
        TabContent.Show();
    }

    void SwitchTabs(Action showAction)
    {
        if (CurrentTab != null)
            CurrentTab.SetActive(false);

        // showAction must assign a non-null CurrentTab, because the next line activates it.
        showAction();
        CurrentTab.SetActive(true);
        PrepareTab();
    }

    void PrepareTab()
    {
        RectTransform rect = CurrentTab.transform as RectTransform;
        // Zero position and size delta make the tab's rect exactly match its anchor area.
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = Vector2.zero;
    }
}

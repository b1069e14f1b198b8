/*
 * Shows the syllabus as a scrollable mission tree and keeps a level display in step with the
 * scroll position. On a finished syllabus load, or on enable after loading, the tree is rebuilt
 * only if the current syllabus changed. The suggested mission is outlined once per page instance.
 * A coroutine then pads the top of the list and maps each depth row's scroll offset to its
 * experience value, and Update feeds the live scroll offset through that mapping. Focus scrolls
 * any object to the viewport centre, either instantly or animated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Drasaren.DSPUtilities;
using UniRx;
using Zenject;

public class SyllabusMenuPage : TopMenuPage<SyllabusMenuPage>
{
    public MissionLayoutGroup MissionLayoutGroup;
    public LayoutElement StartPlaceholder;
    public ScrollRect ScrollView;
    public AccumulatingLevelDisplayController LevelDisplay;

    public Syllabus LoadedSyllabus { get; private set; }

    InterpolationList interpolationList = null;

    bool highlightSuggestedMission = true;

    protected override void Awake()
    {
        base.Awake();
            
        // Singing has no level display; Update also skips it for this instrument.
        if (ProfileManager.CurrentInstrument == Instrument.Singing) {
            LevelDisplay.gameObject.SetActive(false);
        }

        // Subscribed in Awake and removed in OnDestroy, so loads are handled even while the page
        // is disabled.
        SyllabusManager.OnSyllabusLoadFinished += SyllabusManager_OnSyllabusLoadFinished;
    }

    void OnEnable()
    {
        SingletonBehaviour<SyllabusManager>.Instance.AssertLoaded();

        // The load event may have fired before this page was enabled, so the handler is called
        // directly. The same-syllabus check makes repeat calls return early.
        if (SingletonBehaviour<SyllabusManager>.Instance.Loaded) {
            SyllabusManager_OnSyllabusLoadFinished(true);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SyllabusManager.OnSyllabusLoadFinished -= SyllabusManager_OnSyllabusLoadFinished;
    }

    public void OnNewbieOnboardingClicked()
    {   
        OnboardingAnalytics.OnOnboardingStarted(OnboardingType.Newbie);
    }

    public void OnExperiencedOnboardingClicked()
    {   
        OnboardingAnalytics.OnOnboardingStarted(OnboardingType.Unknown);
    }

    void SyllabusManager_OnSyllabusLoadFinished(bool unknown)
    {
        Syllabus syllabus = SyllabusState.CurrentSyllabus;

        // don't update if syllabus is the same as the last one
        if (LoadedSyllabus == syllabus) {
            return;
        }

        LoadedSyllabus = syllabus;
        MissionLayoutGroup.Populate(LoadedSyllabus.StartUpMission);

        // Cleared after the first load, so later syllabus changes rebuild the tree without
        // outlining again.
        if (highlightSuggestedMission) {
            var suggested = MissionProgress.GetSuggestedMission();

            if (suggested != null) {
                suggested.ShowStarOutline(true, true, null);
            }

            highlightSuggestedMission = false;
        }
        
        StartCoroutine(CenterStartMissionCoroutine());
    }

    IEnumerator CenterStartMissionCoroutine()
    {
        // Wait until we have received the size of the viewport.
        while (ScrollView.viewport.rect.height <= 0) {
            yield return null;
        }

        // The preferred height is half the viewport left after subtracting 300, less 40. For
        // example, a 1000-high viewport gives (1000 - 300) / 2 - 40 = 310.
        StartPlaceholder.preferredHeight = ((ScrollView.viewport.rect.height - 300) / 2) - 40;

        // Waits one frame so the layout applies the new padding before row positions are read.
        yield return null;

        // depthPositions contains y position in world-space of the mission views.
        List<float> depthPositions = new List<float>();
        // depthToMission contains the corresponding mission-to-complete value.
        List<float> depthToMission = new List<float>();

        foreach (KeyValuePair<int, HorizontalLayoutGroup> dlValue in MissionLayoutGroup.DepthGoups) {
            // The row's content-space y is negated and reduced by half the viewport height. This
            // gives the anchoredPosition.y that centres that row, which is the value Update later
            // looks up.
            depthPositions.Add(-ScrollView.content.InverseTransformPoint(dlValue.Value.transform.position).y - (ScrollView.viewport.rect.height / 2));
            depthToMission.Add(Mission.GetExpFromDepth(dlValue.Key));
        }

        // We tell the LevelDisplay to interpolate the level value mapped with the scrollview's y .

        interpolationList = new InterpolationList(depthPositions, depthToMission);
    }

    public void Focus(GameObject go, bool instant, Action handler = null, float lockTime = 0)
    {
        if (!instant) {
            // An animated focus cancels every running coroutine on this page, including a pending
            // centering pass or an earlier focus. An instant focus cancels nothing.
            StopAllCoroutines();
        }

        StartCoroutine(FocusCoroutine(go, instant, handler, lockTime));
    }

    IEnumerator FocusCoroutine(GameObject go, bool instant, Action handler, float lockTime)
    {
        while (ScrollView.viewport.rect.height <= 0) {
            yield return null;
        }

        yield return null;

        float position = -ScrollView.content.InverseTransformPoint(go.transform.position).y - (ScrollView.viewport.rect.height / 2);

        // Caps the target so the content never scrolls past its end. For example, content 2000
        // high in an 800 viewport caps at 1200. Only the upper side is capped.
        position = Math.Min(position, ScrollView.content.rect.height - ScrollView.viewport.rect.height);

        if (instant) {
            ScrollView.content.anchoredPosition = new Vector2(ScrollView.content.anchoredPosition.x, position);

            if (handler != null) {
                handler();
            }

            yield break;
        }

        // The animated scroll starts after a fixed 0.65 s pause.
        yield return new WaitForSeconds(0.65f);

        float value = 0;
        float origin = ScrollView.content.anchoredPosition.y;

        while (value <= 1f) {
            float newPosition = Interpolation.Hermite(origin, 0, position, 0, value);
            ScrollView.content.anchoredPosition = new Vector2(ScrollView.content.anchoredPosition.x, newPosition);
            // The step is twice the smoothed frame time, so the eased move takes roughly half a
            // second at a steady frame rate.
            value += Time.smoothDeltaTime * 2;
            yield return null;
        }

        // Waits the extra lockTime before calling handler, so callers can hold the view briefly.
        yield return new WaitForSeconds(lockTime);

        if (handler != null) {
            handler();
        }
    }

    protected override void Update()
    {
        base.Update();

        // The null check skips Update until the first centering pass has built the mapping.
        if (interpolationList != null && ProfileManager.CurrentInstrument != Instrument.Singing) {
            LevelDisplay.Reset(interpolationList.GetValue(ScrollView.content.anchoredPosition.y), true);
        }
    }
}

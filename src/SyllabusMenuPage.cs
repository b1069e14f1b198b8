/*
 * Scrollable syllabus page. When a syllabus load finishes, it fills the mission layout from the
 * start mission and focuses the last clicked mission once. It then sizes the start placeholder and
 * builds a map from scroll offset to level from the depth rows' positions. Update feeds the
 * current scroll offset through that map to drive the level display. Focus scrolls the content to
 * a row, either at once or eased, and then runs a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Drasaren.DSPUtilities;
using UnityEngine;
using UnityEngine.UI;

public class SyllabusMenuPage : TopMenuPage<SyllabusMenuPage>  {

    public MissionLayoutGroup MissionLayoutGroup;
    public LayoutElement StartPlaceholder;
    public ScrollRect ScrollView;
    public AccumulatingLevelDisplayController LevelDisplay;

    public Syllabus LoadedSyllabus { get; private set; }

    private InterpolationList interpolationList;

    /// <summary>
    /// Starts true and is cleared after the first attempt, even if the mission is not found. The
    /// last clicked mission is therefore focused at most once per page instance.
    /// </summary>
    private bool highlightLastClickedMission = true;

    protected override void Awake() {
        base.Awake();
        // Subscribed in Awake and removed in OnDestroy, so load events are handled even while the
        // page is disabled.
        SyllabusManager.OnSyllabusLoadFinished += SillabusManager_OnSillabusLoadFinished;
    }

    private void OnEnable() {
        SingletonBehaviour<SyllabusManager>.Instance.AssertLoaded();
        // If loading finished before this page was enabled, the handler is run directly. The
        // equality check in the handler stops a repopulate when nothing changed.
        if (SingletonBehaviour<SyllabusManager>.Instance.Loaded) {
            SillabusManager_OnSillabusLoadFinished(true);
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        SyllabusManager.OnSyllabusLoadFinished -= SillabusManager_OnSillabusLoadFinished;
    }

    private void SillabusManager_OnSillabusLoadFinished(bool success) {
        Syllabus Syllabus = Syllabi.CurrentSyllabus;
        // Returning here on the same syllabus avoids rebuilding the layout and rerunning the
        // centering coroutine.
        if (LoadedSyllabus == Syllabus) {
            return;
        }

        LoadedSyllabus = Syllabus;
        MissionLayoutGroup.Populate(LoadedSyllabus.StartUpMission);

        if (highlightLastClickedMission && !string.IsNullOrEmpty(PrivarenSettings.LastMissionClicked)) {
            Mission mission = LoadedSyllabus.GetMission(PrivarenSettings.LastMissionClicked);
            if (mission != null) {
                mission.Focus(true, true, null);
            }
            highlightLastClickedMission = false;
        }

        StartCoroutine(CenterStartMissionCoroutine());
    }

    private IEnumerator CenterStartMissionCoroutine() {
        // Waits until the viewport has a real height, since every offset below depends on it.
        while (ScrollView.viewport.rect.height <= 0) {
            yield return null;
        }
        // For example, a viewport 1000 high gives (1000 - 300) / 2 - 40 = 310.
        StartPlaceholder.preferredHeight = (ScrollView.viewport.rect.height - 300) / 2 - 40;
        // Waits one frame so the new placeholder height is laid out before row positions are read.
        yield return null;

        List<float> posValues = new List<float>();
        List<float> levelValues = new List<float>();
        foreach (KeyValuePair<int, HorizontalLayoutGroup> depthGroup in this.MissionLayoutGroup.DepthGoups) {
            // Each depth row's scroll offset is its distance below the content's origin minus half
            // the viewport, which centers that row. It is paired with the level for that depth.
            posValues.Add(-ScrollView.content.transform.InverseTransformPoint(depthGroup.Value.transform.position).y - ScrollView.viewport.rect.height / 2);
            levelValues.Add(Mission.LevelFromDepth(depthGroup.Key));
        }
        interpolationList = new InterpolationList(posValues, levelValues);
    }

    /// <summary>
    /// A non-instant focus stops every coroutine on this page, including centering and earlier
    /// focuses. An instant focus runs alongside them.
    /// </summary>
    public void Focus(GameObject target, bool instantly, Action callback = null, float delay = 0) {
        if (!instantly) {
            StopAllCoroutines();
        }
        StartCoroutine(FocusCoroutine(target, instantly, callback, delay));
    }

    private IEnumerator FocusCoroutine(GameObject target, bool instantly, Action callback, float delay) {
        while (ScrollView.viewport.rect.height <= 0) {
            yield return null;
        }
        yield return null;
        float target_position = - ScrollView.content.transform.InverseTransformPoint(target.transform.position).y - ScrollView.viewport.rect.height / 2;
        // Clamped to the largest scroll offset. For example, a target 1500 down with a 1000
        // viewport and 2000 content gives 1000, which equals the maximum.
        target_position = Math.Min(target_position, ScrollView.content.rect.height - ScrollView.viewport.rect.height);
        if (instantly) {
            ScrollView.content.anchoredPosition = new Vector2(ScrollView.content.anchoredPosition.x, target_position);
            if (callback != null) {
                 callback();
            }
        } else {
            // Waits 0.65 seconds, then eases from the current offset to the target. lerp grows by
            // twice smoothDeltaTime per frame, so the move takes about half a second.
            yield return new WaitForSeconds(0.65f);
            float lerp = 0;
            float initialPosition = ScrollView.content.anchoredPosition.y;
            while (lerp <= 1) {
                float position = Interpolation.Hermite(initialPosition, 0, target_position, 0, lerp);
                ScrollView.content.anchoredPosition = new Vector2(ScrollView.content.anchoredPosition.x, position);
                lerp += Time.smoothDeltaTime * 2f;
                yield return null;
            }
            // The extra delay applies only to the animated path, before the callback.
            yield return new WaitForSeconds(delay);
			if (callback != null) {
                callback();
            }
        }
    }

    protected override void Update() {
        base.Update();
        if (interpolationList != null) {
            // Until the centering coroutine has built the list, the level display is left
            // untouched.
            LevelDisplay.Reset(interpolationList.GetValue(ScrollView.content.anchoredPosition.y));
        }
    }
    }

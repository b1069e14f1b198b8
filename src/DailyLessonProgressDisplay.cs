/*
 * Builds one progress bar per lesson stage that has a non-zero length, sizes each by its weight,
 * and then tracks the current stage's completion. Start hides the group and waits for the end of
 * the frame before reading the width. It then creates and colours the bars keyed by stage key,
 * subscribes to the current stage's completion and fades the group in over one second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(HorizontalLayoutGroup))]
public class DailyLessonProgressDisplay : MonoBehaviour
{
    private const float MinBarOpacity = 0.2f;
    private const float BarFrameBaseOpacity = 0.25f;

    public GenericProgressBar ProgressBarPrefab;

    private readonly Dictionary<DailyLessonKey, GenericProgressBar> progressBars = new Dictionary<DailyLessonKey, GenericProgressBar>();

    private IEnumerator Start()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        // Waiting lets layout run, so the rect width read below is the laid-out one.
        yield return new WaitForEndOfFrame();

        RectTransform rectTransform = GetComponent<RectTransform>();
        HorizontalLayoutGroup layoutGroup = GetComponent<HorizontalLayoutGroup>();
        // Subtracts the gaps between Stages.Count bars: a width of 600, spacing of 10 and 4 stages
        // leave 570.
        float availableWidth = rectTransform.rect.width - layoutGroup.spacing * (DailyLesson.Stages.Count - 1);
        float totalWeight = DailyLesson.Blueprint.LessonWeight;
        DailyLessonStage currentStage = DailyLesson.CurrentStage;

        foreach (DailyLessonData blueprint in DailyLesson.Blueprint.StageMap)
        {
            if (blueprint.Length == TimeSpan.Zero)
            {
                continue;
            }
            GenericProgressBar bar = InstantiateExtensions.InstantiateAndPrepare<GenericProgressBar>(gameObject, ProgressBarPrefab, false, null);
            DailyLessonData stageBlueprint = blueprint;
            DailyLessonStage stage = DailyLesson.Stages.Find(s => s.Key == stageBlueprint.Key);
            // A stage that is missing from DailyLesson.Stages or is completed counts as closed. It
            // gets a white bar, full progress and a frame tinted from the current stage's colour.
            bool isOpen = stage != null && !stage.IsCompleted.Value;
            Color barColor = isOpen ? blueprint.Color : Color.white;
            Color frameColor = isOpen
                ? (blueprint.Key == currentStage.Key ? Color.white : new Color(1f, 1f, 1f, MinBarOpacity))
                : ColorExtensions.ToHighlightColor(currentStage.Color, -0.6f);
            float progress = isOpen ? stage.Progress.Completion.Value : 1f;
            bar.Initialize(blueprint.Title, barColor, frameColor, progress, BarFrameBaseOpacity, false);
            bar.Opacity = blueprint.Key != currentStage.Key ? MinBarOpacity : 1f;
            // Shares out the width by weight: with 570 available, weight 2 and a total weight of 6
            // give 190.
            bar.gameObject.AddComponent<LayoutElement>().preferredWidth = availableWidth * blueprint.Weight / totalWeight;
            progressBars.Add(blueprint.Key, bar);
        }

        DailyLesson.CurrentStage.Progress.Completion.DistinctUntilChanged().Subscribe(OnProgressChanged).AddTo(this);
        canvasGroup.DOFade(1f, 1f);
    }

    private void OnProgressChanged(float progress)
    {
        // Needs a bar under the current stage's key, so that stage's blueprint length must not be
        // zero.
        progressBars[DailyLesson.CurrentStage.Key].Progress = progress;
    }
}

/*
 * Builds one progress bar per lesson stage of non-zero length once layout is known, sizes each bar
 * by stage weight and styles it by whether the stage is pending, current or done. It then binds
 * the current stage's completion stream to that stage's bar and fades the whole group in. The bars
 * dictionary is filled during the loop and read right after it, so the current stage must have a
 * bar there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using static DailyLesson;
using static InstantiateExtensions;
using static ColorExtensions;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(HorizontalLayoutGroup))]
public class DailyLessonProgressDisplay : MonoBehaviour
{
    private const float MinBarOpacity = 0.2f;

    public GenericProgressBar ProgressBarPrefab;

    private readonly Dictionary<DailyLessonKey, GenericProgressBar> progressBars = new Dictionary<DailyLessonKey, GenericProgressBar>();

    private IEnumerator Start()
    {
        // Alpha starts at zero so the bars stay hidden while they are built; the fade at the end
        // reveals them.
        var canvasGroup = GetComponent<CanvasGroup>(); canvasGroup.alpha = 0f;

        // Waiting one frame lets the layout give the rect its real width before bar widths are
        // derived from it.
        yield return new WaitForEndOfFrame();

        var rectTransformHandle = GetComponent<RectTransform>();
        var layoutGroupHandle = GetComponent<HorizontalLayoutGroup>();
        // Gaps between bars are removed first; e.g. width 600, spacing 10 and 4 stages leave 570
        // to share.
        float width = rectTransformHandle.rect.width - layoutGroupHandle.spacing * (Stages.Count - 1);
        // A bar's share is its stage weight over the lesson weight; e.g. weight 2 of 6 with 570
        // available gives 190.
        float length = Blueprint.LessonWeight;

        var currentStage = CurrentStage;
        foreach (var stage in Blueprint.StageMap)
        {
            // Stages with zero length get no bar and no dictionary entry.
            if (stage.Length == System.TimeSpan.Zero) continue;

            // Instantiate an appropriately styled progress bar.
            var progressBar = InstantiateAndPrepare(gameObject, ProgressBarPrefab);
            
            // Initialize the progress bar UI.
            var stageProgress = Stages.Find(s => s.Key == stage.Key);
            
            // Only a tracked stage that is not yet completed counts as interactable; other stages
            // are drawn white, filled to 1, with a darkened shade of the current stage colour.
            bool interactable = stageProgress != null && !stageProgress.IsCompleted.Value;
            progressBar.Initialize(stage.Title,
                interactable ? stage.Color : Color.white,
                interactable
                    ? stage.Key == currentStage.Key ? Color.white : new Color(1f, 1f, 1f, MinBarOpacity)
                    : currentStage.Color.ToHighlightColor(-0.6f),
                interactable ? stageProgress.Progress.Completion.Value : 1f, 0.25f, false);

            // Only the current stage's bar is fully opaque; the rest sit at the minimum opacity.
            progressBar.Opacity = stage.Key == currentStage.Key ? 1f : MinBarOpacity;
            
            // Initialize the length control and add it to the collection.
            progressBar.gameObject.AddComponent<LayoutElement>().preferredWidth = width * stage.Weight / length;

            // Add throws if two stages share a key.
            progressBars.Add(stage.Key, progressBar);
        }

        // Bind the progress bar of the current stage's value stream.
        currentStage.Progress.Completion.DistinctUntilChanged().Subscribe(
            progressBars[currentStage.Key].SetProgress
            ).AddTo(this);

        canvasGroup.DOFade(1f, 1f);
    }
}

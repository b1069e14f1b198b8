/*
 * Shows a training plan. Show creates the page instance. PopulateView writes the paragraph, hides
 * both buttons and zeroes each usable graph point and label. Two DOTween sequences then run side
 * by side: one grows graph values with a sound per point, the other fades labels in. The buttons
 * appear only when the value sequence ends. Either button runs the stored callback and closes, and
 * closing resets the sounds started on show.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrainingPlanMenuPage : AnimatedMenuPage<TrainingPlanMenuPage>
{
    [SerializeField]
    [Header("Components")]
    private Text trainingPlanParagraphLabel;

    [SerializeField]
    private UISpiderGraph spiderGraph;

    [SerializeField]
    private Text[] spiderGraphTitleLabels;

    [SerializeField]
    private Button nextLessonButton;

    [SerializeField]
    private Button laterButton;

    /// <summary>
    /// Set on each show, and run the same way by both buttons before closing.
    /// </summary>
    private Action onOptionSelected;

    /// <summary>
    /// Alternates between the first and second halves. Every index here is read from UserSkills and
    /// the title labels; an index missing from either is skipped.
    /// </summary>
    private readonly static int[] IndexAnimationOrder = new[] { 0, 4, 1, 5, 2, 6, 3, 7 };

    /// <summary>
    /// Created in ShowInstance; Close calls Reset on it, so Close relies on a prior show.
    /// </summary>
    private EndScreenSounds endScreenSounds;

    public static void Show(TrainingPlanData trainingPlanData, Action optionSelected)
    {
        CreateInstance(null);
        Instance.ShowInstance(trainingPlanData, optionSelected);
    }

    private void ShowInstance(TrainingPlanData trainingPlanData, Action optionSelected)
    {
        PopulateView(trainingPlanData);
        onOptionSelected = optionSelected;
        endScreenSounds = new EndScreenSounds();
        endScreenSounds.PlaySuccessSounds();
        Open();
    }

    protected override void Close()
    {
        base.Close();
        endScreenSounds.Reset();
    }

    public void NextLessonWasSelected()
    {
        if (onOptionSelected != null)
            onOptionSelected();

        Close();
    }

    public void LaterWasSelected()
    {
        if (onOptionSelected != null)
            onOptionSelected();

        Close();
    }

    private void PopulateView(TrainingPlanData trainingPlanData)
    {
        trainingPlanParagraphLabel.text = trainingPlanData.TrainingPlanOverview;
        SetBottomButtonsVisible(false);
        
        for (int i = 0; i < spiderGraphTitleLabels.Length; ++i)
        {
            // A label is used only if both a skill and a graph value exist at its index; the rest
            // stay hidden.
            bool hasSkill = i < trainingPlanData.UserSkills.Count && i < spiderGraph.Values.Length;
            spiderGraphTitleLabels[i].gameObject.SetActive(hasSkill);

            if (!hasSkill)
            {
                continue;
            }

            spiderGraphTitleLabels[i].text = trainingPlanData.UserSkills[i].SkillName;
            ColorExtensions.SetAlpha(spiderGraphTitleLabels[i], 0f);
            spiderGraph[i] = 0f;
        }
        
        AnimateSkillValues(trainingPlanData);
    }

    private void AnimateSkillValues(TrainingPlanData trainingPlanData)
    {
        // As the names stand, alphaTween carries the graph-value tweens and sounds, and scaleTween
        // carries the label fades.
        var alphaTween = DOTween.Sequence();
        var scaleTween = DOTween.Sequence();

        for (int i = 0; i < IndexAnimationOrder.Length; ++i)
        {
            int index = IndexAnimationOrder[i];
            if (index >= trainingPlanData.UserSkills.Count || index >= spiderGraph.Values.Length || index >= spiderGraphTitleLabels.Length)
            {
                continue;
            }

            AddAnimationsForValueAtIndex(index, trainingPlanData, alphaTween, scaleTween);
        }

        // Each index adds one second to either sequence (a 0.5 s tween plus a 0.5 s pause). With
        // eight skills the buttons show after about eight seconds, as the last label finishes.
        alphaTween.AppendCallback(() =>
        {
            SetBottomButtonsVisible(true);
        });
    }

    private void AddAnimationsForValueAtIndex(int index, TrainingPlanData trainingPlanData, Sequence valueSequence, Sequence labelSequence)
    {
        const float TimeValue = 0.5f;
        // Tweens the graph point from 0 to the skill value with an OutQuart ease, then plays the
        // star sound as it lands.
        valueSequence.Append(DOTween.To(() => spiderGraph[index], value => spiderGraph[index] = value, trainingPlanData.UserSkills[index].NormalizedValue, TimeValue).SetEase(Ease.OutQuart));
        valueSequence.AppendCallback(delegate()
        {
            SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.Star).Play(PrivarenSettings.SoundEffectVolume, false, false);
        });
        valueSequence.AppendInterval(TimeValue);
        
        labelSequence.Append(spiderGraphTitleLabels[index].DOFade(1f, 0.5f));
        labelSequence.AppendInterval(0.5f);
    }

    private void SetBottomButtonsVisible(bool visible)
    {
        nextLessonButton.gameObject.SetActive(visible);
        laterButton.gameObject.SetActive(visible);
    }
}

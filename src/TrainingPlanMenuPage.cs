/*
 * Shows a training-plan paragraph and a spider graph whose skill values animate in one at a time,
 * then reveals the two bottom buttons. Show creates the instance, and ShowInstance fills the view,
 * stores the callback, loads the end-screen sound clips and opens the page. Close unloads those
 * clips again. PopulateView zeroes each graph value and makes each label transparent.
 * AnimateSkillValues then builds two tween sequences that run side by side: one eases the values
 * and plays a sound for each skill, and the other fades in the labels. Both buttons run the same
 * callback and then close the page.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrainingPlanMenuPage : AnimatedMenuPage<TrainingPlanMenuPage>
{
    [Header("Components")] 

    [SerializeField]
    private Text trainingPlanParagraphLabel;

    [SerializeField]
    private Button nextLessonButton;

    [SerializeField]
    private Button laterButton;

    [SerializeField] 
    private UISpiderGraph spiderGraph;

    [SerializeField] 
    private Text[] spiderGraphTitleLabels;
    

    /// <summary>
    /// Graph indexes are animated in this order, alternating between the 0–3 and 4–7 groups. Any
    /// index at or beyond the skill count, the graph value count or the label count is skipped.
    /// </summary>
    private static readonly int[] IndexAnimationOrder = {0, 4, 1, 5, 2, 6, 3, 7};
    
    private Action onOptionSelected;
    private EndScreenSounds endScreenSounds;

    public static void Show(UITrainingPlanModel model, Action onSelected)
    {
        CreateInstance().ShowInstance(model, onSelected);
    }

    private void ShowInstance(UITrainingPlanModel model, Action onSelected)
    {
        PopulateView(model);
        
        onOptionSelected = onSelected;
        
        // The clips are loaded here and released in Close, so each time the page is shown, one
        // load is paired with one unload.
        endScreenSounds = new EndScreenSounds();
        endScreenSounds.LoadClips();
        
        Open();
    }
    
    protected override void Close()
    {
        base.Close();
        endScreenSounds.UnloadClips();
    }
    
    public void NextLessonWasSelected()
    {
        // The callback runs before Close, while the page is still open.
        if(onOptionSelected != null)
            onOptionSelected();
        
        Close();
    }
    
    public void LaterWasSelected()
    {
        if(onOptionSelected != null)
            onOptionSelected();
        
        Close();
    }
    
    private void PopulateView(UITrainingPlanModel model)
    {
        trainingPlanParagraphLabel.text = model.TrainingPlanOverview;

        // The buttons stay hidden until the value sequence reaches its final callback.
        SetBottomButtonsVisible(false);
        
        for (int i = 0; i < spiderGraphTitleLabels.Length; i++)
        {
            // Hide title label and skip to next in case of mismatch with argument count
            bool shouldDataBeShown = (i < model.UserSkills.Count && i < spiderGraph.Values.Length);
            spiderGraphTitleLabels[i].gameObject.SetActive(shouldDataBeShown);

            if (!shouldDataBeShown)
            {
                continue;
            }
            
            // Set text and make it transparent until it is faded in
            spiderGraphTitleLabels[i].text = model.UserSkills[i].SkillName;
            spiderGraphTitleLabels[i].SetAlpha(0.0f);

            // Set initial value
            spiderGraph[i] = 0;
        }

        AnimateSkillValues(model);
    }

    private void AnimateSkillValues(UITrainingPlanModel model)
    {
        // Different sequences for easing of the value labels and fading of the indicator labels
        var valueSequence = DOTween.Sequence();
        var labelSequence = DOTween.Sequence();
        
        for (int i = 0; i < IndexAnimationOrder.Length; i++)
        {
            int index = IndexAnimationOrder[i];
            if (index >= model.UserSkills.Count || index >= spiderGraph.Values.Length || index >= spiderGraphTitleLabels.Length)
                continue;

            AddAnimationsForValueAtIndex(index, model, valueSequence, labelSequence);
        }
        
        // This is appended after every skill's steps. With 3 skills the buttons appear after about
        // 3 seconds, and with no shown skills they appear at once.
        valueSequence.AppendCallback(() =>
        {
            SetBottomButtonsVisible(true);
        });
    }

    void AddAnimationsForValueAtIndex(int index, UITrainingPlanModel model, Sequence valueSequence, Sequence labelSequence)
    {
        int innerIndex = index;

        // The tween reads and writes the graph through its indexer, easing over 0.5s with OutQuart
        // to the skill's NormalizedValue.
        valueSequence.Append(DOTween.To(() => spiderGraph[innerIndex],
                                                    value => spiderGraph[innerIndex] = value,
                                                    model.UserSkills[innerIndex].NormalizedValue,
                                                    0.5f).SetEase(Ease.OutQuart));

        // The star sound plays as each value finishes easing, before the half-second pause that
        // separates skills.
        valueSequence.AppendCallback(() =>
        {
            AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.Star).
            Play(PrivarenSettings.SoundEffectVolume, false, false);            
        });
        
        valueSequence.AppendInterval(0.5f);
        
        labelSequence.Append(spiderGraphTitleLabels[innerIndex].DOFade(1.0f, 0.5f));
        labelSequence.AppendInterval(0.5f);
    }

    void SetBottomButtonsVisible(bool visible)
    {
        nextLessonButton.gameObject.SetActive(visible);
        laterButton.gameObject.SetActive(visible);
    }
}

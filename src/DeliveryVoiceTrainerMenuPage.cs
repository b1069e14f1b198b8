/*
 * Runs the delivery voice trainer screen. Injection requests a microphone recording, and showing
 * the page spawns the gameplay controller, gives it the level data and binds the controller's
 * score, buffered score, chain and chain cooldown streams to the on-screen labels. When the
 * controller reports completion, the task is marked complete, the end page gets the statistics,
 * and this page closes, which releases the recording and destroys the controller.
 */
using System;
using DG.Tweening;
using Drasaren.Microphone;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;
using Zenject;

public class DeliveryVoiceTrainerMenuPage : AnimatedMenuPage<DeliveryVoiceTrainerMenuPage>
{
    private const float ScoreBufferIncreaseYOffset = 50f;
    private const float ShakeAnimationTime = 0.25f;

    [Header("UI")]
    public Text ScoreLabel;
    public Text ScoreBufferLabel;
    public Text ChainMultiplierLabel;
    public CanvasGroup ChainMultiplierCanvasGroup;

    [Header("Prefabs")]
    public DeliveryVoiceTrainerController Gameplay3DControllerPrefab;

    private DeliveryVoiceTrainerController gameplay3DController;

    private Vector2 scoreBufferLabelOriginalPosition;

    private MinigameTask task;
    private IDisposable recordingHandle;
    private Drasaren.WelEvaluator.WelEvaluator wel;

    [Inject]
    public void Initialize(MicSignalFeeder micFeed, Drasaren.WelEvaluator.WelEvaluator wel)
    {
        // signal that we need a microphone recording session, and assign
        // it to a handle. The recording will be automatically stopped when
        // that handle is disposed
        recordingHandle = micFeed.RequestRecording();
        this.wel = wel;
    }

    public static void Show(MinigameTask task)
    {
        // Returns early while a page is visible, so a second call creates no second controller.
        if (Visible.Value)
        {
            return;
        }

        var instance = CreateInstance();
        instance.ShowInstance(task);
    }

    private void ShowInstance(MinigameTask task)
    {
        this.task = task;

        Open();

        // Instantiate 3D controller
        gameplay3DController = Instantiate(Gameplay3DControllerPrefab);
        gameplay3DController.Initialize(wel);
        // Must come before the subscriptions below because SetupLevelData replaces
        // ScoreController; the callback marks the task complete, opens the end page, hands the
        // statistics to its delivery content if present, then closes this page.
        gameplay3DController.SetupLevelData(task.GameData as DeliveryVoiceTrainerLevelData, statistics =>
        {
            this.task.SetCompletion(1.0f, true, true);
            MinigameEndMenuPage.Show(this.task);
            DeliveryVoiceTrainerEndContent endContent = MinigameEndMenuPage.Instance.GetComponentInChildren<DeliveryVoiceTrainerEndContent>();

            if (endContent != null)
            {
                endContent.Initialize(this.task, statistics);
            }

            Hide();
        });

        // Saved once, so each buffered-score animation can start 50 units above this spot and
        // bounce back to it.
        scoreBufferLabelOriginalPosition = ScoreBufferLabel.rectTransform.anchoredPosition;
        
        gameplay3DController.ScoreController.Score
                .Subscribe(score =>
                {
                    // D10 pads to ten digits, e.g. 1234 shows as 0000001234.
                    ScoreLabel.text = score.ToString("D10");

                    // Killing running tweens first stops a new shake from overlapping an
                    // unfinished one.
                    ScoreLabel.rectTransform.DOKill();
                    ScoreLabel.rectTransform.DOShakeAnchorPos(ShakeAnimationTime, new Vector2(20.0f, 20.0f));
                })
                .AddTo(this);
        
        // Setup score buffer callback
        gameplay3DController.ScoreController.BufferedScore
                .Subscribe(bufferedScore =>
                {
                    ScoreBufferLabel.rectTransform.DOKill();

                    // A value of zero or less clears the label.
                    ScoreBufferLabel.text = bufferedScore > 0 ? $"+ {bufferedScore:D10}" : string.Empty;
                    Vector2 preAnimationPosition = scoreBufferLabelOriginalPosition;
                    preAnimationPosition.y += ScoreBufferIncreaseYOffset;
                    ScoreBufferLabel.rectTransform.anchoredPosition = preAnimationPosition;
                    ScoreBufferLabel.rectTransform.DOAnchorPosY(scoreBufferLabelOriginalPosition.y, ShakeAnimationTime).SetEase(Ease.OutBounce);
                })
                .AddTo(this);
        
        // Setup Chains callback
        gameplay3DController.ScoreController.Chains
                .Subscribe(chainAmount =>
                {
                    ChainMultiplierLabel.rectTransform.DOKill();
                    
                    ChainMultiplierLabel.text = chainAmount > 0 ? $"x {chainAmount}" : string.Empty;
                    // Pops the label to 1.25 times its size and scales it back over 0.25 s.
                    ChainMultiplierLabel.rectTransform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
                    ChainMultiplierLabel.rectTransform.DOScale(Vector3.one, ShakeAnimationTime);
                })
                .AddTo(this);

        // Initial value
        ChainMultiplierCanvasGroup.alpha = 0.0f;

        // DistinctUntilChanged skips repeated values, so the alpha is set only on a change; the
        // group stays hidden until the first value arrives.
        gameplay3DController.ScoreController.ChainCooldownPercent
                .DistinctUntilChanged()
                .Subscribe(newAlpha =>
                {
                    ChainMultiplierCanvasGroup.alpha = newAlpha;
                })
                .AddTo(this);
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    protected override void Close()
    {
        base.Close();

        // free the microphone if necessary
        Disposable.SafeDispose(ref recordingHandle);
        // Destroying the controller runs its OnDestroy, which disposes the synth and the exercise
        // runner.
        Destroy(gameplay3DController.gameObject);
    }
}

/*
 * Runs the shield voice trainer as a menu page. Show opens a single instance, creates the game
 * controller outside the UI hierarchy and hands it the task's level data. The controller's status
 * stream switches between the calibration, countdown and gameplay UI. DisplayResult shows pooled,
 * animated rating popups. EndTrainer records completion, opens and fills the minigame end page,
 * then hides this page. Close releases the injected microphone recording and destroys the
 * controller.
 */
using System;
using DG.Tweening;
using Drasaren.Microphone;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;
using Zenject;

public class ShieldVoiceTrainerMenuPage : SimpleMenuPage<ShieldVoiceTrainerMenuPage>
{
    [Header("Prefabs")]
    public ShieldVoiceTrainerController GameControllerPrefab;
    public ShieldVoiceTrainerResultIndicator ResultIndicatorPrefab;

    [Header("Menu GameObjects")]
    public GameObject GameplayUI;
    public GameObject CalibratingMinimumUI;
    public GameObject CalibratingMaximumUI;
    public GameObject CountdownUI;

    [Header("Other UI elements")]
    public RectTransform ShieldEnergyBarRectTransform;
    public RectTransform ResultIndicatorParent;
    public Image ProgressImage;
    public Text CountdownLabel;
    public Text ReadyMessageLabel;

    private MinigameTask task;

    private ShieldVoiceTrainerController gameController;

    private Pool<ShieldVoiceTrainerResultIndicator> indicatorPool;

    private IDisposable recordingHandle;

    public static void Show(MinigameTask task)
    {
        // Only one trainer page can be open at a time; a second call while it is visible does
        // nothing.
        if (Visible.Value)
            return;

        CreateInstance().ShowInstance(task);
    }

    private void ShowInstance(MinigameTask task)
    {
        // instantiate game controller
        var newController = Instantiate(GameControllerPrefab);
        // Detaching the controller keeps it at the scene root with an identity position and scale,
        // independent of the page's hierarchy.
        newController.transform.SetParent(null);
        newController.transform.position = Vector3.zero;
        newController.transform.localScale = Vector3.one;
        gameController = newController;

        Open();
        this.task = task;

        // setup trainer
        var taskData = task.GameData as ShieldVoiceTrainerGameData;
        newController.SetupTrainer(taskData);
    }

    /// <summary>
    /// Called by Zenject during injection. The recording stays requested until Close disposes the
    /// handle.
    /// </summary>
    [Inject]
    public void Initialize(MicSignalFeeder micSignalFeeder)
    {
        recordingHandle = micSignalFeeder.RequestRecording();
    }

    protected override void Close()
    {
        base.Close();

        Disposable.SafeDispose(ref recordingHandle);

        // The controller lives at the scene root and is not a child of the page, so it must be
        // destroyed explicitly here.
        Destroy(gameController.gameObject);
    }

    protected override void Awake()
    {
        base.Awake();

        indicatorPool = new Pool<ShieldVoiceTrainerResultIndicator>(InstantiateResultIndicator);
    }

    /// <summary>
    /// Start runs after ShowInstance has assigned gameController, because CreateInstance and
    /// ShowInstance happen in the same call. AddTo(this) ends the subscription when the page is
    /// destroyed.
    /// </summary>
    private void Start()
    {
        gameController.GameStatus
            .Subscribe(
                (status) =>
                {
                    // Each panel is active only while the status has its matching type, so at most
                    // one of the four is shown.
                    CalibratingMaximumUI.SetActive(status is CalibratingMaximumStatus);
                    CalibratingMinimumUI.SetActive(status is CalibratingMinimumStatus);
                    CountdownUI.SetActive(status is CountdownStatus);
                    GameplayUI.SetActive(status is ShieldVoiceTrainer);
                })
            .AddTo(this);
    }

    /// <summary>
    /// The popup rises 30 units from (-200, 200) and fades in over 0.5 s with an out-expo ease.
    /// When the move completes, the popup is hidden and returned to the pool for reuse.
    /// </summary>
    public void DisplayResult(string title, Color titleColor, string subtitle, Color subtitleColor)
    {
        // prepare indicator
        var indicator = indicatorPool.Get();
        indicator.gameObject.SetActive(true);
        indicator.TitleLabel.text = title;
        indicator.TitleLabel.color = titleColor;
        indicator.SubtitleLabel.text = subtitle;
        indicator.SubtitleLabel.color = subtitleColor;

        // animation
        var animationTime = 0.5f;
        indicator.RectTransform.anchoredPosition = new Vector2(-200f, 200f);
        indicator.RectTransform
            .DOAnchorPos(new Vector2(-200f, 230f), animationTime)
            .SetEase(Ease.OutExpo)
            .OnComplete(() =>
                {
                    indicator.gameObject.SetActive(false);
                    indicatorPool.Return(indicator);
                });
        indicator.CanvasGroup.alpha = 0f;
        indicator.CanvasGroup.DOFade(1f, animationTime).SetEase(Ease.OutExpo);
    }

    /// <summary>
    /// Completion is all or nothing: 1 when the Nexus survived, otherwise 0. The end page is shown
    /// before its content is looked up, and the result content is filled only if that page contains
    /// a shield end content component.
    /// </summary>
    public void EndTrainer(ShieldVoiceTrainerGameResult result)
    {
        task.SetCompletion(result.Completed ? 1f : 0f);
        MinigameEndMenuPage.Show(task);
        var endContent = MinigameEndMenuPage.Instance.GetComponentInChildren<ShieldVoiceTrainerEndContent>();
        if (endContent != null)
            endContent.Initialize(task, result);
        Hide();
    }

    /// <summary>
    /// Factory used by the pool. New indicators start inactive until DisplayResult activates them.
    /// </summary>
    private ShieldVoiceTrainerResultIndicator InstantiateResultIndicator()
    {
        var indicator = ResultIndicatorParent.InstantiateAndPrepare<ShieldVoiceTrainerResultIndicator>(ResultIndicatorPrefab);
        indicator.gameObject.SetActive(false);
        return indicator;
    }
}

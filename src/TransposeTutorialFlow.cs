/*
 * Runs a two-stage transpose tutorial over paused gameplay. Construction turns off keyboard input,
 * pauses play after a short delay, resets transposition, then polls each frame until the pause
 * menu has faded in and attaches a guide to its transpose button. That guide's completion waits
 * for the transpose menu to fade in, then attaches a guide for two minus-button taps. Finishing
 * hides the menu, starts a voiceover with gameplayController.Play as its callback, and stores a
 * zero transposition for the loaded song. Every subscription goes into the caller's
 * CompositeDisposable, so disposing it cancels whichever stage is still waiting.
 */
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using UnityEngine.UI;



public class TransposeTutorialFlow
{
    private readonly CompositeDisposable disposables;

    private VoiceEvaluator voiceEvaluator;
    
    private MainGameplayController gameplayController;

    private EvaluationInput songDataProvider;

    private KeyboardInputHandler keyboardInputHandler;

    private GuideHelper guideHelper;

    public TransposeTutorialFlow(VoiceEvaluator voiceEvaluator, EvaluationInput songDataProvider, MainGameplayController gameplayController, CompositeDisposable disposables, KeyboardInputHandler keyboardInputHandler, GuideHelper guideHelper)
    {
        this.voiceEvaluator = voiceEvaluator;
        this.songDataProvider = songDataProvider;
        this.gameplayController = gameplayController;
        this.disposables = disposables;
        this.keyboardInputHandler = keyboardInputHandler;
        this.guideHelper = guideHelper;

        if (this.keyboardInputHandler != null)
        {
            // Stays off until Escape is pressed once; nothing else in this flow turns it back on.
            this.keyboardInputHandler.enabled = false;
        }

        StartTutorial();
    }

    private void StartTutorial()
    {
        // The pause runs 0.05 seconds later through the controller's coroutine, while the reset
        // below happens at once.
        CoroutineExtensions.SafelyStartDelayedCoroutine(gameplayController, 0.05f, PauseGameplay);
		voiceEvaluator.ResetTransposition();
        // The first frame the pause menu reads FadeState.In completes the stream and opens the
        // first guide step.
        IObservable<Unit> observable = (from _ in Observable.EveryUpdate()
                select PauseMenuPage.Instance.AnimationState into x
                where x == FadeState.In
                select x).Take(1).DoOnCompleted(ShowOpenTransposeMenuStep).AsSingleUnitObservable();

        // Subscribing with no handlers is what starts the polling; the work is in the
        // DoOnCompleted side effect.
        observable.Take(1).Subscribe().AddTo(disposables);

        IObservable<bool> escapeObservable =
            (from _ in Observable.EveryUpdate()
                select UnityEngine.Input.GetKeyDown(KeyCode.Escape) into x
                where x == true
                select x).Take(1).DoOnCompleted(EnableKeyboardInput);

        escapeObservable.Subscribe().AddTo(disposables);
    }

    private void ShowOpenTransposeMenuStep()
    {
        IObservable<Unit> observable = guideHelper.AttachTutorialToMenuPage(PauseMenuPage.Instance,
            new OpenTransposeMenuTutorial(PauseMenuPage.Instance.TransposeButton.GetComponent<Button>(), WaitForTransposeMenu),
            GuidePopup.GuidePopupType.SmallDialog, GuideStepsContent.BackgroundType.HighlightsClickable);
        
        observable.Take(1).Subscribe().AddTo(disposables);
    }

    private void WaitForTransposeMenu()
    {
        // Reached as the first step's completion callback; waits for the transpose menu to finish
        // fading in before the minus-button step is attached.
        IObservable<Unit> observable = (from _ in Observable.EveryUpdate()
                select TransposeMenuPage.Instance.AnimationState into x
                where x == FadeState.In
                select x).Take(1).DoOnCompleted(ShowTransposeDownStep).AsSingleUnitObservable();

        observable.Take(1).Subscribe().AddTo(disposables);
    }

    private void FinishTutorial()
    {
        TransposeMenuPage.Hide();

        RJAPdPf.Play(VoiceoverType.TransposeTutorialFinished, gameplayController.Play, null);

        // Stores a transposition of 0 under the loaded song's id.
        PrivarenSettings.PreviousSongTransposition =
            new TransposeController.SongTransposition(songDataProvider.LoadedSongData.Song.SongId, 0);
    }

    private void PauseGameplay()
    {
        gameplayController.Pause(true, true);
    }
    
    private void EnableKeyboardInput()
    {
        if (keyboardInputHandler != null)
        {
            keyboardInputHandler.enabled = true;
        }
    }

    private void ShowTransposeDownStep()
    {
        IObservable<Unit> observable = guideHelper.AttachTutorialToMenuPage(TransposeMenuPage.Instance,
            new TransposeDownTutorial(TransposeMenuPage.TransposeDownButtonRef(), FinishTutorial),
            GuidePopup.GuidePopupType.SmallDialog, GuideStepsContent.BackgroundType.HighlightsClickable);
        
        observable.Take(1).Subscribe().AddTo(disposables);
    }
}

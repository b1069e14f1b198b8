/*
 * Drives the home-screen daily lesson button, whose label, accent color, countdown timer and click
 * behavior all follow the lesson status code. Refresh rebuilds these for a status and swaps in a
 * new mainAction closure, which the click command runs before sending an event named after the
 * label text. Refresh runs on each distinct status change subscribed in Start. It also runs when
 * the object is enabled or the app resumes from pause while active, so the text and timer catch up
 * after time away.
 */
using UnityEngine;
using Zenject;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class DailyLessonButton : MonoBehaviour {

    [SerializeField]
    Text mainActionText;
    [SerializeField]
    GenericTimerDisplay timer;
    [SerializeField]
    Image mainButtonBaseImage;
    [SerializeField]
    Button mainActionButton;

    Action mainAction;
    fWQaNPB shopManager;
    AdLessonController playtimeManager;
    LessonState lessonState;
    RevenueController revenueController;
    ProfileManager profileManager;


	[Inject]
    public void InjectDependencies(
        fWQaNPB shopManager,
        ProfileManager profileManager,
        AdLessonController playtimeManager,
        RevenueController revenueController,
        LessonState lessonState) {
        this.shopManager = shopManager;
        this.playtimeManager = playtimeManager;
        this.revenueController = revenueController;
        this.lessonState = lessonState;
        this.profileManager = profileManager;
    }


	/// <summary>
	/// Fires the button's click listeners, so it runs the same bound command, with its gate and
	/// cooldown, as a real tap.
	/// </summary>
	public void InvokeDailyLesson () {
		mainActionButton.onClick.Invoke();
	}
    
    void Awake() {
        mainActionButton
            .BindToOnClick(
                HomeMenuPage.SharedCommandCanExecute,
                _ => {
                    if (mainAction != null)
                        mainAction();
                    // The event name is the label text as it reads after mainAction runs.
                    Event.Send(
                        mainActionText.text,
                        new Dictionary<string, object> {
                            { "Source", "Home Screen" }
                        }
                    );
                    // The command stays busy until this one-second timer emits, which blocks
                    // repeated taps during that second.
                    return Observable.Timer(TimeSpan.FromSeconds(1)).AsUnitObservable();
                }
            )
            .AddTo(this);


        // Resuming maps to true and pausing to false, and every enable counts as true; WhereTrue
        // keeps only the true cases.
        Observable
            .Merge(
                Observable
                    .EveryApplicationPause()
                    .Select(pause => !pause),
                this.OnEnableAsObservable().Select(_ => true)
            )
            .WhereTrue()
            .Subscribe(_ => {
                // Skips the refresh when the button is inactive in the hierarchy, for example when
                // the app resumes while a parent is hidden.
                if (gameObject.activeInHierarchy)
                    Refresh(lessonState.CurrentStatusCode);
            }).AddTo(this);
    }

    static Color GetAccentForStatus(LessonState.StatusCodes statusCode) {
        // Gold marks a completed lesson; every other status uses green.
        switch (statusCode) {
            case LessonState.StatusCodes.Completed:
                return UnityTools.Colors.Gold;
            default:
                return UnityTools.Green;
        }
    }

    void Start() {
        // DistinctUntilChanged stops a repeated identical status from rerunning Refresh; the
        // enable and resume paths in Awake cover showing the same status again.
        lessonState.StatusCode
            .DistinctUntilChanged()
            .Subscribe(Refresh).AddTo(this);
    }

    void Refresh(LessonState.StatusCodes statusCode) {
		// The base image is optional, and only its color update is skipped when it is unassigned.
		if (mainButtonBaseImage != null) {
			mainButtonBaseImage.color = GetAccentForStatus(statusCode);
		}

        // Statuses other than these three leave the previous text and mainAction unchanged.
        switch (statusCode) {
            case LessonState.StatusCodes.Completed:
                {
                    mainActionText.text = "Take another lesson now";
                    mainAction = () => {
                        if (lessonState.CanUserPlayAnotherLesson)
                            DailyLessonMenuPage.Show();
                        else if (!revenueController.ShowEndLessonPaywall()) {
                            shopManager.ShowShop();
                        }
                    };


                    // The countdown shows only when another lesson is not yet allowed and
                    // OneLessonPay2Play is off; otherwise the timer is stopped and cleared so no
                    // stale countdown remains.
                    if (!lessonState.CanUserPlayAnotherLesson && !profileManager.OneLessonPay2Play)
                        timer.Begin(lessonState.TimeLeftForNextLesson, GenericTimerDisplay.Directions.CountDown, "NEXT LESSON IN <b>", "</b>");
                    else {
                        timer.Stop();
                        timer.Clear();
                    }
                    break;
                }
            case LessonState.StatusCodes.Available:
            case LessonState.StatusCodes.Ongoing:
				// Example: Available gives "Start your lesson" on the old home screen and "Take a
				// guided lesson" on the new one, while Ongoing gives "Continue your lesson" or
				// "Continue your guided lesson".
				mainActionText.text = !GlobalGameInfo.NewHomeScreen ? $"{(statusCode == LessonState.StatusCodes.Available ? "Start" : "Continue")} your lesson" :
                                                  $"{(statusCode == LessonState.StatusCodes.Available ? "Take a" : "Continue your")} guided lesson";


                // Opens the lesson menu when ShowFeedbackToUser is true; otherwise it tries the
                // end-lesson paywall and falls back to the shop if that returns false.
                mainAction = () => {
                    if (playtimeManager.ShowFeedbackToUser.Value)
                        DailyLessonMenuPage.Show();
                    else if (!revenueController.ShowEndLessonPaywall()) {
                        shopManager.ShowShop();
                    }
                };
                break;
        }
    }
}

/*
 * Opens and closes a tuner page that subclasses share through the self-typed parameter T. Show
 * first hides any gameplay video and then waits for audio input to be prepared. When that emits,
 * it sends an analytics event, creates and opens the page and stores the back callback;
 * preparation errors are swallowed. ShowAndObserve returns the stream instead, so the page opens
 * only once the caller subscribes and preparation emits. The back action closes the tuner through
 * the gameplay controller when that controller reports being in the tuner; otherwise it closes the
 * page and runs the stored callback.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class TunerMenuPage<T> : AnimatedMenuPage<T> where T : TunerMenuPage<T>
{
    public Canvas tunerCanvas;
    public Canvas controlsCanvas;
    public GameObject[] disableInTutorial; 
    public Action onBackPressedCallback;
    /// <summary>
    /// This hides the base Show; the enum value's name is passed on as the analytics source.
    /// </summary>
    new public static void Show(TunerSource source, Action onBackPressedCallback = null)
    {
        Show(source.ToString(), onBackPressedCallback);
    }
    
    public static void Show(string source = null, Action onBackPressedCallback = null)
    {
        if (MainGameplayController.Instance != null && MainGameplayController.Instance.InMainGamePlay)
        {
            MainGameplayController.Instance.ShowVideoIfPresent(false);
        }
        
        LegacySingleton<AudioInputController>.Instance.PrepareAudioInput(true).Subscribe(_ =>
        {
            ShowInstance(source, onBackPressedCallback);
        }, error =>
        {
        });
    }
    
    public static IObservable<Unit> ShowAndObserve(TunerSource source, Action onBackPressedCallback = null)
    {
        if (MainGameplayController.Instance != null && MainGameplayController.Instance.InMainGamePlay)
        {
            MainGameplayController.Instance.ShowVideoIfPresent(false);
        }
        
        return LegacySingleton<AudioInputController>.Instance.PrepareAudioInput(true).Do(_ =>
        {
            ShowInstance(source.ToString(), onBackPressedCallback);
        }, error => { });
    }
    
    protected static void HideInstance()
    {
        if (Instance == null)
        {
            return;
        }
        // This restores the video only during main gameplay, matching the hiding done in Show.
        if (MainGameplayController.Instance != null && MainGameplayController.Instance.InMainGamePlay)
        {
            MainGameplayController.Instance.ShowVideoIfPresent(true);
        }
        Instance.Close();
    }

    protected static void ShowInstance(string source, Action onBackPressedCallback)
    {
        SendAnalytics(source);
        var instance = CreateInstance();
        
        instance.Open();
        // The callback is assigned after Open, so it is not yet set while Open runs.
        instance.onBackPressedCallback = onBackPressedCallback;
    }

    private void Start()
    {
        // The controls canvas draws one sorting order above the tuner canvas.
        controlsCanvas.sortingOrder = tunerCanvas.sortingOrder + 1;
    }

    protected override void Open()
    {
        AudioSetupMenuPage.Hide();
        base.Open();
    }

    protected static void SetAnchors(RectTransform content)
    {
        // The content fills the part of its parent from 0.33 across to the right edge, with zero
        // offsets; a parent 1200 pixels wide leaves it about 804 pixels wide.
        content.anchorMin = new Vector2(0.33f, 0f);
        content.anchorMax = Vector2.one;
        content.offsetMin = Vector2.zero;
        content.offsetMax = Vector2.zero;
    }

    protected static void SendAnalytics(string source)
    {
        var eventData = new Dictionary<string, object>
        {
            {"Tuner Opened Source", source}
        };
        
        AnalyticsUtil.CustomEvent("Tuner Opened", eventData, false, true);
        AnalyticsUtil.UnityAnalyticsEvent("Tuner", new Dictionary<string, object>
        {
            {"Source", source}
        });
    }
    public override void OnBackPressed()
    {
        // An open choice popup gets the back press first, and the same press then also closes the
        // tuner or the page.
        if (GenericChoicePopup.Visible.Value)
        {
            GenericChoicePopup.Instance.OnBackPressed();
        }
        if (MainGameplayController.Instance != null && MainGameplayController.Instance.InTuner)
        {
            MainGameplayController.Instance.CloseTuner();
        }
        else
        {
            // The callback runs only on this page-closing branch, not when the gameplay controller
            // closes the tuner.
            base.OnBackPressed();
            if (onBackPressedCallback != null)
            {
                onBackPressedCallback();
            }
        }
    }
    
    public void OpenAudioSetup()
    {
        AudioSetupMenuPage.Show();
    }
}

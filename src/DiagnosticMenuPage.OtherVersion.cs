/*
 * Runs a two-step connectivity check on a menu page and shows its progress. Opening the page
 * starts the first step, which probes several public sites and passes when any one answers. Its
 * success starts the second step, which must reach every service health address in turn. Each step
 * is a ReachabilityDiagnostic whose callbacks update icons, lines and the status text.
 * currentDiagnostic holds the running step and is cleared when a step ends, which lets Retry start
 * over. The page ends with a Continue button on success or a Retry button on failure.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiagnosticMenuPage : AnimatedMenuPage<DiagnosticMenuPage>
{
    private enum DiagnosticStep
    {
        Internet,
        Privaren
    }

    private const string InternetText = "Checking internet reachability... (attempt {0} of {1})";
    private const string InternetFail = "Can't connect to the Internet. Please check your network settings and try again.";
    private const string YsText = "Checking Privaren reachability... (test {0} of {1})";
    private const string YsFail = "Privaren is under maintenance, we will be back soon!";
    private const string DiagnosticOk = "Everything seems fine now. You can continue using Privaren.";

    private static readonly string[] PingAddresses = { "https://www.google.com",
                                                       "https://www.wikipedia.org",
                                                       "https://www.yahoo.com/",
                                                       "http://www.baidu.com/"};

    private static string[] YSAddresses;
    public Sprite OkIcon;
    public Sprite ErrorIcon;
    public Image Step1Line;
    public Image Step2Line;
    public Image Step1Icon;
    public Image Step2Icon;
    public Text Description;
    public GameObject StatusBar;
    public GameObject RetryButton;
    public Button ContinueButton;
    /// <summary>
    /// The running step, or null once a step has reported success or failure; Retry uses it as its
    /// guard.
    /// </summary>
    private Diagnostic currentDiagnostic;
    /// <summary>
    /// Number shown in the status text: attempts for the first step and address tests for the
    /// second. Each step resets it to 1 when it starts.
    /// </summary>
    private int testCounter;
    private System.Action continueCallback;

    public static void Show(System.Action onContinue = null)
    {
        CreateInstance(null).ShowInstance(onContinue);
    }

    public static void ForceRetry()
    {
        // Does nothing when no page exists or it is hidden, so a call from elsewhere never opens
        // the page by itself.
        if (Instance == null || !Instance.gameObject.activeInHierarchy)
        {
            return;
        }
        Instance.Retry();
    }

    protected override void Close()
    {
        if (currentDiagnostic != null)
        {
            // Aborts the request and any pending retry so no callback reaches a page that is
            // closing.
            currentDiagnostic.Stop();
        }
        base.Close();
    }

    private void ShowInstance(System.Action onContinue)
    {
        continueCallback = onContinue;
        // Graphics are reset before opening so results from an earlier run of the page are not
        // shown.
        ResetGraphic();
        Open();
        CheckInternetStatus();
    }

    private void ResetGraphic()
    {
        StatusBar.SetActive(true);
        RetryButton.SetActive(false);
        ContinueButton.gameObject.SetActive(false);
        Step1Icon.gameObject.SetActive(false);
        Step2Icon.gameObject.SetActive(false);
        Step1Line.color = Colors.Grey5;
        Step2Line.color = Colors.Grey5;
        Step1Icon.color = Color.white;
        Step2Icon.color = Color.white;
    }

    protected override void Awake()
    {
        base.Awake();
        // Static and built here, so it must be filled before CheckPrivarenStatus reads it.
        YSAddresses = new[] { ApiAddresses.ApiAddress + "/health" };
        // Paired with the RemoveListener in OnDestroy so the handler is not registered twice.
        ContinueButton.onClick.AddListener(OnContinuePressed);
    }

    protected override void OnDestroy()
    {
        ContinueButton.onClick.RemoveListener(OnContinuePressed);
        base.OnDestroy();
    }

    private void CheckInternetStatus()
    {
        testCounter = 1;
        // false selects any-address mode: the step passes on the first site that answers, and
        // fails only after RetryTimes full rounds over all sites.
        currentDiagnostic = new ReachabilityDiagnostic(PingAddresses,
                                        () => Success(DiagnosticStep.Internet),
                                        () => Fail(DiagnosticStep.Internet),
                                        success => OnReRun(success, DiagnosticStep.Internet),
                                        false);
        currentDiagnostic.Run();
        Description.text = string.Format(InternetText, testCounter, ReachabilityDiagnostic.RetryTimes);
    }

    private void CheckPrivarenStatus()
    {
        testCounter = 1;
        // true selects all-addresses mode: every health address must answer in order, each allowed
        // RetryTimes consecutive failures.
        currentDiagnostic = new ReachabilityDiagnostic(YSAddresses,
                                        () => Success(DiagnosticStep.Privaren),
                                        () => Fail(DiagnosticStep.Privaren),
                                        success => OnReRun(success, DiagnosticStep.Privaren),
                                        true);
        currentDiagnostic.Run();
        Description.text = string.Format(YsText, testCounter, ReachabilityDiagnostic.RetryTimes);
    }

    private void Success(DiagnosticStep step)
    {
        // Unity's overloaded equality makes a destroyed page compare equal to null; a request can
        // finish after that, so the handler returns without touching the UI.
        if(this == null)
        {
            return;
        }
        // Clearing the running step first lets Retry work again once the page has reached its
        // final state.
        currentDiagnostic = null;
        var image = step == DiagnosticStep.Internet ? Step1Icon : Step2Icon;
        var image2 = step == DiagnosticStep.Internet ? Step1Line : Step2Line;
        image.sprite = OkIcon;
        image.gameObject.SetActive(true);
        image2.color = Colors.Green;
        if (step == DiagnosticStep.Internet)
        {
            // First-step success chains straight into the second step; only its success shows the
            // final OK message.
            CheckPrivarenStatus();
            return;
        }
        SetUI(DiagnosticOk, true);
    }

    private void OnReRun(bool success, DiagnosticStep step)
    {
        if(this == null)
        {
            return;
        }
        // The counter counts different events per step. In the first step OnReRun(false) fires
        // each time the round over the sites wraps, so with 4 sites failing it fires after
        // failures 4 and 8 and the text reads attempt 2, then 3. In the second step OnReRun(true)
        // fires each time an address passes and the next is tested.
        if ((step == DiagnosticStep.Internet && success == false) || (step == DiagnosticStep.Privaren && success == true))
        {
            testCounter++;
        }
        if (step == DiagnosticStep.Internet)
        {
            Description.text = string.Format(InternetText, testCounter, ReachabilityDiagnostic.RetryTimes);
            return;
        }
        Description.text = string.Format(YsText, testCounter, YSAddresses.Length);
    }

    private void Fail(DiagnosticStep step)
    {
        if(this == null)
        {
            return;
        }
        currentDiagnostic = null;
        var image = step == DiagnosticStep.Internet ? Step1Icon : Step2Icon;
        var image2 = step == DiagnosticStep.Internet ? Step1Line : Step2Line;
        string message = step == DiagnosticStep.Internet ? InternetFail : YsFail;
        image.sprite = ErrorIcon;
        // A failed step tints both its icon and its line red, unlike success, which leaves the
        // icon white.
        image.color = Colors.Red;
        image.gameObject.SetActive(true);
        image2.color = Colors.Red;
        SetUI(message, false);
    }

    private void SetUI(string text, bool isOk)
    {
        // Hides the progress bar and shows exactly one of Continue or Retry.
        StatusBar.SetActive(false);
        Description.text = text;
        ContinueButton.gameObject.SetActive(isOk);
        RetryButton.SetActive(!isOk);
    }

    public void Retry()
    {
        // Ignored while a step is still running, so two diagnostics never run at once.
        if (currentDiagnostic != null)
        {
            return;
        }
        ResetGraphic();
        CheckInternetStatus();
    }

    private void OnContinuePressed()
    {
        if (continueCallback != null)
        {
            continueCallback();
        }
    }

    public override void OnBackPressed()
    {
        if (currentDiagnostic != null)
        {
            // Aborts the running step before the base back handling so its callbacks stop.
            currentDiagnostic.Stop();
        }
        base.OnBackPressed();
    }
}

/*
 * Runs a two-step connectivity diagnosis: first whether a public ping address answers, then
 * whether the Privaren health address answers. Icons, line colors and a status text update as each
 * step passes or fails. Each step's ConnectivityCheck reports through Success, Fail and OnReRun.
 * Internet success starts the Privaren step, a final success shows the continue button, and any
 * failure shows the retry button. currentDiagnostic holds the running check and is null when none
 * runs, which lets Retry ignore presses mid-check. Closing or backing out stops the running check.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DiagnosticMenuPage : AnimatedMenuPage<DiagnosticMenuPage> {
	private enum Services { Internet, Privaren };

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
	/// Null between checks; set by each Check*Status call and cleared in Success and Fail.
	/// </summary>
	private ConnectivityCheck currentDiagnostic = null;
	/// <summary>
	/// Attempt number shown in the status text; reset to 1 when a step starts and raised by
	/// OnReRun.
	/// </summary>
	private int testCounter = 0;

	private System.Action continueCallback;

	private const string InternetText = "Checking internet reachability... (attempt {0} of {1})";
	private const string InternetFail = "Can't connect to the Internet. Please check your network settings and try again.";

	private const string YsText = "Checking Privaren reachability... (test {0} of {1})";
	private const string YsFail = "Privaren is under maintenance, we will be back soon!";

    private const string DiagnosticOk = "Everything seems fine now. You can continue using Privaren.";

	/// <summary>
	/// The public sites whose reachability stands for the Internet's, unless the build names others in the bundled
	/// ping_urls text asset (one address a line), read on each Awake as api_url is.
	/// </summary>
	private static string[] PingAddresses = {
		"https://www.google.com",
		"https://www.wikipedia.org",
		"https://www.yahoo.com/",
		"http://www.baidu.com/"
	};

	/// <summary>
	/// Filled in Awake with the API address plus /health. It is checked with useHTTPAuth, so a
	/// failed try retries the same address.
	/// </summary>
	private static string[] YSAddresses;

	public static void Show(System.Action callback = null) {
        // Every Show restarts the diagnosis from the internet step and replaces the continue
        // callback.
        MenuPage<DiagnosticMenuPage>.CreateInstance(null);
        MenuPage<DiagnosticMenuPage>.Instance.ShowInstance(callback);
	}

	public static void ForceRetry() {
        // Ignored when the page does not exist or is not active in the hierarchy.
        if (MenuPage<DiagnosticMenuPage>.Instance == null || !MenuPage<DiagnosticMenuPage>.Instance.gameObject.activeInHierarchy)
        {
            return;
        }

        MenuPage<DiagnosticMenuPage>.Instance.Retry();
    }

    protected override void Close() {
		// Stopping aborts the request and any pending retry, so no callback from this check
		// reaches the page after it closes.
		if (currentDiagnostic != null) {
			currentDiagnostic.Stop();
		}

		base.Close();
	}

	private void ShowInstance(System.Action callback) {
        continueCallback = callback;

		ResetGraphic();
		Open();
		CheckInternetStatus();
	}

	private void ResetGraphic() {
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

	protected override void Awake() {
		base.Awake();
		var pingUrls = Resources.Load("ping_urls") as TextAsset;
		// The asset's text must be non-empty after trimming, otherwise the built-in list stays;
		// each line becomes one address.
		if (pingUrls != null && !string.IsNullOrEmpty(pingUrls.text.Trim())) {
			PingAddresses = pingUrls.text.Trim().Split('\n');
		}
		YSAddresses = new[] {
			ApiAddresses.ApiAddress + "/health",
		};
		
		ContinueButton.onClick.AddListener(OnContinuePressed);
	}

	protected override void OnDestroy() {
		ContinueButton.onClick.RemoveListener(OnContinuePressed);
		base.OnDestroy();
	}

	private void CheckInternetStatus() {
		testCounter = 1;
		// The internet step uses the any-address mode: one answering address passes, and failure
		// comes only after RetryTimes passes over the whole list.
		currentDiagnostic = new AddressReachabilityCheck(PingAddresses, () => Success(Services.Internet),
			                                () => Fail(Services.Internet),
			                                (reRun) => OnReRun(reRun, Services.Internet),
			                                useHTTPAuth: false);
		currentDiagnostic.Run();

		Description.text = String.Format(InternetText, testCounter, AddressReachabilityCheck.RetryTimes);
	}

	private void CheckPrivarenStatus() {
		testCounter = 1;
		currentDiagnostic = new AddressReachabilityCheck(YSAddresses, () => Success(Services.Privaren),
			                                () => Fail(Services.Privaren),
			                                (reRun) => OnReRun(reRun, Services.Privaren),
			                                useHTTPAuth: true);
		currentDiagnostic.Run();

		Description.text = String.Format(YsText, testCounter, AddressReachabilityCheck.RetryTimes);
	}

    private void Success(Services service) {
		// If the process is aborted do nothing
		if (this == null) {
			return;
		}

		currentDiagnostic = null;

		Image icon = (service == Services.Internet) ? Step1Icon : Step2Icon;
		Image line = (service == Services.Internet) ? Step1Line : Step2Line;

		icon.sprite = OkIcon;
		icon.gameObject.SetActive(true);
		line.color = Colors.Green;

		// Internet success chains straight into the Privaren step; Privaren success ends the
		// diagnosis.
		if (service == Services.Internet) {
			CheckPrivarenStatus();
		} else {
			SetUI(DiagnosticOk, true);
		}
	}

	private void OnReRun(bool realRerun, Services service) {
		// If the process is aborted do nothing
		if (this == null) {
			return;
		}

		// If internet is not very reliable and test gets (real) re-run we'll try to be less annoying increasing directly counter so message doesn't get repeated (it's re-run!)
		// Same goes if we're checking for YS status, that test doesn't get re-run by real errors
		if ((service == Services.Internet && !realRerun) || (service == Services.Privaren && realRerun)) {
			testCounter++;
		}

		if (service == Services.Internet) {
			
			Description.text = String.Format(InternetText, testCounter, AddressReachabilityCheck.RetryTimes);
		} else {
			// The Privaren text's total is the address count, so with one address a failed try
			// reads test 1 of 1.
			Description.text = String.Format(YsText, testCounter, YSAddresses.Length);
		}
	}

    private void Fail(Services service) {
		// If the process is aborted do nothing
		if (this == null) {
			return;
		}

		currentDiagnostic = null;

		Image icon = (service == Services.Internet) ? Step1Icon : Step2Icon;
		Image line = (service == Services.Internet) ? Step1Line : Step2Line;
		string message = (service == Services.Internet) ? InternetFail : YsFail;

		icon.sprite = ErrorIcon;
		icon.color = Colors.Red;
		icon.gameObject.SetActive(true);

		line.color = Colors.Red;

		// Failure hides the status bar and offers retry instead of continue.
		SetUI(message, false);
	}

	private void SetUI(string message, bool success) {
		StatusBar.SetActive(false);
		Description.text = message;
		ContinueButton.gameObject.SetActive(success);
		RetryButton.SetActive(!success);
	}
	
	public void Retry() {
		// Presses during a running check are ignored; otherwise both steps restart from the
		// internet check.
		if (currentDiagnostic != null) {
			return;
		}

		ResetGraphic();
		CheckInternetStatus();
	}
	
	private void OnContinuePressed() {
        continueCallback?.Invoke();
    }

	public override void OnBackPressed() {
		// As in Close, the running check is stopped before the page goes back.
		if (currentDiagnostic != null) {
			currentDiagnostic.Stop();
		}

		base.OnBackPressed();
	}
}

/*
 * Tracks one troubleshooting menu session and reports each user action to analytics, tagged with
 * the menu type. Awake stamps the open time. ProblemResolved and OnDestroy measure elapsed time
 * from that stamp, and the close event also reports the last page reached and whether the problem
 * was marked resolved. The Set methods record the chosen input type, which other pages read
 * through InstrumentType. The Show methods log an event before opening a support page or the audio
 * setup page.
 */
using Zenject;

public class TroubleshootCommon : UnityEngine.MonoBehaviour
{
	private const string SupportPageLink = "https://support.example/";

	private const string SupportPageLinkInputOSX = "https://support.example/hc/en-us/articles/208069069-Change-input-level-Mac-";

	private const string SupportPageLinkInputWindows = "https://support.example/hc/en-us/articles/208076149";

	public TroubleshootMenuType MenuType;

	private ProfileManager profileManager;

	/// <summary>
	/// Starts at 0 and changes only through UpdateCurrentPage; the close and click events report
	/// it.
	/// </summary>
	private int currentPage;

	/// <summary>
	/// Set only by ProblemResolved and never cleared, so once set, the close event reports the
	/// session as resolved.
	/// </summary>
	private bool problemResolved;

	/// <summary>
	/// Realtime seconds, so durations are not affected by Time.timeScale.
	/// </summary>
	private float enterMenuTimeStamp;

	/// <summary>
	/// Holds the enum's default value until one of the Set methods runs;
	/// TroubleshootFinalCheckMenuPage reads it to pick a check mark.
	/// </summary>
	public InstrumentInputType InstrumentType { get; private set; }

	/// <summary>
	/// Supplies the ProfileManager that AnalyticsInstrumentTypeSelected reads the current
	/// instrument from.
	/// </summary>
	[Inject]
	private void InjectDependencies(ProfileManager profileManager)
	{
		this.profileManager = profileManager;
	}

	private void Awake()
	{
		TroubleshootAnalytics.MenuOpened(MenuType.ToString());
		enterMenuTimeStamp = UnityEngine.Time.realtimeSinceStartup;
	}

	private void OnDestroy()
	{
		// For example, a menu opened at 12.5 s and destroyed at 47.0 s reports 34.5 s.
		float num = UnityEngine.Time.realtimeSinceStartup - enterMenuTimeStamp;
		TroubleshootAnalytics.MenuClosed(currentPage, num, problemResolved, MenuType.ToString());
	}

	public void SetAcoustic()
	{
		InstrumentType = InstrumentInputType.Acoustic;
		AnalyticsInstrumentTypeSelected();
	}

	public void SetElectric()
	{
		InstrumentType = InstrumentInputType.Electric;
		AnalyticsInstrumentTypeSelected();
	}

	public void SetMidi()
	{
		InstrumentType = InstrumentInputType.MIDI;
		AnalyticsInstrumentTypeSelected();
	}

	private void AnalyticsInstrumentTypeSelected()
	{
		TroubleshootAnalytics.InstrumentTypeSelected(profileManager.CurrentInstrument.ToString(), InstrumentType.ToString(), MenuType.ToString());
	}

	public void ProblemResolved()
	{
		// Duration up to the moment of resolution; the close event later reports its own, longer
		// duration.
		float num = UnityEngine.Time.realtimeSinceStartup - enterMenuTimeStamp;
		problemResolved = true;
		TroubleshootAnalytics.ProblemResolved(num, MenuType.ToString());
	}

	public void ShowInputSupportPage()
	{
		// Desktop macOS is checked first. On any other platform nothing is logged or opened.
		if (PlatformDefines.StandaloneOSX)
		{
			TroubleshootAnalytics.InputSupportPageOpened("OSX", MenuType.ToString(), SupportPageLinkInputOSX);
			SupportMenuPage.OpenAuthenticatedZendesk(SupportPageLinkInputOSX);
		}
		else if (PlatformDefines.StandaloneWin)
		{
			TroubleshootAnalytics.InputSupportPageOpened("Windows", MenuType.ToString(), SupportPageLinkInputWindows);
			SupportMenuPage.OpenAuthenticatedZendesk(SupportPageLinkInputWindows);
		}
	}

	public void ShowAudioSetup()
	{
		TroubleshootAnalytics.AudioSetupOpened(MenuType.ToString());
		SimpleMenuPageBase<AudioSetupMenuPage>.Show();
	}

	public void ShowSupportPage()
	{
		TroubleshootAnalytics.SupportPageOpened(MenuType.ToString(), SupportPageLink);
		SupportMenuPage.OpenAuthenticatedZendesk(SupportPageLink);
	}

	public void UpdateCurrentPage(int newPage)
	{
		// Compares before overwriting, so the event carries the page being left. Going from 2 to 3
		// logs "next" with page 2. An equal page logs nothing but is still assigned.
		if (currentPage < newPage)
		{
			TroubleshootAnalytics.MovedToNextPage(currentPage, MenuType.ToString());
		}
		else if (currentPage > newPage)
		{
			TroubleshootAnalytics.MovedToPreviousPage(currentPage, MenuType.ToString());
		}
		currentPage = newPage;
	}

	public void OnNextPageClicked()
	{
		// Click events only log the current page; the page itself changes through
		// UpdateCurrentPage.
		TroubleshootAnalytics.NextPageClicked(currentPage, MenuType.ToString());
	}

	public void OnPreviousPageClicked()
	{
		TroubleshootAnalytics.PreviousPageClicked(currentPage, MenuType.ToString());
	}

	public void AnalyticsInputDeviceChanged()
	{
		TroubleshootAnalytics.InputDeviceChanged(MenuType.ToString());
	}

	public void AnalyticsInputChannelChanged()
	{
		TroubleshootAnalytics.InputChannelChanged(MenuType.ToString());
	}

	public void AnalyticsInputDriverChanged()
	{
		TroubleshootAnalytics.InputDriverChanged(MenuType.ToString());
	}
}

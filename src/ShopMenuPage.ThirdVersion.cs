/*
 * Routes a new user onward once the server-managed variables are synchronized. NewUserDone shows a
 * loading screen and waits for VariablesSynchronized, and ContinueToSyllabus then clears the
 * loading screen and opens the first onboarding step that is still missing.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class ShopMenuPage
{
	private MenuManager menuManager;

	private NavigationController navigationController;

	private ProfileManager profileManager;

	[Inject]
	private void Initialize(MenuManager menuManager, NavigationController navigationController, ProfileManager profileManager)
	{
		this.menuManager = menuManager;
		this.navigationController = navigationController;
		this.profileManager = profileManager;
	}

	public void NewUserDone()
	{
		GenericWaitingScreen.StartWaiting(null, "Loading...");
		ObservableExtensions.Subscribe(VariableSynchronizer.VariablesSynchronized, OnVariablesSynchronized);
	}

	private void ContinueToSyllabus()
	{
		GenericWaitingScreen.StopWaiting();
		UserAccount current = profileManager.Current;
		// The checks run in order and the first match wins: username, then the first-session
		// attribution question, then the instrument choice, otherwise normal navigation to the
		// syllabus.
		if (!current.IsUsernameValid)
		{
			SimpleMenuPageBase<AuthSetUsernameMenuPage>.Show();
		}
		else if (SessionInfo.FirstSession && !AuthAttributionMenuPage.Attributed && ServerManagedVariables.Attribution.AttributionQuestion)
		{
			SimpleMenuPageBase<AuthAttributionMenuPage>.Show();
		}
		else if (ProfileManager.LegacyCurrentInstrument == Instrument.Unknown)
		{
			SimpleMenuPageBase<OnboardingInstrumentMenuPage>.Show();
		}
		else
		{
			navigationController.StartFromAuthOrContinueToSyllabus();
		}
	}

	private void OnVariablesSynchronized(Unit unit)
	{
		ContinueToSyllabus();
	}
}

/*
 * Runs the profile settings page. It shows the username, email, subscription rows, Facebook link
 * buttons, the privacy switch and the teacher enrollment row. The controls refresh on enable and
 * whenever the profile manager reports an update, which also updates the page's notification
 * count. Toggling privacy posts to the profile update endpoint and then reloads the profile; a
 * failure puts the switch back. Actions that need a real account first send guest profiles to
 * account creation, passing a callback that repeats the same action afterwards.
 */
using System;
using BestHTTP;
using UnityEngine.UI;
using Zenject;
using UnityEngine;
using Newtonsoft.Json;


public class ProfileSettingsMenuPage : TopMenuPage<ProfileSettingsMenuPage>
{
    /// <summary>
    /// Sent to the shop as the source of the request.
    /// </summary>
    private const string ProfileSettingsSource = "ProfileSettings";

    [SerializeField] Text profileUsername;
    [SerializeField] Text profileEmail;

    [SerializeField] GameObject linkFBButton;
    [SerializeField] GameObject unlinkFBButton;

    [SerializeField] ExpandableMenu teachersList;
    public ExpandableMenu TeachersList { get { return teachersList; } }

    [SerializeField] Text subscriptionStatus;
    [SerializeField] Text upgradeCurrentPlanLabel;
    [SerializeField] GameObject subscriptionRow;
    [SerializeField] GameObject upgradeRow;
    [SerializeField] GameObject upgradeButton;
 
    [SerializeField] Switch makeProfilePrivateSwitch;

    [SerializeField] GameObject teacherEnrollmentRow;

    bool isChangingProfilePrivacy;
    
    /// <summary>
    /// Set through Zenject in InjectDependencies; OpenShop needs it.
    /// </summary>
    fWQaNPB shopManager;
    
    
    [Inject]
    public void InjectDependencies(fWQaNPB shopManager)
    {
        this.shopManager = shopManager;
    }

    private void Start()
    {
        // These subscriptions are removed in OnDestroy.
        ProfileManager.OnProfileUpdated += OnProfileUpdated;
        TeacherProfileManager.Instance.OnProfileUpdated += UpdateTeacherSignupRow;
    }

    protected override void Open()
    {
        base.Open();

        AnalyticsService.LogScreen("Profile", null);
    }

    private void OnEnable()
    {
        // With no profile the controls keep their old values and only an error is logged.
        if (!SingletonBehaviour<ProfileManager>.Instance.HasProfile())
        {
            Debug.LogError("User is not logged in!");
            return;
        }

        UpdateControls();
        UpdateLinkControls();
        UpdateTeacherSignupRow();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        ProfileManager.OnProfileUpdated -= OnProfileUpdated;
        TeacherProfileManager.Instance.OnProfileUpdated -= UpdateTeacherSignupRow;
    }

    private void OnProfileUpdated(Profile profile)
    {
        GenericLoadingScreen.Hide();

        UpdateControls();
        UpdateLinkControls();
        UpdateTeacherSignupRow();

        // The badge count is the teacher manager's number of pending invitations.
        NotificationHandler.NotificationCount = TeachersManager.Instance.PendingInvitations;
    }

    private void SetupSubscriptionRows(Profile profile)
    {
        var subscriptionActive = profile.Subscription.IsSubscriptionActive();

        // Shows exactly one row: the subscribe row with no active subscription, the upgrade row
        // with one.
        subscriptionRow.SetActive(!subscriptionActive);
        upgradeRow.SetActive(subscriptionActive);

        if (subscriptionActive)
        {
            // Accounts with licensed content show a separate plan name.
            upgradeCurrentPlanLabel.text = profile.Subscription.LicensedContent ? profile.Subscription.PremiumPlanLicensedContent : profile.Subscription.PremiumPlan;

            if (!profile.Subscription.IsRenewable())
            {
                // The date uses the invariant culture, with full English month, two-digit day and
                // four-digit year, whatever the device locale.
                upgradeCurrentPlanLabel.text += ", valid until: " + profile.Subscription.SubscribedUntilDate.ToString("MMMM dd, yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }

            upgradeButton.SetActive(profile.Subscription.IsUpgradableSubscription());
        }
    }


    private void UpdateControls()
	{
		var profile = SingletonBehaviour<ProfileManager>.Instance.Current;

		if (profile == null)
			return;

		if (profileUsername != null && profileEmail != null)
		{
			profileUsername.text = profile.Username;

			// An email without an '@' is shown blank.
			if (profile.Email.Contains("@"))
				profileEmail.text = profile.Email;
			else
				profileEmail.text = string.Empty;
		}

        SetupSubscriptionRows(profile);

        // The switch mirrors the stored privacy flag through SetValueSilent.
        makeProfilePrivateSwitch.SetValueSilent(profile.IsNotPublic, true);
	}

	private void UpdateLinkControls()
	{
		var profile = SingletonBehaviour<ProfileManager>.Instance.Current;

		// Without a profile, both the link and unlink buttons are hidden.
		if (profile == null)
		{
			linkFBButton.SetActive(false);
			unlinkFBButton.SetActive(false);
		}
		else
		{
			var profileLinked = profile.IsFacebookLinked();

			linkFBButton.SetActive(!profileLinked);
			unlinkFBButton.SetActive(profileLinked);
		}
	}

    private void UpdateTeacherSignupRow()
    {
        // Hidden for users who are already teachers.
        teacherEnrollmentRow.SetActive(!ProfileManager.IsTeacher);
    }

	public void OpenShop()
    {	
        shopManager.HGMGQKB(false, null, ProfileSettingsSource);
    }

	public void ReloadProfile()
	{
		SingletonBehaviour<ProfileManager>.Instance.ReloadProfile();
	}

	public void Logout()
	{
		SingletonBehaviour<ProfileManager>.Instance.Logout(true);
	}

	public void LinkToFacebook()
	{
		// The result callback discards both success and status code.
		SingletonBehaviour<ProfileManager>.Instance.LinkProvider(Networking.OAuthManager.AccessProvider.Facebook, (success, statusCode) => { });
	}

	public void UnlinkFromFacebook()
	{
		SingletonBehaviour<ProfileManager>.Instance.UnlinkProvider(Networking.OAuthManager.AccessProvider.Facebook, (success, statusCode) => { });
	}

    public void OnSetProfilePrivate(bool isPrivate)
    {
        if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
        {
            Analytics.LogImpression("Profile Settings");
            // Once the account exists, the same privacy value is applied again.
            AuthSignUpMenuBase<CreateAccountMenuPage>.Show(() => OnSetProfilePrivate(isPrivate));
        }
        else
        {
            // Ignores toggles while a request is in flight, so requests never overlap.
            if (isChangingProfilePrivacy) return;

            isChangingProfilePrivacy = true;

            SetProfilePrivacy(isPrivate, SetProfilePrivacyFinished);
        }
    }

    /// <summary>
    /// Static so that other screens can change privacy without this page; the request carries the
    /// current username.
    /// </summary>
    public static void SetProfilePrivacy(bool isPrivate, Action<ApiResponse> finishAction)
    {
        var request = new ApiRequest("/profile/update", HTTPMethods.Post);

		request.AddParameter("username", SingletonBehaviour<ProfileManager>.Instance.Current.Username);
		request.AddParameter("hide_in_search", isPrivate);

        request.Execute(finishAction);
    }
	
    private void SetProfilePrivacyFinished(ApiResponse requestState)
    {
        if (requestState.IsSuccess)
        {
            // On success the profile is reloaded so its stored flag matches the server.
            ReloadProfile();
        }
        else
        {
            requestState.LogIfNoOcurred("Error changing profile public setting");

            // On failure the switch is reset to the stored flag, undoing the user's toggle.
            makeProfilePrivateSwitch.Value = SingletonBehaviour<ProfileManager>.Instance.Current.IsNotPublic;
        }

        // Cleared after both outcomes, so the next toggle is accepted.
        isChangingProfilePrivacy = false;
    }

    public void OnOpenProfilePagesClicked()
    {
        if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
        {
            Analytics.LogImpression("Profile Settings");
            // After sign-up the click is repeated.
            AuthSignUpMenuBase<CreateAccountMenuPage>.Show(() => OnOpenProfilePagesClicked());
            return;
        }

        ProfilePageLauncher.Open(ProfilePageLauncher.ProfilePage.AccountOverview);
    }

    public void OnEnrollTeacherClicked()
    {
        if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
        {
            Analytics.LogImpression("Profile Settings");
            AuthSignUpMenuBase<CreateAccountMenuPage>.Show(() => OnEnrollTeacherClicked());
            return;
        }

        SimpleMenuPage<TeacherEnrollmentForm>.Show();
    }
}

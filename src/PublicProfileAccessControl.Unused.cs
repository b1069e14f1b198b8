/*
 * Routes requests to view a user profile and drives a button that shows an owner's username.
 * TryShowUserProfile checks conditions in order. A dummy current profile is sent to account
 * creation and then retried with the same arguments, and the user's own id opens their stats page.
 * A private, unbonded target shows a notice, and a non-public current user is offered to go public
 * first; otherwise the public profile page opens. Instance initialization labels the button and,
 * when the PublicProfile feature flag is on, wires its click to that routine. Missing data
 * deactivates the control in the chosen way.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Privaren.Networking;
using Facebook.Unity;

[RequireComponent(typeof(Button))]
public class PublicProfileAccessControl : MonoBehaviour
{
    public Text Label;

    private OwnerData sourceOwnerData;

    #region Cached references

    private Button button;
    /// <summary>
    /// Cached on first access; RequireComponent means a Button is normally present.
    /// </summary>
    private Button Button
    {
        get
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }
            return button;
        }
    }

    private ButtonAnimator buttonAnimator;
    /// <summary>
    /// Looked up only when a Button exists; while the result is null it is queried again on each
    /// access.
    /// </summary>
    private ButtonAnimator ButtonAnimator
    {
        get
        {
            if (buttonAnimator == null && Button != null)
            {
                buttonAnimator = GetComponent<ButtonAnimator>();
            }
            return buttonAnimator;
        }
    }

    #endregion

    #region Static API

    public static void TryShowUserProfile(string userId, ProfileSource source, string username = null, bool isProfilePrivate = false, bool isBondedToCurrentUser = false, Action onShown = null)
    {
        if (LegacySingleton<UserProfileManager>.Instance.IsDummyProfile)
        {
            AnalyticsFacade.SignUpViewed("Show User Profile");
            // The retry closure captures every argument, so after account creation the same
            // request is repeated.
            CreateAccountMenuPage.Show(() => TryShowUserProfile(userId, source, username, isProfilePrivate, isBondedToCurrentUser, onShown));
        }
        else if (userId == LegacySingleton<UserProfileManager>.Instance.Current.Id)
        {
            ShowProfile(onShown);
        }
        else if (isProfilePrivate && !isBondedToCurrentUser)
        {
            GenericChoicePopup.Show("Private profile", "This profile was made private by the owner.", new[] { "Okay" });
        }
        else if (LegacySingleton<UserProfileManager>.Instance.Current.IsNotPublic)
        {
            // Choice 0 is "Make public". This callback runs only after the server update succeeds,
            // so its false branch covers a failed profile reload.
            GenericChoicePopup.Show("Privacy settings", "You need to make your profile public in order to see other users’ profiles.", new[] { "Make public", "Stay private" }, choice => OnPrivacySettingChoice(choice, success => {
                GenericLoadingScreen.Hide();

                if (success)
                {
                    ShowProfile(userId, username, source, onShown);
                }
                else
                {
                    OnPrivacyUpdateError();
                }
            }));
        }
        else
        {
            ShowProfile(userId, username, source, onShown);
        }
    }

    #endregion

    #region Public API

    /// <summary>
    /// Returns true only when the control ends up shown and active; a null owner or forceDeactivate
    /// deactivates it and returns false.
    /// </summary>
    public bool Initialize(OwnerData ownerData, ProfileSource source, Action onShown = null, DeactivationType deactivationType = DeactivationType.DeactivateGameObject, bool forceDeactivate = false)
    {
        if (ownerData == null || forceDeactivate)
        {
            Deactivate(deactivationType);
            return false;
        }

        // The click listener reads this field when clicked, so a later Initialize changes what the
        // existing listener opens.
        sourceOwnerData = ownerData;

        return Initialize(source, onShown, deactivationType, forceDeactivate);
    }

    #endregion

    #region Internal API

    private static void ShowProfile(Action onShown)
    {
        ProfileStatsMenuPage.Show();

        if (onShown != null)
        {
            onShown();
        }
    }

    private static void ShowProfile(string userId, string username, ProfileSource source, Action onShown)
    {
        PublicProfileMenuPage.Show(userId, username, source.GetName());

        if (onShown != null)
        {
            onShown();
        }
    }

    private static void OnPrivacySettingChoice(int? choice, Action<bool> onCompleted)
    {
        // A dismissed popup (null) or "Stay private" (1) does nothing, and no loading screen is
        // shown.
        if (!choice.HasValue || choice.Value != 0)
        {
            return;
        }

        GenericLoadingScreen.Show("Updating your privacy settings...");
        ProfileSettingsMenuPage.SetProfilePrivacy(false, response =>
        {
            if (response.IsSuccess)
            {
                // onCompleted receives the reload result; on a failed update onCompleted is never
                // called, and OnPrivacyUpdateError hides the loading screen instead.
                LegacySingleton<UserProfileManager>.Instance.ReloadProfile((success, status) => onCompleted(success));
            }
            else
            {
                OnPrivacyUpdateError();
            }
        });
    }

    private static void OnPrivacyUpdateError()
    {
        GenericLoadingScreen.Hide();
        GenericErrorPopup.Show("We couldn’t update your privacy settings. Please try again.");
    }

    private bool Initialize(ProfileSource source, Action onShown, DeactivationType deactivationType, bool forceDeactivate)
    {
        // An owner with a null or empty username is deactivated rather than shown.
        if (forceDeactivate || string.IsNullOrEmpty(sourceOwnerData.Username))
        {
            Deactivate(deactivationType);
            return false;
        }

        if (Label != null)
        {
            Label.text = sourceOwnerData.Username;
        }

        if (FeatureConfig.Current.PublicProfile)
        {
            if (Button == null)
            {
                // Returns without changing the object's active state.
                return false;
            }

            // Clearing first keeps repeated Initialize calls from stacking click handlers.
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener(() => TryShowUserProfile(sourceOwnerData.UserId, source, sourceOwnerData.Username, sourceOwnerData.IsProfilePrivate, sourceOwnerData.IsBondedToCurrentUser, onShown));
            Button.enabled = true;
            if (ButtonAnimator != null)
            {
                ButtonAnimator.enabled = true;
            }
        }
        else
        {
            if (Button != null)
            {
                Button.enabled = false;
            }
            if (ButtonAnimator != null)
            {
                ButtonAnimator.enabled = false;
            }
        }

        // With the feature off the control is still shown, as a plain label with the button
        // disabled.
        gameObject.SetActive(true);

        return true;
    }

    private void Deactivate(DeactivationType deactivationType)
    {
        // DisableButton keeps the object visible; unknown values fall back to deactivating the
        // object.
        switch (deactivationType)
        {
            case DeactivationType.DisableButton:
                if (Button != null)
                {
                    Button.enabled = false;
                }
                break;
            case DeactivationType.DestroyGameObject:
                // Unity destroys the object at the end of the frame, not immediately.
                Destroy(gameObject);
                break;
            case DeactivationType.DeactivateGameObject:
            default:
                gameObject.SetActive(false);
                break;
        }
    }

    public enum DeactivationType
    {
        DeactivateGameObject,
        DestroyGameObject,
        DisableButton
    }

    #endregion
}

public static class ProfileAccessControlExtensions
{
    /// <summary>
    /// Values with no case here fall back to the enum member's own name.
    /// </summary>
    public static string GetName(this ProfileSource source)
    {
        switch (source)
        {
            case ProfileSource.SongContextMenu:
                return "Song Context Menu";
            case ProfileSource.SongDetails:
                return "Song Details";
            case ProfileSource.SongList:
                return "Song List";
            case ProfileSource.UserList:
                return "User List";
            case ProfileSource.SongEnd:
                return "Song End";
            case ProfileSource.DeepLink:
                return "Deep Link";
            case ProfileSource.InternalNotification:
                return "Internal Notification";
            case ProfileSource.SongContextualMenu:
                return "Song Contextual Menu";
            case ProfileSource.GuidedLesson:
                return "Guided Lesson";
        }

        return source.ToString();
    }
}

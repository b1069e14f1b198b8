/*
 * Turns a button into a link to a content owner's profile and shows their username on a label. The
 * static TryShowUserProfile routes the click. Guests go to account creation and retry afterwards.
 * The user's own id opens their own stats page. A private profile not bonded to the viewer only
 * shows a notice. If the viewer's own profile is not public, they are offered to make it public
 * first. Otherwise the public profile page opens. Initialize hides, destroys or disables the
 * control, per the given reaction, when there is no owner data or username, or when forced. Button
 * and animator lookups are cached lazily.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


[RequireComponent(typeof(Button))]
public class PublicProfileAccessControl : MonoBehaviour
{
    /// <summary>
    /// Chooses how Deactivate hides the control when there is no owner to link to.
    /// </summary>
    public enum DeactivateReaction
    {
        DeactivateGameObject,
        DestroyGameObject,
        DisableButton,
    }

    public Text Label;

    [SerializeField] GameObject rootObject;

    Button button;
    /// <summary>
    /// GetComponent runs only until a Button is found; then the cached one is reused.
    /// </summary>
    Button Button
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

    ButtonAnimator buttonAnimator;
    /// <summary>
    /// Looks for the animator only when a Button exists.
    /// </summary>
    ButtonAnimator ButtonAnimator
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

    ContentOwnerData sourceOwnerData;



    public static void TryShowUserProfile(string id, Analytics.Source source, string username = null, bool isProfilePrivate = false, bool isBondedToCurrentUser = false, Action onMoveToProfileMenusAction = null)
    {
        if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
        {
            Analytics.LogImpression("Show User Profile");
            AuthSignUpMenuBase<CreateAccountMenuPage>.Show(() => TryShowUserProfile(id, source, username, isProfilePrivate, isBondedToCurrentUser, onMoveToProfileMenusAction));
            return;
        }


        // The viewer's own id goes to their own stats page, skipping every privacy check.
        if (id == SingletonBehaviour<ProfileManager>.Instance.Current.Id)
        {
            ShowProfile(source, onMoveToProfileMenusAction);
            return;
        }

        // Private profiles
        if (isProfilePrivate && !isBondedToCurrentUser)
        {
            GenericChoicePopup.Show("Private profile", "This profile was made private by the owner.", new string[] { "Okay" });
        }
        // The current user's own profile isn't public
        else if (SingletonBehaviour<ProfileManager>.Instance.Current.IsNotPublic)
        {
            GenericChoicePopup.Show("Privacy settings",
                "You need to make your profile public in order to see other users’ profiles.",
                new[] { "Make public", "Stay private" },
                n => OnPrivacySettingChoice(n, success =>
                {
                    GenericLoadingScreen.Hide();

                    if (success)
                        ShowProfile(id, username, source, onMoveToProfileMenusAction);
                    else
                        OnPrivacyUpdateError();
                }), false);
        }
        else
        {
            ShowProfile(id, username, source, onMoveToProfileMenusAction);
        }
    }

    /// <summary>
    /// Returns false when the control was deactivated or has no Button, and true once the label and
    /// click behavior are set.
    /// </summary>
    public bool Initialize(ContentOwnerData data, Analytics.Source source, System.Action onMoveToProfileMenusAction = null, DeactivateReaction reaction = DeactivateReaction.DeactivateGameObject, bool byForceDeactivation = false)
    {
        if (data == null || byForceDeactivation)
        {
            Deactivate(reaction);
            return false;
        }

        sourceOwnerData = data;

        return Initialize(source, onMoveToProfileMenusAction, reaction, byForceDeactivation);
    }

    private bool Initialize(Analytics.Source source, System.Action onMoveToProfileMenusAction, DeactivateReaction reaction, bool byForceDeactivation)
    {
        // An owner without a username can't be linked, so the control is deactivated.
        if (byForceDeactivation || string.IsNullOrEmpty(sourceOwnerData.Username))
        {
            Deactivate(reaction);
            return false;
        }

        if (Label != null)
        {
            Label.text = sourceOwnerData.Username;
        }

        // With the public-profile feature off, the label still shows but the button and its
        // animation are disabled.
        if (FeatureToggles.PublicProfile.IsEnabled)
        {
            if (Button == null)
            {
                return false;
            }

            // Clearing old listeners keeps repeated Initialize calls from stacking several click
            // handlers.
            Button.onClick.RemoveAllListeners();
            // The lambda reads sourceOwnerData at click time, so a later Initialize with new data
            // changes the target.
            Button.onClick.AddListener(() => TryShowUserProfile(sourceOwnerData.UserId, source,
                                           sourceOwnerData.Username,
                                           sourceOwnerData.IsProfilePrivate,
                                           sourceOwnerData.IsBondedToCurrentUser, 
                                           onMoveToProfileMenusAction));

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

            if (this.ButtonAnimator != null)
            {
                this.ButtonAnimator.enabled = false;
            }
        }

        return true; 
        
    }

    private void Deactivate(DeactivateReaction reaction)
    {
        switch (reaction)
        {
        case DeactivateReaction.DisableButton:
            if (Button != null)
            {
                Button.enabled = false;
            }
            break;
        case DeactivateReaction.DestroyGameObject:
            Destroy(gameObject);
            break;
        case DeactivateReaction.DeactivateGameObject:
        default:
            // A configured root object is hidden in place of this object, so the whole surrounding
            // row disappears.
            if (rootObject != null)
            {
                rootObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(false);
            }
            break;
        }
    }

    private static void ShowProfile(Analytics.Source source, System.Action onMoveToProfileMenusAction)
    {
        TopMenuPage<ProfileStatsMenuPage>.Show();

        if (onMoveToProfileMenusAction != null)
        {
            onMoveToProfileMenusAction();
        }
    }

    private static void ShowProfile(string characterId, string characterName, Analytics.Source source, System.Action onMoveToProfileMenusAction)
    {
        PublicProfileMenuPage.Show(characterId, characterName, source.ToSourceString());

        if (onMoveToProfileMenusAction != null)
        {
            onMoveToProfileMenusAction();
        }
    }

    private static void OnPrivacySettingChoice(int? choice, Action<bool> action)
    {
        // A dismissed popup or "Stay private" does nothing, and the loading screen is never shown.
        if (!choice.HasValue || choice.Value != 0)
            return;

        GenericLoadingScreen.Show("Updating your privacy settings...");

        ProfileSettingsMenuPage.SetProfilePrivacy(false, (state) =>
        {
            if (state.IsSuccess)
            {
                // The reload's success flag is passed on; its second argument is ignored.
                ProfileManager.Instance.ReloadProfile((success, __) => action(success));
            }
            else
            {
                // On a failed update the callback is not called, so this path hides the loader
                // itself.
                OnPrivacyUpdateError();
            }
        });
    }

    private static void OnPrivacyUpdateError()
    {
        GenericLoadingScreen.Hide();
        GenericErrorPopup.Show("We couldn’t update your privacy settings. Please try again.");
    }
}


public static class AnalyicsSourceExtensions
{
    /// <summary>
    /// Known sources get spaced readable names, for example SongList becomes "Song List"; any other
    /// value uses its enum name.
    /// </summary>
    public static string ToSourceString(this Analytics.Source source)
    {
        switch (source)
        {
        case Analytics.Source.SongContextMenu: return "Song Context Menu";
        case Analytics.Source.SongDetails: return "Song Details";
        case Analytics.Source.SongList: return "Song List";
        case Analytics.Source.UserList: return "User List";
        case Analytics.Source.SongEnd: return "Song End";
        case Analytics.Source.DeepLink: return "Deep Link";
        case Analytics.Source.InternalNotification: return "Internal Notification";
        }

        return source.ToString();
    }
}

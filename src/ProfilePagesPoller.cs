using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Simple component for polling changes on the server.
/// </summary>
public class ProfilePagesPoller : MonoBehaviour
{
    /// <summary>
    /// The interval in seconds to poll the server for new profile pages.
    /// </summary>
    private const float PollingIntervalInSeconds = 2f;

    /// <summary>
    /// If true, will destroy itself after the next response from the server.
    /// </summary>
    private static bool DestroyAfterNextResponse;

    /// <summary>
    /// Triggered when a change is detected.
    /// </summary>
    public event OnChangeDetectedHandler OnChangeDetected;

    public delegate void OnChangeDetectedHandler(ChangesResponse modified);

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        // Clears a stop request left over from a previously destroyed poller, otherwise this one
        // would stop after its first reply.
        DestroyAfterNextResponse = false;
        StartCoroutine(PollProfilePageChanges());
    }

    /// <summary>
    /// The polled update response.
    /// </summary>
    public class UpdatedResponse
    {
        public ChangesResponse Modified { get; set; }
    }

    /// <summary>
    /// The polled changes response.
    /// </summary>
    public class ChangesResponse
    {
        public string Email { get; set; }

        public string Username { get; set; }

        public string SubscribedStatus { get; set; }

        [JsonProperty("profile_picture")]
        public string ProfilePicture { get; set; }

        /// <summary>
        /// Gets a value indicating whether there are any changes in the modified response.
        /// </summary>
        /// <value><c>true</c> if modified; otherwise, <c>false</c>.</value>
        public bool Modified
        {
            // A field counts as changed when the server sent it; null means unchanged, so an empty
            // string still counts as a change.
            get { return Email != null || Username != null || SubscribedStatus != null || ProfilePicture != null; }
        }
    }

    /// <summary>
    /// Polls for profile page changes on the server.
    /// </summary>
    private IEnumerator PollProfilePageChanges()
    {
        // Waiting the polling interval before asking the server.
        yield return new WaitForSeconds(PollingIntervalInSeconds);

        // Polling the profile changes from server.
        var request = new RestRequest("/users/profile/updated", HTTPMethods.Post, null, true);
        request.Execute<UpdatedResponse>(OnPollRequestResponse);
    }

    private void OnPollRequestResponse(Result<UpdatedResponse> result)
    {
        // The finally block schedules the next poll even on a failed request, a null change set or
        // an exception, so the two-second loop never dies silently.
        try
        {
            if (!result.IsSuccess) return;

            var changes = result.Data.Modified;

            if (changes == null) return;

            var refreshNeeded = false;

            //Update the profile provider with new data.
            if (changes.Email != null)
            {
                SingletonBehaviour<ProfileManager>.Instance.Current.SetEmail(changes.Email);
                refreshNeeded = true;
            }

            if (changes.Username != null)
            {
                SingletonBehaviour<ProfileManager>.Instance.Current.SetUsername(changes.Username);
                refreshNeeded = true;
            }

            // One notification covers both e-mail and user name, sent only after both fields are
            // stored.
            if (refreshNeeded)
            {
                SingletonBehaviour<ProfileManager>.Instance.NotifyProfileChanges();
            }

            if (changes.SubscribedStatus != null)
            {
                //Nothing yet...
            }

            if (changes.ProfilePicture != null)
            {
                SingletonBehaviour<ProfileManager>.Instance.NotifyProfileImageUpdate();
            }

            // Listeners hear about any non-null field, including SubscribedStatus, which updates
            // nothing locally.
            if (OnChangeDetected != null && changes.Modified)
            {
                OnChangeDetected.Invoke(changes);
            }
        }
        finally
        {
            // The flag is static, so StopPollingAndDestroy reaches every poller; whichever
            // instance gets its next reply removes itself, and nothing else ends the loop.
            if (DestroyAfterNextResponse)
            {
                // Destroys only this component; the GameObject stays, and the pending reply is the
                // last one handled.
                Destroy(this);
            }
            else
            {
                //Once the current request is completed, poll again after the polling interval.
                StartCoroutine(PollProfilePageChanges());
            }
        }
    }

    /// <summary>
    /// Takes effect only after the reply to the request in flight, up to one interval plus request
    /// time later.
    /// </summary>
    public static void StopPollingAndDestroy()
    {
        DestroyAfterNextResponse = true;
    }
}

/*
 * FriendData is one friend record read from JSON. FriendListRow shows one record: Initialize
 * stores it, sets up both profile buttons, then calls Populate. Populate fills the name and starts
 * an avatar load, guarding against late callbacks once the row shows another friend. It then shows
 * one of two containers, picked by the public-profile feature flag. FriendListView pages through
 * FriendManager.GetFriendsAsync with a nextSkip cursor, where a negative value stops further
 * requests, and it reloads whenever a follow toggle succeeds.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class FriendData
{
    /// <summary>
    /// The server sends the user ID under the JSON key "_id".
    /// </summary>
    [JsonProperty("_id")]
    public string UserID { get; set; }
    public string Username { get; set; }
    public bool Following { get; set; }
    public Dictionary<string, float> Levels { get; set; }
    public bool NotPublic { get; set; }
}

public class FriendListRow : PagedListRow<FriendData>
{
    public Text Name;
    public RawImage Image;

    [Header("Without Public Profile")]
    public GameObject WithoutPublicProfileContainer;
    public AccumulatingLevelDisplayController WithoutPublicProfileLevel;
    public GameObject FollowButton;
    public GameObject UnfollowButton;

    [Header("With Public Profile")]
    public GameObject WithPublicProfileContainer;
    public AccumulatingLevelDisplayController WithPublicProfileLevel;
    public PublicProfileAccessControl ProfileButton;
    public PublicProfileAccessControl WholeRowPublicProfileButton;

    /// <summary>
    /// Holds the texture assigned in the scene, captured in Awake. Populate restores it before each
    /// load, and uses it again when a load fails.
    /// </summary>
    Texture placeholderImage;

    public FriendData FriendData { get; private set; }
    
    void Awake()
    {
        placeholderImage = Image.texture;
    }
    
    public override void Initialize(FriendData data)
    {
        FriendData = data;

        var profileData = new ProfileData(data.UserID, data.Username, data.NotPublic, true);
        WholeRowPublicProfileButton.Initialize(profileData, ProfileSource.UserList, null, PublicProfileAccessControl.PrivateProfileBehaviour.DisableButton, false);
        ProfileButton.Initialize(profileData, ProfileSource.UserList, null, PublicProfileAccessControl.PrivateProfileBehaviour.DeactivateGameObject, false);

        Populate();
    }

    void Populate(bool loadImage = true)
    {
        Name.text = FriendData.Username;

        if (loadImage)
        {
            Image.texture = placeholderImage;

            // The row may be reused for another friend before the image arrives. Comparing against
            // this captured ID drops stale results, and `this != null` drops results for a
            // destroyed row.
            var requestedUserID = FriendData.UserID;
            ProfileImageLoader.LoadImageAsync(ProfileImageLoader.GetImageUrl(FriendData.UserID, ProfileImageLoader.ImageSize.S), (texture) =>
            {
                // texture is null if the loading failed.
                if (this != null && FriendData != null && FriendData.UserID == requestedUserID)
                    Image.texture = texture ?? placeholderImage;
            }, false);
        }

        // Follow and unfollow buttons are only driven in the branch without public profiles. With
        // public profiles, only the level display is reset.
        var showPublicProfile = Features.Main.PublicProfile.Value;
        WithoutPublicProfileContainer.SetActive(!showPublicProfile);
        WithPublicProfileContainer.SetActive(showPublicProfile);
        
        if (showPublicProfile)
        {
            WithPublicProfileLevel.Reset(AccumulatingLevelTracker.CalculateAccumulatingLevel(FriendData.Levels), true);
        }
        else
        {
            FollowButton.SetActive(!FriendData.Following);
            UnfollowButton.SetActive(FriendData.Following);
            WithoutPublicProfileLevel.Reset(AccumulatingLevelTracker.CalculateAccumulatingLevel(FriendData.Levels), true);
        }
    }

    public void OnFollowToggled()
    {
        // ToggleFollow flips FriendData.Following before the request returns, so the Populate call
        // right after already shows the new button state.
        FriendManager.ToggleFollow(FriendData, "Search", null);

        // Only populate UI, keep current texture (don't reload).
        Populate(false);
    }
}

public class FriendListView : PagedListView<FriendListRow, FriendData>
{
    public Fader NoResults;

    FriendListType friendListType;
    int nextSkip;

    public override void ShowMore()
    {
        // A negative cursor from the last response means the server has no more pages, so no
        // request is sent.
        if (nextSkip < 0)
            return; // We're done, nothing more to get
        
        base.ShowMore();
        
        FriendManager.GetFriendsAsync(friendListType, nextSkip, PageSize, ShowMoreFinished);
    }

    void ShowMoreFinished(FriendManager.GetFriendResult data)
    {   
        // Null means the request failed. The cursor keeps its old value and ShowItems receives
        // null profiles.
        if (data != null)
        {
            nextSkip = data.NextSkip;
        }
        
        // Example: NextSkip 20 asks for the next page at offset 20 and reports more items.
        // NextSkip -1 reports none, calls FinishedGettingItems and blocks later ShowMore calls.
        ShowItems(data == null ? null : data.Profiles, nextSkip > 0);

        // Call FinishGettingItems when it's the last page
        if (nextSkip <= 0)
        {
            FinishedGettingItems();
        }
    }

    public void Show(FriendListType friendListType)
    {
        this.friendListType = friendListType;
        Reload();
        // Removing before adding keeps repeated Show calls from subscribing twice to the static
        // event. OnDestroy removes it again.
        FriendManager.FriendToggled -= Reload;
        FriendManager.FriendToggled += Reload;
    }

    public override void Reload()
    {
        // Resets the cursor so the reloaded list starts at offset zero and the end-of-list guard
        // is cleared.
        nextSkip = 0;
        base.Reload();
    }

    protected override void ShowNoResults()
    {
        NoResults.Show();
    }

    protected override void HideNoResults()
    {
        NoResults.Hide();
    }

    protected virtual void FinishedGettingItems() { }
    
    private void OnDestroy()
    {
        FriendManager.FriendToggled -= Reload;
    }
}

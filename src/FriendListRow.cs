/*
 * Shows one friend in a paged list: name, master level, a follow or unfollow button and an avatar
 * loaded asynchronously. A follow toggle flips the state through FriendManager and refreshes the
 * row without refetching the picture.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendListRow : PagedListRow<FriendProfile>
{
    public Text Name;
    public AccumulatingLevelDisplayController Level;
    public RawImage Image;
    public Button FollowButton;
    public Button UnfollowButton;

    private Texture placeholderImage;

    public FriendProfile FriendData { get; private set; }

    private void Awake()
    {
        // The texture set on the Image in the scene becomes the placeholder, shown while an avatar
        // loads or when loading gives null.
        placeholderImage = Image.texture;
    }

    public override void Initialize(FriendProfile friend)
    {
        FriendData = friend;
        Populate();
    }

    void Populate(bool resetPicture = true)
    {
        Name.text = FriendData.Username;

        Level.Reset(Profile.MasterLevelFromDict(FriendData.Levels));

        FollowButton.gameObject.SetActive(!FriendData.Following);
        UnfollowButton.gameObject.SetActive(FriendData.Following);

        if (resetPicture)
        {
            Image.texture = placeholderImage;
            var requestedUserID = FriendData.UserID;
            AvatarLoadHelper.LoadTexture(
                AvatarLoadHelper.GetAvatarURLForProfileId(FriendData.UserID),
                tex =>
                {
                    // Drops the result if the row was destroyed or now shows another friend.
                    if (this != null && FriendData != null && FriendData.UserID == requestedUserID) {
                        Image.texture = tex ?? placeholderImage;
                    }
                });
        }
    }

    public void OnFollowToggled()
    {
        FriendManager.ToggleFollow(FriendData,"Search");
        Populate(false);
    }
}

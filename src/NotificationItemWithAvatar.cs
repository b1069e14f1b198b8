/*
 * Adds an avatar image that loads a user's avatar texture from the URL for that profile id.
 */
using UnityEngine.UI;

public abstract class NotificationItemWithAvatar<T> : NotificationItem<T> where T : NewsData {
    public RawImage AvatarImage;

    protected void LoadAvatar(string userId) {
        var url = AvatarLoadHelper.GetAvatarURLForProfileId(userId);
        
        AvatarLoadHelper.LoadTexture(url, texture => {
            // The callback may arrive after the row is destroyed; Unity's this != null check skips
            // it then.
            if (this != null && texture != null) {
                AvatarImage.texture = texture;
            }
        });
    }
}

using UnityEngine.UI;

public abstract class NotificationItemWithAvatar<T> : NotificationItem<T> where T : AtlassianNotification {
    public RawImage AvatarImage;

    protected void LoadAvatar(string userId) {
        var url = AvatarHelper.GetAvatarUrl(userId, AvatarHelper.AvatarSize.S);
        
        AvatarHelper.DownloadAvatar(url, texture => {
            // Unity's overloaded null check: the row may be destroyed before the download
            // finishes.
            if (this != null && texture != null) {
                AvatarImage.texture = texture;
            }
        }, false);
    }
}

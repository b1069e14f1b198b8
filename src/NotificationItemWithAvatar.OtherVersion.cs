/*
 * Adds an avatar image filled from the cached user's avatar texture.
 */
using UnityEngine.UI;

public abstract class NotificationItemWithAvatar<T> : NotificationItem<T> where T : BasicNotificationData
{
    public RawImage AvatarImage;

    protected void LoadAvatar(string id)
    {
        InstrumentalUser user = UserManager.GetCachedUser(id);
        UserManager.LoadAvatarTexture(user, delegate(UnityEngine.Texture2D texture)
        {
            // The texture arrives through a callback. Unity's null check on this skips rows
            // destroyed in the meantime, and a null texture leaves the old image in place.
            if (this != null && texture != null)
            {
                AvatarImage.texture = texture;
            }
        });
    }
}

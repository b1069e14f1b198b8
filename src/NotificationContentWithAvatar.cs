using BridaNor.Avatar;
using UnityEngine;
using UnityEngine.UI;

public abstract class NotificationContentWithAvatar<T> : NotificationContentWithAction<T> where T : NotificationBase
{
	public RawImage AvatarImage;
	
	protected void LoadAvatar(string userId)
	{
		var url = AvatarCache.GetCdnUrl(userId, AvatarCache.Size.S);
		AvatarCache.GetImageFromUrl(url, texture =>
		{
			// The callback may arrive after this entry was destroyed; Unity's null check guards
			// it.
			if (this == null)
			{
				return;
			}

			// if texture is null, there is no image on the user profile
			if (texture != null)
			{
				AvatarImage.texture = texture;
			}
		});
	}
}

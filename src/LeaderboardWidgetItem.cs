/*
 * Item showing one user's small profile picture, with an optional border color.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardWidgetItem : MonoBehaviour
{
	[SerializeField]
	private RawImage profileImage;
	[SerializeField]
	private Image border;

	public void Initialize(string userId, Color? borderColor)
	{
		if (borderColor.HasValue)
		{
			border.color = borderColor.Value;
		}

		var profileImageUrl = ProfileImageLoader.GetProfileImageUrl(userId, ProfileImageLoader.ImageSize.S);
		ProfileImageLoader.LoadProfileImage(profileImageUrl, texture2d =>
		{
			if (texture2d == null)
				return;

			// The load can finish after this item is destroyed. Unity's null check on a destroyed
			// object skips the assignment in that case.
			if (this != null)
			{
				profileImage.texture = texture2d;
			}
		}, false);
	}
}

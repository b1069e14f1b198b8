/*
 * Shows the current profile's small image in a RawImage and keeps the editor-assigned texture as a
 * fallback. It reloads on first profile load and on image updates, and loads once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;


public class ProfileImageDownloader : MonoBehaviour
{
	public RawImage Image;

	Texture placeholderImage;

	void Awake()
	{
		// Saved before any load replaces it, so it can be restored later.
		placeholderImage = Image.texture;

		ProfileManager.OnProfileLoadedFirstTime += LoadProfileImage;
		ProfileManager.OnProfileImageUpdated += LoadProfileImage;

		LoadProfileImage(null);
	}

	void OnDestroy()
	{
		ProfileManager.OnProfileLoadedFirstTime -= LoadProfileImage;
		ProfileManager.OnProfileImageUpdated -= LoadProfileImage;
	}

	private void LoadProfileImage(Profile _)
	{
		if (SingletonBehaviour<ProfileManager>.Instance == null || SingletonBehaviour<ProfileManager>.Instance.Current == null)
		{
			Image.texture = placeholderImage;
			return;
		}

		ProfileImageLoader.LoadProfileImage(ProfileImageLoader.GetProfileImageUrl(null, ProfileImageLoader.ImageSize.S),
			tex =>
			{
				// Unity's overloaded null check is false once this object is destroyed, since the
				// download can finish after that.
				if (this != null)
				{
					Image.texture = tex ?? placeholderImage;
				}
			});
	}
}

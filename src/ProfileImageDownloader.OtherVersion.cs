/*
 * Shows the current user's profile picture in a raw image, falling back to the texture the image
 * started with. It loads on Awake and again when the profile first loads or its image changes, and
 * unhooks both events on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileImageDownloader : MonoBehaviour
{
    public RawImage Image;

    private Texture placeholderImage;

    private void Awake()
    {
        placeholderImage = Image.texture;
        ProfileManager.OnProfileLoadedFirstTime += LoadProfileImage;
        ProfileManager.OnProfileImageUpdated += LoadProfileImage;
        LoadProfileImage(null);
    }

    private void OnDestroy()
    {
        ProfileManager.OnProfileLoadedFirstTime -= LoadProfileImage;
        ProfileManager.OnProfileImageUpdated -= LoadProfileImage;
    }

    private void LoadProfileImage(ProfileData profile)
    {
        if (SingletonBehaviour<ProfileManager>.Instance == null || SingletonBehaviour<ProfileManager>.Instance.Current == null) {
            Image.texture = placeholderImage;
            return;
        }

        // A null texture from the cache restores the placeholder.
        ProfileImageCache.GetImage(ProfileImageCache.GetMyImage(null), texture => Image.texture = texture ?? placeholderImage);
    }
}

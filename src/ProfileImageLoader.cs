using System;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using Facebook.Unity;

public static class ProfileImageLoader {
    #region profile image

    /// <summary>
    /// Shared marker cached for URLs known to have no image. Callers receive null instead of this
    /// texture.
    /// </summary>
    private static readonly Texture2D NotFoundTexture = new Texture2D(8, 8);
    /// <summary>
    /// Weak references don't keep textures alive. Once Target is gone, the image is simply
    /// downloaded again.
    /// </summary>
    private static Dictionary<string, System.WeakReference> ImageCache = new Dictionary<string, System.WeakReference>();

    public enum ImageSize {
        S,
        M,
        L
    }

    public static void LoadProfileImage(string url, Action<Texture2D> callback, bool forceReload = false) {
        LoadImage(url, true, callback, forceReload);
    }

    public static void LoadImage(string url, bool useCache, Action<Texture2D> callback,
        bool forceReload = false) {
        // A null url answers null at once, without a request.
        if (url == null) {
            callback.Invoke(null);
            return;
        }

        System.WeakReference cached;
        // forceReload skips only the lookup. With useCache, the new result still replaces the
        // entry.
        if (forceReload == false && ImageCache.TryGetValue(url, out cached)) {
            var texture = cached.Target as Texture2D;
            if (texture != null) {
                // Set it to null because of compatibility reasons.
                if (texture == NotFoundTexture)
                    texture = null;
                callback.Invoke(texture);
                return;
            }
        }

        // A malformed url throws here, and the callback is never invoked.
        var uri = new System.Uri(url);
        var request = new HTTPRequest(uri, (finishedRequest, response) =>
        {
            // Failures are not cached, so the next call retries the download.
            if (HttpExtensions.IsFinishedSuccessfully(finishedRequest) == false || response.Data == null || response.Data.Length == 0) {
                callback.Invoke(null);
                return;
            }

            var image = response.DataAsTexture2D;

            // '8' is the size of the default image we have set server-sided.
            // If width or height is '8', we can assume that that was the only response we have got from the server
            // because we couldn't find the requested image.
            if (image.width == 8 && image.height == 8) {
                // Caching the marker instead of nothing lets later calls answer null without
                // another request.
                if (useCache)
                    ImageCache[url] = new System.WeakReference(NotFoundTexture);

                callback(null);
                return;
            }

            if (useCache)
                ImageCache[url] = new System.WeakReference(image);

            callback(image);
        });

        request.Send();
    }

    public static string GetProfileImageUrl(string profileId = null, ImageSize size = ImageSize.S) {
        if (string.IsNullOrEmpty(profileId))
            profileId = SingletonBehaviour<ProfileManager>.Instance.Current.Id;

        // The size goes in by enum name, e.g. ImageSize.M gives "size=M".
        return string.Format("{0}/profile/images/{1}?supports_not_found=true&size={2}",
            ApiAddresses.ApiAddress, profileId, size);
    }

    public static void RemoveFromCache(string url)
    { ImageCache.Remove(url); }

    #endregion
}

using System;
using UnityEngine;
using System.Collections.Generic;
using P31RestKit;
using BestHTTP;

public static class AvatarLoadHelper
{
    /// <summary>
    /// Sentinel whose 8x8 size marks blank responses. Caching it remembers that a URL had no image.
    /// </summary>
    private static readonly Texture2D EmptyAvatar = new Texture2D(8, 8);
	/// <summary>
	/// Weak references let textures be collected; a dead entry makes the next call download again.
	/// </summary>
	private static Dictionary<string, WeakReference> AvatarsCache = new Dictionary<string, WeakReference>();
	
	public static void LoadTexture(string urlAddress, Action<Texture2D> callback)
	{
		LoadTexture(urlAddress, true, callback);
	}

    public static void LoadTexture(string urlAddress, bool useCache, Action<Texture2D> callback)
	{
		if(urlAddress == null)
		{
			callback(null);
			return;
        }

        WeakReference avatar;
		if(AvatarsCache.TryGetValue(urlAddress, out avatar))
		{
			//If we have the image in our cache and it's not null then callback, otherwise continue to re-acquire the image.
			var tex = avatar.Target as Texture2D;
			if(tex != null)
			{
                // The sentinel is mapped to null so callers never receive the placeholder.
                if (tex == EmptyAvatar)
                    tex = null;
				callback(tex);
				return;
			}
		}
		// A cache hit calls back at once, otherwise the callback runs when the response arrives.
		// Failures are not cached, so the next call tries again.
		var request = new HTTPRequest(new Uri(urlAddress), (req, result) => {
			if(!req.IsFinishedSuccessfully() || result.Data == null || result.Data.Length <= 0)
			{
				callback(null);
                return;
			}

			var texture = result.DataAsTexture2D;
			//Some response are good but still result in an empty image, as a workaround we set an empty 8x8 texture and test for that image.
			if(texture.width == EmptyAvatar.width && texture.height == EmptyAvatar.height)
			{
                if (useCache)
                {
                    AvatarsCache[urlAddress] = new WeakReference(EmptyAvatar);
                }
                callback(null);
                return;
			}
		    
            if (useCache)
            {
                AvatarsCache[urlAddress] = new WeakReference(texture);
            }
			callback(texture);
		});
		request.Send();
	}

    public static string GetAvatarURLForProfileId(string profileId = null)
    {
        if (string.IsNullOrEmpty(profileId))
        {
            // A null or empty id falls back to the current profile.
            profileId = ProfileManager.Instance.Current.Id;
        }
        return ApiAddresses.ApiAddress + "/profile/images/" + profileId + "?supports_not_found=true";
    }
}

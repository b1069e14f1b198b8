/*
 * Holds one teacher's profile and builds picture, video and overview strings from its filenames
 * and fields. GetPicture hands back the cached texture when the requested address matches the last
 * loaded one. Otherwise it loads the image and caches it together with that address.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VoiceTeacher
{
    private const string baseStreamURL = "https://media.example/InteractiveVideos/FTUX/";
    private const string baseImageURL = "https://media.example/InteractiveVideos/FTUX/img/";

    private Texture2D cachedPicture;
    private string loadingURL;
    
    public string Name { get; set; }
    public int Age { get; set; }
    public string Details { get; set; }
    public string PictureFilename { get; set; }
    public string VideoFilename { get; set; }
    public List<string> Styles { get; set; }
    
    public void GetPicture(Action<Texture2D> callback)
    {
        string url = PictureURL;
        
        // Already cached?
        if (loadingURL == url && cachedPicture != null)
        {
            callback(cachedPicture);
            return;
        }
        
        ProfileImageLoader.LoadImage(url, false, (loadedTexture) =>
        {
            // Cache image for next use, and store URL being loaded
            // so we don't ask again if we already have it cached.
            cachedPicture = loadedTexture;
            // The address is stored only after loading completes, so requests made while a load is
            // in progress also start a load.
            loadingURL = url;
            
            if(callback != null)
                callback(cachedPicture);
        }, false);
    }

    public string PictureURL
    {
        get
        {
            return baseImageURL + PictureFilename;
        }
    }
    
    public string VideoURL
    {
        get
        {
            return baseStreamURL + VideoFilename;
        }
    }

    public string OverviewText
    {
        get
        {
            // For example, Name "A", Age 30 and Styles ["Pop", "Jazz"] give "A, 30" followed by a
            // newline and "Pop, Jazz".
            return $"{Name}, {Age}\n{string.Join(", ", Styles.ToArray())}";
        }
    }

}

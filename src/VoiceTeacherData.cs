/*
 * Describes a teacher and builds its media addresses by appending file names to fixed bases.
 * GetPicture keeps one texture per instance, keyed by the address it came from, so changing
 * PictureFilename forces a fresh load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VoiceTeacherData
{
    private const string VideoBaseURL = "https://media.example/InteractiveVideos/FTUX/";
    private const string PictureBaseDir = "https://media.example/InteractiveVideos/FTUX/img/";
	
    private Texture2D cachedPicture;
    private string cacheFilename;

    public string Name { get; set; }
    public int Age { get; set; }
    public string Details { get; set; }
    public string PictureFilename { get; set; }
    public string VideoFilename { get; set; }
    public List<string> Styles { get; set; }

    public string PictureURL
    {
        get { return PictureBaseDir + PictureFilename; }
    }

    public string VideoURL
    {
        get { return VideoBaseURL + VideoFilename; }
    }

    public string OverviewText
    {
        // Gives "Name, Age" on one line and the comma-joined styles on the next; Styles must be
        // set.
        get { return Name + ", " + Age + "\n" + string.Join(", ", Styles.ToArray()); }
    }

    public void GetPicture(Action<Texture2D> onPictureLoaded)
    {
        var pictureUrl = PictureURL;
        // A cache hit calls back synchronously; otherwise the loader's callback fills the cache
        // first.
        if (cacheFilename == pictureUrl && cachedPicture != null)
        {
            onPictureLoaded(cachedPicture);
            return;
        }
        
        ProfileImageLoader.LoadImage(pictureUrl, false, picture => {
            cachedPicture = picture;
            cacheFilename = pictureUrl;
            if (onPictureLoaded != null)
            {
                onPictureLoaded(cachedPicture);
            }
        }, false);
    }
}

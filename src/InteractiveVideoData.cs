/*
 * Loads a song by id in a coroutine run on the shared CoroutineRunner, and keeps the last loaded
 * id and song so that asking again for the same id completes at once without fetching. The
 * coroutine waits for InteractiveVideoDataLoader's callback, keeps the result only on success, and
 * then reports to HandleLoad. HandleLoad passes the kept song and InteractiveVideoContext.Get() to
 * InteractiveVideoLoader.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Privaren.Networking;
using Zenject;

public class InteractiveVideoData
{
    private string currentVideoId;
    private InteractiveVideoSong currentSong;

    public void LoadSong(string videoId, int delay = 0)
    {
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(LoadSongCoroutine(videoId, HandleLoad));
    }

    private IEnumerator LoadSongCoroutine(string videoId, System.Action<bool> onLoadComplete)
    {
        if (currentVideoId == videoId && currentSong != null)
        {
            onLoadComplete(true);
            yield break;
        }

        bool isDone = false;
        InteractiveVideoSong fetchedData = null;
        InteractiveVideoDataLoader.LoadSong(videoId,
            onLoadCompleted: metaData => 
            {
                isDone = true;
                fetchedData = metaData;
            });

        // Checks once per frame until the loader callback sets isDone; the coroutine stays here
        // until that callback runs.
        while (!isDone)
        {
            yield return null;
        }

        if (fetchedData == null)
        {
            Debug.LogError("Song load failed.");
            onLoadComplete(false);
        }
        else
        {
            // The cache changes only on success, so a failed fetch leaves the previous id and song
            // in place.
            currentVideoId = videoId;
            currentSong = fetchedData;

            onLoadComplete(true);
        }
    }

    private void HandleLoad(bool isSuccess)
    {
        // A failed load stops here, so a song cached earlier is not launched in its place.
        if (!isSuccess || currentSong  == null)
        {
            Debug.LogError("Song not loaded");
            return;
        }

        InteractiveVideoLoader.LoadInteractiveVideo(currentSong, InteractiveVideoContext.Get(), null);
    }
}

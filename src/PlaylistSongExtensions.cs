/*
 * Extension methods on Song that start playback and toggle the favorite flag. Play records the
 * daily lesson start, then waits for the microphone permission callback. After that it starts the
 * song directly, or goes through the hard paywall or an ad whose completion starts it.
 * ToggleFavorite posts an add or remove request and updates local state right away.
 */
using System;
using BestHTTP;
using UnityEngine;

// ReSharper disable CheckNamespace
public static class PlaylistSongExtensions
{
    // ReSharper restore CheckNamespace
    public static void Play(this Song playlistSong, int? instrumentIndex = null,
                            bool useCommonMix = false, bool restartAutolearnMode = false, bool isFreeplayMode = false)
    {
        // Runs before the permission prompt, so it is recorded even if the user then refuses.
        DailyLesson.OnSongStarted();
        MicrophonePermissions.AskPermissionsFromUser((isReady) =>
                        {
                            if (!isReady) return;
                            
                            // Check whether the user may keep playing or has to watch an ad first
                            bool mayContinuePlaying = AdLessonController.Instance.IsPlaybackAllowed();
                            
                            if (mayContinuePlaying)
                            {
                                StartSong();
                            }
                            else
                            {
                                // Check if the user should see the hard paywall page
                                if (HardPaywallMenuPage.ShouldBeShown())
                                {
                                    HardPaywallMenuPage.Show();
                                    return;
                                }
                                // StartSong is the ad completion callback, so the song starts only
                                // when the ad flow invokes it.
                                AdLessonController.Instance.ShowAd(StartSong);
                            }

                            // Checks the paywall again because this also runs as the ad callback,
                            // not only on the allowed path.
                            void StartSong()
                            {
                                // Check if the user should see the hard paywall page
                                if (HardPaywallMenuPage.ShouldBeShown())
                                {
                                    HardPaywallMenuPage.Show();
                                    return;
                                }
                                // A given index becomes a one-element array; no index passes null.
                                int[] instrumentIndices = instrumentIndex == null ? null : new[] { instrumentIndex.Value };
                                SongLoader.PlaySong(playlistSong, false, false, false, instrumentIndices);
                                
                                SongAnalytics.SongPlayStarted(playlistSong, instrumentIndex, false);
                            }
                        });
    }
    
    public static void ToggleFavorite(this Song playlistSong)
    {
        ApiRequest request = new ApiRequest("/songs/{songId}/favorite/{requestMethodName}", HTTPMethods.Post, null, false);
        request.AddUrlSegment("songId", playlistSong.SongId);
        // Read before SetFavoriteSongStatus flips the flag: a favorite song sends "remove" and
        // then becomes non-favorite.
        request.AddUrlSegment("requestMethodName", playlistSong.IsFavoriteSong ? "remove" : "add");
        // With a null callback the response and any failure go unhandled, and the local change
        // below is never rolled back.
        request.Execute((Action<ApiResponse>)null);

        // Update and notify directly, without waiting for the response
        SingletonBehaviour<SongDataManager>.Instance.SetFavoriteSongStatus(playlistSong, !playlistSong.IsFavoriteSong);
        playlistSong.RefreshFavoriteState();
    }
}

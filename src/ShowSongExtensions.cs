/*
 * Starts a song from the menus only after a chain of gates. If a single part is started during a
 * lesson stage, a task-play hook runs first. The gates are then a hard paywall check, audio setup
 * readiness, a song access check and audio permission. YouTube songs on standalone builds with a
 * small output buffer also get a one-time warning. Only when all gates pass does StartSong record
 * the current song, load it and report the session. ToggleFavorite sends the add or remove
 * request, flips the local favorite state without waiting for the reply, and tracks an analytics
 * event.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UniRx;
using UnityEngine;

public static class ShowSongExtensions
{
    public static void ShowSong(this SongData song, int? part = null, bool isPractice = false, bool isReplay = false, bool forceReload = false, bool skipCountdown = false, SongStartMode startMode = SongStartMode.Normal, bool isPreview = false)
    {
        // The task-play hook runs only when a single part is started while a lesson stage runs.
        if (LessonStage.IsStageRunning && part.HasValue)
        {
            TaskUI.OnTaskPlayStarted(MissionState.CurrentTask);
        }

        //Since showing SongHomeMenuPage will automatically open the audio input, thus we must
        //validate hard paywall before to avoid the user see the page for a moment.
        if (HardPaywallMenuPage.ShouldBeShown())
        {
            HardPaywallMenuPage.Show();
        }
        else
        {
            // Nothing in here runs until AudioSetup is ready and SongAccess allows the song. A
            // denied access check ends the chain with no message.
            Action continuation = () =>
            {
                Action startSong = () =>
                {
                    // The paywall is checked again here because this runs later, after the
                    // asynchronous setup, access, permission and popup steps.
                    if (HardPaywallMenuPage.ShouldBeShown())
                    {
                        HardPaywallMenuPage.Show();
                    }
                    else
                    {
                        ShowSongExtensions.StartSong(song, part, isPractice, isReplay, forceReload, skipCountdown, startMode, isPreview);
                    }
                };

                if (AudioPermission.Instance.IsGranted())
                {
                    int bufferSize1 = 128;
                    int bufferSize2 = AudioEngine.Instance.OutputState.Value.BufferSize;
                    // Example: a 64-sample output buffer is below the 128 threshold, so a YouTube
                    // song on a standalone build shows the warning once. Its OK button stores that
                    // the warning was shown, then starts the song.
                    if (PlatformDefines.Standalone && YouTubeSongs.IsYouTubeSong(song) && bufferSize2 < bufferSize1 && !UserSettings.IsYouTubeBufferWarningShownAlready)
                        GenericChoicePopup.Show("Small audio buffer size", string.Format("Buffer size of {0} samples might be unstable with YouTube songs. Audio buffer size can be increased in the settings menu if necessary.", bufferSize2), new[] {"OK"}, _ =>
                        {
                            UserSettings.IsYouTubeBufferWarningShownAlready = true;
                            startSong();
                        });
                    else
                    {
                        startSong();
                    }
                }
                else
                { 
                    // startSong is handed to the permission request as its callback.
                    AudioPermission.Instance.RequestPermission(startSong);
                }
            };

            AudioSetup.WhenReady().Subscribe(_ =>
            {
                SongAccess.CheckAllowed(allowed =>
                {
                    if(!allowed)
                        return;
                    continuation();
                });
            });
        }
    }


    private static void StartSong(SongData song, int? part, bool isPractice, bool isReplay, bool forceReload, bool skipCountdown, SongStartMode startMode, bool isPreview)
    {
        // The loader takes the parts as an array. The array stays null when no part is given and
        // holds one element for a single part.
        int[] array = null;
        if (part.HasValue)
            array = new[] { part.Value };

        MissionState.CurrentSong = song;
        SongLoader.LoadSong(song, isPractice, isReplay, isPreview, array, null, forceReload, skipCountdown, startMode);
        SongSessionTracker.OnSongStarted(song, part, isPractice);
        // The overview page is hidden only when the song starts past the intro, starts in main
        // gameplay, or starts while the guided mission page is visible.
        if (startMode == SongStartMode.SkipIntro || startMode == SongStartMode.MainGameplay || MenuPage<GuidedMissionMenuPage>.Visible.Value)
        {
            SongDetailsMenuBase<SongOverviewMenuPage>.Hide();
        }
    }

    public static void ToggleFavorite( this SongData song, string source)
    {
        var request = new SongServerRequest("/songs/{songId}/favorite/{requestMethodName}", HTTPMethods.Post);
        request.AddParameter("songId", song.SongId);
        // The path segment is chosen from the state before the toggle: a current favorite sends
        // remove.
        request.AddParameter("requestMethodName", song.IsFavoriteSong ? "remove" : "add");
        request.Execute(null);
        SongDataManager.Instance.SetFavoriteSongStatus(song, !song.IsFavoriteSong);
        song.RefreshFavoriteState();
        var undertitle = song.IsFavoriteSong ? "Remove From Favorites" : "Add To Favorites";
        var eventContent = new Dictionary<string, object>()
        {
            {
                "Song Id",
                song.SongId
            },
            {
                "Source",
                source
            }
        };
        AnalyticsTracker.TrackEvent(undertitle, eventContent, true);
    }
}

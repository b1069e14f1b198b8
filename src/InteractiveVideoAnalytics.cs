/*
 * Records one analytics event for a played interactive video, merging the task's identity with
 * playback statistics from the menu page into a single parameter dictionary.
 */
using System.Collections.Generic;

using Privaren.Models;

public static class InteractiveVideoAnalytics {

    public static void TrackVideoPlayed(Task task, SceneData video, InteractiveVideoMenuPage.AnalyticsData playbackData) {
        // A null task returns early without tracking, since its Id and Title are read below.
        if (task == null) {
            return;
        }

        string videoName = string.Empty;
        // With a parent mission the name reads, e.g., "Intro/Step 1 - clip.mp4"; otherwise it is
        // just the filename.
        if (task.ParentMission != null) {
            videoName = string.Format("{0}/{1} - {2}", task.ParentMission.Title, task.Title, video.VideoFilename);
        } else {
            videoName = video.VideoFilename;
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["End Action"] = playbackData.endAction;
        parameters["Events Time"] = playbackData.eventsTime;
        parameters["Song Action Selection"] = playbackData.songSelectedAction;
        parameters["Task Id"] = task.Id;
        parameters["Time Spent"] = playbackData.videoRunningTime;
        parameters["Video Length"] = playbackData.videoLength;
        parameters["Video Name"] = videoName;

        Analytics.TrackEvent("Interactive Video Played", parameters, true, false);
    }
}

/*
 * Displays one playlist task as a list row and starts playback when it is chosen. Initialize
 * stores the task, copies a SongTask's song into an observed property built with Populate as its
 * callback, and then calls Populate. Populate fills the labels, tags, play count, difficulty,
 * backing-track and star displays, and other task types only log a warning. Show and Hide fade the
 * row's canvas group.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class DailyLessonPlaylistRow : PagedListRow<Task>
{
    public const float FadeDuration = 0.5f;

    public Text Title;
    public Text Artist;
    public Text UserName;
    public AccumulatingLevelDisplayController Difficulty;
    public BackingTrackTypeDisplay BackingTrackTypeDisplay;
    public GameObject FreeTag;
    public GameObject CapoTag;
    public GameObject AltTag;
    public PlayCountDisplay PlayCountDisplay;
    public StarCountDisplay StarDisplay;
    public CanvasGroup CanvasGroup;
    public GameObject Line;

    private Task task;
    private ObservedProperty<Song> contentDataProperty;
    private Tweener fadeTweener;

    /// <summary>
    /// Static, so every row shares one subscriber list, and handlers receive the task of whichever
    /// row was chosen.
    /// </summary>
    public static event Action<Task> PlayStartedEvent;

    public override void Initialize(Task newTask)
    {
        task = newTask;
        contentDataProperty = new ObservedProperty<Song>(Populate);
        TypeHelpers.Match<Task, SongTask>(task,
            songTask => { contentDataProperty.Value = songTask.SongData; },
            otherTask => { });
        Populate();
    }

    public void OnPlaySelected()
    {
        TypeHelpers.Match<Task, SongTask>(task,
            songTask => { SongLoader.PlaySong(songTask.SongData); },
            otherTask => { Debug.LogWarning("[DailyLessonPlaylistRow] There's no logic defined to play this Task type."); });
        // Raised for any task type, even when no play logic matched.
        if (PlayStartedEvent != null)
        {
            PlayStartedEvent(task);
        }
    }

    private void Populate()
    {
        // Unity's null check is also true for a destroyed component, so late calls skip destroyed
        // UI.
        if (this == null || task == null)
        {
            return;
        }
        TypeHelpers.Match<Task, SongTask>(task,
            songTask =>
            {
                Song song = songTask.SongData;
                FreeTag.SetActive(SongDataManager.IsFreeSong(song));
                CapoTag.SetActive(song.IsCapoInUse());
                AltTag.SetActive(song.IsSongInWeirdTuning());
                Title.text = song.Title;
                Artist.text = song.Artist;
                UserName.text = song.OwnerUserName;
                PlayCountDisplay.gameObject.SetActive(true);
                // The larger of the two counts is shown: SimplePlayCount 40 and PlayCount 12
                // display 40.
                PlayCountDisplay.Value = Math.Max(song.SongMeta.SimplePlayCount, song.SongMeta.PlayCount);
                Difficulty.gameObject.SetActive(true);
                Difficulty.Reset(Math.Max(song.Level, 0), true);
                BackingTrackTypeDisplay.gameObject.SetActive(song.ContainsAudio);
                if (song.SongAudioLink != null)
                {
                    BackingTrackTypeDisplay.SetImageTypeByAudioLink(song.SongAudioLink.AudioUrlType);
                }
                StarDisplay.gameObject.SetActive(true);
                StarDisplay.Populate(SongProgress.GetStars(song.SongId, song.AuxData.PartCount));
            },
            otherTask => { Debug.LogWarning("[DailyLessonPlaylistRow] There's no logic defined to populate using Task type."); });
    }

    public void Show()
    {
        FadeTo(1f);
    }

    public void Hide()
    {
        FadeTo(0f);
    }

    private void FadeTo(float alpha)
    {
        // Killing the running tween first stops an earlier fade from fighting the new one, as when
        // Hide is called midway through Show. Kill(false) leaves alpha where it stopped, so the
        // new fade starts from there.
        if (fadeTweener != null)
        {
            fadeTweener.Kill(false);
        }
        fadeTweener = CanvasGroup.DOFade(alpha, FadeDuration);
    }
}

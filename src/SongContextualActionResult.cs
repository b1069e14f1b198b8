using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>
/// A song's contextual actions once its data has loaded. Of the actions asked for, those the song
/// offers (as the song context popup decides: a copy of a public, copy-allowed song for an editor user
/// who does not own it, a report of another user's song, an assignment for a teacher; a chord chart
/// when the chord chart switch is on and the song has one; a collection and a rating always) become
/// menu entries, each done by the page that already does it.
/// </summary>
public class SongContextualActionResult
{
    public SongData Song { get; private set; }

    public SongContextualActionResult(SongData song)
    {
        Song = song;
    }

    public List<ContextualAction<SongContextAction>> GetActions(IEnumerable<SongContextAction> keys, string source)
    {
        return keys.Where(IsAvailable)
            .Select(key => (ContextualAction<SongContextAction>)new SongContextualActionItem(key, GetDispatch(key, source)))
            .ToList();
    }

    private bool IsAvailable(SongContextAction key)
    {
        switch (key)
        {
            case SongContextAction.ViewChordChart:
                return VariableDeclarations.Retention.ChordChart.Value && Song.ChordChartData != null;
            case SongContextAction.Copy:
                return SongContextPopup.IsCopyButtonEnabled(Song);
            case SongContextAction.GiveAsAssignment:
                return FeatureToggles.TeacherDashboard.IsEnabled && SingletonBehaviour<TeacherProfileManager>.Instance.IsTeacher;
            case SongContextAction.Report:
                return Song.IsUserSong && !Song.CurrentUserIsOwner;
            default:
                return true;
        }
    }

    private Action<IObserver<Unit>> GetDispatch(SongContextAction key, string source)
    {
        switch (key)
        {
            case SongContextAction.ViewChordChart:
                return Completing(() => ChordChartMenuPage.Show(Song.ChordChartData));
            case SongContextAction.AddToCollection:
                return Completing(() => SelectCollectionPage.Show("Add to collection", "Add song", collection => SongContextPopup.AddSongToCollection(collection, Song)));
            case SongContextAction.Rate:
                return Completing(() => RatingMenuPage.Show(Song, source));
            case SongContextAction.Copy:
                // The popup makes the copy and closes once the copy is open in the editor.
                return Completing(() =>
                {
                    SongContextPopup.Show(Song);
                    SongContextPopup.Instance.OnCreateCopyClicked();
                });
            case SongContextAction.GiveAsAssignment:
                return Completing(() => MassAssignmentForm.Show(Song));
            case SongContextAction.Report:
                return Completing(() => SongContextPopup.OpenReportPage(Song));
            default:
                throw new ArgumentException(string.Format("No song action is defined for '{0}'.", key));
        }
    }

    private static Action<IObserver<Unit>> Completing(Action action)
    {
        return observer =>
        {
            action();
            observer.OnCompleted();
        };
    }
}

/*
 * Shows diagrams for the current and next chord in a panel that either grows open and then fades
 * in, or fades out and then shrinks shut, through one DOTween sequence. Initialize loads the
 * song's chords and tuning and leaves the panel collapsed, transparent and inactive. While
 * collapsed, ShowChords only records names, and Expand(true) redraws the recorded names so the
 * diagrams catch up on open. The scroll area's top offset tracks the negative panel height, so
 * content below moves with the panel.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class ChordChartChordDiagrams : MonoBehaviour
{
    private const float FadeDuration = 0.3f;
    private const float ExpandDuration = 0.3f;
    private const float ExpandedHeight = 240;

    [SerializeField] private SongChordsDiagramView currentView;
    [SerializeField] private SongChordsDiagramView nextView;
    [SerializeField] private CanvasGroup rootCanvasGroup;
    [SerializeField] private RectTransform scrollRect;

    private RectTransform rectTransform;
    private Sequence expansion;

    private List<ReadonlyFretAction> chords;
    private sbyte[] tuningNotes;

    private string displayedCurrentChordName;
    private string displayedNextChordName;

    public bool Expanded { get; private set; }

    public void Initialize(SongData songData)
    {
        chords = SongDataUtility.GetChords(songData);
        tuningNotes = SongDataUtility.GetTuningNotes(songData);

        rectTransform = (RectTransform)transform;

        ShowChords(string.Empty, string.Empty);

        rootCanvasGroup.alpha = 0;
        UIRectTransformUtility.SetSizeDeltaY(rectTransform, 0);

        scrollRect.offsetMax = new Vector2(scrollRect.offsetMax.x, 0);

        gameObject.SetActive(false);
    }

    public void Expand(bool expand)
    {
        Expanded = expand;

        // Killing the running sequence first stops an open and a close from animating height and
        // alpha against each other.
        if (expansion != null)
        {
            expansion.Kill();
        }

        expansion = DOTween.Sequence();
        if (expand)
        {
            gameObject.SetActive(true);

            // Names recorded while collapsed were never drawn, so both views are redrawn before
            // the panel grows.
            ResetLastChords();

            expansion.Append(Expand(ExpandedHeight));
            expansion.Append(Fade(rootCanvasGroup, 1));
        }
        else
        {
            expansion.Append(Fade(rootCanvasGroup, 0));
            // The object is deactivated only after the fade and shrink finish. A later Expand
            // kills this sequence without completing it, so the callback is dropped on a quick
            // reopen.
            expansion.Append(Expand(0))
                     .OnComplete(() => gameObject.SetActive(false));
        }
    }

    public void ShowChords(string currentChordName, string nextChordName)
    {
        // While collapsed, the names are stored for ResetLastChords and nothing is drawn.
        if (!Expanded)
        {
            displayedCurrentChordName = currentChordName;
            displayedNextChordName = nextChordName;
            return;
        }

        // A view is redrawn only when its name differs from the displayed one, so repeated calls
        // with the same pair do no work.
        if (currentChordName != displayedCurrentChordName)
        {
            ShowChord(currentChordName, currentView);
            displayedCurrentChordName = currentChordName;
        }

        if (nextChordName != displayedNextChordName)
        {
            ShowChord(nextChordName, nextView);
            displayedNextChordName = nextChordName;
        }
    }

    private void ResetLastChords()
    {
        ShowChord(displayedCurrentChordName, currentView);
        ShowChord(displayedNextChordName, nextView);
    }

    private void ShowChord(string name, SongChordsDiagramView diagramView)
    {
        // Chord names from the song data are compared with trailing null characters trimmed off.
        // An empty or null name skips the search.
        var chord = string.IsNullOrEmpty(name)
            ? null
            : chords.FirstOrDefault(c => c.ChordName.TrimEnd('\0') == name);

        // An unknown or empty name falls back to a chord with no frets, fingers or actions, so the
        // view is cleared rather than left showing the previous diagram.
        chord = chord ?? new ReadonlyFretAction(new sbyte[0], new sbyte[0], new ActionType[0], string.Empty);
        diagramView.ShowChord(chord, chord.Fingers.ToArray(), tuningNotes);
    }

    private Tweener Fade(CanvasGroup canvasGroup, float value)
    {
        if (DOTween.IsTweening(canvasGroup))
        {
            DOTween.Kill(canvasGroup);
        }

        return canvasGroup.DOFade(value, FadeDuration);
    }

    private Tweener Expand(float value)
    {
        return DOTween.To(() => UIRectTransformUtility.GetSizeDeltaY(rectTransform),
                          _ =>
                          {
                              UIRectTransformUtility.SetSizeDeltaY(rectTransform, _);
                              // For example, at a panel height of 120 the scroll area's top offset
                              // becomes -120.
                              scrollRect.offsetMax = new Vector2(scrollRect.offsetMax.x, -_);
                          },
                          value,
                          ExpandDuration);
    }
}

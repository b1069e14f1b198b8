/*
 * TabMeasureLine is the background stripe of one measure and owns a single PartMarker, created in
 * Awake and wired in InjectDependencies. Edit mode, fade, text and movement calls are forwarded to
 * that marker, each guarded against a missing instance. The line also carries a marker's text into
 * the measure's RehearsalMark and reports to a callback when a mark appears or disappears.
 * TabGridLine adds nothing to TabBackgroundLine.
 */
using MusicRepresentations;
using MusicScore;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TabGridLine : TabBackgroundLine
{

}

public class TabMeasureLine : TabBackgroundLine
{
    private bool isEvenMeasureBackingField;

    public Color UnEvenMeasureColor;
    public Color EvenMeasureColor;
    public Color AddMeasureColor;

    public Image BackgroundStripe;
    public Image ExerciseRangeMarker1;
    public Image ExerciseRangeMarker2;

    [SerializeField] private PartMarker partMarkerPrefab;

    /// <summary>
    /// Created in Awake, so it already exists when InjectDependencies forwards to it.
    /// </summary>
    private PartMarker partMarkerInstance;

    private bool isPartMarkerEditModeEnabled;

    private Action<PartMarker> markerUpdatedCallback;

    protected void Awake()
    {
        partMarkerInstance = InstantiateAndSetupPartMarker();
    }

    /// <summary>
    /// The base overload receives the measure first; the marker's own injection then reads
    /// ParentTabMeasure to decide whether it stays active, and is snapped into place without a
    /// tween.
    /// </summary>
    public void InjectDependencies(IProvideCoordinateToExerciseTimeConverter coordsToExerciseTimeConverter, TabMeasure newTabMeasure, Action<TabBackgroundLine> onPressedCallback, Action<PartMarker> newMarkerUpdatedCallback, MusicScoreTab newMusicScoreTab, Transform newTopLayerRoot, IProvideCanvasScaleUtils newCanvasScaleUtils)
    {
        InjectDependencies(newTabMeasure);
        markerUpdatedCallback = newMarkerUpdatedCallback;
        partMarkerInstance.InjectDependencies(this, coordsToExerciseTimeConverter, newMusicScoreTab, newTopLayerRoot, newCanvasScaleUtils);

        MovePartMarkerBackToOriginalPos(true);
    }

    /// <summary>
    /// Calling this with no argument turns edit mode off.
    /// </summary>
    public void SetParkerMarkerEditMode(bool parkerMarkerEditMode = false)
    {
        if (partMarkerInstance != null)
        {
            partMarkerInstance.IsPartMarkerEditModeEnabled = parkerMarkerEditMode;
        }

    }

    public void SetPartMarkersFaded(bool areFaded = false)
    {
        if (partMarkerInstance != null)
        {
            partMarkerInstance.IsFadedOut = areFaded;
        }
    }

    /// <summary>
    /// The getter returns the measure's full rehearsal mark, not the marker's possibly truncated
    /// shown text. The setter only changes what the marker shows.
    /// </summary>
    public string PartMarkerText
    {
        get
        {
            return partMarkerInstance != null ? ParentTabMeasure.RehearsalMark : null;
        }
        set
        {
            if (partMarkerInstance != null)
            {
                partMarkerInstance.PartMarkerText = value;
            }
        }
    }

    public void MovePartMarkerBackToOriginalPos(bool immediate = false)
    {
        if (partMarkerInstance != null)
        {
            partMarkerInstance.MoveBackToOriginalPos(immediate);
        }
    }

    public void MovePartMarkerToOtherMeasureLinePos(TabMeasureLine measureLine)
    {
        if (partMarkerInstance != null)
        {
            partMarkerInstance.MoveToOtherMeasureLinePos(measureLine);
        }
    }

    public bool IsEvenMeasure
    {
        get
        {
            return isEvenMeasureBackingField;
        }
        set
        {
            isEvenMeasureBackingField = value;
            // Picks the stripe color so that neighbouring measures alternate.
            BackgroundStripe.color = isEvenMeasureBackingField ? EvenMeasureColor : UnEvenMeasureColor;
        }
    }

    public bool IsMasterMeasure { get; set; }

    /// <summary>
    /// Only the stripe's width changes; its height stays as it was.
    /// </summary>
    public void SetMeasureWidth(float newMeasureWidth)
    {
        var sizeDelta = BackgroundStripe.GetComponent<RectTransform>().sizeDelta;
        sizeDelta.x = newMeasureWidth;
        BackgroundStripe.GetComponent<RectTransform>().sizeDelta = sizeDelta;
    }

    /// <summary>
    /// The two values are compared before assigning, so the callback fires only when a mark appears
    /// or disappears. For example, null to "A" fires it, while "A" to "B" does not.
    /// </summary>
    public void SetPartMarkerText(PartMarker partMarker)
    {
        if (ParentTabMeasure == null)
            return;

        bool changedBetweenNullAndText = false;
        if (string.IsNullOrEmpty(ParentTabMeasure.RehearsalMark) != string.IsNullOrEmpty(partMarker.PartMarkerText))
        {
            changedBetweenNullAndText = true;
        }

        ParentTabMeasure.RehearsalMark = partMarker.PartMarkerText;
        if (changedBetweenNullAndText && markerUpdatedCallback != null)
        {
            markerUpdatedCallback(partMarker);
        }
    }

    /// <summary>
    /// After SnapToTopLeft, anchorMin is overridden to (1, 0.5) and the position zeroed;
    /// MoveBackToOriginalPos returns the marker to this same zero position.
    /// </summary>
    private PartMarker InstantiateAndSetupPartMarker()
    {
        var partMarker = Instantiate(partMarkerPrefab, transform);
        partMarker.name = partMarkerPrefab.name;
        var rt = partMarker.GetComponent<RectTransform>();
        rt.SnapToTopLeft(0f);
        rt.anchorMin = new Vector2(1f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        return partMarker;
    }
}

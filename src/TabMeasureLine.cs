/*
 * Draws one measure's background stripe and owns a part marker created from a prefab in Awake.
 * InjectDependencies, which must follow Awake, sets the parent measure and wires the marker to
 * this line. The wrapper methods forward to the marker and do nothing if it is missing. The
 * rehearsal mark is stored on the parent measure; the marker pushes its text back through
 * SetPartMarkerText.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TabMeasureLine : TabBackgroundLine
{
    private bool isEvenMeasureBackingField;

    public Color UnEvenMeasureColor;
    public Color EvenMeasureColor;
    public Color AddMeasureColor;

    public Image BackgroundStripe;
    public Image ExerciseRangeMarker1;
    public Image ExerciseRangeMarker2;

    [SerializeField]
    private PartMarker partMarkerPrefab;
    private PartMarker partMarkerInstance;
    private bool isPartMarkerEditModeEnabled;

    private Action<PartMarker> markerUpdatedCallback;

    protected void Awake()
    {
        // Created here so that it already exists when InjectDependencies wires it.
        partMarkerInstance = InstantiateAndSetupPartMarker();
    }

    public void InjectDependencies(EditorModeChangeHandler editorModeChangeHandler,  MusicScore.TabMeasure tabMeasure, Action<TabBackgroundLine>  normalToExerciseModeChangeCallback, Action<PartMarker> markerUpdatedCallback, MusicScore.MusicScoreTab musicScoreTab, Transform gameplayTmpContainer, TabMeasureLineBaseFactory tabMeasureLineBaseFactorty)
    {
        // Base injection runs first, so ParentTabMeasure is set before the marker is wired to this
        // line.
        InjectDependencies(tabMeasure);

        this.markerUpdatedCallback = markerUpdatedCallback;
        partMarkerInstance.InjectDependencies(this, editorModeChangeHandler, musicScoreTab, gameplayTmpContainer, tabMeasureLineBaseFactorty);
        // Places the marker back at this line, with the force flag set during setup.
        MovePartMarkerBackToOriginalPos(true);
    }

    public void SetParkerMarkerEditMode(bool isEditModeEnabled = false)
    {
        if (partMarkerInstance != null)
        {
            partMarkerInstance.IsPartMarkerEditModeEnabled = isEditModeEnabled;
        }
    }

    public void SetPartMarkersFaded(bool isFadedOut = false)
    {
        if (partMarkerInstance != null)
        {
            partMarkerInstance.IsFadedOut = isFadedOut;
        }
    }

    public string PartMarkerText
    {
        get
        {
            if (partMarkerInstance != null)
            {
                // Reads the measure's rehearsal mark, not the marker's text; the setter, by
                // contrast, writes only to the marker.
                return ParentTabMeasure.RehearsalMark;
            }
            return null;
        }
        set
        {
            if(partMarkerInstance != null)
            {
                partMarkerInstance.PartMarkerText = value;
            }
        }
    }
    public void MovePartMarkerBackToOriginalPos(bool shouldForceChangeDuringVisibilityCheck = false)
    {
        if(partMarkerInstance != null)
        {
            partMarkerInstance.MoveBackToOriginalPos(shouldForceChangeDuringVisibilityCheck);
        }
    }

    public void MovePartMarkerToOtherMeasureLinePos(TabMeasureLine otherTabMeasureLine)
    {
        if (partMarkerInstance != null)
        {
           partMarkerInstance.MoveToOtherMeasureLinePos(otherTabMeasureLine); 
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
            BackgroundStripe.color = isEvenMeasureBackingField ? EvenMeasureColor : UnEvenMeasureColor;
        }
    }

    public bool IsMasterMeasure { get; set; }

    public void SetMeasureWidth(float width)
    {
        // sizeDelta is a Vector2 struct copy, so it is edited and then assigned back; only the
        // width changes.
        var rectSize = BackgroundStripe.GetComponent<RectTransform>().sizeDelta;
        rectSize.x = width;

        BackgroundStripe.GetComponent<RectTransform>().sizeDelta = rectSize;
    }

    public void SetPartMarkerText(PartMarker marker)
    {
        if (ParentTabMeasure == null)
            return;

        bool wasSet = false;
        // The callback fires only when the mark switches between empty and non-empty: null to "A"
        // fires it, but "A" to "B" does not.
        if (string.IsNullOrEmpty(ParentTabMeasure.RehearsalMark) != string.IsNullOrEmpty(marker.PartMarkerText))
            wasSet = true;

        ParentTabMeasure.RehearsalMark = marker.PartMarkerText;

        if (wasSet && markerUpdatedCallback != null)
            markerUpdatedCallback(marker);
    }

    private PartMarker InstantiateAndSetupPartMarker()
    {
        PartMarker markerInstance = Instantiate(partMarkerPrefab, transform);
        // Instantiate appends a clone suffix to the name, so the prefab's name is restored here.
        markerInstance.name = partMarkerPrefab.name;
        RectTransform markerInstanceRect = markerInstance.GetComponent<RectTransform>();
        ResizeHandler.SetAnchoredPosX(markerInstanceRect, 0);
        // Moves the minimum anchor to the right edge at mid-height, then zeroes the anchored
        // position.
        markerInstanceRect.anchorMin = new Vector2(1, .5f);
        markerInstanceRect.anchoredPosition = Vector2.zero;

        return markerInstance;
    }
}

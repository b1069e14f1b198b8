/*
 * Draws a bend graph: target-curve dots, sung-pitch dots, a grid, a "too high" label and a panel
 * that fades in and out. `HandleNextNote` resets the graph, stores the start and target notes, and
 * builds the target curve. After that, `UpdateGraphics` is called repeatedly with the sung note
 * and pitch samples. It places pitch dots and eases the target dots toward the curve. `Update`
 * only drives the panel fade. The dot objects are created once by the first `Reset`, and nothing
 * is drawn before that.
 */
using System;
using UnityEngine;
using PhoneGuitarTab.Tablature;
using PhoneGuitarTab.Tablature.GuitarPro;

public class BendGraph: MonoBehaviour
{
	public const float UndefinedMidiNote = -1f;

	public UILabel tooHighLabel;
	/// <summary>
	/// This is measured in calls to `UpdateGraphics`, not in seconds.
	/// </summary>
	public int tooHighLabelTime;
    public float tooHighLabelTolerance;
    public GameObject plotProto;
    public int plotCount;
    public float plotCurveWidth;
    public float plotCurveHeight;
    public GameObject pitchCurvePlotProto;
    public int pitchCurvePlotCount;
    public AnimationCurve defaultTargetCurve;
    public float pitchCurvePlotCurveWidth;
    public float pitchCurvePlotCurveHeight;
    public float targetCurveAnimationSpeed;
    public float gridWidth;
    public int gridVerticalLinesCount;
    public GameObject gridVerticalLineProto;
    public GameObject background;
    public UIPanel mainPanel;
    public AnimationCurve panelFadeInOutCurve;
    public float fadeInOutSpeed;

	private GameObject[] plots;
    private BendPitchPlot[] pitchCurvePlots;
    private AnimationCurve currentTargetCurve;
    private float bendAmount;
    private float startMidiNote;
    private float targetMidiNote;
    private Bend currentBend;
	private int tooHighLabelCounter;
    private float panelFadeInOutPosition;
    private int panelFadeInOutDirection;

    /// <summary>
    /// `CalculateTargetCurve` sets this to the bend size divided by 4, and it scales both the
    /// target dots and the pitch dots vertically.
    /// </summary>
    private float pitchCurveYFactor = 1f;

    void Awake()
    {
        mainPanel.alpha = 0;
        mainPanel.enabled = false;
        plotProto.SetActive(false);
        pitchCurvePlotProto.SetActive(false);
        DrawGrid();
    }

    void Update()
    {
        AnimateFadeInFadeOut();
    }

    public void UpdateGraphics(float sungMidiNote, float[] pitchCurvePoints, int pitchCurveCounter, bool isPseudoBend = false)
    {
        if (!isPseudoBend)
        {
            UpdateTooHighLabel(sungMidiNote);
        }
        else
        {
            tooHighLabel.gameObject.SetActive(false);
            tooHighLabelCounter = 0;
        }
        DrawPitchCurvePlot(pitchCurvePoints, pitchCurveCounter);
        AnimateTargetCurve();
    }

    /// <summary>
	/// Called Reset is called the first time by Unity but should be called at the beginning of every bend approach to clear things up.
	/// </summary>
	public void Reset()
	{
		// `CreatePlots` returns at once after its first run, so later resets only hide the pitch
		// dots and the label.
		CreatePlots();
        ClearPitchCurve();
        tooHighLabel.gameObject.SetActive(false); 
	}
	
	public void HandleNextNote(float startNote, float bendChange, Bend bendItem)
	{
		// The reset happens before the new notes are stored, so the pooled dots exist before
		// anything uses them.
		Reset();

		startMidiNote = startNote;
        // For example, start 60 with change 2 gives target 62.
        targetMidiNote = startNote + bendChange;
        SetBendAmount(bendChange);
        currentBend = bendItem;
        CalculateTargetCurve();
	}

    public void ClearPitchCurve()
    {
        if (pitchCurvePlots == null)
        {
            return;
        }
        // This relies on `pitchCurvePlots` having `pitchCurvePlotCount` entries, which
        // `CreatePlots` guarantees.
        for (int i = 0; i < pitchCurvePlotCount; i++)
        {
            pitchCurvePlots[i].HideWithAnimation();
        }
	}

    public void ShowBackground() 
    {
        background.SetActive(true);
    }

    public void SetVisibility(bool isVisible) 
    {
        // The panel is enabled right away so the fade-in is visible. Disabling waits until the
        // fade-out reaches 0 in `AnimateFadeInFadeOut`.
        if (isVisible && !mainPanel.enabled) 
        {
            mainPanel.enabled = true;
        }
        panelFadeInOutDirection = isVisible ? 1 : -1;
    }

    /// <summary>
    /// Position moves by `fadeInOutSpeed` per frame, not per second. For example, 0.05 reaches full
    /// in 20 frames. Alpha is re-evaluated from the curve every frame, even when idle.
    /// </summary>
    void AnimateFadeInFadeOut() 
    {
        if (panelFadeInOutDirection > 0 && panelFadeInOutPosition < 1f) 
        {
            panelFadeInOutPosition += panelFadeInOutDirection * fadeInOutSpeed;
            if (panelFadeInOutPosition >= 1f)
            {
                panelFadeInOutPosition = 1f;
                mainPanel.enabled = true;
            }
        }
        else if (panelFadeInOutDirection < 0 && panelFadeInOutPosition > 0f) 
        {
            panelFadeInOutPosition += panelFadeInOutDirection * fadeInOutSpeed;
            if (panelFadeInOutPosition <= 0f)
            {
                panelFadeInOutPosition = 0f;
                mainPanel.enabled = false;
            }
        }
        float newAlpha = panelFadeInOutCurve.Evaluate(panelFadeInOutPosition);
        mainPanel.alpha = newAlpha;
    }

	private void SetBendAmount(float bendChange)
	{
        bendAmount = bendChange;
	}

    private void UpdateTooHighLabel(float sungMidiNote)
    {
        // Each overshoot restarts the countdown. The label therefore stays up for
        // `tooHighLabelTime` calls after the last overshoot, then hides.
        if (sungMidiNote - targetMidiNote > tooHighLabelTolerance)
        {
            tooHighLabelCounter = tooHighLabelTime;
            tooHighLabel.gameObject.SetActive(true);
        }
        if (tooHighLabelCounter > 0)
        {
            tooHighLabelCounter--;
        }
        else
        {
            tooHighLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only every second sample is read, because the index steps by 2. Drawing stops at the first
    /// negative sample, at the counter, or when the dot pool runs out. Y is the fraction of the
    /// bend reached: start 60, bend 2, sung 61 gives 0.5 of `plotCurveHeight`, times
    /// `pitchCurveYFactor`. X steps `plotCurveWidth / pitchCurveCounter` per sample index.
    /// </summary>
    private void DrawPitchCurvePlot(float[] pitchCurvePoints, int pitchCurveCounter)
    {
        float plotDistance = pitchCurvePlotCurveHeight;
        if (pitchCurvePoints == null || pitchCurvePlots == null)
        {
            return;
        }
        int plotIdx = 0;
        int pitchCurveIdx = 0;
        Vector3 lastPitchCurvePosition = Vector3.zero;
        while (pitchCurveIdx < pitchCurveCounter && plotIdx < pitchCurvePlots.Length && pitchCurvePoints[pitchCurveIdx] >= 0)
        {
            Vector3 p = pitchCurvePlots[plotIdx].transform.localPosition;
            float percX = ((pitchCurvePoints[pitchCurveIdx]) - startMidiNote) / bendAmount;
            p.y = pitchCurvePlotProto.transform.localPosition.y + (percX * plotCurveHeight) * pitchCurveYFactor;
            p.x = pitchCurvePlotProto.transform.localPosition.x + (plotCurveWidth / pitchCurveCounter) * pitchCurveIdx;
            // Samples past the right edge of the plotting width end the drawing.
            if (p.x > pitchCurvePlotProto.transform.localPosition.x + plotCurveWidth)
            {
                break;
            }
            // `Vector3.zero` stands for "no previous dot", so the first sample is never
            // interpolated.
            if (lastPitchCurvePosition != Vector3.zero)
            {
                if (Mathf.Abs(p.y - lastPitchCurvePosition.y) > plotDistance || 
                    Mathf.Abs(p.x - lastPitchCurvePosition.x) > plotDistance)
                {
                    // The gap is filled with dots spaced about one `plotDistance` apart. For
                    // example, a rise of 25 with distance 10 gives 2 extra dots, at 1/3 and 2/3 of
                    // the way.
                    int numInterpolations = (int)Mathf.Abs((p.y - lastPitchCurvePosition.y) / plotDistance);
                    numInterpolations = Mathf.Max(numInterpolations, (int)Mathf.Abs((p.x - lastPitchCurvePosition.x) / plotDistance));
					for (int n = 1; n <= numInterpolations; n++)
                    {
                        Vector3 p2 = lastPitchCurvePosition;
                        p2.x += (p.x - lastPitchCurvePosition.x) * n/(numInterpolations+1);
                        p2.y += (p.y - lastPitchCurvePosition.y) * n/(numInterpolations+1);
                        pitchCurvePlots[plotIdx].transform.localPosition = p2;
                        pitchCurvePlots[plotIdx].ShowWithAnimation();
                        plotIdx++;
                        if (plotIdx >= pitchCurvePlotCount)
                        {
                            break;
                        }
                    }
                    // When interpolation has used up the pool, the outer loop stops too. Otherwise
                    // the write below would index past the array.
                    if (plotIdx >= pitchCurvePlotCount)
                    {
                        break;
                    }
                }
            }
            lastPitchCurvePosition = p;
            pitchCurvePlots[plotIdx].transform.localPosition = p;
            pitchCurvePlots[plotIdx].ShowWithAnimation();
            plotIdx++;
            pitchCurveIdx += 2;
        }
    }

    private void CalculateTargetCurve()
    {
        // For example, a 2-semitone bend gives 0.5 and a 4-semitone bend gives 1.
        pitchCurveYFactor = (targetMidiNote - startMidiNote) / 4f;
        currentTargetCurve = defaultTargetCurve;
        if (currentBend != null)
        {
            currentTargetCurve = CalculateBendCurve(currentBend.Points);
        }
    }

    /// <summary>
    /// Positions and values are divided by their maxima, so the largest maps to `timeTotalScale`
    /// and `amountTotalScale`. A maximum of 0 falls back to 60 or 100, which avoids dividing by
    /// zero. For example, points (0,0), (30,100), (60,100) become keys (0,0), (0.5,1), (1,1), with
    /// flat tangents.
    /// </summary>
    public static AnimationCurve CalculateBendCurve(BendPoint[] bendPoints, float timeTotalScale = 1, float amountTotalScale = 1)
    {
        int positionTotal = 0;
        int valueTotal = 0;
        foreach (BendPoint point in bendPoints)
        {
            positionTotal = Math.Max(positionTotal, point.Position);
            valueTotal = Math.Max(valueTotal, point.Value);
        }
        if (positionTotal == 0)
        {
            positionTotal = 60;
        }
        if (valueTotal == 0)
        {
            valueTotal = 100;
        }
        AnimationCurve targetCurve = new AnimationCurve();
        float timeTotalFactor = timeTotalScale / positionTotal;
        float amountTotalFactor = amountTotalScale / valueTotal;
		foreach (BendPoint point in bendPoints)
        {
            float time = (point.Position) * timeTotalFactor;
            float amount = (point.Value) * amountTotalFactor;
			targetCurve.AddKey(new Keyframe(time, amount, 0f, 0f));
        }
        return targetCurve;
    }

    public void AnimateTargetCurve()
    {
        // The curve is null until `HandleNextNote` has run. Once it is set, `Reset` has already
        // created `plots`.
        if (currentTargetCurve == null)
        {
            return;
        }
        for (int i = 0; i < plotCount; i++)
        {
            GameObject plot = plots[i];
            Vector3 position = plot.gameObject.transform.localPosition;
            float percX = ((float)i) / plotCount;
            float curveYValue = plotProto.transform.localPosition.y + (currentTargetCurve.Evaluate(percX) * plotCurveHeight) * pitchCurveYFactor;
            // Each call moves a dot `1/targetCurveAnimationSpeed` of its remaining gap. For
            // example, a gap of 10 at speed 5 moves 2. Within 1 unit, the dot snaps to the curve.
            if (Mathf.Abs(curveYValue - position.y) > 1f) 
            {
                float yDist = curveYValue - position.y;
                position.y += yDist / targetCurveAnimationSpeed;
            }
            else 
            {
                position.y = curveYValue;
            }
            plot.gameObject.transform.localPosition = position;
        }
    }
    
    public AnimationCurve CurrentTargetCurve
    {
        get
        {
            return currentTargetCurve;
        }
    }

    /// <summary>
    /// Target dots are spread evenly across the width at the default curve's heights and left
    /// active. The pitch-dot pool is created inactive under the same parent as `plotProto`.
    /// </summary>
    private void CreatePlots()
    {
        if (plots != null)
        {
            return;
        }
        plots = new GameObject[plotCount];
        var plotProtoParent = plotProto.transform;
        var ppPos = plotProtoParent.localPosition;
        for (int i = 0; i < plotCount; i++)
        {
            var plot = Instantiate(plotProto);
			plot.transform.SetParent(plotProtoParent.parent);
			// Reparenting keeps the world transform, so local scale is reset to 1 afterwards.
			plot.transform.localScale = Vector3.one;
            float percentage = ((float)i)/plotCount;
            Vector3 plotposition = plot.transform.localPosition;
            plotposition.x = ppPos.x + plotCurveWidth * percentage;
            plotposition.y = ppPos.y + defaultTargetCurve.Evaluate(percentage) * plotCurveHeight;
            plot.transform.localPosition = plotposition;
            plots[i] = plot;
			plot.SetActive(true);
        }
        pitchCurvePlots = new BendPitchPlot[pitchCurvePlotCount];
        for (int i = 0; i < pitchCurvePlotCount; i++)
        {
            var plot = Instantiate(pitchCurvePlotProto);
            plot.transform.SetParent(plotProtoParent.parent);
            plot.transform.localScale = Vector3.one;
            Vector3 plotposition = plot.transform.localPosition;
            plotposition.x = ppPos.x + (plotCurveWidth / pitchCurvePlotCount) * i;
            plotposition.y = ppPos.y;
            plot.transform.localPosition = plotposition;
            BendPitchPlot scr = plot.GetComponent<BendPitchPlot>() as BendPitchPlot;
            pitchCurvePlots[i] = scr;
            plot.SetActive(false);
        }
	}

    /// <summary>
    /// Copies start at index 1, so they sit to the right of the prototype line. For example, width
    /// 100 with 4 lines gives offsets 25, 50, 75 and 100.
    /// </summary>
    private void DrawGrid()
    {
        for (int i = 1; i <= gridVerticalLinesCount; i++)
        {
            var gridLine = Instantiate(gridVerticalLineProto);
            gridLine.transform.SetParent(gridVerticalLineProto.transform.parent);
            gridLine.transform.localScale = Vector3.one;
            Vector3 gridLinePosition = gridVerticalLineProto.transform.localPosition;
            gridLinePosition.x += gridWidth/gridVerticalLinesCount * i;
            gridLine.transform.localPosition = gridLinePosition;
            gridLine.SetActive(true);
        }
    }
}

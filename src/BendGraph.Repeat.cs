/*
 * Draws a bend graph: a row of target dots that follows the bend's curve and a trail of dots that
 * plots the played pitch, with a grid, a fading panel and a too-high label. HandleNextNote sets up
 * each note, building the dots on first use and computing the target curve. Each UpdateGraphics
 * call then refreshes the label, places the pitch dots and eases the target dots one step. Both
 * dot rows share one vertical scale, and the panel fades a step every frame.
 */
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;


using UnityEngine;



public class BendGraph : MonoBehaviour
{
	public UILabel tooHighLabel;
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
	
	public const float UndefinedMidiNote = -1f;
	
	private GameObject[] plots;
	
	private BendPitchPlot[] pitchCurvePlots;
	private float pitchCurveYFactor = 1.0f;
	
	private AnimationCurve currentTargetCurve;
	
	private float bendAmount;
	private float startMidiNote;
	private float targetMidiNote;
	
	private Bend currentBend;
	
	private int tooHighLabelCounter;

	private float panelFadeInOutPosition;
	private int panelFadeInOutDirection;

	private void Awake()
	{
		// The panel starts hidden and off; the protos are switched off so that only their clones
		// are shown.
		mainPanel.alpha = 0f;
		mainPanel.enabled = false;

		plotProto.SetActive(false);
		pitchCurvePlotProto.SetActive(false);

		DrawGrid();
	}

	private void Update()
	{
		AnimateFadeInFadeOut();
	}
	
	public void UpdateGraphics(float aggregateLatestPitch, float[] pitchCurve, int pitchCurveElements, bool isFirstNoteAfterVisualPauseCountdown = false)
	{
		// On the first note after a pause countdown, the label is hidden and its timer cleared
		// instead of being checked.
		if (!isFirstNoteAfterVisualPauseCountdown)
			UpdateTooHighLabel(aggregateLatestPitch);
		else
		{
			tooHighLabel.gameObject.SetActive(false);
			
			tooHighLabelCounter = 0;
		}
		
		DrawPitchCurvePlot(pitchCurve, pitchCurveElements);
		
		AnimateTargetCurve();
	}
	
	public void Reset()
	{
		CreatePlots();
		
		ClearPitchCurve();
		
		tooHighLabel.gameObject.SetActive(false);
	}
	
	public void HandleNextNote(float currentMidiNote, float bendAmount, Bend bend)
	{
		// Reset comes first so the dot arrays exist; start and target pitch must be set before
		// CalculateTargetCurve, which reads both.
		Reset();
		
		startMidiNote = currentMidiNote;
		targetMidiNote = currentMidiNote + bendAmount;

		SetBendAmount(bendAmount);
		
		currentBend = bend;

		CalculateTargetCurve();
	}
	
	public void ClearPitchCurve()
	{
		if (pitchCurvePlots == null)
			return;

		for (int i = 0; i < this.pitchCurvePlotCount; i++)
		{
			pitchCurvePlots[i].HideWithAnimation();
		}
	}

	public void ShowBackground()
	{
		background.SetActive(true);
	}

	public void SetVisibility(bool value)
	{
		// Enabling the panel at once lets the fade-in be seen; the panel is disabled again only
		// when a fade-out reaches zero.
		if (value && !mainPanel.enabled)
		{
			mainPanel.enabled = true;
		}

		panelFadeInOutDirection = value ? 1 : -1;
	}

	private void AnimateFadeInFadeOut()
	{
		if (panelFadeInOutDirection > 0 && panelFadeInOutPosition < 1f)
		{
			// The step is a fixed amount per frame, not scaled by time, and the position passes
			// through panelFadeInOutCurve before becoming the alpha.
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

		float fade = panelFadeInOutCurve.Evaluate(panelFadeInOutPosition);
		mainPanel.alpha = fade;
	}
	
	private void SetBendAmount(float bendAmount)
	{
		this.bendAmount = bendAmount;
	}
	
	private void UpdateTooHighLabel(float aggregateLatestPitch)
	{
		// Going over the target by more than the tolerance restarts the countdown. With
		// tooHighLabelTime 3 and no further overshoot, the label shows on that call, stays for two
		// more calls and hides on the third call after.
		if (aggregateLatestPitch - targetMidiNote > tooHighLabelTolerance)
		{
			tooHighLabelCounter = this.tooHighLabelTime;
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
	
	private void DrawPitchCurvePlot(float[] pitchCurve, int pitchCurveElements)
	{
		// Gaps between dots larger than this height, on either axis, are filled with extra dots.
		var tooSoftDistance = pitchCurvePlotCurveHeight;

		if (pitchCurve == null || pitchCurvePlots == null)
			return;

		int currentPlot = 0;

		int i = 0;

		Vector3 prevPosition = Vector3.zero;

		// A negative sample, such as UndefinedMidiNote, ends the trail.
		while (pitchCurve != null && i < pitchCurveElements && pitchCurve[i] >= 0f && currentPlot < pitchCurvePlots.Length)
		{
			Vector3 position = pitchCurvePlots[currentPlot].transform.localPosition;
			
			// Normalises pitch so that the start note is 0 and the target is 1; with start 60 and
			// bend 2, a sample at 61 gives 0.5.
			float midiNote = (pitchCurve[i] - startMidiNote) / bendAmount;
			
			position.y = pitchCurvePlotProto.transform.localPosition.y + midiNote * plotCurveHeight * pitchCurveYFactor;

			position.x = pitchCurvePlotProto.transform.localPosition.x + plotCurveWidth / pitchCurveElements * i;

			// Dont let to draw more than the whole thing
			if (position.x > pitchCurvePlotProto.transform.localPosition.x + plotCurveWidth)
				break;
			
			// A zero previous position marks the first drawn dot, which needs no filling.
			if (prevPosition != Vector3.zero)
			{
				if (Mathf.Abs(position.y - prevPosition.y) > tooSoftDistance || Mathf.Abs(position.x - prevPosition.x) > tooSoftDistance)
				{
					// The filler count is the larger gap divided by the limit, rounded down; a
					// rise of 25 with a limit of 10 gives 2 dots, at one third and two thirds of
					// the way.
					int loops = (int)Mathf.Abs((position.y - prevPosition.y) / tooSoftDistance);

					loops = Mathf.Max(loops, (int)Mathf.Abs((position.x - prevPosition.x)/tooSoftDistance));

					for (int l = 1; l <= loops; l++)
					{
						Vector3 feedPosition = prevPosition;

						feedPosition.x += (position.x - prevPosition.x) * l / (loops + 1);
						feedPosition.y += (position.y - prevPosition.y) * l / (loops + 1);
								
						pitchCurvePlots[currentPlot].transform.localPosition = feedPosition;
								
						pitchCurvePlots[currentPlot].ShowWithAnimation();
								
						currentPlot++;
								
						if (currentPlot >= pitchCurvePlotCount)
							break;
					}

					// Stops before the dot write below would run past the array.
					if (currentPlot >= pitchCurvePlotCount)
						break;
				}
			}

			prevPosition = position;

			pitchCurvePlots[currentPlot].transform.localPosition = position;
				
			pitchCurvePlots[currentPlot].ShowWithAnimation();
				
			currentPlot++;
			// Only every second sample is plotted.
			i += 2;
		}
	}

	private void CalculateTargetCurve()
	{
		// One quarter of the bend amount: a bend of 2 scales the curve to half of plotCurveHeight,
		// and the pitch trail uses the same scale.
		pitchCurveYFactor = (targetMidiNote - startMidiNote) / 4f;

		currentTargetCurve = defaultTargetCurve;
		
		if (currentBend != null)
		{
			currentTargetCurve = CalculateBendCurve(currentBend.Points);
		}
	}
	
	public static AnimationCurve CalculateBendCurve(BendPoint[] bendPoints, float inputDivider = 1f, float valueDivider = 1f)
	{
		// Both axes are normalised by the largest position and the largest value, then multiplied
		// by the dividers; points at positions 0, 6, 12 with values 0, 4, 4 give keys (0,0),
		// (0.5,1) and (1,1).
		float lastBendPointPosition = -1;
		float lastPointValue = -1f;
		foreach (var bp in bendPoints)
		{
			lastBendPointPosition = Mathf.Max(lastBendPointPosition, bp.Position);
			lastPointValue = Mathf.Max(lastPointValue, bp.Value);
		}
		
		var curve = new AnimationCurve();
		foreach (var bp in bendPoints)
		{
			float time = (bp.Position / lastBendPointPosition) * inputDivider;
			float value = (bp.Value / lastPointValue) * valueDivider;
			curve.AddKey(new Keyframe(time, value));
		}
		
		return curve;
	}
	
	public void AnimateTargetCurve()
	{
		if (currentTargetCurve == null)
			return;
		
		for (int i = 0; i < this.plotCount; i++)
		{
			var plot = plots[i];
			var position = plot.gameObject.transform.localPosition;
			
			var time = (float)i / (float)plotCount;
			
			float y = plotProto.transform.localPosition.y + currentTargetCurve.Evaluate(time) * plotCurveHeight * pitchCurveYFactor;
			// Each call moves a dot by 1/targetCurveAnimationSpeed of its remaining gap and snaps
			// it once it is within one unit; with a gap of 10 and speed 5, the dot moves 2.
			if (Mathf.Abs(y - position.y) > 1f)
			{
				var dif = y - position.y;
				position.y += (dif / this.targetCurveAnimationSpeed);
			}
			else
			{
				position.y = y;
			}
			
			plot.gameObject.transform.localPosition = position;
		}
	}
	
	public AnimationCurve CurrentTargetCurve
	{
		get { return currentTargetCurve; }
	}

	private void CreatePlots()
	{
		// Dots are built only once; later Resets reuse them.
		if (plots != null)
			return;

		plots = new GameObject[plotCount];
		
		for (int i = 0; i < this.plotCount; i++)
		{
			var plot = (GameObject)Instantiate(plotProto);
			plot.transform.SetParent(plotProto.transform.parent);
			plot.transform.localScale = Vector3.one;
			
			var time = (float)i / (float)plotCount;
			
			var position = plot.transform.localPosition;
			
			position.x = plotProto.transform.localPosition.x + plotCurveWidth / plotCount * i;
			// Target dots start on the default curve without the bend scale; AnimateTargetCurve
			// later eases them onto the note's curve.
			position.y = plotProto.transform.localPosition.y + defaultTargetCurve.Evaluate(time) * plotCurveHeight;
			
			plot.transform.localPosition = position;
			
			plots[i] = plot;
			
			plot.SetActive(true);
		}

		pitchCurvePlots = new BendPitchPlot[pitchCurvePlotCount];

		for (int i = 0; i < pitchCurvePlotCount; i++)
		{
			var plot = (GameObject)Instantiate(pitchCurvePlotProto);
			plot.transform.SetParent(plotProto.transform.parent);
			plot.transform.localScale = Vector3.one;
			
			var position = plot.transform.localPosition;
			
			// These x positions are overwritten when the trail is drawn; the pitch dots start
			// hidden.
			position.x = plotProto.transform.localPosition.x + plotCurveWidth / pitchCurvePlotCount * i;
			position.y = plotProto.transform.localPosition.y;
			
			plot.transform.localPosition = position;
			
			var plotAnimator = plot.GetComponent<BendPitchPlot>();
			pitchCurvePlots[i] = plotAnimator;
			
			plot.SetActive(false);
		}
	}

	private void DrawGrid()
	{
		for (int i = 1; i <= gridVerticalLinesCount; i++)
		{
			var plot = (GameObject)Instantiate(gridVerticalLineProto);
			plot.transform.SetParent(gridVerticalLineProto.transform.parent);
			plot.transform.localScale = Vector3.one;
			
			var position = gridVerticalLineProto.transform.localPosition;
			
			// Lines sit from one to gridVerticalLinesCount steps right of the proto; a width of
			// 100 with 4 lines gives offsets of 25, 50, 75 and 100.
			position.x += gridWidth / gridVerticalLinesCount * i;
			
			plot.transform.localPosition = position;
			
			plot.SetActive(true);
		}
	}
}

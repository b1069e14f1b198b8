/*
 * Shows the intro for the bend minigame. It fills the title and description labels from
 * BendMinigame.OnInitialized. On each OnNextNote it sets up a BendGraph and starts an example:
 * after a delay it plays a synth note and then animates the example pitch curve one entry per
 * frame, bending the synth's pitch along with it. The graph is created in OnEnable and destroyed
 * in OnDisable, and the synth lives from Awake until OnDestroy.
 */
using UnityEngine;
using static MidiUtilities;
using System;

public class BendMinigameIntro : MonoBehaviour
{
    public GameObject bendGraphContainer;
    public GameObject bendGraphPrefab;

    [Tooltip("The amount of entries in the array used for the animation of the example pitch curve. Note that this does not need to match the evaluation pitch curve point amount.")]
    public int numberOfPitchCurveEntries;

    [Tooltip("The amount of time before the example bend curve will be shown. Time will be in seconds.")]
	public float waitTimeBeforeExamplePlay;

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    
    private BendGraph bendGraph;
    private float[] examplePitchCurve;
    private bool animateExampleCurve;
    private bool soundPlayed;
    /// <summary>
    /// -1 means no example entry has been filled yet. Each frame of the animation moves it forward
    /// by one.
    /// </summary>
    private int exampleCurveAnimationIndex = -1;
    private DateTime exampleCurveAnimationStart;
    private BendMinigame bendMinigame;
	/// <summary>
	/// Created in Awake and disposed in OnDestroy.
	/// </summary>
	private ISynth bendSynth;

    void Awake()
	{
        BendMinigame.OnInitialized += HandleOnBendMinigameInitialized;
        BendMinigame.OnNextNote += HandleOnNextNote;
        
		this.bendSynth = SynthFactory.SynthForInstrument(
			MidiInstrument.ElectricGuitarClean, 1);
    }
    
    /// <summary>
    /// Fills every entry with -1 so that only the part animated so far carries pitch values.
    /// </summary>
    private void ResetExamplePitchCurve()
    {
        animateExampleCurve = false;
        examplePitchCurve = new float[numberOfPitchCurveEntries];

        for (int x = 0; x < examplePitchCurve.Length; x++)
        {
            examplePitchCurve[x] = -1;
        }

        exampleCurveAnimationIndex = -1;
    }

    /// <summary>
    /// Keeps the minigame reference that Update, PlayExampleSound and SetupBendGraph all depend on.
    /// </summary>
    private void HandleOnBendMinigameInitialized(BendMinigame newBendMinigame)
    {
        this.bendMinigame = newBendMinigame;

        titleLabel.text = newBendMinigame.IntroScreenTitleText;
        descriptionLabel.text = newBendMinigame.IntroScreenDescriptionText;
    }

    private void HandleOnNextNote()
    {
        SetupBendGraph();
    }

    void OnDestroy()
	{
        BendMinigame.OnInitialized -= HandleOnBendMinigameInitialized;
        BendMinigame.OnNextNote -= HandleOnNextNote;

		Disposable.SafeDispose(ref this.bendSynth);
    }

    /// <summary>
    /// Creates the graph only once per enable, because OnDisable destroys it and sets the field
    /// back to null.
    /// </summary>
    void OnEnable()
    {
        if (bendGraph == null)
        {
            GameObject bendGraphObj = ObjectFactory.Instantiate(bendGraphContainer.transform, bendGraphPrefab, false);
            bendGraph = bendGraphObj.GetComponent<BendGraph>();
            bendGraph.mainPanel.depth = 5;
        }

        bendGraph.gameObject.SetActive(true);
        bendGraph.SetVisibility(true);
    }

    void OnDisable()
    {
        if (bendGraph != null)
        {
            Destroy(bendGraph.gameObject);
            bendGraph = null;
        }
    }

    private void Update()
    {
        if (bendMinigame == null)
        {
            return;
        }

        if (bendGraph != null && examplePitchCurve != null)
        {
            // Redraws the example curve every frame, including entries that are still -1.
            bendGraph.UpdateGraphics(bendMinigame.StartMidiNote, examplePitchCurve, examplePitchCurve.Length, false);
        }

        if (animateExampleCurve)
        {
            // Seconds is the whole-seconds component of the TimeSpan, so a wait of 1.5 is met only
            // once 2 full seconds have passed.
            if ((DateTime.Now - exampleCurveAnimationStart).Seconds >= waitTimeBeforeExamplePlay)
            {
                if (!soundPlayed)
                {
                    PlayExampleSound();
                    soundPlayed = true;
                }

                // With 60 entries, indices 0 to 59 are filled over 60 frames, and the curve is
                // sampled at x = index / 60. After that, AllNotesOff is called on every later
                // frame.
                if (exampleCurveAnimationIndex < examplePitchCurve.Length - 1)
                {
                    ++exampleCurveAnimationIndex;

                    float evaluationRangeX = (float)exampleCurveAnimationIndex / examplePitchCurve.Length;
                    float currentExampleMidiIncrement = bendGraph.CurrentTargetCurve.Evaluate(evaluationRangeX) * bendMinigame.BendAmount;

                    examplePitchCurve[exampleCurveAnimationIndex] = bendMinigame.StartMidiNote + currentExampleMidiIncrement;

					this.bendSynth.PitchBend(currentExampleMidiIncrement);
                }
                else
                {
					this.bendSynth.AllNotesOff();
                }
            }
        }
    }

    private void PlayExampleSound()
    {
        // The note sounds only when a Guitar Pro beat was found for the current event.
        if (bendMinigame.CurrentBeat != null)
        {
            bendSynth.NoteOn((int)bendMinigame.StartMidiNote, 1f);
        }
    }

    /// <summary>
    /// Runs on each OnNextNote. It resets the example curve and restarts the delay timer.
    /// </summary>
    private void SetupBendGraph()
    {
        if (bendMinigame == null || bendGraph == null)
        {
            return;
        }

        bendGraph.HandleNextNote(bendMinigame.StartMidiNote, bendMinigame.BendAmount, bendMinigame.CurrentBend);

        ResetExamplePitchCurve();

        animateExampleCurve = true;
        soundPlayed = false;
        exampleCurveAnimationStart = DateTime.Now;
    }
}

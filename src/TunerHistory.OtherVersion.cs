/*
 * Reads the microphone tuner state every frame and turns it into the tuner display: a needle, a
 * cents label, an accuracy fill, the note letter and a scrolling texture that records the tuning
 * offset over time. Awake subscribes to the static button events, Initialize receives the injected
 * evaluation state, and Start builds the texture and sound and publishes the instance as the
 * active tuner. Update passes each state to UpdateFromState, which first updates the wrong-string
 * latch and then draws, because drawing reads that latch. Once per in-tune crossing it marks the
 * string tuned, plays a sound and raises the static events and the StringTuned stream.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Drasaren.WelEvaluator.Tuner;
using UniRx;
using Zenject;
using Drasaren.DSPUtilities;

/// <summary>
/// Draws accuracy in relation to time
/// </summary>
public class TunerHistory : SingletonBehaviour<TunerHistory>, ITuner
{   

    /// <summary>
    /// Generic delegate, used below with an int string index and a bool flag.
    /// </summary>
    public delegate void OnTuned<T,W>(T tunerIndex, W isTuned);
    /// <summary>
    /// Raised with the active note and true each time InTuneRatio reaches 0.95, either for the
    /// first time or after it has dropped back below 0.95.
    /// </summary>
    public static event OnTuned<int, bool> OnTunedString;

    /// <summary>
    /// Raised with index 5 and true or false only when the tutorial highlight changes;
    /// readStringActive holds the current state.
    /// </summary>
    public static event OnTuned<int,bool> OnRedStringHighlight;

    public delegate void OnCompleted();
        
    /// <summary>
    /// Raised at most once per instance, the first time any string reaches the in-tune threshold.
    /// </summary>
    public static event OnCompleted OnOnceOneStringTuned;
    /// <summary>
    /// Raised once, when the scan in LetsDrawHistory finds every checked entry of stringsTuned set.
    /// </summary>
    public static event OnCompleted OnAllStringsTuned;
    /// <summary>
    /// Raised when no drawable reading arrives while the cents label still has text, so it fires on
    /// the change from active to idle.
    /// </summary>
    public static event OnCompleted OnTunerIsNotBusyToShowPopup;

    /// <summary>
    /// Emits only the first time each string index becomes tuned, and carries the mic RMS level at
    /// that moment.
    /// </summary>
    readonly Subject<StringTunedEventData> stringTuned = new Subject<StringTunedEventData>();
    public IObservable<StringTunedEventData> StringTuned => stringTuned.AsObservable();

    IEvaluationState evaluationState;
    TuningsAndInstruments tuningsAndInstruments;
    MicrophoneHandler micHandler;
    public UnityEngine.UI.Slider barLeft;
    public UnityEngine.UI.Slider barRight;
    /// <summary>
    /// These three colors are baked into the row templates by CreateClearLine in Start, so changing
    /// them later does not change the texture.
    /// </summary>
    public Color gridColor = new Color32(255, 255, 255, 30);
    public Color middleColor = new Color32(182, 39, 0, 200);
    public Color bgColor = new Color32(137, 137, 137, 10);
    /// <summary>
    /// Rows are reused as a ring buffer, and historyDrawLineId picks which row is drawn next.
    /// </summary>
    public int historyTexHeight = 128;
    public Image indicator;
    
	public Text labelLow;
	public Text labelHigh;
	public Text letterDisplay;
    public RectTransform needleTransform;
    public Text needleCents;
    public Image needleCentsBG;
    public Image needleBG;
    public GameObject beginerGO;
    public Text displayTitle;
    public Animation letterOnDisplayAnimation;
    public Text autoText;
    /// <summary>
    /// Only the X of the needle moves, taken from currentOutput; Y is always this value.
    /// </summary>
    public float needlePositionY = -95;
    /// <summary>
    /// historyDrawLineId runs from this value up to historyTexHeight plus this value, so
    /// subtracting it gives a row in 0..historyTexHeight-1.
    /// </summary>
    public int needleGraphOffset = 20;
    public GameObject autoIconEmpty;
    public GameObject autoIconFull;
	/// <summary>
	/// -1 means no note; any other value indexes stringsTuned and HorizontalStringPositions.
	/// </summary>
	public int activeNote { get; set; }
    public int prevActiveNote { get; set; }
    /// <summary>
    /// Set by string buttons and cleared to -1 in auto mode; it is the expected string when a wrong
    /// string is compared against it.
    /// </summary>
    public int notePressed { get; set; }
    /// <summary>
    /// A point in time one second after a button press, during which note presence counters are
    /// reset every frame; 0 when not in use.
    /// </summary>
    public float noteSoundPlayed { get; set; }

    /// <summary>
    /// Last activeNote other than -1, updated after each state.
    /// </summary>
    int prevNonEmptyNote { get; set; }
    public Material graphMaterial;
    public RectTransform historySize;
    public Transform contentTransform;
    /// <summary>
    /// Content Y position for each note index, used by CenterOnActiveNote; nothing happens while it
    /// is null.
    /// </summary>
    public float[] HorizontalStringPositions { get; set; }

    // drawing
    bool blingSoundPlayed = false;
    public RawImage graphUITexture;
    public RectTransform textureSizer;
    public RectTransform textureSizer2;
    /// <summary>
    /// The centre column 128 and the clamp to 0..255 in LetsDrawHistory depend on this width of
    /// 256.
    /// </summary>
    const int historyTexWidth = 256;
    Texture2D tunerHistoryTex;
    [HideInInspector]
    public bool[] stringsTuned;
    [HideInInspector]
    public bool allStringsTuned = false;
    /// <summary>
    /// Index of the last TuningOutputs entry drawn; a row is drawn only when the newest index
    /// changes.
    /// </summary>
    int drawnHistoryPoint = -1;
    Vector2 historyTexOffset = Vector2.zero;
    int historyDrawLineId;
    /// <summary>
    /// Counts drawn rows modulo 16, so every sixteenth reused row gets the grid pattern, as in
    /// ResetHistoryTex.
    /// </summary>
    int gridLineCounter;
    const int pixelsOffset = 1;
    Color[] historyTexBgLine;
    Color[] historyTexGridLine;
    /// <summary>
    /// Consecutive updates that report the same possible wrong string id; after more than 15 the id
    /// is latched.
    /// </summary>
    int framesHearingWrongNote = 0;
    bool onlyFirstUpdate;
    /// <summary>
    /// Offset range in MIDI notes on each side of centre; rescaled on the first Update, then set to
    /// 2.2 whenever a reading is drawn.
    /// </summary>
    float midiNotesToEachSide = 1.6f;
    float pixelsHorizontaly = 580;
    float dividerForCents = 1f;
    bool onceOneStringTuned = false;
    bool onceAllStringTuned = false;
    /// <summary>
    /// Latched wrong string id, or -1 when none; read by IsWrongStringDetected.
    /// </summary>
    int previousSetWrongStringId = -1;
    int previousWrongStringId = -1;
    /// <summary>
    /// Holds the blink sound at index 0; OnDestroy disposes it.
    /// </summary>
    NativeAudioClip[] _soundStorage_;
    bool readStringActive = false;
    /// <summary>
    /// Caches the delegate once, so Update does not create a new delegate from the method group
    /// every frame.
    /// </summary>
    readonly Action<IState> updateFromStateAction;

    public TunerHistory()
    {
        updateFromStateAction = UpdateFromState;
    }

    /// <summary>
    /// The handlers added here to static events must be removed in OnDestroy. The graph stays
    /// hidden until the first Update has rescaled it.
    /// </summary>
    void Awake()
    {
        RegisterSingleton();
        historyDrawLineId = needleGraphOffset;
        activeNote = -1;
        prevNonEmptyNote = -1;
        // Always 12 entries, whatever the instrument; the all-tuned scan stops at
        // howManyStrings-1.
        stringsTuned = new bool[12];
        StringButton.OnPressed += PressedNote;
        StringButton.OnPressed += AutoOrManualMode;
        Tuner_ButtonScript.OnPressed_AutoButton += AutoButtonPressed;
        graphUITexture.enabled = false;
    }

    [Inject]
    public void Initialize(IEvaluationState evaluationState)
    {
        this.evaluationState = evaluationState;
    }

    void OnDestroy()
    {
        // Clears the active tuner and unsubscribes, so the static events no longer reach a
        // destroyed instance.
        evaluationState.ActiveTuner.OnNext(null);
        UnregisterSingleton();
        StringButton.OnPressed -= PressedNote;
        StringButton.OnPressed -= AutoOrManualMode;
        Tuner_ButtonScript.OnPressed_AutoButton -= AutoButtonPressed;

        if (_soundStorage_ != null)
        {
            foreach (var sound in _soundStorage_)
            {
                sound.Dispose();
            }
            _soundStorage_ = null;
        }
    }
    
	/// <summary>
	/// CreateClearLine must run before ResetHistoryTex, which copies its row templates into the
	/// texture. AutoOrManualMode(-1) needs micHandler, so it comes after the lookups.
	/// </summary>
	void Start () 
    {
        tuningsAndInstruments = SingletonBehaviour<TuningsAndInstruments>.Instance;
        micHandler = SingletonBehaviour<MicrophoneHandler>.Instance;
        CreateBlinkSound();
        CreateClearLine();
        // No mipmaps, and linear colour space.
        tunerHistoryTex = new Texture2D(historyTexWidth, historyTexHeight, TextureFormat.ARGB32, false, true);
        graphMaterial.SetTexture("_MainTex", tunerHistoryTex);
        ResetHistoryTex();
        tunerHistoryTex.Apply();
        AutoOrManualMode(-1);
        evaluationState.ActiveTuner.OnNext(this);
    }

    void Update () 
    {
        if (!onlyFirstUpdate)
        {
            onlyFirstUpdate = true;
            // Runs once. Example: a rect 800 wide gives 400*1.6/580 ≈ 1.10 notes per side, and a
            // travel of 400 pixels; a rect 1160 wide keeps 1.6 and 580.
            midiNotesToEachSide = historySize.rect.width * .5f * midiNotesToEachSide / pixelsHorizontaly;
            pixelsHorizontaly = historySize.rect.width * .5f;
            graphUITexture.enabled = true;
        }

        micHandler.DoWithTunerState(updateFromStateAction);
    }

    void UpdateFromState(IState state)
    {
        // activeNote is replaced every frame by the detected note, or -1, which overrides a value
        // set by PressedNote.
        activeNote = state.CurrentNote ?? -1;
        UpdateWrongStringDetection(state);
        LetsDrawHistory(state);

        if (activeNote != -1)
        {
            prevNonEmptyNote = activeNote;
        }
    }

    /// <summary>
    /// Scrolls the content vertically to the active note's stored position; does nothing when there
    /// is no note or no position table.
    /// </summary>
    public void CenterOnActiveNote()
    {
        if (activeNote != -1 && HorizontalStringPositions != null)
        {
            var pos = contentTransform.position;
            pos.y = HorizontalStringPositions[activeNote];
            contentTransform.position = pos;
        }
    }

    /// <summary>
    /// Shows the low or the high label, never both, and resets the letter's scale and colour after
    /// the in-tune animation.
    /// </summary>
    void ActivateOffsetText(bool high)
    {
        letterOnDisplayAnimation.transform.localScale = Vector3.one;
        letterDisplay.color = Color.white;

        if (!high)
        {
            labelLow.gameObject.SetActive(true);
            labelHigh.gameObject.SetActive(false);
        }
        else
        {
            labelHigh.gameObject.SetActive(true);
            labelLow.gameObject.SetActive(false);
        }
    }

    void DisableOffsetText()
    {
        labelHigh.gameObject.SetActive(false);
        labelLow.gameObject.SetActive(false);
    }

    void AutoButtonPressed()
    {
        // Turning auto off calls AutoOrManualMode(0), so manual mode starts on note 0.
        SingletonBehaviour<TuningsAndInstruments>.Instance.autoMode = !SingletonBehaviour<TuningsAndInstruments>.Instance.autoMode;

        if (SingletonBehaviour<TuningsAndInstruments>.Instance.autoMode)
            AutoOrManualMode(-1);
        else
            AutoOrManualMode(0);
    }

    /// <summary>
    /// Also subscribed to string buttons: a pressed index of 0 or more switches to manual mode, and
    /// -1 returns to auto.
    /// </summary>
    void AutoOrManualMode(int note)
    {
        if (note == -1) //auto mode
        {
            micHandler.SetMode(-1);
            notePressed = -1; //Clear pressed note for switching state back to AUTO
            EnableAutoButton();
        }
        else // manual mode            
        {
            tuningsAndInstruments.SameNoteAutoOrManualMode(note);
            DisableAutoButton();   
        }
    }

    void DisableAutoButton()
    {
        // The shared autoMode flag is set here and in EnableAutoButton, so it matches the icon
        // even when the mode is changed by a string button.
        SingletonBehaviour<TuningsAndInstruments>.Instance.autoMode = false;
        autoIconEmpty.SetActive(true);
        autoIconFull.SetActive(false);
        autoText.color = new Color(0.5f,0.5f,0.5f,1);
    }

    void EnableAutoButton()
    {
        SingletonBehaviour<TuningsAndInstruments>.Instance.autoMode = true;
        autoIconEmpty.SetActive(false);
        autoIconFull.SetActive(true);
        autoText.color = ColorExtension.Green;
    }

    /// <summary>
    /// Shows the letter only for indices in 0..howManyStrings-1, and hides it for any other value
    /// such as -1. When the tuning name does not contain "Standard tuning", a superscript octave
    /// digit 0..9 is added, and no digit for other octaves. In standard tuning, note 5 gets two
    /// superscript letters instead.
    /// </summary>
    void ShowLetterOnDisplay(int note)
    {
        if (note >= 0 && note < TuningsAndInstruments.howManyStrings)
        {

            letterDisplay.gameObject.SetActive(true);

            string noteName = micHandler.GetTuningNoteName(note);
            letterDisplay.text = ""+noteName;
            if (!tuningsAndInstruments.chosenTuning.Contains("Standard tuning"))
            {
                switch (micHandler.GetTuningNoteOctave(note))
                {
                    case 0:
                        letterDisplay.text += "⁰";
                        break;
                    case 1:
                        letterDisplay.text += "¹";
                        break;
                    case 2:
                        letterDisplay.text += "²";
                        break;
                    case 3: 
                        letterDisplay.text += "³";
                        break;
                    case 4: 
                        letterDisplay.text += "⁴";
                        break;
                    case 5: 
                        letterDisplay.text += "⁵";
                        break;
                    case 6: 
                        letterDisplay.text += "⁶";
                        break;
                    case 7:
                        letterDisplay.text += "⁷";
                        break;
                    case 8: 
                        letterDisplay.text += "⁸";
                        break;
                    case 9:
                        letterDisplay.text += "⁹";
                        break;
                    default: break;
                }
            }
            else if (note == 5)
            {
                letterDisplay.text += "ᴴ";
                letterDisplay.text += "ᴵ";
            }
        }
        else
            letterDisplay.gameObject.SetActive(false);
    }

    void PressedNote(int note)
    {
        activeNote = note;
        notePressed = note;
        // LetsDrawHistory compares Time.time to this value and keeps resetting the mic counters
        // for one second.
        noteSoundPlayed = Time.time + 1f;
    }
    
	/// <summary>
	/// Rows whose index is a multiple of 16 get the grid template; with a height of 128 these are 8
	/// rows, 0 to 112.
	/// </summary>
	public void ResetHistoryTex () 
    {
        for (int jj = 0; jj < historyTexHeight; jj++)
        {
            var usedBGLine = (jj % 16 == 0);
            DrawGridLineBackground(jj,usedBGLine);
        }
    }

    /// <summary>
    /// Builds the two row templates. With a width of 256, the centre is 128 and the marks are
    /// placed at round(127*k) for k = 0.1..0.9, on both sides. For example, 0.1 gives 13, so
    /// columns 141 and 115, and 0.9 gives 114, so columns 242 and 14. Columns 0 and 255 are black,
    /// and 127 and 128 take middleColor.
    /// </summary>
    void CreateClearLine()
    {
        historyTexBgLine= new Color[historyTexWidth];
        historyTexGridLine = new Color[historyTexWidth];
        for (int gg = 0; gg != historyTexBgLine.Length; gg++)
		{
            historyTexBgLine[gg] = bgColor;
            historyTexGridLine[gg] = gridColor;
		}

        var middleWidth = historyTexBgLine.Length/2;
        var middleWidth2 = middleWidth;
        var middleWidth2d = middleWidth2 - 1;
        historyTexBgLine[0] = Color.black;
        historyTexBgLine[historyTexBgLine.Length - 1] = Color.black;
        historyTexGridLine[0] = Color.black;
        historyTexGridLine[historyTexBgLine.Length - 1] = Color.black;

        float[] gridLineOffsets = {0.1f,0.2f,0.3f,0.4f,0.5f,0.6f,0.7f,0.8f,0.9f};
        for (int ii = 0; ii < gridLineOffsets.Length; ii++)
        {
            var pos = Mathf.RoundToInt(middleWidth2d * gridLineOffsets[ii]);
            historyTexBgLine[middleWidth + pos] = gridColor;
            historyTexBgLine[middleWidth - pos] = gridColor;
            historyTexGridLine[middleWidth + pos] = gridColor;
            historyTexGridLine[middleWidth - pos] = gridColor;
        }
        historyTexBgLine[middleWidth] = middleColor;
        historyTexGridLine[middleWidth] = middleColor;
        historyTexBgLine[middleWidth - 1] = middleColor;
        historyTexGridLine[middleWidth - 1] = middleColor;
    }

    /// <summary>
    /// Writes one whole row without Apply; callers must call Apply before the change shows.
    /// </summary>
    void DrawGridLineBackground(int jj, bool gridLine = false)
    {
        if (gridLine)
            tunerHistoryTex.SetPixels(0,jj,historyTexWidth,1,historyTexGridLine);
        else
            tunerHistoryTex.SetPixels(0,jj,historyTexWidth,1,historyTexBgLine);
    }

    bool IsWrongStringDetected()
    {
        // True only while a wrong string is latched and a string was pressed manually.
        return previousSetWrongStringId >= 0 && notePressed >= 0;
    }

    /// <summary>
    /// Returns 1 if the latched wrong string's reference frequency is above the pressed note's, -1
    /// if it is below, and 0 when nothing is latched or an index is not below NumberOfTuningNotes.
    /// </summary>
    int IsCurrentWrongStringHigherThanCurrentNote(IState state)
    {
        if (IsWrongStringDetected() == false)
            return 0;
        if (previousSetWrongStringId < 0 && previousSetWrongStringId > TuningsAndInstruments.howManyStrings && notePressed < 0 && notePressed > TuningsAndInstruments.howManyStrings)
        {
            framesHearingWrongNote = 0;
            return 0;
        }
        // Both indices are checked against NumberOfTuningNotes before NoteFrequencies is indexed.
        if (state.NumberOfTuningNotes > previousSetWrongStringId && state.NumberOfTuningNotes > notePressed)
        {
            return (state.NoteFrequencies[previousSetWrongStringId] > state.NoteFrequencies[notePressed]) ? 1 : -1;
        }
        else
        {
            framesHearingWrongNote = 0;
            return 0;
        }       
    }

    /// <summary>
    /// The same id must be reported on 17 consecutive updates, because the counter reaches 16 on
    /// the 17th, before it is latched.
    /// </summary>
    void UpdateWrongStringDetection(IState state)
    {
        int id = state.PossibleWrongStringId ?? -1;
        if (id != previousWrongStringId)
		{
            framesHearingWrongNote = 0;
        }
        else
        {
            framesHearingWrongNote++;
		}

        previousWrongStringId = id;
        if (id >= 0 && framesHearingWrongNote > 15)
        {
            previousSetWrongStringId = id;
        }
        else if ((state.CanHearANote && state.CurrentNote != null) || (state.CanHearANote == false && state.CurrentNote == null))
        {
            previousSetWrongStringId = -1;
        }
    }

    void LetsDrawHistory(IState state)
    {
        // For one second after a button press, the mic note presence counters are reset on every
        // frame.
        if (noteSoundPlayed != 0)
        {
            if(Time.time < noteSoundPlayed)
            {
                micHandler.ResetNotePresenceAndCounters();
            }
            else
            {
                noteSoundPlayed = 0;
            }
        }

        float currentOutput = 0;
        int halfPixelsHoriz = 128;
        int pixelsHoriz2 = halfPixelsHoriz;
        int pixelsHoriz2d = pixelsHoriz2-1;
        // The newest output sits one slot before CurrentTuningOutputId and wraps to the last slot;
        // for example, with a length of 8 and an id of 0 it uses 7.
        int currentOutputId = state.CurrentTuningOutputId - 1;

        if (currentOutputId < 0)
            currentOutputId = state.TuningOutputs.Length-1;

        float amp = Mathf.Clamp(state.InTuneRatio, 0, 1);
        if (amp >= 0.95f && blingSoundPlayed == false)
        {
			if (!onceOneStringTuned)
			{
				onceOneStringTuned = true;
				if (OnOnceOneStringTuned != null)
					OnOnceOneStringTuned();
			}
            // StringTuned fires only the first time this index is set, while OnTunedString fires
            // on every crossing.
            if (!stringsTuned[activeNote])
            {
                stringTuned.OnNext(new StringTunedEventData {
                    StringIndex = activeNote,
                    AudioLevel = state.MicRms
                });
            }

            stringsTuned[activeNote] = true;
          
            if (OnTunedString != null)
				OnTunedString(activeNote, true);
            blingSoundPlayed = true;

            _soundStorage_[0].Play(SettingsMenuPage.SoundEffectVolume, false, false);
            letterDisplay.color = ColorExtension.Green;
			letterOnDisplayAnimation.Play ();
            tuningsAndInstruments.SameStringCompletedAndAnimate();
			// CHECK FOR ALL STRINGS TUNED
			if (!allStringsTuned && !onceAllStringTuned)
			{
				for (int ii = 0; ii < stringsTuned.Length; ii++)
				{
					if (stringsTuned[ii] == false)
						break;
					else if (ii == (TuningsAndInstruments.howManyStrings-1))
					{
						allStringsTuned = true;
						onceAllStringTuned = true;
						if (OnAllStringsTuned != null)
							OnAllStringsTuned();
					}
				}
			}                        
        }
        else if (amp < 0.95f)
        {
            blingSoundPlayed = false;
        }


          
        indicator.fillAmount = amp;

        // A row is drawn only when a new output has arrived; otherwise the else branch just keeps
        // scrolling the UVs.
        if (drawnHistoryPoint != currentOutputId)
        {            
            var startAtPerc = 0.095f;
            // With a height of 128 this is round(128*0.753) = 96. If historyDrawLineId is 20, the
            // cleared row is 20-20-96 = -96, which wraps to 32. So each cleared row lies 32 rows
            // ahead of the row being drawn.
            var startAtPercH = Mathf.RoundToInt(historyTexHeight * (1 - (startAtPerc * 2.6f)));
            var realHistoryDrawId = historyDrawLineId - needleGraphOffset - startAtPercH;
            if (realHistoryDrawId < 0)
                realHistoryDrawId = historyTexHeight + realHistoryDrawId;
            var gridLineCounterReset = gridLineCounter == 0;
            gridLineCounter++;
            DrawGridLineBackground(realHistoryDrawId,gridLineCounterReset);
            if (gridLineCounter == 16)
                gridLineCounter = 0;
            drawnHistoryPoint = currentOutputId;

            bool wrongTest = IsWrongStringDetected();

            // && binds tighter than ||, so a latched wrong string draws even without a reading. A
            // reading counts only when the output is above float.MinValue and more than one second
            // has passed.
            if (state.TuningOutputs[currentOutputId] > float.MinValue 
                                            && Time.time > 1f
                                            || wrongTest == true)
            {               
                
                // Replaces the first-Update scaling with a fixed range of 2.2 notes and shrinks
                // the cents label by 10.
                midiNotesToEachSide = 2.2f;
                dividerForCents = 0.1f;
                // New offset for center indicator
                var midiOffset = Mathf.Clamp(state.TuningOutputs[currentOutputId],-1.0f*midiNotesToEachSide,midiNotesToEachSide);
                if (wrongTest == true)
                {
                    int difference = IsCurrentWrongStringHigherThanCurrentNote(state);
                    if (difference == 0)
					{
                        wrongTest = false;
					}
                    else
					{
                        // A detected wrong string pins the needle to the full left or right end.
                        midiOffset = difference * midiNotesToEachSide;
                    }
                }                              
                

                // For example, an offset of 1.1 with a pixel half-width of 400 gives 1.1/2.2*400 =
                // 200 pixels.
                currentOutput = midiOffset / midiNotesToEachSide * pixelsHorizontaly;

                // Offsets of 0.4 notes or more are fully red; an offset of 0.2 gives a half blend.
                var nowColorEased = Mathf.Abs(midiOffset)*2.5f;
                nowColorEased = Mathf.Clamp(nowColorEased,0f,1f);
                var nowColor = Color.Lerp(ColorExtension.Green,new Color32(214,41,2,255),nowColorEased);
                // Maps the offset to columns 1..255: 0 gives 128, 2.2 gives 255 and -2.2 gives 1.
                // The pixel at this column and the one to its left are both painted.
                int scaledMiddleWidthtPurewrongLine = Mathf.RoundToInt (midiOffset / midiNotesToEachSide * pixelsHoriz2d + pixelsHoriz2);
                scaledMiddleWidthtPurewrongLine = Mathf.Clamp(scaledMiddleWidthtPurewrongLine, 0, 255);
                int diff = (int)state.FrequencyDifference;

                tunerHistoryTex.SetPixel(scaledMiddleWidthtPurewrongLine,historyDrawLineId-needleGraphOffset,nowColor);
                tunerHistoryTex.SetPixel(scaledMiddleWidthtPurewrongLine - pixelsOffset, historyDrawLineId - needleGraphOffset, nowColor);

                if(wrongTest == true && notePressed >= 0 && previousSetWrongStringId >= 0)
				{                    
                    // Replaces diff with the semitone gap, truncated and times 100, between the
                    // wrong and the pressed string. For example, a pressed note of 64 and a wrong
                    // note of 69 give 500.
                    diff = -1 * (int)(FrequencyScale.HzToMidiNote(state.NoteFrequencies[notePressed]) - FrequencyScale.HzToMidiNote(state.NoteFrequencies[previousSetWrongStringId])) * 100;
                }

                // Within ±7 the number is hidden and the beginner object is shown instead.
                if (diff <= 7 && diff >= -7)
                {	
                    needleCents.gameObject.SetActive(false);
                    beginerGO.SetActive (true);
                }
                else
                {
                    needleCents.gameObject.SetActive(true);
                    beginerGO.SetActive (false);
                }

                // Scales by 0.1 and adds one toward the sign, then truncates; for example, 45
                // becomes "+5" and -45 becomes "-5".
                if (diff >=0)
                    needleCents.text = "+"+ (int)(diff * dividerForCents+1);
                else
                    needleCents.text = ""+(int)(diff * dividerForCents-1);

                // Only in the tutorial on guitar: a pressed string 3 with a diff of 600 or more
                // turns the string 5 highlight on, and it is turned off once either condition
                // stops holding.
                if (MenuPage<TuningTutorialMenuPage>.Instance != null && tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.Guitar) 
                {
                    if (readStringActive == false)
                    {
                        if(notePressed == 3 && diff >= 600)
                        {
                            readStringActive = true;                           
                            if(OnRedStringHighlight != null)
                                OnRedStringHighlight(5,true);
                        }
                    }
                    else 
                    {
                        if(notePressed != 3 || diff < 600)
                        {
                            readStringActive = false;                                                 
                            if(OnRedStringHighlight != null)
                                OnRedStringHighlight(5,false);
                        }
                    }
                }

                // Color.Lerp clamps its factor, so the background stays white until nowColorEased
                // exceeds 0.2.
                needleBG.color = Color.Lerp(ColorExtension.White,new Color32(214,41,2,255),nowColorEased*2-0.4f);
            
                if (diff < -7)
				{
                    ActivateOffsetText(false);
				}
                else if (diff > 7)
				{
                    ActivateOffsetText(true);
				}
                else
				{
                    DisableOffsetText();
				}

                ShowLetterOnDisplay(activeNote);
                
                // In auto mode, the matching strings are highlighted again only when the detected
                // note changes.
                if (SingletonBehaviour<TuningsAndInstruments>.Instance.autoMode && prevActiveNote != activeNote)
                    tuningsAndInstruments.ActivateSameStrings(activeNote);
                
                prevActiveNote = activeNote;
            }
            else
            {
                // currentOutput is still 0 here, so the needle is placed at the centre.
                currentOutput *= 0.8f;
                // The reset below runs once per idle period, because it clears the label that this
                // test reads.
                if (needleCents.text != "")
                {                    
                    if(OnTunerIsNotBusyToShowPopup != null)
                    {
                        OnTunerIsNotBusyToShowPopup();
                    }

                    if(readStringActive)
                    {
                        readStringActive = false;                        
                        if(OnRedStringHighlight != null)
                            OnRedStringHighlight(5,false);
                    }
                    letterOnDisplayAnimation.transform.localScale = Vector3.one;
                    letterDisplay.color = Color.white;
                    needleCents.text = "";
                    indicator.fillAmount = 0;
                    needleBG.color = Color.white;
                    DisableOffsetText();
                    beginerGO.SetActive (false);

                    // In auto mode the letter is hidden and all strings are disabled; in manual
                    // mode the letter of the active note stays.
                    if (SingletonBehaviour<TuningsAndInstruments>.Instance.autoMode)
                    {
                        ShowLetterOnDisplay(-1);

                        if (prevActiveNote != activeNote)
                            tuningsAndInstruments.ActivateSameStrings(activeNote);
                        

                        tuningsAndInstruments.DisableAllString();
                    }
                    else
                        ShowLetterOnDisplay(activeNote);

                    prevActiveNote = activeNote;
                }
            }

            needleTransform.anchoredPosition3D = new Vector3(currentOutput,needlePositionY,0);
		
            tunerHistoryTex.Apply();
            // The Rect's height of -1 and its negated Y flip the texture, and the Y offset follows
            // historyDrawLineId, so the newest row stays in a fixed place.
            historyTexOffset.y = startAtPerc+(float)historyDrawLineId/(float)historyTexHeight;
            graphUITexture.uvRect = new Rect(historyTexOffset.x, -1*historyTexOffset.y, 1, -1);

            historyDrawLineId++;
            // With a height of 128 and an offset of 20, the id cycles through 20..147.
            if (historyDrawLineId == historyTexHeight + needleGraphOffset)
            {
                historyDrawLineId = needleGraphOffset;
            }
				
        }
	    else
        {
            // Between new outputs the graph keeps scrolling at 0.092 texture heights per second;
            // the next drawn row sets the offset again.
            historyTexOffset.y += Time.deltaTime * 0.092f;
            graphUITexture.uvRect = new Rect(historyTexOffset.x, -1 * historyTexOffset.y, 1, -1);
        }
	}

	void CreateBlinkSound()
	{
		// The sound is created only once, even if Start runs again.
		if (_soundStorage_ == null)
		{
			var engine = AudioEngine.Instance;
			_soundStorage_ = new NativeAudioClip[] {
				SoundEffectExtension.ToNativeAudioClip(engine, SoundEffectExtension.SoundEffect.TunerBlink),
			};
		}
	}
}

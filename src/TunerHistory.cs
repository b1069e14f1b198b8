/*
 * Drives the tuner screen from the microphone's tuner state. Each frame Update passes the current
 * IState to UpdateFromState, which first debounces wrong-string detection and then draws one row
 * of a scrolling history texture, moves the needle, and updates the cents text, labels and colors.
 * The 256x128 texture works as a ring buffer: rows are written at historyDrawLineId, an older row
 * is cleared ahead of it, and the RawImage uvRect scrolls so the newest row stays in view. When
 * the in-tune ratio reaches 0.95 it marks the active string tuned, plays a sound once and raises
 * static events, while string-button and auto-button events switch between auto and manual string
 * choice. Start must run before Update, because it fetches the singletons and builds the texture
 * and row templates.
 */
using System;
using Drasaren;
using static Drasaren.WelEvaluator.Tuner;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles all the graphics and animations for the Tuner interface
/// </summary>
public class TunerHistory : SingletonBehaviour<TunerHistory>
{

    /// <summary>
    /// Raised with the active note and true each time the in-tune ratio crosses 0.95 after having
    /// dropped below it.
    /// </summary>
    public delegate void OnTunedStringHandler(int stringId, bool slim);
    /// <summary>
    /// The delegate that subscribers can subscribe to to receive information about when a string has been considered tuned.
    /// </summary>
    public static event OnTunedStringHandler OnTunedString;

    /// <summary>
    /// OnOneStringTuned is raised only the first time a given index is marked in stringsTuned.
    /// </summary>
    public delegate void OnOneStringTunedHandler(int activeNote);
    public static event OnOneStringTunedHandler OnOneStringTuned;

    /// <summary>
    /// Raised with string 5 to switch a highlight on (true) or off (false), only on a change of
    /// readStringActive.
    /// </summary>
    public delegate void OnRedStringHighlightHandler(int stringId, bool slim);
    public static event OnRedStringHighlightHandler OnRedStringHighlight;

    /// <summary>
    /// OnAllStringsTuned fires at most once per instance, when indices 0 to howManyStrings-1 are
    /// all tuned; OnOnceOneStringTuned fires at most once, on the first tuned string.
    /// </summary>
    public delegate void OnAllStringsTunedHandler();
    public static event OnAllStringsTunedHandler OnAllStringsTuned;
    public static event OnAllStringsTunedHandler OnOnceOneStringTuned;

    /// <summary>
    /// Raised when the needle readout is cleared after readings stop, i.e. when the tuner goes
    /// idle.
    /// </summary>
    public delegate void OnPressedPopupHandler();
    public static event OnPressedPopupHandler OnTunerIsNotBusyToShowPopup;

    //needle
    public int activeNote { get; set; }
    /// <summary>
    /// Last note handed to ActivateSameStrings, so in auto mode the string highlight is only
    /// re-activated when the note changes.
    /// </summary>
    public int prevActiveNote { get; set; }
    const float freqDiffSmoothing = 0.5f;

    //the small bars UI
    public Slider barLeft;
    public Slider barRight;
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
    public GameObject autoIconEmpty;
    public GameObject autoIconFull;

    //graph UI
    public Material graphMaterial;
    public RectTransform historySize;
    /// <summary>
    /// -1 in auto mode; otherwise the string chosen with a string button, used as the reference in
    /// wrong-string comparisons.
    /// </summary>
    public int notePressed { get; set; }
    /// <summary>
    /// Time.time deadline (press time plus one second) during which detector counters are reset
    /// each frame; 0 means no deadline is pending.
    /// </summary>
    public float noteSoundPlayed { get; set; }
    /// <summary>
    /// Latch so the tuned actions run once per crossing of 0.95; cleared when the ratio falls below
    /// it.
    /// </summary>
    private bool blingSoundPlayed;

    public RawImage graphUITexture;
    Color gridColor = ((Color32)new Color32(255, 255, 255, 30));
    Color middleColor = ((Color32)new Color32(182, 39, 0, 200));
    Color bgColor = new Color32(137, 137, 137, 10);

    /// <summary>
    /// Tuning output index last drawn; a new history row is drawn only when the state's newest
    /// output index differs from it.
    /// </summary>
    int drawnHistoryPoint = -1;

    Vector2 historyTexOffset = Vector2.zero;
    private const int historyTexWidth = 256;
    private const int historyTexHeight = 128;
    Texture2D tunerHistoryTex = null;
    private TuningsAndInstruments tuningsAndInstruments;
    private MicrophoneHandler micHandler;
    /// <summary>
    /// Sized 12 in Awake; only indices below howManyStrings decide the all-tuned check.
    /// </summary>
    [HideInInspector] public bool[] stringsTuned;
    [HideInInspector] public bool allStringsTuned;
    /// <summary>
    /// Texture row written next; wraps from 127 back to 0.
    /// </summary>
    int historyDrawLineId = 0;
    /// <summary>
    /// Counts cleared rows so every 16th one is cleared with the grid template instead of the plain
    /// background.
    /// </summary>
    int gridLineCounter = 0;
    /// <summary>
    /// Tuning output range that maps to a full half-width of needle and graph; set to 2.2 whenever
    /// a reading is drawn.
    /// </summary>
    float midiNotesToEachSide = 1.6f;
    /// <summary>
    /// Needle travel to each side in UI units; replaced in the first Update with half the history
    /// rect width.
    /// </summary>
    float pixelsHorizontaly = 580;
    Color[] historyTexBgLine = null;
    Color[] historyTexGridLine = null;
    int framesHearingNotes = 0;
    int framesHearingWrongNote = 0;
    int framesNotHearingAnything = 0;

    const int pixelsOffset = 1;

    /// <summary>
    /// Scale applied to the frequency difference before it is shown as cents; set to 0.1 whenever a
    /// reading is drawn.
    /// </summary>
    float dividerForCents = 1;
    /// <summary>
    /// Guards the one-time layout step in Update, which uses the rect's width as laid out by the
    /// first frame.
    /// </summary>
    bool onlyFirstUpdate = false;

    /// <summary>
    /// Wrong string accepted after debouncing, or -1; previousWrongStringId holds the raw value
    /// seen on the last frame.
    /// </summary>
    int previousSetWrongStringId = -1;
    int previousWrongStringId = -1;

    bool onceOneStringTuned;
    bool onceAllStringTuned;

    /// <summary>
    /// Holds the blink clip loaded in Start; disposed in OnDestroy.
    /// </summary>
    private NativeAudioClip[] _soundStorage_;

    /// <summary>
    /// Whether the string-5 highlight is on, so on and off events are sent only when it changes.
    /// </summary>
    bool readStringActive = false;

    /// <summary>
    /// Both PressedNote and AutoOrManualMode handle a string press, so a press sets the active note
    /// and also leaves auto mode. The graph stays hidden until the first Update has sized it.
    /// </summary>
    void Awake()
    {
        RegisterSingleton();
        this.activeNote = -1;
        stringsTuned = new bool[12];
        StringButton.OnPressed += PressedNote;
        StringButton.OnPressed += AutoOrManualMode;

        Tuner_ButtonScript.OnPressed_AutoButton += AutoButtonPressed;

        graphUITexture.enabled = false;
    }

    /// <summary>
    /// Undoes every static subscription made in Awake so later button presses do not reach a
    /// destroyed instance, turns tuning mode off and disposes the native clips.
    /// </summary>
    void OnDestroy() {
        if(micHandler != null) {
            micHandler.SetTuningMode(false);
        }
        UnregisterSingleton();
        StringButton.OnPressed -= PressedNote;
        StringButton.OnPressed -= AutoOrManualMode;
        Tuner_ButtonScript.OnPressed_AutoButton -= AutoButtonPressed;

        if(_soundStorage_ != null) {
            foreach(var clip in _soundStorage_) {
                clip.Dispose();
            }
            _soundStorage_ = null;
        }
    }

    // Use this for initialization
    void Start()
    {
        // The order matters here: micHandler must be set before AutoOrManualMode(-1) uses it, and
        // CreateClearLine must build the templates before ResetHistoryTex copies them.
        tuningsAndInstruments = TuningsAndInstruments.Instance;
        micHandler = MicrophoneHandler.Instance;
        micHandler.SetTuningMode(true);
        CreateBlinkSound();
        CreateClearLine();

        // build array texture that contains the data we will pass to the shader
        tunerHistoryTex = new Texture2D(historyTexWidth, historyTexHeight, TextureFormat.ARGB32, false, true);

        // The graph material samples this texture; rows written with SetPixels only reach it after
        // Apply.
        graphMaterial.SetTexture("_MainTex", tunerHistoryTex);

        ResetHistoryTex();

        tunerHistoryTex.Apply();
        AutoOrManualMode(-1);
    }




    // Update is called once per frame
    void Update()
    {
        if(!onlyFirstUpdate) {
            onlyFirstUpdate = true;
            // Scales the needle range by the real half-width against the 580 default, e.g. an
            // 800-wide rect gives 400*1.6/580 ≈ 1.10; that half-width then becomes the needle
            // travel.
            midiNotesToEachSide = (historySize.rect.width * 0.5f * midiNotesToEachSide) / pixelsHorizontaly;
            pixelsHorizontaly = historySize.rect.width * 0.5f;
            graphUITexture.enabled = true;
        }

        // DoWithTunerState runs UpdateFromState with the current state; with no tuner object the
        // frame only logs an error.
        if(!micHandler.isTunerObjectNull()) {

            micHandler.DoWithTunerState(updateFromStateAction);
        } else {
            Debug.LogError("micHandler is null");
        }
    }

    /// <summary>
    /// Created once in the constructor so each frame's DoWithTunerState call reuses one delegate
    /// instead of allocating a new one.
    /// </summary>
    readonly Action<IState> updateFromStateAction;
    public TunerHistory() {
        updateFromStateAction = UpdateFromState;
    }

    /// <summary>
    /// Wrong-string debouncing runs before drawing because LetsDrawHistory reads
    /// previousSetWrongStringId; a null CurrentNote becomes -1.
    /// </summary>
    void UpdateFromState(IState state) {
        activeNote = state.CurrentNote ?? -1;

        UpdateWrongStringDetection(state);

        LetsDrawHistory(state);
    }

    /// <summary>
    /// Resets the letter's scale and color, then shows labelLow for false and labelHigh for true;
    /// LetsDrawHistory passes false below -7 and true above 7.
    /// </summary>
    void ActivateOffsetText(bool isFlat)
    {
        letterOnDisplayAnimation.transform.localScale = Vector3.one;
        letterDisplay.color = Color.white;
        if(!isFlat) {
            labelLow.gameObject.SetActive(true);
            labelHigh.gameObject.SetActive(false);
        } else {
            labelHigh.gameObject.SetActive(true);
            labelLow.gameObject.SetActive(false);
        }
    }

    void DisableOffsetText()
    {
        labelHigh.gameObject.SetActive(false);
        labelLow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignored while no tuner exists. After toggling, -1 re-enters auto mode and 0 selects string 0
    /// manually.
    /// </summary>
    void AutoButtonPressed() {
        if(micHandler.isTunerObjectNull()) {
            return;
        }
        TuningsAndInstruments.Instance.autoMode = !TuningsAndInstruments.Instance.autoMode;
        if(TuningsAndInstruments.Instance.autoMode == true) {
            AutoOrManualMode(-1);
        } else {
            AutoOrManualMode(0);
        }
    }

    /// <summary>
    /// -1 means auto: the mic handler gets mode -1 and notePressed is cleared. Any other id goes to
    /// SameNoteAutoOrManualMode and the auto button is shown off.
    /// </summary>
    void AutoOrManualMode(int stringId) {
        if(stringId == -1) {
            micHandler.SetMode(-1);
            notePressed = -1;
            EnableAutoButton();
        } else {
            tuningsAndInstruments.SameNoteAutoOrManualMode(stringId);
            DisableAutoButton();
        }
    }

    void DisableAutoButton() {
        TuningsAndInstruments.Instance.autoMode = false;
        autoIconEmpty.SetActive(true);
        autoIconFull.SetActive(false);
        autoText.color = new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    void EnableAutoButton() {
        TuningsAndInstruments.Instance.autoMode = true;
        autoIconEmpty.SetActive(false);
        autoIconFull.SetActive(true);
        autoText.color = new Color(0.50f, 0.78f, 0f, 1f);
    }

    /// <summary>
    /// Shows the tuning note name for a valid string index and hides the display otherwise, e.g.
    /// for -1. When the chosen tuning name lacks the standard-tuning text, octaves 0 to 9 are
    /// appended as superscript digits and other octaves add nothing; in the standard tuning only
    /// string 5 gets two superscript letters.
    /// </summary>
    void ShowLetterOnDisplay(int p_stringId)
    {
        if(p_stringId >= 0 && p_stringId < TuningsAndInstruments.howManyStrings) {
            letterDisplay.gameObject.SetActive(true);
            string str = micHandler.GetTuningNoteName(p_stringId);
            letterDisplay.text = string.Empty + str;
            if(!tuningsAndInstruments.chosenTuning.Contains("Standard tuning")) {
                int octave = micHandler.GetTuningNoteOctave(p_stringId);
                switch(octave) {
                case 0:
                    letterDisplay.text += '⁰';
                    break;
                case 1:
                    letterDisplay.text += '¹';
                    break;
                case 2:
                    letterDisplay.text += '²';
                    break;
                case 3:
                    letterDisplay.text += '³';
                    break;
                case 4:
                    letterDisplay.text += '⁴';
                    break;
                case 5:
                    letterDisplay.text += '⁵';
                    break;
                case 6:
                    letterDisplay.text += '⁶';
                    break;
                case 7:
                    letterDisplay.text += '⁷';
                    break;
                case 8:
                    letterDisplay.text += '⁸';
                    break;
                case 9:
                    letterDisplay.text += '⁹';
                    break;
                default:
                    break;
                }
            } else if(p_stringId == 5) {
                letterDisplay.text += 'ᴴ';
                letterDisplay.text += 'ᴵ';
            }
        } else {
            letterDisplay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opens a one-second window in which LetsDrawHistory resets the detector's note presence and
    /// counters every frame.
    /// </summary>
    void PressedNote(int stringId)
    {
        this.activeNote = stringId;
        this.notePressed = stringId;
        noteSoundPlayed = Time.time + 1f;
    }






    /// <summary>
    /// Fills all 128 rows, using the grid template on rows 0, 16, 32 and so on.
    /// </summary>
    void ResetHistoryTex()
    {
        for(int i = 0; i < historyTexHeight; i++) {
            bool isGrid = ((i % 16) == 0);
            DrawGridLineBackground(i, isGrid);
        }
    }

    /// <summary>
    /// Builds the two 256-pixel row templates. Both have black edge pixels, marks at 10% to 90% of
    /// the half-width on each side of the center, and a two-pixel center mark at 127 and 128.
    /// </summary>
    void CreateClearLine()
    {
        historyTexBgLine = new Color[historyTexWidth];
        historyTexGridLine = new Color[historyTexWidth];
        for(int i = 0; i != historyTexBgLine.Length; i++) {
            historyTexBgLine[i] = bgColor;
            historyTexGridLine[i] = gridColor;
        }

        int middle = historyTexBgLine.Length / 2;
        int half = middle;
        int halfInPixels = half - 1;
        historyTexBgLine[0] = Color.black;
        historyTexBgLine[historyTexBgLine.Length - 1] = Color.black;

        historyTexGridLine[0] = Color.black;
        historyTexGridLine[historyTexBgLine.Length - 1] = Color.black;

        // E.g. step 0.1 gives offset round(12.7)=13, marking pixels 141 and 115; step 0.9 gives
        // 114, marking 242 and 14.
        float[] gridSteps = new float[] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f };
        for(int i = 0; i < gridSteps.Length; i++) {
            int offset = Mathf.RoundToInt(halfInPixels * gridSteps[i]);
            historyTexBgLine[middle + offset] = this.gridColor;
            historyTexBgLine[middle - offset] = this.gridColor;
            historyTexGridLine[middle + offset] = this.gridColor;
            historyTexGridLine[middle - offset] = this.gridColor;
        }

        this.historyTexBgLine[middle] = this.middleColor;
        this.historyTexGridLine[middle] = this.middleColor;

        this.historyTexBgLine[middle - 1] = this.middleColor;
        this.historyTexGridLine[middle - 1] = this.middleColor;
    }

    /// <summary>
    /// Copies a whole template into texture row id; the change shows only after Apply.
    /// </summary>
    void DrawGridLineBackground(int id, bool showGridLine = false)
    {
        if(showGridLine) {
            this.tunerHistoryTex.SetPixels(0, id, historyTexWidth, 1, this.historyTexGridLine);
        } else {
            this.tunerHistoryTex.SetPixels(0, id, historyTexWidth, 1, this.historyTexBgLine);
        }
    }

    /// <summary>
    /// True only when a debounced wrong string exists and a string was chosen manually.
    /// </summary>
    bool IsWrongStringDetected()
    {
        return (this.previousSetWrongStringId >= 0 && this.notePressed >= 0);
    }

    /// <summary>
    /// Returns 1 if the wrong string's tuning frequency is above the pressed string's, -1 if not,
    /// and 0 with the wrong-note frame count reset when no wrong string is set or an index is
    /// outside the state's tuning notes.
    /// </summary>
    int IsCurrentWrongStringHigherThanCurrentNote(IState state)
    {
        if(!IsWrongStringDetected()) {
            return 0;
        }

        if(this.previousSetWrongStringId < 0 && this.previousSetWrongStringId > TuningsAndInstruments.howManyStrings
            && this.notePressed < 0 && this.notePressed > TuningsAndInstruments.howManyStrings) {
            this.framesHearingWrongNote = 0;
            return 0;
        } else if(state.NumberOfTuningNotes > this.previousSetWrongStringId && state.NumberOfTuningNotes > this.notePressed) {
            if(state.NoteFrequencies[this.previousSetWrongStringId] > state.NoteFrequencies[this.notePressed]) {
                return 1;
            } else {
                return -1;
            }
        } else {
            this.framesHearingWrongNote = 0;
            return 0;
        }
    }

    /// <summary>
    /// A wrong string id must repeat on more than 15 consecutive frames to be accepted, and a
    /// change of id restarts the count. E.g. one id seen on 17 frames in a row reaches count 16 on
    /// the 17th and is accepted. Otherwise the accepted id is cleared when a note is heard or when
    /// nothing at all is heard; in mixed states it is kept.
    /// </summary>
    void UpdateWrongStringDetection(IState state)
    {
        int? wrongStringId = state.PossibleWrongStringId;
        int currentWrongStringId = wrongStringId ?? -1;
        if(currentWrongStringId != this.previousWrongStringId) {
            this.framesHearingWrongNote = 0;
        } else {
            this.framesHearingWrongNote++;
        }

        this.previousWrongStringId = currentWrongStringId;

        if(currentWrongStringId >= 0 && this.framesHearingWrongNote > 15) {
            previousSetWrongStringId = currentWrongStringId;
        } else {
            if(state.CanHearANote && state.CurrentNote != null) {
                previousSetWrongStringId = -1;
                framesHearingNotes++;
                framesNotHearingAnything = 0;
            } else if(!state.CanHearANote && state.CurrentNote == null) {
                previousSetWrongStringId = -1;
                framesNotHearingAnything++;
                framesHearingNotes = 0;
            }
        }
    }

    /// <summary>
    /// Handles the post-press window, the tuned check and indicator fill every frame. Only when the
    /// state has a new tuning output does it clear a row ahead, plot the reading, update the needle
    /// and texts, upload the texture and advance the ring. Between outputs it only scrolls the
    /// view.
    /// </summary>
    void LetsDrawHistory(IState state)
    {
        // Inside the window the detector is reset every frame; once it passes, the deadline goes
        // back to 0.
        if(noteSoundPlayed != 0) {
            if(Time.time < noteSoundPlayed) {
                if(!micHandler.isTunerObjectNull()) {
                    micHandler.ResetNotePresenceAndCounters();
                }
            } else {
                noteSoundPlayed = 0;
            }
        }


        float offsetX = 0;
        int halfInPixelsY = historyTexHeight;
        int halfY = halfInPixelsY;
        int halfYInPixels = halfY - 1;

        // The newest output sits one before CurrentTuningOutputId; index 0 wraps to the last
        // element of TuningOutputs.
        int recentOutputId = state.CurrentTuningOutputId - 1;
        if(recentOutputId < 0)
            recentOutputId = state.TuningOutputs.Length - 1;

        float inTuneRatio = Mathf.Clamp(state.InTuneRatio, 0f, 1f);

        // Runs once per crossing of 0.95: tuned events, the stringsTuned entry, the blink sound
        // unless tuning sounds are swapped, and the green letter animation.
        if(inTuneRatio >= 0.95f && !blingSoundPlayed) {
            if(!onceOneStringTuned) {
                onceOneStringTuned = true;
                if(OnOnceOneStringTuned != null) {
                    OnOnceOneStringTuned();
                }
            }
            if(!stringsTuned[activeNote] && OnOneStringTuned != null) {
                OnOneStringTuned(activeNote);
            }
            stringsTuned[activeNote] = true;
            if(OnTunedString != null) {
                OnTunedString(activeNote, true);
            }
            blingSoundPlayed = true;
            if(!TunerAudio.TuningSoundsSwapped)
                _soundStorage_[0].Play(1f, false, false);
            letterDisplay.color = Colors.Green;
            letterOnDisplayAnimation.Play();
            tuningsAndInstruments.SameStringCompletedAndAnimate();

            // The loop stops at the first untuned string; reaching index howManyStrings-1 with
            // every earlier entry tuned sets both flags and fires the event once.
            if(!allStringsTuned && !onceAllStringTuned) {
                for(int i = 0; i < stringsTuned.Length; i++) {
                    if(!stringsTuned[i]) {
                        break;
                    }
                    if(i == TuningsAndInstruments.howManyStrings - 1) {
                        allStringsTuned = true;
                        onceAllStringTuned = true;
                        if(OnAllStringsTuned != null) {
                            OnAllStringsTuned();
                        }
                    }
                }
            }
        } else if(inTuneRatio < 0.95f) {
            blingSoundPlayed = false;
        }
        indicator.fillAmount = inTuneRatio;

        if(this.drawnHistoryPoint != recentOutputId) {
            float historyOffset = 0.095f;

            // round(128*(1-0.247)) = 96, so the cleared row lies 96 rows behind the written one,
            // wrapping; e.g. writing row 10 clears row 42.
            int historyTopIndex = Mathf.RoundToInt(128f * (1f - (historyOffset * 2.6f)));

            int clearIndex = historyDrawLineId - historyTopIndex;
            if(clearIndex < 0) {
                clearIndex = historyTexHeight + clearIndex;
            }

            bool isGrid = (gridLineCounter == 0);
            gridLineCounter++;
            DrawGridLineBackground(clearIndex, isGrid);
            if(gridLineCounter == 16) {
                gridLineCounter = 0;
            }

            this.drawnHistoryPoint = recentOutputId;

            //if wrong string detected draw its line
            bool isWrongStringDetected = IsWrongStringDetected();
            // A reading is plotted when the newest output is above float.MinValue and more than a
            // second of game time has passed, or when a wrong string is confirmed.
            if((state.TuningOutputs[recentOutputId] > float.MinValue && Time.time > 1.00f)
                || isWrongStringDetected) {
                this.midiNotesToEachSide = 2.2f;
                this.dividerForCents = 0.1f;
                float step = Mathf.Clamp(state.TuningOutputs[recentOutputId], -1f * this.midiNotesToEachSide, this.midiNotesToEachSide);
                if(isWrongStringDetected) {
                    int isWrongStringHigher = IsCurrentWrongStringHigherThanCurrentNote(state);
                    if(isWrongStringHigher == 0) {
                        isWrongStringDetected = false;
                    } else {
                        // With a confirmed wrong string the point is pinned to the edge: +2.2 if
                        // that string is higher, -2.2 if lower.
                        step = isWrongStringHigher * this.midiNotesToEachSide;
                    }
                }

                // E.g. step 1.1 with a half-width of 400 puts the needle at 200.
                offsetX = ((step / this.midiNotesToEachSide) * this.pixelsHorizontaly);
                // The color goes from green at step 0 to fully red at |step| 0.4 and beyond.
                var colorDynamic = Mathf.Abs(step) * 2.5f;
                colorDynamic = Mathf.Clamp(colorDynamic, 0f, 1f);
                Color c = Color.Lerp(Colors.Green, new Color32(214, 41, 2, 255), colorDynamic);
                // Maps step to a texture column, e.g. 1.1/2.2*127+128 = 191.5, rounded to 192; two
                // adjacent pixels are set so the line is two pixels wide.
                int pixel = Mathf.RoundToInt(((step / this.midiNotesToEachSide) * halfYInPixels) + halfY);
                pixel = Mathf.Clamp(pixel, 0, 255);
                int _freqDiff = (int)state.FrequencyDifference;
                tunerHistoryTex.SetPixel(pixel, historyDrawLineId, c);
                tunerHistoryTex.SetPixel(pixel - 1, historyDrawLineId, c);


                if(isWrongStringDetected && this.notePressed >= 0 && this.previousSetWrongStringId >= 0) {
                    // For a confirmed wrong string the shown difference becomes the negated
                    // MIDI-note distance between the pressed and wrong strings, truncated to whole
                    // notes and then times 100; e.g. a pressed string 5 notes below gives 500.
                    _freqDiff = -1 * (int)(Drasaren.DSPUtilities.FrequencyScale.HzToMidiNote(state.NoteFrequencies[this.notePressed])
                        - Drasaren.DSPUtilities.FrequencyScale.HzToMidiNote(state.NoteFrequencies[this.previousSetWrongStringId])) * 100;
                }

                // Within ±7 the cents text is hidden and beginerGO is shown instead.
                if(_freqDiff <= 7 && _freqDiff >= -7) {
                    this.needleCents.gameObject.SetActive(false);
                    this.beginerGO.SetActive(true);
                } else {
                    this.needleCents.gameObject.SetActive(true);
                    this.beginerGO.SetActive(false);
                }
                // The shown value is _freqDiff*0.1 moved one unit away from zero and then
                // truncated, e.g. 500 shows +51 and -30 shows -4.
                if(_freqDiff >= 0) {
                    this.needleCents.text = "+" + (int)((_freqDiff * this.dividerForCents) + 1);
                } else {
                    this.needleCents.text = string.Empty + (int)((_freqDiff * this.dividerForCents) - 1);
                }

                // Tutorial on guitar only: while notePressed is 3 and the difference is at least
                // 600, string 5 is highlighted; the flag keeps on and off to one event each.
                if(TuningTutorialMenuPage.Instance != null && tuningsAndInstruments.instrument == TuningsAndInstruments.InstrumentType.Guitar) {
                    if(readStringActive == false) {
                        if(this.notePressed == 3 && _freqDiff >= 600) {
                            readStringActive = true;
                            if(OnRedStringHighlight != null) {
                                OnRedStringHighlight(5, true);
                            }
                        }
                    } else {
                        if(this.notePressed != 3 || _freqDiff < 600) {
                            readStringActive = false;
                            if(OnRedStringHighlight != null) {
                                OnRedStringHighlight(5, false);
                            }
                        }
                    }
                }

                // Color.Lerp clamps t, so the needle background stays white until colorDynamic
                // reaches 0.2 and is fully red from 0.7.
                needleBG.color = Color.Lerp(Colors.White, new Color32(214, 41, 2, 255), (colorDynamic * 2f) - 0.4f);
                if(_freqDiff < -7) {
                    ActivateOffsetText(false);
                } else if(_freqDiff > 7) {
                    ActivateOffsetText(true);
                } else {
                    DisableOffsetText();
                }
                ShowLetterOnDisplay(activeNote);

                // In auto mode the string highlight follows the detected note and is only
                // re-activated when the note changes.
                if(TuningsAndInstruments.Instance.autoMode && this.prevActiveNote != activeNote) {
                    tuningsAndInstruments.ActivateSameStrings(activeNote);
                }
                this.prevActiveNote = activeNote;
            } else {
                // offsetX is still 0 here, so the needle goes back to center.
                offsetX *= 0.8f;
                // Non-empty cents text means a reading was last shown; clearing it below makes
                // this reset run only once per stop of the readings.
                if(needleCents.text != string.Empty) {
                    if(OnTunerIsNotBusyToShowPopup != null) {
                        OnTunerIsNotBusyToShowPopup();
                    }
                    if(readStringActive == true) {
                        readStringActive = false;
                        if(OnRedStringHighlight != null) {
                            OnRedStringHighlight(5, false);
                        }
                    }
                    letterOnDisplayAnimation.transform.localScale = Vector3.one;
                    letterDisplay.color = Color.white;
                    needleCents.text = string.Empty;
                    indicator.fillAmount = 0;
                    needleBG.color = Color.white;
                    DisableOffsetText();

                    beginerGO.SetActive(false);
                    // In auto mode the letter is hidden and all strings are disabled; in manual
                    // mode the chosen string stays shown.
                    if(TuningsAndInstruments.Instance.autoMode) {
                        ShowLetterOnDisplay(-1);
                        if (this.prevActiveNote != activeNote) {
                            tuningsAndInstruments.ActivateSameStrings(activeNote);
                        }
                        tuningsAndInstruments.DisableAllString();
                    } else {
                        ShowLetterOnDisplay(activeNote);
                    }
                    this.prevActiveNote = activeNote;
                }
            }

            this.needleTransform.anchoredPosition3D = new Vector3(offsetX, -95, 0);

            // Uploads every row changed with SetPixel or SetPixels this frame.
            this.tunerHistoryTex.Apply();


            // The offset follows the newest row, e.g. row 64 gives 0.095+0.5 = 0.595; the uvRect
            // negates it and uses height -1, which flips the image vertically.
            this.historyTexOffset.y = historyOffset + ((float)historyDrawLineId / (float)historyTexHeight);
            graphUITexture.uvRect = new Rect(this.historyTexOffset.x, -1 * this.historyTexOffset.y, 1, -1);

            historyDrawLineId++;
            if(historyDrawLineId == historyTexHeight) {
                historyDrawLineId = 0;
            }
        } else {
            // Between outputs the view drifts by 0.092 texture heights per second to look
            // continuous; the next drawn row sets the offset again.
            this.historyTexOffset.y += (Time.deltaTime * 0.092f);
            graphUITexture.uvRect = new Rect(this.historyTexOffset.x, -1 * this.historyTexOffset.y, 1f, -1);
        }
    }

    /// <summary>
    /// Loads the clip only once; later calls return while storage exists.
    /// </summary>
    private void CreateBlinkSound() {
        if(_soundStorage_ != null) {
            return;
        }
        AudioEngine engine = AudioEngine.Instance;
        _soundStorage_ = new NativeAudioClip[] { engine.LoadSoundClip(SoundClips.ClipId.TunerBlink), };
    }


}

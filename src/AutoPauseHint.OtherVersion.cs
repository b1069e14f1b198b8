using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using Drasaren.WelEvaluator;
using FretsAndActions;
using TabNotation;
using LanleTor;
using Zenject;
using Hearty.PerformanceEvaluation;
#if UNITY_IOS
using NativeInterop.Input;
#endif

public class AutoPauseHint : MenuPage<AutoPauseHint>
{
    #region INSPECTOR VARIABLES
    public Text HintLabel;
    public RectTransform BackgroundTransform;
    public RectTransform ChevronTransform;

    public Vector3 OffsetFromNotePosition = new Vector3(0.0f, 1.0f, 0.0f);
    public float MinDistanceToEdge = 30f;
    public RectTransform HintTransform;
    public RectTransform AnimationTransform;
    public GameObject FretMeterGO;
    public GameObject BoardMeterGO;
    public GameObject VolumeMeterGO;
    public GameObject VolumeBarGO;
    public GameObject MidiBarGO;
    private static readonly string[] GuitarStringNames = { "thinnest", "2nd-thinnest", "3rd-thinnest", "3rd-thickest", "2nd-thickest", "thickest" };
    private static readonly string[] BassStringNames = { "thinnest", "2nd-thinnest", "2nd-thickest", "thickest" };
    private static readonly string[] UkuleleStringNames = { "bottom", "2nd from the bottom", "2nd from the top", "top" };
    public const float HorizontalPositioning = 0.30f;
    private const float BackgroundCurveWidth = 45f;
    private const float SilenceTimeThreshold = 4f;
    private const float NoiseThreshold = 0.05f;
    private const float DelayTimeForVolume = 4f;
    private const float DelayTimeForFret = 1.5f;
    private static readonly Vector2 PianoPositionOffset = new Vector2(10, 50);
    private static readonly Vector2 TopRightPosition = new Vector2(0.7f, 0.5f);

    #endregion

    #region CONSTANTS

    #endregion

    #region MEMBER VARIABLES

    private ExerciseEvent currentEvent;
    private RectTransform canvasTransform;
    private CanvasGroup canvasGroup;
    private Sequence popAnimation;
    private Sequence bounceAnimation;
    PlaybackState currentState;
    Vector2 originalBackgroundPosition;
    
    InputMeter volumeMeter;
    InputMeter midiMeter;
    InputMeter fretMeter;
    InputMeter boardMeter;
    InputMeter activeAudioMeter;
    float cooldownTimer = 0.0f;
    bool paused;
    Instrument currentInstrument;
    NotationState notationState;


    UserInputType currentInputType;
    #endregion

    #region PUBLIC METHODS
    public static void Show(ExerciseEvent exerciseEvent, Vector3? notePosition)
    {
        CreateInstance(c => {
            c.BindInstance((ISong)BigChordsSongScorer.Latest.LoadedSongData.Song).AsSingle();
            c.BindInstance(LanleTor.LanleTor.GetOrCreateInstance().GetWelEvaluator()).AsSingle();
        });
        Instance.ShowInstance(exerciseEvent, notePosition);
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    [Inject]
    public void Initialize(IObservable<UserInputType> currentInputTypeObservable,
           NotationState notationState)
    {
        currentInputTypeObservable.Subscribe(HandleInputChange).AddTo(this);
        this.notationState = notationState;
    }

    #endregion

    #region PRIVATE METHODS
    protected override void Awake()
    {
        base.Awake();
        volumeMeter = VolumeBarGO.GetComponentInChildren<VUMeterUI>(true);
        midiMeter = MidiBarGO.GetComponentInChildren<MidiIndicator>(true);
        fretMeter = FretMeterGO.GetComponentInChildren<FretMeter>(true);
        boardMeter = BoardMeterGO.GetComponentInChildren<BoardMeter>(true);
        canvasTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        currentInstrument = ProfileManager.CurrentInstrument;
        cooldownTimer = Time.realtimeSinceStartup;
        HandleInputChange(currentInputType);
        canvasGroup.alpha = 0.0f;
        bounceAnimation = DOTween.Sequence();
        bounceAnimation.Append(AnimationTransform.DOAnchorPos(new Vector2(0.0f, 20.0f), 600.0f / 1000.0f, false).SetEase(Ease.OutSine));
        bounceAnimation.Append(AnimationTransform.DOAnchorPos(new Vector2(0.0f, 0.0f), 0.3f, false).SetEase(Ease.InSine));
        bounceAnimation.SetLoops(-1, LoopType.Restart);

        originalBackgroundPosition = BackgroundTransform.anchoredPosition;
    }

    private void ShowInstance(ExerciseEvent exerciseEvent, Vector2? notePosition)
    {
        if (Visible.Value && currentEvent == exerciseEvent) 
        {
            return;
        }
        
        MiniGameMain.OnResume_Pressed += HandleMiniGameResume;
        MiniGameMain.OnShow_PauseMenu += HandleMiniGamePause;
        currentEvent = exerciseEvent;
        HintLabel.text = GetNoteText(exerciseEvent);
        ((BoardMeter)boardMeter).SetCurrentEvent(currentEvent);
        ((FretMeter)fretMeter).SetCurrentEvent(currentEvent);
        this.DelayAction(1, () => {
            Reposition(notePosition);
            canvasGroup.DOFade(1.0f, 0.2f);
        });

        bounceAnimation.Play();
        Open();
    }

    protected override void Close()
    {
        base.Close();
        VolumeMeterGO.SetActive(false);
        FretMeterGO.SetActive(false);
        cooldownTimer = 0.0f;
        MiniGameMain.OnResume_Pressed -= HandleMiniGameResume;
        MiniGameMain.OnShow_PauseMenu -= HandleMiniGamePause;
        LanleTor.LanleTor.GetInstance().PlaybackStateChanged -= OnPlaybackStateChanged;
    }

    private  void HandleMiniGamePause()
    {
        HandePlaybackStatusChange(PlaybackState.PLAYBACK_STATE_PAUSED);
    }

    private void HandleMiniGameResume()
    {
        HandePlaybackStatusChange(PlaybackState.PLAYBACK_STATE_PLAYING);
    }

    private void HandePlaybackStatusChange(PlaybackState status)
    {
        if (status == PlaybackState.PLAYBACK_STATE_PAUSED || status == PlaybackState.PLAYBACK_STATE_POST_PLAYBACK)
        {
            bounceAnimation.Pause();
        }
        else
        {
            bounceAnimation.Play();
        }
    }

    private void Update()
    {
        if (!LocalSettingsRepository.Settings.EnhancedAutopause)
        {
            return;
        }

        if (paused)
        {
            return;
        }

        if (currentInstrument == Instrument.PIANO)
        {
            PianoUpdate();
        }             
        else
        {
            StringInstrumentUpdate();
        }
    }

    private void StringInstrumentUpdate()
    {
        float timeSinceLastPopIn = Time.realtimeSinceStartup - cooldownTimer;
        if (FretMeterGO.activeInHierarchy || BoardMeterGO.activeInHierarchy)
        {
            //Animate out if it's in and swap to other one if it hasn't received input in the last 8 seconds
            GameObject OurMeterGO = FretMeterGO.activeInHierarchy ? FretMeterGO : BoardMeterGO;
            InputMeter ourMeter = FretMeterGO.activeInHierarchy ? fretMeter : boardMeter;

            if (timeSinceLastPopIn > 8.0f && ourMeter.TimeSinceLastInput > 8.0f)
            {
                cooldownTimer = Time.realtimeSinceStartup;
                ReplaceAnimation(OurMeterGO, VolumeMeterGO);
            }

            //If the fret value is greater than 3, switch to the board meter
            if (OurMeterGO == FretMeterGO && Math.Abs(fretMeter.Value) > 3.0f)
            {
                ReplaceAnimationFade(FretMeterGO, BoardMeterGO);
            }
            else if (OurMeterGO == BoardMeterGO && Math.Abs(fretMeter.Value) <= 3.0f)
            {
                ReplaceAnimationFade(BoardMeterGO, FretMeterGO);
            }
            return;
        }

        if (VolumeMeterGO.activeInHierarchy)
        {
            //Animate out if it's in and an input is detected
            if (activeAudioMeter.Value > NoiseThreshold)
            {
                PlayPopOutAnimation(VolumeMeterGO);
            }
        }
        else
        {
            //If neither is in, animate volume meter in if no volume has been detected in the last 4 seconds
            if (timeSinceLastPopIn > SilenceTimeThreshold && (activeAudioMeter.TimeSinceLastInput > SilenceTimeThreshold))
            {
                PlayPopInAnimation(VolumeMeterGO);
            }
            else
            {
                //Animate in if it hasn't happened for 1.5 seconds, and there has been input in the last 4 seconds
                InputMeter activeMeter = fretMeter.TimeSinceLastInput < boardMeter.TimeSinceLastInput ? fretMeter : boardMeter;
                GameObject ourGO = activeMeter == fretMeter ? FretMeterGO : BoardMeterGO;
                if (timeSinceLastPopIn > DelayTimeForFret && activeMeter.TimeSinceLastInput < SilenceTimeThreshold)
                {
                    PlayPopInAnimation(ourGO);
                }
            }
        }
    }

    private void PianoUpdate()
    {
        float timeSinceLastPopIn = Time.realtimeSinceStartup - cooldownTimer;
        if (FretMeterGO.activeInHierarchy)
        {
            if (timeSinceLastPopIn > 8.0f && fretMeter.TimeSinceLastInput > 8.0f)
            {
                cooldownTimer = Time.realtimeSinceStartup;
                ReplaceAnimation(FretMeterGO, VolumeMeterGO);
            }
        }
        else if (VolumeMeterGO.activeInHierarchy)
        {
            //Animate out if it's in and an input is detected
            if (activeAudioMeter.Value > NoiseThreshold)
            {
                PlayPopOutAnimation(VolumeMeterGO);
            }
        }
        else
        {
            //If neither is in, animate volume meter in if no volume has been detected in the last 4 seconds, otherwise animate fret meter in if there has been input in the last 4 seconds
            if (timeSinceLastPopIn > SilenceTimeThreshold && (activeAudioMeter.TimeSinceLastInput > SilenceTimeThreshold))
            {
                PlayPopInAnimation(VolumeMeterGO);
            }
            else if (timeSinceLastPopIn > DelayTimeForFret && fretMeter.TimeSinceLastInput < SilenceTimeThreshold)
            {
                PlayPopInAnimation(FretMeterGO);
            }
        }
    }

    protected override void Open() 
    {
        base.Open();
        OnPlaybackStateChanged(LanleTor.LanleTor.GetInstance().PlaybackState);
        LanleTor.LanleTor.GetInstance().PlaybackStateChanged += OnPlaybackStateChanged;
    }

    public void OnTroubleshootButtonPress() 
    {
        MainGameplayController.Instance.Pause(true, true);
        TroubleshootMenu<TroubleshootInputMenu>.Show(MainGameplayController.Instance.Play);
    }

    void OnPlaybackStateChanged(PlaybackState state) 
    {
        paused = (state == PlaybackState.PLAYBACK_STATE_PAUSED);
        if (paused)
        {
            bounceAnimation.Pause();
        }
        else
        {
            bounceAnimation.Play();
        }
        VolumeMeterGO.GetComponent<CanvasGroup>().blocksRaycasts = !paused;
        volumeMeter.Paused = paused;
        midiMeter.Paused = paused;
        fretMeter.Paused = paused;
        boardMeter.Paused = paused;
    }

    private static string GetThicknessStringName(int chosenString)
    {
        if (ProfileManager.CurrentInstrument == Instrument.UKULELE)
        {
            return UkuleleStringNames[chosenString];
        }
        if (ProfileManager.CurrentInstrument == Instrument.BASS)
        {
            return BassStringNames[chosenString];
        }
        return GuitarStringNames[chosenString];
    }

    private string GetNoteText(ExerciseEvent exerciseEvent)
    {
        if (exerciseEvent.ShouldDisplayAsChord())
        {
            return "Play the chord";
        }

        if(ProfileManager.CurrentInstrument == Instrument.VOCALS)
        {
            sbyte? midiValue = exerciseEvent.GetSingleNoteMidiValue(InstrumentEx.GetStandardOpenStringNotes(Instrument.GUITAR));
            string noteName = NoteNames.MidiNoteToNoteName(midiValue.Value);
            return "Sing note " + noteName;
        }

        IFrets noteFrets = exerciseEvent.GetFrets();
        int chosenString = -1, fret = -1;
        for (int i = 0; i < noteFrets.Length; i++)
        {
            if (noteFrets[i] < 0)
            {
                //Since this is not valid, skip and go to the next one
                continue;
            }

            if (fret >= 0)
            {
                //This is a repeat so then we return 'Play these notes' to our UI
                return "Play the notes";
            }

            //Otherwise store the fret and continue and check for a repeat
            fret = noteFrets[i];
            chosenString = i;
        }

        if (currentInstrument == Instrument.PIANO)
        {
            return "Play the note";
        }

        string text = currentInstrument == Instrument.UKULELE && (chosenString == 1 || chosenString == 2) ? "Play the string " + GetThicknessStringName(chosenString) + ", " : "Play the " + GetThicknessStringName(chosenString) + " string, ";
        if (fret == 0)
        {
            text += "open";
        }
        else
        {
            text += "fret " + fret;
        }

        return text;
    }

    private void HandleInputChange(UserInputType inputType)
    {
        currentInputType = inputType;
        bool useMidi = currentInputType == UserInputType.MIDI;
        MidiBarGO.gameObject.SetActive(useMidi);
        VolumeBarGO.gameObject.SetActive(!useMidi);
        activeAudioMeter = useMidi ? midiMeter : volumeMeter;
    }

    private void EliminateChevronGap()
    {
        float minimumWidth = (ChevronTransform.width() / 2.0f + BackgroundCurveWidth) / BackgroundTransform.pivot.x;
        float currentWidth = BackgroundTransform.width();
        if(currentWidth < minimumWidth)
        {
            float delta = (minimumWidth - currentWidth) * BackgroundTransform.pivot.x + 10.0f;
            BackgroundTransform.anchoredPosition = new Vector2(originalBackgroundPosition.x - delta, originalBackgroundPosition.y);
        }
    }

    public void Reposition(Vector2? positionInViewport)
    {
        ChevronTransform.gameObject.SetActive(positionInViewport.HasValue);

        if (positionInViewport == null){
            positionInViewport = TopRightPosition;
        }

        //Flip based off thei instrument and tab state
        if (currentInstrument == Instrument.PIANO)
        {
            SetPositionForStaff(positionInViewport.Value);
        }
        else if (notationState.CurrentVisibleNotations == VisibleNotationType.TAB)
        {
            SetPositionsForTab(positionInViewport.Value);
        }
        else
        {
            SetPositionsForTab(TopRightPosition);
            ChevronTransform.gameObject.SetActive(false);
        }
    }

    private void SetPositionForStaff(Vector2 positionInViewport)
    {
        //Offset feels too close since the note is above the line so we do a pixel offset instead
        HintTransform.anchoredPosition = MapViewportPositionToCanvasCoordinates(positionInViewport) + PianoPositionOffset;
        EliminateChevronGap();
    }

    private void SetPositionsForTab(Vector2 positionInViewport)
    {
        Vector2 notePosition = MapViewportPositionToCanvasCoordinates(positionInViewport);
        HintTransform.anchoredPosition = notePosition;
        //Calculate the left and right sides of the background from the notePosition to determine if we're on the left hand side or the right hand side
        float leftSide = notePosition.x - BackgroundTransform.width() * BackgroundTransform.pivot.x;
        float rightSide = notePosition.x + BackgroundTransform.width() * (1.0f - BackgroundTransform.pivot.x);
        //Calculate the distance from the screen extremities with a minimum gap that we specify
        float leftExtremity = MinDistanceToEdge;
        float rightExtremity = GetComponent<RectTransform>().sizeDelta.x - MinDistanceToEdge;
        //Check if we exceed those boundaries on each side
        if (leftSide < leftExtremity)
        {
            //If so, push the background transform a corresponding amount away from our boundary, which will centre it on our boundary
            BackgroundTransform.anchoredPosition = new Vector2(originalBackgroundPosition.x - (leftSide - leftExtremity), originalBackgroundPosition.y);
        }
        else if (rightSide > rightExtremity)
        {
            //If so, push the background transform a corresponding amount away from our boundary, which will centre it ont our boundary
            BackgroundTransform.anchoredPosition = new Vector2(originalBackgroundPosition.x - (rightSide - rightExtremity), originalBackgroundPosition.y);
        }
        else
        {
            //If not, centre the box on our marker
            BackgroundTransform.anchoredPosition = originalBackgroundPosition;
        }
        EliminateChevronGap();
    }

    private Vector2 MapViewportPositionToCanvasCoordinates(Vector2 positionInViewport){
        return new Vector2(positionInViewport.x * canvasTransform.rect.width, positionInViewport.y * canvasTransform.rect.height);
    }

    private void PlayPopInAnimation(GameObject ourGameObject, Action onComplete = null)
    {
        if (popAnimation != null && popAnimation.IsPlaying())
        {
            return;
        }

        var canvasGroup = ourGameObject.GetComponent<CanvasGroup>();
        var ourLayout = ourGameObject.GetComponent<LayoutElement>();
        Vector2 childrenRect = GetChildrenRect(ourGameObject);
        canvasGroup.alpha = 0.0f;
        ourLayout.preferredHeight = 0.0f;
        ourLayout.preferredWidth = 0.0f;
        popAnimation = DOTween.Sequence();
        popAnimation.Append(ourLayout.DOPreferredSize(childrenRect, 0.6f, false).SetEase(Ease.OutQuart));
        popAnimation.Append(canvasGroup.DOFade(1.0f, 0.5f).SetEase(Ease.OutQuart));
        ourGameObject.SetActive(true);
        popAnimation.Play().OnComplete(()=>{
            if (onComplete != null)
            {
                onComplete();
            }
        }).OnKill(()=>{
            if(ourLayout != null)//object can be null if exiting the GameplayScreen
            {
                ourLayout.preferredWidth = childrenRect.x;
                ourLayout.preferredHeight = childrenRect.y;
            }
        });
    }

    private void PlayPopOutAnimation(GameObject ourGameObject, Action onComplete = null)
    {
        if (popAnimation != null && popAnimation.IsPlaying())
        {
            return;
        }

        var canvasGroup = ourGameObject.GetComponent<CanvasGroup>();
        var ourLayout = ourGameObject.GetComponent<LayoutElement>();
        Vector2 childrenRect = GetChildrenRect(ourGameObject);
        popAnimation = DOTween.Sequence();
        popAnimation.Append(canvasGroup.DOFade(0.0f, 0.5f).SetEase(Ease.OutQuart));
        popAnimation.Append(ourLayout.DOPreferredSize(new Vector2(0.0f, 0.0f), 0.6f, false).SetEase(Ease.OutQuart));
        popAnimation.Play().OnComplete(() => {
            cooldownTimer = Time.realtimeSinceStartup;
            if (ourGameObject != null)
            {
                ourGameObject.SetActive(false);
                ourLayout.preferredWidth = childrenRect.x;
                ourLayout.preferredHeight = childrenRect.y;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        });
    }

    private void ReplaceAnimationFade(GameObject outGameObject, GameObject inGameObject)
    {
        if (popAnimation != null && popAnimation.IsPlaying())
        {
            return;
        }

        var outCanvasGroup = outGameObject.GetComponent<CanvasGroup>();
        var inCanvasGroup = inGameObject.GetComponent<CanvasGroup>();
        var outLayout = outGameObject.GetComponent<LayoutElement>();
        Vector2 outRect = GetChildrenRect(outGameObject);
        Vector2 inRect = GetChildrenRect(inGameObject);
        inCanvasGroup.alpha = 0.0f;
        popAnimation = DOTween.Sequence();
        popAnimation.Append(outCanvasGroup.DOFade(0.0f, 0.2f).SetEase(Ease.OutQuart));
        popAnimation.Append(outLayout.DOPreferredSize(inRect, 0.3f, false).SetEase(Ease.OutQuart));
        popAnimation.AppendCallback(() =>
        {
            outGameObject.SetActive(false);
            inGameObject.SetActive(true);
        });
        popAnimation.Append(inCanvasGroup.DOFade(1.0f, 0.2f).SetEase(Ease.OutQuart));
        popAnimation.Play().OnComplete(() => {
            cooldownTimer = Time.realtimeSinceStartup;
            if (outLayout != null)//object can be null if exiting the GameplayScreen
            {
                outCanvasGroup.alpha = 1.0f;
                outLayout.preferredWidth = outRect.x;
                outLayout.preferredHeight = outRect.y;
            }
        });
    }

    private void ReplaceAnimation(GameObject outGameObject, GameObject inGameObject)
    {
        PlayPopOutAnimation(outGameObject, ()=> PlayPopInAnimation(inGameObject));
    }

    private Vector2 GetChildrenRect(GameObject ourGameObject)
    {
        Vector2 rect = Vector2.zero;
        for (int i = 0; i < ourGameObject.transform.childCount; i++)
        {
            LayoutElement childLayout = ourGameObject.transform.GetChild(i).GetComponent<LayoutElement>();
            if (childLayout.gameObject.activeSelf)
            {
                rect.x = Mathf.Max(rect.x, childLayout.preferredWidth);
                rect.y += childLayout.preferredHeight;
            }
            
        }
        return rect;
    }

    #endregion
}

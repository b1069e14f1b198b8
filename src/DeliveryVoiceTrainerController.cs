/*
 * Runs a voice-driven platform game: each level MIDI note becomes a static platform at that note's
 * height, and a moving platform that follows the sung pitch sits between each neighbouring pair.
 * HandleVoiceEvaluationUpdate moves the moving platforms. Update counts how long the next platform
 * stays within one note's height and then jumps the player. The player's landing callback scores
 * moving-platform landings, adds the next note, pans the camera and trims old platforms.
 * Initialize creates the pools, exercise runner and synth. SetupLevelData builds the scoring
 * object, places the first three notes and spawns the player; the statistics it gathers go to the
 * finish callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using static MidiUtilities;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;

public class DeliveryVoiceTrainerController : MonoBehaviour, VoiceExerciseRunner.IClient
{
    public ChainingScore ScoreController;

    [Header("Game elements")]
    public Camera MainGameCamera;
    public Transform GameplayGameObject;

    [Header("Prefabs")]
    public DeliveryVoiceTrainerPlayer PlayerPrefab;
    public DeliveryVoiceTrainerPlatform StaticPlatformPrefab;
    public DeliveryVoiceTrainerPlatform MovingPlatformPrefab;

    private const float CameraMovementTime = 1f;
    private const float CameraExtraMargin = 2f;
    private const float DistanceBetweenPlatforms = 5f;
    /// <summary>
    /// One MIDI semitone equals 3 world units vertically; the same value is the largest height gap
    /// the player may jump, and adding 2 gives the smallest camera half-height.
    /// </summary>
    private const float MidiNoteToLocalCoordinate = 3f;
    /// <summary>
    /// Seconds the next platform must stay jumpable, added up frame by frame, before the jump
    /// starts.
    /// </summary>
    private const float WaitingTimeToJump = 0.25f;
    /// <summary>
    /// Activity level a voice update must exceed to count as singing and to move the moving
    /// platforms.
    /// </summary>
    private const float ActivityThreshold = 0.5f;
    private const float MidiNoteJumpThreshold = 1f;
    
    private readonly float? PitchPointSelectionDelaySeconds;

    private DeliveryVoiceTrainerLevelData data;
    private Action<TrainingScoreStats> onMinigameFinished;
    private TrainingScoreStats statistics;

    /// <summary>
    /// Static platforms in x order; positions in this list are the indices used for camera framing
    /// and note playback.
    /// </summary>
    private readonly List<DeliveryVoiceTrainerPlatform> activeStaticPlatforms = new List<DeliveryVoiceTrainerPlatform>();
    private readonly List<DeliveryVoiceTrainerPlatform> activeMovingPlatforms = new List<DeliveryVoiceTrainerPlatform>();
    /// <summary>
    /// Every placed platform in placement order, alternating static and moving and sorted by x; the
    /// next jumpable platform is the next entry here, and the last entry counts as the final
    /// platform.
    /// </summary>
    private readonly List<DeliveryVoiceTrainerPlatform> activePlatforms = new List<DeliveryVoiceTrainerPlatform>();

    // Status
    private Pool<DeliveryVoiceTrainerPlatform> staticPlatformPool;
    private Pool<DeliveryVoiceTrainerPlatform> movingPlatformPool;
    private DeliveryVoiceTrainerPlayer player;
    /// <summary>
    /// X for the next static platform; it advances 10 units per note, leaving room for a moving
    /// platform halfway between.
    /// </summary>
    private float nextPositionX;
    private int nextPlatformIndex;
    private bool voiceActivityDetected;
    private bool gameFinished;
    /// <summary>
    /// Time the next platform has been jumpable without a break; reset after each jump and on any
    /// frame without a jumpable platform.
    /// </summary>
    private float accumulatedTimeInCorrectPosition;
    /// <summary>
    /// Start platform and height of the current jump, used to score a moving-platform landing and
    /// to tell a landing on a new platform from one on the same platform.
    /// </summary>
    private float jumpedFromPlatformYPosition;
    private DeliveryVoiceTrainerPlatform jumpedFromPlatform;
    private VoiceExerciseRunner exerciseRunner;
    private ISynth synth;

    /// <summary>
    /// Cap on active static platforms; beyond it the oldest ones, each with its neighbouring moving
    /// platform, go back to their pools.
    /// </summary>
    private const int NumberOfPlatformsInWindow = 6;
    private const float PlatformAnimationTime = 0.1f;

    /// <summary>
    /// Called before SetupLevelData; creates the platform pools, the voice exercise runner with
    /// this object as its client, and the synth.
    /// </summary>
    public void Initialize(WelEvaluator evaluator)
    {
        staticPlatformPool = new Pool<DeliveryVoiceTrainerPlatform>(InstantiateStaticPlatform);
        movingPlatformPool = new Pool<DeliveryVoiceTrainerPlatform>(InstantiateMovingPlatform);

        VoiceEvaluationState.BuildIndex(PitchPointSelectionDelaySeconds);
        CreateExerciseRunner(evaluator);

        InitializeSynth();
    }

    private void Update()
    {
        // Jump logic runs before the score update each frame; voiceActivityDetected holds whatever
        // the latest voice update set.
        UpdatePlayerJumpingLogic(Time.deltaTime);
        ScoreController.Update(Time.deltaTime, voiceActivityDetected);
    }

    private void OnDestroy()
    {
        DisposeSynth();
        DisposeExerciseRunner();
    }

    public void SetupLevelData(DeliveryVoiceTrainerLevelData levelData, Action<TrainingScoreStats> callback)
    {
        data = levelData;
        statistics = new TrainingScoreStats();
        onMinigameFinished = callback;

        // Replaces any earlier scoring object, so outside subscribers must attach after this call;
        // Score and Chains feed the statistics, keeping the highest chain seen, and AddTo ties
        // both subscriptions to this object's lifetime.
        ScoreController = new ChainingScore(levelData.ChainingType, MidiNoteToLocalCoordinate, 100f);
        ScoreController.Score.Subscribe( score => statistics.Score = score ).AddTo(this);
        ScoreController.Chains.Subscribe( chains => statistics.MaximumChain = Mathf.Max(statistics.MaximumChain,chains) ).AddTo(this);


        // Pools are created here too, so level setup works even if Initialize did not run first.
        if (staticPlatformPool == null)
        {
            staticPlatformPool = new Pool<DeliveryVoiceTrainerPlatform>(InstantiateStaticPlatform);
        }

        if (movingPlatformPool == null)
        {
            movingPlatformPool = new Pool<DeliveryVoiceTrainerPlatform>(InstantiateMovingPlatform);
        }

        // Resets the generator, lays out notes 0 to 2 (three static platforms with two moving ones
        // between them), then animates the camera to frame static platforms 0 and 1.
        InitializeLevelGeneration();
        PlaceNextPlatforms(3);
        PrepareCameraForCurrentStaticPlatformIndex(0);
    }

    private DeliveryVoiceTrainerPlatform InstantiateStaticPlatform()
    {
        var platform = GameplayGameObject.InstantiateAndPrepare(StaticPlatformPrefab);
        platform.gameObject.SetActive(false);
        return platform;
    }

    private DeliveryVoiceTrainerPlatform InstantiateMovingPlatform()
    {
        var platform = GameplayGameObject.InstantiateAndPrepare(MovingPlatformPrefab);
        platform.gameObject.SetActive(false);
        return platform;
    }

    private void InitializeLevelGeneration()
    {
        nextPositionX = 0.0f;
        nextPlatformIndex = 0;
    }
    
    private DeliveryVoiceTrainerPlatform PlaceNextPlatform()
    {
        // Returns null once every note has been placed, so extra calls near the end of a level
        // place nothing.
        if (nextPlatformIndex >= data.MidiNotes.Count)
        {
            return null;
        }

        MidiNote midiNote = data.MidiNotes[nextPlatformIndex];
        var midiNoteInt = midiNote.ClampMidiNumberWithinBounds(PrivarenSettings.VoiceLowestMidiValue, PrivarenSettings.VoiceHighestMidiValue);

        if (nextPlatformIndex > 0)
        {
            MidiNote prevMidiNote = data.MidiNotes[nextPlatformIndex - 1];
            var previousMidiNote = prevMidiNote.ClampMidiNumberWithinBounds(PrivarenSettings.VoiceLowestMidiValue, PrivarenSettings.VoiceHighestMidiValue);
        
            // Integer mean of the two clamped neighbouring notes, e.g. 60 and 65 give 62; the
            // moving platform starts there, 5 units left of the new static platform and so midway
            // between the two static ones.
            var midMidiNote = (midiNoteInt + previousMidiNote) / 2;
            PlaceMovingPlatform(nextPositionX - DistanceBetweenPlatforms, midMidiNote);
        }

        DeliveryVoiceTrainerPlatform platform = PlaceStaticPlatform(nextPositionX, midiNoteInt);
        // The first note also spawns the player above its platform and snaps the camera onto it
        // with no animation.
        if (nextPlatformIndex == 0)
        {
            CreatePlayerOnTopOfPlatform(platform);

            // Move camera to show platform and player
            Vector3 cameraPosition = MainGameCamera.transform.position;
            cameraPosition.x = platform.transform.position.x;
            cameraPosition.y = platform.transform.position.y;

            MainGameCamera.transform.position = cameraPosition;
        }

        nextPlatformIndex++;
        // Two gaps of 5, one to the moving platform and one to the next static platform, e.g.
        // static platforms at x 0, 10, 20 with moving ones at 5 and 15.
        nextPositionX += 2.0f * DistanceBetweenPlatforms;

        return platform;
    }

    private void PlaceNextPlatforms(int amount)
    {
        for (int i = 0; i < amount; ++i)
        {
            PlaceNextPlatform();
        }
    }

    private void CreatePlayerOnTopOfPlatform(DeliveryVoiceTrainerPlatform platform)
    {
        Vector3 position = platform.transform.position;
        // Spawned 4 units above the platform; no jump start is recorded yet, so a landing reported
        // now skips the scoring and progress checks.
        position.y += 4.0f;

        player = GameplayGameObject.InstantiateAndPrepare(PlayerPrefab);
        player.transform.position = position;

        // The player reports landings through this delegate, which drives scoring and level
        // progress.
        player.LandedOnPlatform = LandedOnPlatform;
    }

    private void MoveCameraToShow(Vector3[] points, float time)
    {
        if (points.Length == 0)
        {
            return;
        }

        // Calculate bounding box of points.
        Rect boundingBox = new Rect(points[0], Vector2.zero);
        // The rectangle starts with zero size at the first point, so the loop only widens it and
        // checking points[0] again changes nothing.
        for (int i = 0; i < points.Length; ++i)
        {
            boundingBox.xMin = Mathf.Min(boundingBox.xMin, points[i].x);
            boundingBox.yMin = Mathf.Min(boundingBox.yMin, points[i].y);
            boundingBox.xMax = Mathf.Max(boundingBox.xMax, points[i].x);
            boundingBox.yMax = Mathf.Max(boundingBox.yMax, points[i].y);
        }

        // Half-height is the larger of 5 and half the points' vertical span plus 2, e.g. platforms
        // at y 180 and 195 span 15, giving 7.5 + 2 = 9.5; only height sets the size, and x is just
        // centred.
        float orthographicSize = Mathf.Max(
            MidiNoteToLocalCoordinate + 2.0f,
            boundingBox.height / 2.0f + CameraExtraMargin
            );

        // Animate camera
        MainGameCamera.transform.DOMoveX(boundingBox.center.x, time);
        MainGameCamera.transform.DOMoveY(boundingBox.center.y, time);
        MainGameCamera.DOOrthoSize(orthographicSize, time);
    }
    
    private DeliveryVoiceTrainerPlatform PlaceStaticPlatform(float positionX, int midiNote)
    {
        return PlacePlatformFromPool(positionX, midiNote, staticPlatformPool, activeStaticPlatforms);
    }

    private DeliveryVoiceTrainerPlatform PlaceMovingPlatform(float positionX, int midiNote)
    {
        return PlacePlatformFromPool(positionX, midiNote, movingPlatformPool, activeMovingPlatforms);
    }

    private DeliveryVoiceTrainerPlatform PlacePlatformFromPool(float positionX, int midiNote, Pool<DeliveryVoiceTrainerPlatform> pool, List<DeliveryVoiceTrainerPlatform> activeList)
    {
        DeliveryVoiceTrainerPlatform platform = pool.Get();
        // Height is the note times 3, e.g. note 60 sits at y 180.
        platform.transform.position = new Vector3(positionX, midiNote * MidiNoteToLocalCoordinate, 0.0f);
        platform.gameObject.SetActive(true);
            
        // Added to the combined list as well as its own type's list; each moving platform is
        // placed just before its static neighbour, so the combined list stays in x order.
        activePlatforms.Add(platform);
        activeList.Add(platform);
        platform.SetMidiNote(midiNote);
        return platform;
    }

    private void RemovePlatformsOutOfTheWindow()
    {
        // Count in terms of static platforms since that's the indexing mechanism used in gameplay
        while (activeStaticPlatforms.Count > NumberOfPlatformsInWindow)
        {
            // Removes the oldest moving platform together with the oldest static one; that moving
            // platform sits between the first two static platforms, so the combined list still
            // starts with a static platform.
            RemoveFirstMovingPlatform();
            RemoveFirstStaticPlatform();
        } 
    }

    private void RemoveFirstStaticPlatform()
    {
        if (activeStaticPlatforms.Count == 0)
        {
            return;
        }

        DisposeStaticPlatform(activeStaticPlatforms[0]);
    }

    private void RemoveFirstMovingPlatform()
    {
        if (activeMovingPlatforms.Count == 0)
        {
            return;
        }

        DisposeMovingPlatform(activeMovingPlatforms[0]);
    }

    private void DisposeStaticPlatform(DeliveryVoiceTrainerPlatform platform)
    {
        DisposePlatformToPool(platform, staticPlatformPool, activeStaticPlatforms);
    }

    private void DisposeMovingPlatform(DeliveryVoiceTrainerPlatform platform)
    {
        DisposePlatformToPool(platform, movingPlatformPool, activeMovingPlatforms);
    }
    
    /// <summary>
    /// Deactivates the platform before returning it to the pool, and drops it from both its type
    /// list and the combined list so no later index lookup finds it.
    /// </summary>
    private void DisposePlatformToPool(DeliveryVoiceTrainerPlatform platform, Pool<DeliveryVoiceTrainerPlatform> pool, List<DeliveryVoiceTrainerPlatform> activeList)
    {
        platform.gameObject.SetActive(false);
        pool.Return(platform);

        activeList.Remove(platform);
        activePlatforms.Remove(platform);
    }

    // Player jumped has landed on the platform
    private void LandedOnPlatform(DeliveryVoiceTrainerPlatform platform)
    {
        if (platform == null)
        {
            return;
        }

        // staticIndex is -1 for a moving platform, and the playback coroutine then ends without
        // playing anything.
        int staticIndex = activeStaticPlatforms.IndexOf(platform);
        // Checks run only when a jump start is recorded and the landing platform differs from it;
        // landing back on the start platform, or before any jump, only plays the note.
        var landingOnWrongDestination = jumpedFromPlatform != platform && jumpedFromPlatform != null;
        StartCoroutine(PlayMidiContextFromActivePlatformIndex(staticIndex));

        if (!landingOnWrongDestination)
        {
            // Player jump on purpose to its platform
            return;
        }
        
        // Order matters: the static check places the next note before the final check runs, so a
        // static platform counts as final only once every note is placed and it is the last entry.
        CheckLandedOnMovingPlatform(platform);
        CheckLandedOnStaticPlatform(platform);
        CheckLandedOnFinalPlatform(platform);
    }

    private void CheckLandedOnMovingPlatform(DeliveryVoiceTrainerPlatform platform)
    {
        int movingIndex = activeMovingPlatforms.IndexOf(platform);

        if (movingIndex < 0)
        {
            // Player didn't land on a moving platform
            return;
        }

        // We got landed on one of the moving platforms. Update the score now using the platform height error as measurement
        float accuracy = ScoreController.OnLandedNote(jumpedFromPlatformYPosition, platform.transform.position.y);
        // Accuracy is summed together with a count, so an average can be taken from the
        // statistics.
        statistics.AccuracySum += accuracy;
        statistics.NumberOfAccuracyResults++;
    }

    private void CheckLandedOnStaticPlatform(DeliveryVoiceTrainerPlatform platform)
    {
        int staticIndex = activeStaticPlatforms.IndexOf(platform);

        if (staticIndex < 0)
        {
            // Player didn't land on a static platform
            return;
        }

        // Places one more moving and static pair, then frames the camera with indices from before
        // trimming; the camera reads positions at once, so the trim afterwards does not disturb
        // the framing.
        PlaceNextPlatforms(1);
        PrepareCameraForCurrentStaticPlatformIndex(staticIndex);
        RemovePlatformsOutOfTheWindow();
    }

    private void CheckLandedOnFinalPlatform(DeliveryVoiceTrainerPlatform platform)
    {
        // This flag limits ReachedFinalPlatform to one run, even when later landings on the last
        // platform repeat these checks.
        if (gameFinished)
        {
            // Game was already finished
            return;
        }

        int index = activePlatforms.IndexOf(platform);

        if (index != activePlatforms.Count - 1)
        {
            // Player landed on some middle platform
            return;
        }

        // Player landed on final platform
        gameFinished = true;
        ReachedFinalPlatform();
    }

    // Prepares and animates the camera into giving the player a good view of platform sequence until its index
    private void PrepareCameraForCurrentStaticPlatformIndex(int index)
    {
        if (index < 0)
        {
            // Invalid index
            return;
        }

        // Show platform with index, index+1 and index-1
        List<Vector3> platformsToShow = new List<Vector3>();
        // Tries the platform itself, then the next one, then the previous one, and keeps at most
        // two, e.g. index 2 of 6 frames 2 and 3, while the last index frames itself and the one
        // before.
        int[] candidateIndices = { 0, 1, -1 };
        for (int i = 0; i < candidateIndices.Length && platformsToShow.Count < 2; ++i)
        {
            int candidateIndex = index + candidateIndices[i];

            if (candidateIndex >= 0 && candidateIndex < activeStaticPlatforms.Count)
            {
                platformsToShow.Add(activeStaticPlatforms[candidateIndex].transform.position);
            }
        }

        MoveCameraToShow(platformsToShow.ToArray(), CameraMovementTime);
    }

    private void UpdatePlayerJumpingLogic(float deltaTime)
    {
        DeliveryVoiceTrainerPlatform nextJumpableElement = GetNextJumpableElement();
        if (nextJumpableElement != null)
        {
            // Time only builds up while a jumpable platform exists; any frame without one resets
            // it to zero.
            accumulatedTimeInCorrectPosition += deltaTime;
            if (accumulatedTimeInCorrectPosition > WaitingTimeToJump)
            {
                // Player has been in a jumpable position enough - let's jump
                jumpedFromPlatform = player.CurrentPlatform;
                jumpedFromPlatformYPosition = player.CurrentPlatform.transform.position.y;
                // The target is the next platform's jumping point; the start platform and height
                // are stored first for the landing checks.
                player.JumpTo(nextJumpableElement.JumpingPoint, 1.0f);
                accumulatedTimeInCorrectPosition = 0.0f;
            }
        }
        else
        {
            accumulatedTimeInCorrectPosition = 0.0f;

            // Respawn if falling below screen
            float fallingThreshold = MainGameCamera.transform.position.y;
            // The threshold sits 5 units below the camera's lower edge, e.g. a camera at y 180
            // with size 6 gives 180 - 6 - 5 = 169.
            fallingThreshold -= MainGameCamera.orthographicSize + 5.0f;
            if (player.IsJumping)
            {
                if (player.transform.position.y < fallingThreshold)
                {
                    // Player is falling
                    player.RespawnFromJumpingPlatform(Vector3.zero);
                    // A fall ends the current chain.
                    ScoreController.ConcludeChain();
                }
            }
        }
    }

    private DeliveryVoiceTrainerPlatform GetNextJumpableElement()
    {
        // The current platform is found from the player's parent; a parent with no platform
        // component means no jump is possible.
        DeliveryVoiceTrainerPlatform currentPlatform = player.transform.parent.GetComponent<DeliveryVoiceTrainerPlatform>();
        if (currentPlatform == null)
        {
            return null;
        }

        int currentIndex = activePlatforms.IndexOf(currentPlatform);
        int nextIndex = currentIndex + 1;
        // An index of -1 means the parent platform is no longer active; the last entry has nothing
        // after it.
        if (currentIndex < 0 || nextIndex >= activePlatforms.Count)
        {
            return null;
        }

        DeliveryVoiceTrainerPlatform current = activePlatforms[currentIndex];
        DeliveryVoiceTrainerPlatform next = activePlatforms[nextIndex];

        float distanceMargin = Mathf.Abs(next.transform.position.y - current.transform.position.y);
        
        // Jumpable only within one note (3 units) of height, e.g. a static platform at 180 and a
        // moving one at 182.4 (sung 60.8) differ by 2.4.
        return distanceMargin > MidiNoteToLocalCoordinate ? null : next;
    }

    private void ReachedFinalPlatform()
    {
        ScoreController.ConcludeChain();
        
        StartCoroutine(GameFinishedCoroutine());
    }
    
    private IEnumerator PlayMidiContextFromActivePlatformIndex(int platformStaticIndex)
    {
        if (platformStaticIndex < 0 || platformStaticIndex >= activeStaticPlatforms.Count)
        {
            yield break;
        }

        DeliveryVoiceTrainerPlatform landedPlatform = activeStaticPlatforms[platformStaticIndex];
        // Plays the landed note, then after one second plays the next static platform's note.
        landedPlatform.PlayMidiNote(synth);
        yield return new WaitForSeconds(1.0f);

        // The index is looked up again after the wait because landings may have trimmed the list;
        // if the platform was removed, IndexOf gives -1, the +1 makes 0, and the check rejects it.
        platformStaticIndex = activeStaticPlatforms.IndexOf(landedPlatform) + 1;
        if (platformStaticIndex > 0 && platformStaticIndex < activeStaticPlatforms.Count)
        {
            activeStaticPlatforms[platformStaticIndex].PlayMidiNote(synth);
        }
    }

    private IEnumerator GameFinishedCoroutine()
    {
        // Three hops on the current platform, one second apart, before the finish callback
        // receives the statistics.
        for (int i = 0; i < 3; ++i)
        {
            player.JumpTo(player.CurrentPlatform.JumpingPoint, 3.0f / 4.0f);
            yield return new WaitForSeconds(1.0f);
        }

        if (onMinigameFinished != null)
        {
            onMinigameFinished(statistics);
        }
    }
    
    private void CreateExerciseRunner(WelEvaluator evaluator)
    {
        try
        {
            // An ArgumentException from building the runner is only logged, so Initialize still
            // goes on to create the synth.
            Disposable.SafeAssign(ref exerciseRunner, () => new VoiceExerciseRunner(evaluator, this));
        }
        catch (ArgumentException ex)
        {
            Debug.LogWarning(ex.ToString());
        }
    }

    private void DisposeExerciseRunner()
    {
        Disposable.SafeDispose(ref exerciseRunner);
    }

    private void InitializeSynth()
    {
        // Creates the synth only once, so a repeated Initialize keeps the existing one.
        if (synth != null)
            return;

        synth = SynthFactory.SynthForInstrument(MidiInstrument.SynthVoice, 1);
    }

    private void DisposeSynth()
    {
        if (synth == null)
            return;

        Disposable.SafeDispose(ref synth);
    }

    public void HandleVoiceEvaluationUpdate(VoiceEvaluationState state)
    {
        // At or below the threshold the flag is cleared and the moving platforms stay where they
        // are.
        voiceActivityDetected = state.ActivityLevel > ActivityThreshold;

        if (!voiceActivityDetected)
        {
            return;
        }

        float accurateMidiNote = state.AccurateMidiValue;

        for (int i = 0; i < activeMovingPlatforms.Count; ++i)
        {
            // Every moving platform, not only the next one, follows the unclamped sung pitch over
            // 0.1 s, e.g. 62.5 targets y 187.5.
            activeMovingPlatforms[i].transform.DOMoveY(accurateMidiNote * MidiNoteToLocalCoordinate,
                PlatformAnimationTime);
        }
    }

    public void HandleEventEvaluated(EventSuccessAndTiming evaluation)
    {
        // we don't need these events in the delivery exercise
    }
}

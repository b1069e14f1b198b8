/*
 * Moves a pitch marker so that the latest sung pitch shows relative to the exercise center note,
 * and hangs a pooled trail on it while singing lasts. Each frame Update reads the stored
 * evaluation state. It starts a trail when activity reaches the threshold. After 100 ms of
 * continuous low activity it detaches the trail, lets it fade for its trail time, and then returns
 * it to the pool. UpdateVoiceEvaluationState copies in new state and can quantize its pitch points
 * in place. Injection supplies the center note, and Start must run before Update to build the pool
 * and the first trail.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Drasaren.WelEvaluator;

/// <summary>
/// PitchCurveGraphic deals with the display of singing, specifically, it displays
/// a line that shows vocal activity.
/// </summary>
public class PitchCurve : MonoBehaviour
{
    [SerializeField]
    RectTransform pitchCurveTransf;
    [SerializeField]
    GameObject trailRendererPrefab;

    /// <summary>
    /// Null between notes; a non-null value means a note is being drawn.
    /// </summary>
    private TrailRenderer CurrentTrailRenderer;
    private bool pitchTrailVisible = true;

    const float PitchPointSelectionDelaySeconds = 0.25f;

    /// <summary>
    /// Activity below this level counts as silence. silenceStartTime holds the first silent frame's
    /// time and is cleared as soon as activity returns.
    /// </summary>
    readonly float silentThreshold = 0.7f;
    readonly TimeSpan silenceTimeThreshold = TimeSpan.FromMilliseconds(100.0d);
    DateTime? silenceStartTime;

    /// <summary>
    /// Stays zero until Initialize is injected, so positions are measured from note 0 until then.
    /// </summary>
    int exerciseCenterNote = new int();
    float halfNoteStepInCoordinates = new float();

    ObjectPool<TrailRenderer> trailRendererPool;


    int ExerciseMiddleNote { get; set; }

    VoiceEvaluationState voiceEvaluationState = new VoiceEvaluationState();
    Vector3 pitchCurvePosition = Vector3.zero;

    // Sets unity shader variables for flat line rendering if set to true
    public bool EnablePitchCurveGraphicalQuantization { get; private set; }

    [Inject]
    public void Initialize(ExerciseNoteRangeProvider exerciseNoteRangeProvider)
    {
        exerciseCenterNote = exerciseNoteRangeProvider.GetExerciseCenterNote();
    }

    public void Start()
    {
        VoiceEvaluationState.BuildIndex(PitchPointSelectionDelaySeconds);

        MainGameplayController.OnPlayStatusChanged += HandleOnPlayStatusChanged;

        halfNoteStepInCoordinates = VoiceBlocks.HalfNoteStepInCoordinates;

        trailRendererPool = new ObjectPool<TrailRenderer>(
            InstantiateTrailRenderer,
            2);

        // A trail exists from the start, so the first note does not wait for a silence-to-sound
        // transition.
        CurrentTrailRenderer = GetTrailRendererFromPool();
    }

    public void Update()
    {
        UpdatePitchTrailProperties();
    }

    public void OnDestroy()
    {
        MainGameplayController.OnPlayStatusChanged -= HandleOnPlayStatusChanged;
    }

    void HandleOnPlayStatusChanged(PlaybackState newStatus)
    {
        ShowPitchTrail(newStatus == PlaybackState.Running ||
                       newStatus == PlaybackState.Practicing);
    }

    public void UpdateVoiceEvaluationState(VoiceEvaluationState newState)
    {
        newState.CloneTo(voiceEvaluationState);
        // Only states received while the flag is on are quantized; toggling it does not reprocess
        // the state already held.
        if (EnablePitchCurveGraphicalQuantization)
        {
            QuantizePitchCurve();
        }
    }

    /// <summary>
    /// Affects the current trail and those taken later. Detached trails that are still fading keep
    /// their state.
    /// </summary>
    public void ShowPitchTrail(bool visible)
    {
        pitchTrailVisible = visible;
        if (CurrentTrailRenderer != null)
        {
            CurrentTrailRenderer.enabled = visible;
        }
    }

    public void ToggleQuantizePitchCurve()
    {
        EnablePitchCurveGraphicalQuantization = !EnablePitchCurveGraphicalQuantization;
    }

    void UpdatePitchTrailProperties()
    {
        float voiceActivityLevel = voiceEvaluationState.ActivityLevel;

        // Needs at least one pitch point, because Last() throws on an empty array.
        float newLatestTargetMidiPitchPoint = voiceEvaluationState.latestPitchCurvePointsMidi.Last();

        if (CurrentTrailRenderer == null &&
            voiceActivityLevel >= silentThreshold)
        {
            // A note starts! Start a new trail to show how the vocal line develops.
            // (this also make sure we use a different pooled object for next instantiation)
            CurrentTrailRenderer = GetTrailRendererFromPool();
        }
        else if (CurrentTrailRenderer != null &&
                 voiceActivityLevel < silentThreshold)
        {
            // Singing is stopping; once we've reached the silence threshold for the requisite amount of time,
            // detach the trail gameObject and return it to the pool once the trail has faded.
            if (silenceStartTime == null)
            {
                silenceStartTime = DateTime.UtcNow;
            }
            else if ((DateTime.UtcNow - (DateTime)silenceStartTime) > silenceTimeThreshold)
            {
                AutoDestructCurrentTrailRenderer();
            }
        }

        // clear silence time upon renewed singing.
        if (voiceActivityLevel >= silentThreshold)
        {
            // This runs even when no trail is active, so a brief dip and recovery restart the
            // silence timer from zero.
            silenceStartTime = null;
        }

        pitchCurvePosition.y = 0;
        // Only z carries pitch. y is pinned to 0 and x is never changed from 0.
        pitchCurvePosition.z = GetZPositionFromMidiNote(newLatestTargetMidiPitchPoint,
                                                        voiceEvaluationState.targetMidi);
        pitchCurveTransf.localPosition = pitchCurvePosition;
    }

    float GetZPositionFromMidiNote(float midiNote, float? pitchTarget)
    {
        // Example: center note 60, pitch 62.5 and a step of 0.1 give 0.25 plus the minimap offset.
        float newPositionZ = ((midiNote - exerciseCenterNote) *
                               halfNoteStepInCoordinates) +
                               VoiceCameraController.MinimapOffsetY;
        return newPositionZ;
    }

    void AutoDestructCurrentTrailRenderer()
    {
        // remove tail pointing arrow.
        for (int i = 0; i < CurrentTrailRenderer.transform.childCount; i++)
        {
            CurrentTrailRenderer.transform.GetChild(i).gameObject.SetActive(false);
        }
        // Unparenting leaves the trail where it is while the marker keeps moving. Nulling the
        // field below lets the next note take a fresh trail from the pool.
        CurrentTrailRenderer.transform.parent = null;
        StartCoroutine(ReturnTrailRendererToPoolDelayed(CurrentTrailRenderer));
        CurrentTrailRenderer = null;
    }

    TrailRenderer InstantiateTrailRenderer()
    {
        TrailRenderer result = ((GameObject)Instantiate(trailRendererPrefab,
            Vector3.zero, Quaternion.identity, pitchCurveTransf))
            .GetComponent<TrailRenderer>();
        // Drops the "(Clone)" suffix that Instantiate appends.
        result.name = trailRendererPrefab.name;
        result.gameObject.SetActive(false);
        // The child mesh is sorted one step above the trail so that it draws on top.
        result.sortingOrder = 3;
        result.GetComponentInChildren<MeshRenderer>().sortingOrder = 4;
        return result;
    }

    TrailRenderer GetTrailRendererFromPool()
    {
        TrailRenderer result = trailRendererPool.Get();
        // Returned trails were detached from the marker and had their children hidden, so both are
        // restored here. The enabled flag follows the current visibility choice.
        result.transform.parent = pitchCurveTransf;
        result.transform.localPosition = Vector3.zero;
        result.enabled = pitchTrailVisible;
        result.gameObject.SetActive(true);
        for (int i = 0; i < result.transform.childCount; i++)
        {
            result.transform.GetChild(i).gameObject.SetActive(true);
        }
        return result;
    }

    void ReturnTrailRendererToPool(TrailRenderer tr)
    {
        tr.gameObject.SetActive(false);
        trailRendererPool.Return(tr);
    }

    IEnumerator ReturnTrailRendererToPoolDelayed(TrailRenderer tr)
    {
        // Waits the trail's own fade time so that it has vanished before it is deactivated and
        // reused.
        yield return new WaitForSeconds(tr.time);
        ReturnTrailRendererToPool(tr);
    }

    void QuantizePitchCurve()
    {
        for (int i = 0; i < voiceEvaluationState.latestPitchCurvePointsMidi.Length; i++)
        {
            voiceEvaluationState.latestPitchCurvePointsMidi[i] = (float)
                NormalizedSigmoidMap(voiceEvaluationState.latestPitchCurvePointsMidi[i], SigmoidCropAbs);
        }
    }

    const float SigmoidCropAbs = 6f;

    /// <summary>
    /// Keeps the whole-note part and pushes the fraction through a sigmoid rescaled to run from 0
    /// to 1. Example with parameter 6: 60.3 gives sigmoid(-2.4) ≈ 0.0832, normalized to ≈ 0.081, so
    /// the result is ≈ 60.081. 60.5 stays at 60.5, and whole numbers map to themselves, so the
    /// curve stays continuous while values bunch near whole notes.
    /// </summary>
    double NormalizedSigmoidMap(double spn, double sigmoidParameter)
    {
        double xSigCropLower = Sigmoid(-sigmoidParameter);
        double xSigCropUpper = Sigmoid(sigmoidParameter);
        double spnFloored = Math.Floor(spn);
        double rescaledPosInNote = spn - spnFloored - 0.5;

        // Cropping pitchCurve to range of [-1, 1]
        double sigmoidProcessed = Sigmoid(rescaledPosInNote * 2 * sigmoidParameter);

        double normSigReturn = spnFloored +
            (sigmoidProcessed - xSigCropLower) / (xSigCropUpper - xSigCropLower);

        return normSigReturn;

    }

    double Sigmoid(double x)
    {
        // Standard logistic function, 0.5 at x = 0.
        return 1.0 / (1.0 + Math.Exp(-x));
    }
}

using System;
using MusicRepresentations;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Moves the 3D camera along X with playback and maps MIDI notes to Y positions around the exercise
/// center note.
/// </summary>
public class VoiceCameraController : MonoBehaviour
{
    /// <summary>
    /// Z position for normal lyrics on one line.
    /// </summary>
    public const float NormalLyricsOnOneLineZPos = -10f;

    private const float LookAheadCameraOffset = 0.2f;

    [SerializeField]
    private MGP3DCameraRotator mgp3DCameraRotator;

    [SerializeField]
    private Camera mgpCamera;

    [SerializeField]
    private Transform ball;

    [SerializeField]
    private Transform main3DCameraTransform;

    [SerializeField]
    private PlaybackTimeTo3DVoicePositionMapper timeToPositionMapper;

    /// <summary>
    /// Vertical center of the minimap.
    /// </summary>
    public static readonly float MinimapOffsetY = 3f * VoiceBlocks.HalfNoteStepInCoordinates;

    private TimeSpan playbackPosition;
    private IVoiceNoteHelper voiceNoteHelper;
    private float cameraPositionLookaheadPositionOffset;
    private bool cameraStopped;

    /// <summary>
    /// Exercise center note.
    /// </summary>
    private int? exerciseCenterNote;

    [Inject]
    public void Initialize(IVoiceNoteHelper voiceNoteHelper)
    {
        this.voiceNoteHelper = voiceNoteHelper;
    }

    private void Awake()
    {
        // Uses voiceNoteHelper, so Initialize must have been injected before Awake. AddTo(this)
        // ends the subscription when this component's GameObject is destroyed.
        voiceNoteHelper.CenterNoteChanged.Subscribe(UpdateExerciseCenterNote).AddTo(this);
    }

    private void Start()
    {
        SetCameraLookAhead();
    }

    /// <summary>
    /// Update exercise center note.
    /// </summary>
    /// <param name="exerciseCenterNote">Exercise center note.</param>
    private void UpdateExerciseCenterNote(int? exerciseCenterNote)
    {
        // A null value never clears the stored center note, so the last known center stays in use.
        if (exerciseCenterNote.HasValue)
        {
            this.exerciseCenterNote = exerciseCenterNote.Value;
        }
    }

    /// <summary>
    /// Get note vertical position for specified midi note.
    /// </summary>
    /// <param name="midiNote">Midi note.</param>
    /// <returns>Note vertical position.</returns>
    public float GetNoteVerticalPosition(int midiNote)
    {
        if (!exerciseCenterNote.HasValue)
        {
            // Fetched lazily when no change has arrived yet. If this is still null, Value below
            // throws.
            exerciseCenterNote = voiceNoteHelper.GetCenterNote();
        }

        int? verticalOffset = midiNote - exerciseCenterNote;
        // The center note sits at MinimapOffsetY. For example, with note 62 and center 60, Y = 2 *
        // step + 3 * step = 5 * step.
        return (verticalOffset.Value * VoiceBlocks.HalfNoteStepInCoordinates) + MinimapOffsetY;
    }

    /// <summary>
    /// Set playback position for camera movement.
    /// </summary>
    /// <param name="playbackPosition">Playback position.</param>
    public void SetPlaybackPosition(TimeSpan playbackPosition)
    {
        this.playbackPosition = playbackPosition;
    }

    /// <summary>
    /// Get 3D camera tilt angle.
    /// </summary>
    /// <returns>Tilt angle in degrees.</returns>
    public float GetCameraTiltAngleDegrees()
    {
        return mgp3DCameraRotator.TiltAngleDegrees;
    }

    /// <summary>
    /// Get field of view.
    /// </summary>
    /// <returns>Field of view in degrees.</returns>
    public float GetFieldOfView()
    {
        return mgpCamera.fieldOfView;
    }

    /// <summary>
    /// Get aspect ratio.
    /// </summary>
    /// <returns>Aspect ratio.</returns>
    public float GetAspectRatio()
    {
        return mgpCamera.aspect;
    }

    /// <summary>
    /// Get camera distance.
    /// </summary>
    /// <returns>Camera distance.</returns>
    private float GetCameraDistance()
    {
        return mgp3DCameraRotator.CameraDistance;
    }

    /// <summary>
    /// Get camera reference.
    /// </summary>
    /// <returns>Camera reference.</returns>
    public Camera GetCameraRef()
    {
        return mgpCamera;
    }

    /// <summary>
    /// Get world width of the screen.
    /// </summary>
    /// <returns>World width in units.</returns>
    private float GetScreenWorldWidth()
    {
        // The viewport edges x = 0 and x = 1 are taken at the rotator's camera distance, so this
        // is the visible width at that depth. Abs makes the result independent of direction.
        Vector3 firstPoint = mgpCamera.ViewportToWorldPoint(new Vector3(0, 0, GetCameraDistance()));
        Vector3 secondPoint = mgpCamera.ViewportToWorldPoint(new Vector3(1, 0, GetCameraDistance()));
        return Math.Abs(secondPoint.x - firstPoint.x);
    }

    /// <summary>
    /// Set camera movement enabled, disabled.
    /// </summary>
    /// <param name="cameraStopped">If camera should be stopped.</param>
    public void SetCameraStopped(bool cameraStopped)
    {
        this.cameraStopped = cameraStopped;
    }

    /// <summary>
    /// Update camera movement.
    /// </summary>
    private void Update()
    {
        // While stopped the camera keeps its last X. SetPlaybackPosition still updates the stored
        // position.
        if (cameraStopped)
        {
            return;
        }

        SetCameraToPlaybackPosition(TimeSpan.Zero);
    }

    /// <summary>
    /// Set initial position of the camera.
    /// </summary>
    public void SetCameraInitialPosition()
    {
        // This uses the ball's X directly, without the look-ahead offset.
        SetCameraPositionX(ball.localPosition.x);
    }

    /// <summary>
    /// Set camera position to specific playback position plus <paramref name="playbackPositionOffset"/>.
    /// </summary>
    /// <param name="playbackPositionOffset">Playback position offset.</param>
    public void SetCameraToPlaybackPosition(TimeSpan playbackPositionOffset)
    {
        float desiredCameraPosition = timeToPositionMapper.GetPosition(playbackPosition + playbackPositionOffset);
        // The camera is shifted ahead of playback so upcoming notes are visible.
        SetCameraPositionX(desiredCameraPosition + cameraPositionLookaheadPositionOffset);
    }

    /// <summary>
    /// Set new camera X position.
    /// </summary>
    /// <param name="newPositionX">New X position.</param>
    private void SetCameraPositionX(float newPositionX)
    {
        main3DCameraTransform.SetLocalPositionX(newPositionX);
    }

    /// <summary>
    /// Set camera look ahead.
    /// </summary>
    private void SetCameraLookAhead()
    {
        // This is 30% of the visible width, for example 20 units gives 6. It is computed once in
        // Start, so later FOV, aspect or distance changes are not reflected.
        float lookAheadOffset = 0.3f * GetScreenWorldWidth();
        cameraPositionLookaheadPositionOffset = lookAheadOffset;
    }
}

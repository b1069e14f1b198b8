using System;
using UnityEngine;

/// <summary>
/// Rotates the camera of MGP to change player's perspective to the current exercise.
/// </summary>
public class MGP3DCameraRotator : MonoBehaviour
{
    public event Action<float> OnMainGameplayCameraTiltChanged;

    [SerializeField]
    private Transform cameraTransform;

    [SerializeField]
    private Vector3 lookAtTarget;

    [SerializeField]
    private float distance;

    float tiltAngleDegrees = 0;
    /// <summary>
    /// How much the camera is rotated around the X axis (i.e. how much the notes fly towards the player).
    /// </summary>
    public float TiltAngleDegrees
    {
        get { return tiltAngleDegrees; }
        private set
        {
            // Fires only on an actual change, so reapplying the same notation raises no event.
            if (value != tiltAngleDegrees)
            {
                tiltAngleDegrees = value;
                if (OnMainGameplayCameraTiltChanged != null)
                {
                    OnMainGameplayCameraTiltChanged(tiltAngleDegrees);
                }
            }
        }
    }

    /// <summary>
    /// Height of the camera above its target; the voice view looks straight down on the notes.
    /// </summary>
    public float VoiceCameraDistance
    {
        get { return cameraTransform.localPosition.y; }
    }

    /// <summary>
    /// Default is the gameplay view of the current notation; RecordingWithWebcam is the view while a
    /// webcam viewer is on screen (WebCamViewerManager switches between them).
    /// </summary>
    public enum CameraMode
    {
        Default,
        RecordingWithWebcam
    }

    public CameraMode CurrentCameraMode { get; private set; }

    void Awake()
    {
        if (cameraTransform == null)
        {
            cameraTransform = transform;
        }
        // Applied before subscribing, so the camera matches the current notation from the start.
        SetCameraPosition();
        NotationSettings.OnNotationChanged += SetCameraPosition;
    }

    private void OnDestroy()
    {
        NotationSettings.OnNotationChanged -= SetCameraPosition;
    }

    /// <summary>
    /// Keeps the mode the camera is in. No other camera placement is known for recording, so both
    /// modes place the camera as the current notation says; animated and time are not used.
    /// </summary>
    public void SetCameraMode(CameraMode mode, bool animated, float time)
    {
        CurrentCameraMode = mode;
        SetCameraPosition();
    }

    /// <summary>
    /// Width and height of the area the camera sees on the plane at localZ in front of it (local to
    /// the camera, where the webcam viewer sits): the orthographic size, or the view cone's section
    /// at that depth.
    /// </summary>
    public Vector2 CalculateAvailableSizeAtZPlane(float localZ)
    {
        Camera cam = GetComponent<Camera>();
        float height = cam.orthographic
            ? 2f * cam.orthographicSize
            : 2f * localZ * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        return new Vector2(height * cam.aspect, height);
    }

    /// <summary>
    /// Applies gameplay camera transformations according to the currently selected exercise.
    /// </summary>
    public void SetCameraPosition()
    {
        // Read from this GameObject even when cameraTransform points to another object.
        Camera cam = GetComponent<Camera>();
        // TabAndStaff uses a straight-down orthographic view at 90°. Other notations use a 45°
        // perspective view.
        if (NotationSettings.CurrentVisibleNotations == NotationSettings.VisibleNotations.TabAndStaff)
        {
            lookAtTarget = new Vector3(0, 0, 2.5f);
            distance = 37;
            TiltAngleDegrees = 90;
            cam.orthographic = true;
            cam.orthographicSize = 8;
        }
        else
        {
            lookAtTarget = new Vector3(0, 1, 1.5f);
            distance = 35;
            TiltAngleDegrees = 45;
            cam.orthographic = false;
        }

        cameraTransform.localEulerAngles = new Vector3(tiltAngleDegrees, 0, 0);

        float tiltAngleRadians = tiltAngleDegrees * Mathf.Deg2Rad;
        // Places the camera on a circle of radius distance around lookAtTarget in the Y-Z plane.
        // At 45° and 35 units, y and -z are about 24.7 before the target offset.
        float cameraZ = Mathf.Cos(tiltAngleRadians) * distance;
        float cameraY = Mathf.Sin(tiltAngleRadians) * distance;
        // x keeps its current value, because both targets have x = 0.
        Vector3 cameraPosition = cameraTransform.localPosition;
        cameraPosition.y = cameraY;
        cameraPosition.z = -cameraZ;
        cameraTransform.localPosition = cameraPosition + lookAtTarget;
    }
}

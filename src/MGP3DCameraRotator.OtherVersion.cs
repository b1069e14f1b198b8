/*
 * Places and tilts a gameplay camera around a target point based on the current instrument and
 * visible notation, and redoes this whenever the static notation-changed event fires.
 * SetCameraPosition picks a target, a distance and a tilt, rotates the camera to that tilt, and
 * puts it on a circle of that radius around the target in the local Y-Z plane. VoiceCameraDistance
 * does the same placement at a fixed 90 degree tilt. Start calls SetCameraPosition, and its
 * non-voice branch reads the injected notation state, so injection has to happen first.
 */
using UnityEngine;
using Zenject;

public class MGP3DCameraRotator : MonoBehaviour
{
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private Vector3 lookAtTarget;
    [SerializeField] private float distance;

    private float tiltAngleDegrees;

    public float TiltAngleDegrees
    {
        get { return tiltAngleDegrees; }
        private set
        {
            // Equal values are ignored, so repeated layout passes at the same tilt raise no tilt
            // event.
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

    public event System.Action<float> OnMainGameplayCameraTiltChanged;

    private Privaren.ExerciseNotation.NotationState notationState;

    [Inject]
    public void Initialize( Privaren.ExerciseNotation.NotationState notationState )
    {
        this.notationState = notationState;;
    }

    void Start()
    {
        if( cameraTransform == null )
        {
            cameraTransform = transform;
        }

        SetCameraPosition();
        // The event is static, so OnDestroy removes this subscription; otherwise the handler would
        // still run on a destroyed component.
        Privaren.ExerciseNotation.ExerciseNotationEditor.OnNotationChanged += SetCameraPosition;
    }

    void OnDestroy()
    {
        Privaren.ExerciseNotation.ExerciseNotationEditor.OnNotationChanged -= SetCameraPosition;
    }

    public float VoiceCameraDistance
    {
        get
        {
            // At the 90 degree tilt the setter uses, the sine is 1 and the target is zero, so y
            // equals the distance last assigned.
            return cameraTransform.localPosition.y;
        }

        set
        {
            this.lookAtTarget = Vector3.zero;
            this.TiltAngleDegrees = 90;
            float tilt = TiltAngleDegrees * Mathf.Deg2Rad;
            float z = Mathf.Cos( tilt ) * value;
            float y = Mathf.Sin( tilt ) * value;
            Vector3 cameraPosition = cameraTransform.localPosition;
            cameraPosition.y = y;
            cameraPosition.z = -z;
            cameraTransform.localPosition = cameraPosition + this.lookAtTarget;
        }
    }

    public void SetCameraPosition()
    {
        // The Camera comes from this object, which may not be the object that owns cameraTransform
        // when one is assigned.
        Camera cameraComponent = GetComponent<Camera>();

        if( ProfileManager.CurrentInstrument == Instrument.VOICE )
        {
            lookAtTarget = Vector3.zero;
            distance = 64;
            this.TiltAngleDegrees = 90;
            cameraComponent.orthographic = false;
        }
        else if( notationState.CurrentVisibleNotations == Privaren.ExerciseNotation.ExerciseNotationEditor.Notations.TabAndStaff )
        {
            lookAtTarget = new Vector3(0.0f, 0.0f, 2.5f);
            distance = 37.0f;

            this.TiltAngleDegrees = 90;
            cameraComponent.orthographic = true;
            cameraComponent.orthographicSize = 8.0f;
        }
        else
        {
            lookAtTarget = new Vector3(0.0f, 1.0f, 1.5f);
            distance = 35.0f;

            // Guitar Tab View
            this.TiltAngleDegrees = 45;
            cameraComponent.orthographic = false;
        }


        cameraTransform.localEulerAngles = new Vector3(this.TiltAngleDegrees, 0.0f, 0.0f);

        // Positioning the camera slightly above the stage.
        float tilt = this.TiltAngleDegrees * Mathf.Deg2Rad;
        // Example: tilt 45 and distance 35 give y and z of about 24.75, so with target (0, 1, 1.5)
        // the camera sits at about (x, 25.75, -23.25) and looks down at 45 degrees; x keeps its
        // current value.
        float z = Mathf.Cos(tilt) * distance;
        float y = Mathf.Sin(tilt) * distance;

        Vector3 cameraPosition = cameraTransform.localPosition;
        cameraPosition.y = y;
        cameraPosition.z = -z;
        cameraTransform.localPosition = cameraPosition + lookAtTarget;
    }
}

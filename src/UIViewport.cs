using UnityEngine;

/// <summary>
/// This script can be attached to a camera and it will fit the camera's viewport to the screen area
/// spanned by the topLeft and bottomRight transforms, as seen from the source camera.
/// </summary>

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour {
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;
    
    private Camera mCam;

    void Start () {

        mCam = GetComponent<Camera>();

        if (sourceCamera == null)
        {
            sourceCamera = Camera.main;
        }
    }

    void LateUpdate () {

        if (topLeft != null && bottomRight != null)
        {
            Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
            Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

            // Viewport origin is bottom-left, so y comes from bottomRight. On a 1000x500 screen,
            // tl (100,400) and br (600,100) give x 0.1, y 0.2, w 0.5, h 0.6.
            Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
            // Scaling by the rect height keeps world units per pixel the same as at full screen
            // height.
            float s = fullSize * rect.height;

            if (rect != mCam.rect) mCam.rect = rect;
            if (mCam.orthographicSize != s) mCam.orthographicSize = s;
        }
    }
}

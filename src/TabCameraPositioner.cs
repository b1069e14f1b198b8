/*
 * Scrolls the editor camera horizontally by moving the anchored x of its RectTransform, kept
 * between 0 and a right limit taken from the exercise's total length. ScrollByDeltaX applies drag
 * input and marks a drag until EndScrollDrag is called. During a drag, Update estimates velocity;
 * afterwards it keeps gliding the camera at that velocity as it decays each frame. LateUpdate
 * records the frame's final x and raises ScrollChanged when the camera moved. InjectDependencies
 * must run before any other member, since every position read goes through cameraRect.
 */
using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Performes operations with a camera of the music editor.
/// </summary>
public class TabCameraPositioner : MonoBehaviour
{
    #region [Events]

    public static event Action ScrollChanged;

    #endregion

    #region [Private Members]

    private CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;
    private Func<float> xScaleMethod;

    private RectTransform tabEditorCanvasRect;
    private Camera tabCanvasCamera;
    private RectTransform cameraRect;

    private bool isInertiaEnabled = true;
    /// <summary>
    /// Fraction of velocity left after one second: 0.04 keeps 4%, and at 60 fps each frame
    /// multiplies it by about 0.948.
    /// </summary>
    private float decelerationRate = 0.04f;

    private bool isDragging;
    private Tween inertiaTweener;
    
    private float previousCameraXPos;
    private float velocity;

    #endregion

    #region [Public Methods]

    public void Update()
    {
        if (!isDragging && isInertiaEnabled)
        {
            // Raising the rate to the frame time makes the decay independent of frame rate.
            velocity *= Mathf.Pow(decelerationRate, Time.deltaTime);

            // Below 1 unit per second the glide stops outright instead of creeping on.
            if (Mathf.Abs(velocity) < 1f)
            {
                velocity = 0f;
            }

            SetScrollPositionX(CameraAnchoredPositionX + (velocity*Time.deltaTime));
        }

        if (isDragging && isInertiaEnabled)
        {
            // previousCameraXPos holds the x stored by the last LateUpdate, so this is the
            // distance dragged this frame divided by its duration.
            float newVelocity = (CameraAnchoredPositionX - previousCameraXPos) / Time.deltaTime;
            // Smooths the estimate; at 60 fps the new sample gets about a sixth of the weight.
            velocity = Mathf.Lerp(velocity, newVelocity, Time.deltaTime * 10f);
        }
    }

    public void LateUpdate()
    {
        // Inform scroll changed for updating the ruler and grid positions - keep early so that trigger will inform the listeners at the end of frame
        if (CameraAnchoredPositionX != previousCameraXPos && ScrollChanged != null)
        {
            ScrollChanged();
        }

        // Stored after the check so the next frame compares against this frame's final position.
        previousCameraXPos = CameraAnchoredPositionX;
    }

    public void InjectDependencies(Camera camera, RectTransform editorCanvasRect, 
        CoordsToExerciseTimeConverter converter, Func<float> getXScale)
    {
        coordsToExerciseTimeConverter = converter;
        xScaleMethod = getXScale;

        tabEditorCanvasRect = editorCanvasRect;
        tabCanvasCamera = camera;
        cameraRect = tabCanvasCamera.GetComponent<RectTransform>();
    }

    public float GetScreenCenterPositionXFromScrollPositionX()
    {
        return CameraAnchoredPositionX;
    }

    public float GetScreenLeftEdgePositionXFromScrollPositionX()
    {
        // With a view 800 wide and the camera at 1000, the left edge is 600 and the right edge
        // 1400.
        return CameraAnchoredPositionX - (GetActualResolutionWidth() / 2f);
    }

    public float GetScreenRightEdgePositionXFromScrollPositionX()
    {
        return CameraAnchoredPositionX + (GetActualResolutionWidth() / 2f);
    }

    public void SetScrollPositionByScreenLeftEdgeX(float position)
    {
        // Turns a left edge into a centre: 600 with an 800-wide view gives 1000.
        SetScrollPositionX(position + GetActualResolutionWidth() / 2f);
    }

    public void SetScrollPositionX(float position)
    {
        float leftEdgeScreenThreshold = 0;

        // the left edge of the last exercise + one note space
        float rightEdgeScreenThreshold = (float)coordsToExerciseTimeConverter.GetTotalLength() + TabEditorUtility.NotationObjectCtrlMarginWidth;
        // The centre may go no further right than a third of the view width short of the limit;
        // length 2000 plus margin and a 900-wide view allow up to 1700 plus margin.
        float rightEdgeActualThreshold = rightEdgeScreenThreshold - GetActualResolutionWidth()/3f;

        bool isMovingLeft = position < CameraAnchoredPositionX;
        bool isMovingRight = position > CameraAnchoredPositionX;

        // Clamping happens only in the direction of travel, and a position equal to the current
        // one changes nothing.
        if (isMovingLeft)
        {
            cameraRect.anchoredPosition = new Vector2(position >= leftEdgeScreenThreshold ? position : leftEdgeScreenThreshold, 0);
        } else if (isMovingRight)
        {
            cameraRect.anchoredPosition = new Vector2(position <= rightEdgeActualThreshold ? position : rightEdgeActualThreshold, 0);
        }
    }

    public void ScrollByDeltaX(float deltaXInPixels)
    {
        // Stays true until EndScrollDrag, which keeps Update sampling velocity instead of gliding.
        isDragging = true;
        float leftEdgeScreenThreshold = 0;

        // the left edge of the last exercise + one note space
        float rightEdgeScreenThreshold = (float)coordsToExerciseTimeConverter.GetTotalLength() + TabEditorUtility.NotationObjectCtrlMarginWidth;
        float rightEdgeActualThreshold = GetScreenRightEdgePositionXFromScrollPositionX();

        // Positive deltas lower x: delta 20 with scale 1.5 takes 200 to 170.
        float nextCameraPositionX = CameraAnchoredPositionX - deltaXInPixels * xScaleMethod();

        // Move right if free space availible
        if (deltaXInPixels > 0 && nextCameraPositionX >= leftEdgeScreenThreshold)
        {
            cameraRect.anchoredPosition = new Vector2(nextCameraPositionX, 0);
        }

        // Move left
        if (deltaXInPixels < 0 && rightEdgeActualThreshold <= rightEdgeScreenThreshold)
        {
            cameraRect.anchoredPosition = new Vector2(nextCameraPositionX, 0);
        }
    }

    public float CameraAnchoredPositionX
    {
        get { return cameraRect.anchoredPosition.x; }
    }

    public void StopScrollInertia()
    {
        if (inertiaTweener != null)
        {
            inertiaTweener.Kill();
            inertiaTweener = null;
        }
    }

    public float GetActualResolutionWidth()
    {
        float width = ExtensionMethods.RectTransformExtensions.GetViewWidth(tabEditorCanvasRect);

        return width;
    }

    public void EndScrollDrag()
    {
        isDragging = false;
    }

    #endregion
}

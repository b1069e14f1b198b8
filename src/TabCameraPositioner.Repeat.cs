/*
 * Scrolls the tab editor horizontally by moving the camera's anchored x between 0 and the
 * exercise's x-extent plus a margin. Drags move the camera through ScrollByDeltaX, and Update
 * tracks a smoothed velocity while dragging so the view keeps gliding after EndScrollDrag.
 * LateUpdate raises ScrollChanged whenever x moved since the last frame and records the position
 * that the next velocity is measured from. InjectDependencies must run before any scrolling.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class TabCameraPositioner : MonoBehaviour
{
  public float CameraAnchoredPositionX { get { return cameraRect.anchoredPosition.x; }}

  CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;
  Func<float> xScaleMethod;
  RectTransform tabEditorCanvasRect;
  Camera tabCanvasCamera;
  RectTransform cameraRect;

  bool isDragging = false;

	Tween inertiaTweener;

	public static event Action ScrollChanged;

	bool isInertiaEnabled = true;
  float decelerationRate = 0.04f;
  float previousCameraXPos = 0f;
  float velocity = 0f;

	// Update is called once per frame
	public void Update ()
	{
		if (!isDragging && isInertiaEnabled)
		{
			// Pow(0.04, dt) makes the decay independent of frame rate, leaving 4% of the velocity
			// per second; for example, 500 units/s becomes 20 after one second, and anything below
			// 1 stops outright.
			velocity *= Mathf.Pow(decelerationRate, Time.deltaTime);
			if(Mathf.Abs(velocity) < 1)
			{
				velocity = 0;
			}

			SetScrollPositionX(CameraAnchoredPositionX + velocity * Time.deltaTime);
		}

    if(isDragging && isInertiaEnabled)
    {
		  // previousCameraXPos holds last frame's position from LateUpdate, so this is the drag
		  // speed in units per second, blended into velocity at rate dt*10.
		  float dragVelocity = (CameraAnchoredPositionX  - previousCameraXPos) / Time.deltaTime;
      velocity = Mathf.Lerp(velocity, dragVelocity, Time.deltaTime * 10f);
    }
  }

  public void LateUpdate()
	{
		if (CameraAnchoredPositionX != previousCameraXPos && ScrollChanged != null)
		{
			ScrollChanged();
		}

		previousCameraXPos = CameraAnchoredPositionX;
  }

  public void InjectDependencies(
    Camera argTabCanvasCamera,
    RectTransform argTabEditorCanvasRect,
    CoordsToExerciseTimeConverter argCoordsToExerciseTimeConverter,
    Func<float> argXScaleMethod)
  {
    coordsToExerciseTimeConverter = argCoordsToExerciseTimeConverter;
    xScaleMethod = argXScaleMethod;
    tabEditorCanvasRect = argTabEditorCanvasRect;
    tabCanvasCamera = argTabCanvasCamera;
    cameraRect = tabCanvasCamera.GetComponent<RectTransform>();
  }

  public float GetScreenCenterPositionXFromScrollPositionX()
  {
    return CameraAnchoredPositionX;
  }

  public float GetScreenLeftEdgePositionXFromScrollPositionX()
  {
    // The edges lie half the view width on either side of the center; for example, x 500 with
    // width 800 gives edges at 100 and 900.
    return CameraAnchoredPositionX - (GetActualResolutionWidth() / 2);
  }

  public float GetScreenRightEdgePositionXFromScrollPositionX()
  {
    return CameraAnchoredPositionX + (GetActualResolutionWidth() / 2);
  }

  public void SetScrollPositionByScreenLeftEdgeX(float argX)
  {
    SetScrollPositionX(argX + GetActualResolutionWidth() / 2);
  }

  public void SetScrollPositionX(float argX)
  {
    float leftBound = 0;
    float rightBound = coordsToExerciseTimeConverter.GetExerciseDurationTimeOnXAxis() + TabEditorConstants.NotationObjectCtrlMarginWidth;
    // Leftward moves need the target x to be at least 0, while rightward moves need the current
    // right edge, before moving, to be within the right bound; a target equal to the current x
    // changes nothing.
    float rightEdge = GetScreenRightEdgePositionXFromScrollPositionX();

    if(argX < CameraAnchoredPositionX && argX >= leftBound)
    {
      cameraRect.anchoredPosition = new Vector2(argX, 0);
    }

    if (argX > CameraAnchoredPositionX && rightEdge <= rightBound)
    {
      cameraRect.anchoredPosition = new Vector2(argX, 0);
    }
  }

  public void ScrollByDeltaX(float argDeltaX)
  {
    isDragging = true;

    float leftBound = 0;
    float rightBound = coordsToExerciseTimeConverter.GetExerciseDurationTimeOnXAxis() + TabEditorConstants.NotationObjectCtrlMarginWidth;
    float rightEdge = GetScreenRightEdgePositionXFromScrollPositionX();

    // A positive delta moves the camera left, scaled by xScaleMethod; for example, delta 10 with
    // scale 2 moves x from 300 to 280.
    float x = CameraAnchoredPositionX - argDeltaX * xScaleMethod();
    if (argDeltaX > 0 && x >= leftBound)
    {
      cameraRect.anchoredPosition = new Vector2(x, 0);
    }

    if (argDeltaX < 0 && rightEdge <= rightBound)
    {
      cameraRect.anchoredPosition = new Vector2(x, 0);
    }
  }

  public void StopScrollInertia()
  {
    if(inertiaTweener != null)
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
}

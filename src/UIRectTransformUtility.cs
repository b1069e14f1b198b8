using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class UIRectTransformUtility
{
	/// <summary>
	/// This function just alters vector3 component values
	/// </summary>
	private static Vector3 ReturnModifiedVectorThree(Vector3 vec, int index, float val)
	{
		// Vector3 is a struct, so this edits a copy that the caller must assign back. An index
		// outside 0..2 makes the Vector3 indexer throw.
		vec[index] = val;
		return vec;
	}

	/// <summary>
	/// Alters localPosition.x of a transform, cheaper and faster than manipulating transform.localPosition
	/// </summary>
	public static void SetLocalPositionX(this Transform transform, float value)
	{
		transform.SetSpecificPosition(0, value);
	}

	/// <summary>
	/// Alters localPosition.y of a transform, cheaper and faster than manipulating transform.localPosition
	/// </summary>
	public static void SetLocalPositionY(this Transform transform, float value)
	{
		transform.SetSpecificPosition(1, value);
	}

	/// <summary>
	/// Alters localPosition.z of a transform, cheaper and faster than manipulating transform.localPosition
	/// </summary>
	public static void SetLocalPositionZ(this Transform transform, float value)
	{
		transform.SetSpecificPosition(2, value);
	}

	/// <summary>
	/// Sets localEulerAngles.z of a transform (its rotation in the plane of the UI), keeping x and y.
	/// </summary>
	public static void SetZRotation(this Transform transform, float degrees)
	{
		Vector3 angles = transform.localEulerAngles;
		angles.z = degrees;
		transform.localEulerAngles = angles;
	}

	/// <summary>
	/// This function just alters localPosition component values
	/// </summary>
	/// <param name="index"> index of vector 0 - Vector.x, 1 - Vector.y, 2 - Vector.z</param>
	private static void SetSpecificPosition(this Transform transform, int index, float val)
	{
		// localPosition returns a copy, so the whole vector is reassigned.
		transform.localPosition = ReturnModifiedVectorThree(transform.localPosition, index, val);
	}

	/// <summary>
	/// Alters localScale.x of a transform, cheaper and faster than manipulating transform.LocalScale
	/// </summary>
	public static void SetLocalScaleX(this Transform transform, float value)
	{
		transform.SetSpecificScale(0, value);
	}

	/// <summary>
	/// Alters localScale.y of a transform, cheaper and faster than manipulating transform.LocalScale
	/// </summary>
	public static void SetLocalScaleY(this Transform transform, float value)
	{
		transform.SetSpecificScale(1, value);
	}

	/// <summary>
	/// Alters localScale.z of a transform, cheaper and faster than manipulating transform.localScale
	/// </summary>
	public static void SetLocalScaleZ(this Transform transform, float value)
	{
		transform.SetSpecificScale(2, value);
	}

	/// <summary>
	/// This function just alters localScale component values
	/// </summary>
	/// <param name="index"> index of vector 0 - Vector.x, 1 - Vector.y, 2 - Vector.z</param>
	private static void SetSpecificScale(this Transform transform, int index, float val)
	{
		transform.localScale = ReturnModifiedVectorThree(transform.localScale, index, val);
	}

	/// <summary>
	/// Alters localEulerAngles.x of a transform, cheaper and faster than manipulating transform.localEulerAngles
	/// </summary>
	public static void SetLocalEulerAnglesX(this Transform transform, float value)
	{
		// localEulerAngles is read back from the rotation, so the other two components can return
		// as different but equivalent angles, for example 270 instead of -90.
		transform.localEulerAngles = ReturnModifiedVectorThree(transform.localEulerAngles, 0, value);
	}


	/// <summary>
	/// Alters localEulerAngles.y of a transform, cheaper and faster than manipulating transform.localEulerAngles
	/// </summary>
	public static void SetLocalEulerAnglesY(this Transform transform, float value)
	{
		transform.localEulerAngles = ReturnModifiedVectorThree(transform.localEulerAngles, 1, value);
	}

	/// <summary>
	/// Alters localEulerAngles.z of a transform, cheaper and faster than manipulating transform.localEulerAngles
	/// </summary>
	public static void SetLocalEulerAnglesZ(this Transform transform, float value)
	{
		transform.localEulerAngles = ReturnModifiedVectorThree(transform.localEulerAngles, 2, value);
	}

	/// <summary>
	/// Grabs all the relevant transform data from another transform and applies them to this transform
	/// </summary>
	public static void SetTransformData(this Transform transform1, Transform transform, bool matchParent = true)
	{
		if (matchParent)
		{
			// The parent is set first because SetParent keeps the world pose. A reparent after the
			// copies below would alter the copied local values.
			transform1.SetParent(transform.parent);
		}

		transform1.localPosition = transform.localPosition;
		transform1.localScale = transform.localScale;
		transform1.localEulerAngles = transform.localEulerAngles;
	}

	/// <summary>
	/// Alters pivot.x of a recttransform, cheaper and faster than manipulating recttransform.pivot
	/// </summary>
	public static void SetPivotX(this RectTransform transform, float value)
	{
		Vector2 pivot = transform.pivot;
		pivot.x = value;
		transform.pivot = pivot;
	}

	/// <summary>
	/// Alters pivot.y of a recttransform, cheaper and faster than manipulating recttransform.pivot
	/// </summary>
	public static void SetPivotY(this RectTransform transform, float value)
	{
		Vector2 pivot = transform.pivot;
		pivot.y = value;
		transform.pivot = pivot;
	}

	/// <summary>
	/// Used to set pivot to a specific position while maintaining recttransform position
	/// </summary>
	public static void SetPivotWithoutDisplacement(this RectTransform transform, Vector2 newPivot)
	{
		// The offset uses local scale but not rotation. Example: width 100, scale 1 and a pivot
		// moving from 0.5 to 0 in x give a shift of 50, so localPosition.x drops by 50 and the
		// rect stays put.
		Vector2 size = transform.rect.size;
		Vector3 deltaPos = transform.localScale;
		Vector2 deltaPivot = transform.pivot - newPivot;

		Vector3 changeValue = new Vector3(deltaPivot.x * size.x * deltaPos.x, deltaPivot.y * size.y * deltaPos.y);
		transform.pivot = newPivot;
		transform.localPosition -= changeValue;

	}

	/// <summary>
	/// Modifies RectTransform sizeDelta.x, cheaper and faster than using RectTransform.sizeDelta.x
	/// </summary>
	public static void SetSizeDeltaX(this RectTransform transform, float value)
	{
		transform.sizeDelta = new Vector2(value, transform.sizeDelta.y);
	}

	/// <summary>
	/// Modifies RectTransform sizeDelta.y, cheaper and faster than using RectTransform.sizeDelta.y
	/// </summary>
	public static void SetSizeDeltaY(this RectTransform transform, float value)
	{
		transform.sizeDelta = new Vector2(transform.sizeDelta.x, value);
	}

	/// <summary>
	/// returns RectTransform sizeDelta.x
	/// </summary>
	public static float GetSizeDeltaX(this RectTransform transform)
	{
		return transform.sizeDelta.x;
	}

	/// <summary>
	/// returns RectTransform sizeDelta.y
	/// </summary>
	public static float GetSizeDeltaY(this RectTransform transform)
	{
		return transform.sizeDelta.y;
	}

	/// <summary>
	/// Modifies RectTransform anchoredPosition.x, cheaper and faster than using RectTransform.anchoredPosition.x
	/// </summary>
	public static void SetAnchoredPositionX(this RectTransform transform, float value)
	{
		transform.anchoredPosition = new Vector2(value, transform.anchoredPosition.y);
	}

	/// <summary>
	/// Modifies RectTransform anchoredPosition.y, cheaper and faster than using RectTransform.anchoredPosition.y
	/// </summary>
	public static void SetAnchoredPositionY(this RectTransform transform, float value)
	{
		transform.anchoredPosition = new Vector2(transform.anchoredPosition.x, value);
	}

	/// <summary>
	/// Grabs all the relevant transform data from another recttransform and applies them to this recttransform
	/// </summary>
	public static void SetRectTransformData(this RectTransform transform, RectTransform transform1)
	{
		// Anchors are not copied, so the result matches the source only when both share the same
		// anchors.
		transform.anchoredPosition3D = transform1.anchoredPosition3D;
		transform.offsetMax = transform1.offsetMax;
		transform.offsetMin = transform1.offsetMin;
		transform.sizeDelta = transform1.sizeDelta;
	}

	/// <summary>
	/// Sees whether the passed recttransform is in the current canvases field of view
	/// </summary>
	/// <param name="rectTransform">the rect transform to be observed</param>
	/// <param name="vector2">the vector 2 the observed transforms position will be compared to</param>
	/// <param name="vector3">needed to store the values</param>
	/// <param name="axis">set to zero to observe x axis</param>
	public static bool IsInCameraView(this RectTransform rectTransform, ref Vector2 vector2, ref Vector3[] vector3, int axis = 1)
	{
		// vector2 caches the last position on the chosen axis, and vector3 (at least four long)
		// keeps the corners. The caller must pass the same pair for the same rect on every call.
		// Corners are refetched only when that position changes, so a size, scale or other-axis
		// change keeps stale corners. A zero position with a fresh zero cache never fetches them.
		if (vector2[axis] != rectTransform.position[axis])
		{
			rectTransform.GetWorldCorners(vector3);
			vector2[axis] = rectTransform.position[axis];
		}

		float max = vector3[0][axis];
		float min = vector3[0][axis];
		for (int i = 1; i < 4; ++i)
		{
			if (vector3[i][axis] > max)
			{
				max = vector3[i][axis];
			}
			else if (vector3[i][axis] < min)
			{
				min = vector3[i][axis];
			}
		}

		// World corners are compared with screen pixels, which holds where world units are pixels,
		// such as on a Screen Space - Overlay canvas. Returns true when any part of the span
		// overlaps 0 to the screen size.
		return max > 0 && min < (axis == 0 ? Screen.width : Screen.height);
	}

    /// <summary>
    /// True when any corner of this rect lies inside the other rect scaled by scale. A partial
    /// overlap counts; covering the other rect without a corner inside it does not.
    /// </summary>
    public static bool ContainsRectTransform(this RectTransform rectTransform, RectTransform otherTransform, float scale = 1f)
    {
        Vector3[] otherCorners = new Vector3[4];
        Rect otherRect = otherTransform.ToRect(scale);
        rectTransform.GetWorldCorners(otherCorners);
        foreach (var corner in otherCorners)
        {
            if (otherRect.Contains(corner))
                return true;
        }

        return false;
    }

    public static Rect ToRect(this RectTransform rectTransform, float scale = 1f)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        // Starts at the bottom-left world corner but takes its size from the local rect, so scale
        // must stand in for any world scaling; rotation is ignored.
        return new Rect(corners[0], new Vector2(rectTransform.rect.size.x, rectTransform.rect.size.y) * scale);
    }
}

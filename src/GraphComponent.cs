using UnityEngine;

/// <summary>
/// Encapsulates basic statistics graph component.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public abstract class GraphComponent : MonoBehaviour
{
	protected RectTransform RectTransform
	{
		get
		{
			// This is null if transform is not a RectTransform; RequireComponent adds one.
			return transform as RectTransform;
		}
	}
}

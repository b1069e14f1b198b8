/*
 * Lets a type expose the RectTransform it is laid out with.
 */
using UnityEngine;

public interface IHasRectTransform
{
	RectTransform RectTransform { get; }
}

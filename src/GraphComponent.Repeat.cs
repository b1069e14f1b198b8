/*
 * Base for graph UI parts, exposing their required RectTransform directly.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public abstract class GraphComponent : MonoBehaviour
{
    protected RectTransform RectTransform { get { return (RectTransform) transform; } }
}

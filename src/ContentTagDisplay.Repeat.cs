/*
 * Stores a content tag type on a scene object.
 */
using UnityEngine;

public class ContentTagDisplay : MonoBehaviour
{
    public ContentTagType TagType;
}

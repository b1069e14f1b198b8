using UnityEngine;

public class EditorTabEvent : MonoBehaviour
{
}

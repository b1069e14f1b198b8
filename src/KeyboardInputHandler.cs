using UnityEngine;

/// <summary>
/// Handles the computer keyboard for the app; made by the start sequence under the start object.
/// The kept files call none of its members yet.
/// </summary>
public class KeyboardInputHandler : MonoBehaviour
{
}

using UnityEngine;

/// <summary>
/// Decides when the app asks the player to rate it; made by the start sequence under the start
/// object. The kept files call none of its members yet.
/// </summary>
public class RateGate : MonoBehaviour
{
}

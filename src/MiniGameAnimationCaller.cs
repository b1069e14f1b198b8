using UnityEngine;
using UnityEngine.UI;
using JsonFx.Json;

public class MiniGameAnimationCaller : MonoBehaviour
{
    public static event ChordChangeEventHandler OnChangeChord;
    public delegate void ChordChangeEventHandler();

    /// <summary>
    /// Raises the static event, so subscribers hear it from any instance that calls this method.
    /// </summary>
    public void ChangeChord_CalledFromAnimation()
    {
        // With no subscribers the event is null, and invoking it would throw.
        if (OnChangeChord != null)
            OnChangeChord();
    }   
}

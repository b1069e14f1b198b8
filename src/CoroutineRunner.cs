/// <summary>
/// The shared behaviour that runs coroutines for objects that are not behaviours themselves or
/// may be destroyed before their coroutine ends; PrivarenInitializer creates it at start.
/// </summary>
public class CoroutineRunner : SingletonBehaviour<CoroutineRunner>
{
    /// <summary>Runs the action once, after the given seconds of game time.</summary>
    public UnityEngine.Coroutine WaitForSecondsAndExecute(float seconds, System.Action action)
    {
        return StartCoroutine(WaitAndExecute(seconds, action));
    }

    private System.Collections.IEnumerator WaitAndExecute(float seconds, System.Action action)
    {
        yield return new UnityEngine.WaitForSeconds(seconds);
        action();
    }
}

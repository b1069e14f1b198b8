using UnityEngine;

/*
 * Usage:
 * In Unity Editor, select the Animation component of the desired GameObject and make sure it has a valid animation assigned to it.
 * Add a new animation event to the animation, by assigning a value for the "Function" field of the event.
 * For example, if the "Function" field has a value of "TestCallback", Then code in YourClass.cs would be:
 * public class YourClass: MonoBehaviour {
 *	...
 *	void TestCallback() {
 *		// ...
 *	}
 *	...
 * }
*/
public class AnimationEventCallback : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent onFinishedEvent;

	/// <summary>
	/// Unity calls this by name from an animation event whose Function field is
	/// "OnAnimationFinished", so it may stay private.
	/// </summary>
	private void OnAnimationFinished() {
        onFinishedEvent.Invoke();
	}
}

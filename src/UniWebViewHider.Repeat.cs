/*
 * Hides the stored web view when the application pauses and shows it again on resume, without a
 * transition edge and with a 0.4 s duration; SetView must be called before the first pause event.
 */
using UnityEngine;

public class UniWebViewHider : MonoBehaviour
{
	private UniWebView uniWebView;

	public void SetView(UniWebView uniWebView)
	{
		this.uniWebView = uniWebView;
	}

	private void OnApplicationPause(bool isApplicationPaused)
	{
		HandleViewOnApplicationBackground(isApplicationPaused);
	}

	private void HandleViewOnApplicationBackground(bool isGoingToBackground)
	{
		Debug.Log("UniWebViewHider.HandleViewOnApplicationBackground, going to background = " + isGoingToBackground);
		if (isGoingToBackground)
		{
			uniWebView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
		}
		else
		{
			uniWebView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
		}
	}
}

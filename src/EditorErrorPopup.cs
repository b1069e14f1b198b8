using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a popup for showing error messages
/// </summary>
public class EditorErrorPopup : MonoBehaviour
{
	// Variables
	private GameObject errorIcon;
	private Text errorText;
	private CanvasGroup canvasGroup;
	private float tweenDuration = 0.2f;
	private float closeDuration = 0.2f;

	#region Unity events

	/// <summary>
	/// Disabling the popup, including by disabling a parent, destroys it, so an instance cannot be
	/// hidden and shown again.
	/// </summary>
	private void OnDisable()
	{
		Destroy(gameObject);
	}

	private void Awake()
	{
		canvasGroup = gameObject.GetComponent<CanvasGroup>();
		// Children are found by name, so renaming them in the prefab breaks Awake.
		GameObject errorTextRoot = transform.Find("EditorErrorElementRoot").gameObject;

		errorText = errorTextRoot.transform.Find("EditorErrorText").GetComponent<Text>();
		errorIcon = errorTextRoot.transform.Find("EditorErrorIcon").gameObject;
	}

	#endregion

	/// <summary>
	/// Displays the error icon.
	/// </summary>
	/// <param name="showIcon">If set to <c>true</c> show icon.</param>
	public void ShowIcon(bool showIcon)
	{
		if (errorIcon != null)
		{
			errorIcon.SetActive(showIcon);
		}
	}

	/// <summary>
	/// Shows the error notification.
	/// </summary>
	/// <param name="notification">Notification.</param>
	public void ShowNotification(string notification)
	{
		errorText.text = notification.ToUpper();
		// The close timer starts now, alongside the fade-in, so the 3 seconds include the 0.2 s
		// fade.
		canvasGroup.DOFade(1f, tweenDuration).OnComplete(BounceIcon);
		StartCoroutine(WaitAndClose());
	}

	/// <summary>
	/// Perform the tween animation for icon bounce.
	/// </summary>
	private void BounceIcon()
	{
		// A hidden icon gets no bounce.
		if (errorIcon == null || errorIcon.activeSelf == false)
		{
			return;
		}

		errorIcon.transform.DOPunchScale(new Vector3(0.2f, 0.2f), tweenDuration, 10, 1f);
	}

	/// <summary>
	/// Waits for specific duration and then closes down the error popup.
	/// </summary>
	/// <returns>Yield time</returns>
	private IEnumerator WaitAndClose()
	{
		yield return new WaitForSeconds(3f);

		// The object is destroyed after closeDuration. Because this equals tweenDuration, the
		// fade-out finishes first; a shorter closeDuration would cut it off.
		canvasGroup.DOFade(0f, tweenDuration);
		yield return new WaitForSeconds(closeDuration);
		Destroy(gameObject);
	}
}

/*
 * Shows a quiz answer's question and info text in an animated panel when MiniGameButtons raises
 * its event. It broadcasts static show and hide events for other components. A restart from the
 * pause menu hides the panel without playing the animation.
 */
using UnityEngine;
using System.Collections;
using GameContent;

public class MiniGameDescription : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel textLabel;
	public Animation descriptionAnimation;

	public delegate void DescriptionEvent();
	public static event DescriptionEvent OnDescriptionShow;
	public static event DescriptionEvent OnDescriptionHide;
	public static event DescriptionEvent OnDescriptionHide_Buttons;

	void Awake()
	{
		MiniGameButtons.OnButtons_ShowDescription += SetText;
		PauseMenuPage.OnRestart_Pressed += HideItImmediately;
	}

	void OnDestroy()
	{
		MiniGameButtons.OnButtons_ShowDescription -= SetText;
		PauseMenuPage.OnRestart_Pressed -= HideItImmediately;
	}

	public void SetText(QuizAnswer answer) //called from MiniGameButtons
	{
		//Print the text and title and run the show animation
		gameObject.SetActive(true);
		titleLabel.text = answer.question;
		textLabel.text = answer.info;
		descriptionAnimation.Play("ShowDescription");

		if(OnDescriptionShow != null)
			OnDescriptionShow();
	}

	/// <summary>
	/// OnDescriptionHide fires at once, while OnDescriptionHide_Buttons waits for DisableIt.
	/// </summary>
	public void OkPressed()
	{
		descriptionAnimation.Play("HideDescription");

		if(OnDescriptionHide != null)
			OnDescriptionHide();

		StartCoroutine(DisableIt());
	}

	IEnumerator DisableIt()
	{
		// The 0.25 s wait lets the hide animation play before the object is deactivated.
		yield return new WaitForSeconds(0.25f);

		if (OnDescriptionHide_Buttons != null)
			OnDescriptionHide_Buttons();

		descriptionAnimation.Stop();
		gameObject.SetActive(false);
	}

	public void HideItImmediately()
	{
		gameObject.SetActive(false);
	}
}

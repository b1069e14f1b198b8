/*
 * Switches between a pressable next button and an instruction label. A good evaluation from
 * MiniGameRecord shows and animates the button, while a new tablature or sheet hides it and sets
 * the label text for the current instrument. A press raises the static OnPressed event once per
 * activation and is ignored while any menu is open.
 */
using UnityEngine;

public class MiniGameNextButton : MonoBehaviour
{
	public GameObject button;
	public GameObject text;
	public UILabel label;
	public Animation buttonAnimation;

	private bool pressed = false;

	public delegate void OnNextButtonPressed();
	public static event OnNextButtonPressed OnPressed;

	private void Awake()
	{
		MiniGameRecord.OnEvaluatedGood += ActivateButton;
		MiniGameGeneralLogic.OnNewTablature += DeactivateButton;
		MiniGameGeneralLogic.OnNewSheet += DeactivateButton;
	}

	private void OnDestroy()
	{
		MiniGameRecord.OnEvaluatedGood -= ActivateButton;
		MiniGameGeneralLogic.OnNewTablature -= DeactivateButton;
		MiniGameGeneralLogic.OnNewSheet -= DeactivateButton;
	}
	
	public void Init()
	{
		// Passing false routes to DeactivateButton, so the button starts hidden with the
		// instruction text showing.
		ActivateButton(false);
	}

	public void ButtonPressed()
	{
		if(MiniGameMenus.IsAnyMenuActive)
			return;

		// The flag stops repeated taps from raising OnPressed more than once; only
		// DeactivateButton clears it.
		if(!pressed)
		{
			pressed = true;

			if (OnPressed != null)
				OnPressed();
		}
	}

	public void ChangeAnimation()
	{
		buttonAnimation.Play("ButtonAnimation");
	}

	public void ActivateButton(bool isGoodAnswer)
	{
		if(isGoodAnswer)
			ActivateButton();
		else
			DeactivateButton();
	}

	public void ActivateButton()
	{
		text.SetActive(false);
		button.SetActive(true);
		buttonAnimation.Play();
	}

	public void DeactivateButton()
	{
		pressed = false;

		if(MiniGameMain.syllabus == Instrument.guitar)
		{
			label.text = "PLAY IT ON YOUR GUITAR";
		}	
		else if(MiniGameMain.syllabus == Instrument.Piano)
		{
			label.text = "PLAY IT ON YOUR PIANO";
		}
		else if(MiniGameMain.syllabus == Instrument.ukulele)
		{
			label.text = "PLAY IT ON YOUR UKULELE";
		}	
		else if(MiniGameMain.syllabus == Instrument.Bass)
		{
			label.text = "PLAY IT ON YOUR BASS";
		}
		else
		{
			label.text = "PLAY IT";
		}

		text.SetActive(true);
		button.SetActive(false);
		buttonAnimation.Stop();
		// Stopping mid-clip leaves whatever scale the animation reached, so the scale is reset to
		// keep the next activation from starting shrunk or enlarged.
		buttonAnimation.transform.localScale = Vector3.one;
	}
}

/*
 * A toggle button that shows one of two images by state and raises OnSelected only when the state
 * actually changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionButton : MonoBehaviour
{
	public event EventHandler OnSelected;

	[SerializeField]
	Text labelText;

	[SerializeField]
	protected Image defaultImage;

	[SerializeField]
	protected Image selectedImage;

	bool selected;

	public bool Selected
	{
		get
		{
			return selected;
		}

		set
		{
			// Assigning the current value is a no-op, so no event fires.
			if (selected != value)
			{
				selected = value;
				defaultImage.gameObject.SetActive(!selected);
				selectedImage.gameObject.SetActive(selected);

				if (OnSelected != null)
				{
					OnSelected(this, EventArgs.Empty);
				}
			}
		}
	}

	public void OnSelect()
	{
		Selected = !Selected;
	}

	public string Label
	{
		get
		{
			return labelText.text;
		}

		set
		{
			labelText.text = value;
		}
	}
}

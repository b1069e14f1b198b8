/*
 * Toggle button with a label; changing Selected swaps the default and selected images and raises
 * OnSelected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionButton : MonoBehaviour
{
	public event EventHandler OnSelected;

	[SerializeField]
	private Text labelText;

	[SerializeField]
	protected Image defaultImage;
	[SerializeField]
	protected Image selectedImage;

	private bool selected;

	public bool Selected
	{
		get
		{
			return this.selected;
		}
		set
		{
			// Only a real change swaps images and raises OnSelected; assigning the current value
			// does nothing.
			if (this.selected != value)
			{
				this.selected = value;
				this.defaultImage.gameObject.SetActive(!this.selected);
				this.selectedImage.gameObject.SetActive(this.selected);

				if (OnSelected != null)
				{
					this.OnSelected(this, EventArgs.Empty);
				}
			}
		}
	}

	public string Label
	{
		get
		{
			return this.labelText.text;
		}

		set
		{
			this.labelText.text = value;
		}
	}

	public void OnSelect()
	{
		this.Selected = !this.Selected;
	}
}

/*
 * An instrument tile in a student invite form that toggles its selection on click and tints its
 * icon to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class StudentInviteFormInstrument : MonoBehaviour
{
	bool selected;
	public Image Icon;
	public Text Name;
	public Color SelectedColor;

	public void Initialize(Instrument instrument)
	{
		this.Instrument = instrument;

		Icon.sprite = SingletonBehaviour<InstrumentIconMap>.Instance.GetIcon(instrument);
		Name.text = instrument.ToString();
	}

	public Instrument Instrument { get; private set; }

	public bool Selected
	{
		get { return selected; }
		private set
		{
			// The color is updated only on a real change: SelectedColor when selected, white
			// otherwise.
			if (value != selected)
			{
				selected = value;
				Icon.color = selected ? SelectedColor : Color.white;
			}
		}
	}

	public void OnClick()
	{
		Selected = !Selected;
	}
}

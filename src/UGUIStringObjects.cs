using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Use this class to draw tuner strings on UGUI canvas.
/// </summary>
public class UGUIStringObjects : StringObjects
{
	/// <summary>
	/// Thickness of string.
	/// </summary>
	private float stringThickness;

	/// <summary>
	/// Cached rectangle transform of String's container. It's rect property used to calculate strings positions.
	/// </summary>
	private RectTransform rectTrans;

	/// <summary>
	/// Layout used to arrange strings in their parent (this).
	/// </summary>
	private VerticalLayoutGroup vLayout;

	/// <summary>
	/// Prototype of string. All new strings will be cloned from this prototype, so setup your UI for single string
	/// and StringObjects component creates all of them.
	/// </summary>
	public GameObject StringProto;

	/// <summary>
	/// Update number of strings.  This used to called when some instrument selected.
	/// </summary>
	public override void SetStringCount(int stringCount)
	{
		// Init rereads sizes on every call, so layout changes since the last call are picked up.
		Init();
		StringCount = stringCount;

		// calculate in-between string space.
		float paddingSize = vLayout.padding.bottom + vLayout.padding.top;
		// The height left after string thickness and padding is split into StringCount - 1 gaps;
		// height 300, thickness 10, padding 20 and 6 strings give (300 - 60 - 20) / 5 = 44.
		DistanceBetweenStrings = (rectTrans.rect.height - stringThickness * StringCount - paddingSize) / (StringCount - 1);
		vLayout.spacing = DistanceBetweenStrings;

		// The copies from an earlier call are destroyed; string 0 is the prototype itself.
		if (stringObjects != null)
		{
			for (int i = 1; i < stringObjects.Length; ++i)
			{
				if (stringObjects[i] != null)
					Destroy(stringObjects[i]);
			}
		}
		stringObjects = new GameObject[StringCount];
		// The prototype itself serves as string 0, so only StringCount - 1 clones are made.
		stringObjects[0] = StringProto;
		for (int i = 1; i < StringCount; ++i)
		{
			stringObjects[i] = Instantiate(StringProto) as GameObject;
			stringObjects[i].transform.SetParent(this.transform, false); // must set parent after spacing is set.
		}

		// Every string starts hidden until SetStringColor draws it.
		for (int i = 0; i < StringCount; ++i)
		{
			ClearString(i);
		}
	}

	/// <summary>
	/// Not show one string.
	/// </summary>
	/// <param name="stringIndex">The index of string we'd like to clear.</param>
	public override void ClearString(int stringIndex)
	{
		// all strings share same parent Canvas, so hiding Image in the Canvas will affect other strings.
		// To solve problem, We walk around to just disable the constantly drawing.
		GetString(stringIndex).GetComponent<Image>().enabled = false;
	}

	/// <summary>
	/// Set a specified string with new color.
	/// </summary>
	/// <param name="stringIndex">The index of string we'd like to draw.</param>
	/// <param name="color">The color for string.</param>
	public override void SetStringColor(int stringIndex, Color color)
	{
		// Indexes outside 0..StringCount-1 are ignored.
		if (stringIndex < 0 || stringIndex >= StringCount)
			return;

		// get Image componnet of this String ant set new color.
		Image image = GetString(stringIndex).GetComponent<Image>();
		image.color = color;

		// must runtime enable the Image component, because we just constantly disable the Imag in ClearString()
		image.enabled = true;
	}

	/// <summary>
	/// Initialize internal private variables.
	/// </summary>
	private void Init()
	{
		rectTrans = GetComponent<RectTransform>();
		vLayout = GetComponent<VerticalLayoutGroup>();
		stringThickness = StringProto.GetComponent<RectTransform>().rect.height;
	}
}

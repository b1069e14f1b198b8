/*
 * Lays out a set of string images in a vertical layout group. The spacing is computed so that the
 * strings, each as tall as the prototype, plus the group's top and bottom padding, exactly fill
 * this object's rect height. SetStringCount rebuilds the objects, reusing the prototype as string
 * 0, and hides every one. SetStringColor then tints and shows a single string.
 */
using UnityEngine;
using UnityEngine.UI;

public class UGUIStringObjects : StringObjects
{
	public GameObject StringProto;

    float stringThickness;
	RectTransform rectTrans;
	VerticalLayoutGroup vLayout;

	public override void SetStringCount(int amount)
	{
		// The components and the prototype's height are read again on every call, so they reflect
		// the current rect sizes.
		Init();

		StringCount = amount;
		float verticalPadding = vLayout.padding.bottom + vLayout.padding.top;
		// The remaining height is shared among the StringCount-1 gaps: height 200, padding 10+10,
		// five strings 4 high gives (200-20-20)/4 = 40.
		DistanceBetweenStrings = (rectTrans.rect.height - StringCount * stringThickness - verticalPadding)/(StringCount-1);
		vLayout.spacing = DistanceBetweenStrings;
		// The copies from an earlier call are destroyed; string 0 is the prototype itself.
		if(stringObjects != null)
		{
			for(int i = 1; i < stringObjects.Length; i++)
			{
				if(stringObjects[i] != null) Destroy(stringObjects[i]);
			}
		}
		stringObjects = new GameObject[StringCount];
		stringObjects[0] = StringProto;
		for(int i = 1; i < StringCount; i++)
		{
			stringObjects[i] = Instantiate(StringProto);
			stringObjects[i].transform.SetParent(transform, false);
		}

		for(int i = 0; i < StringCount; i++)
		{
			ClearString(i);
		}
	}

	public override void ClearString(int stringIndex)
	{
		GetString(stringIndex).GetComponent<Image>().enabled = false;
	}

	public override void SetStringColor(int stringIndex, Color color)
	{
		// Indexes outside the current count are ignored rather than thrown on.
		if(stringIndex < 0 || stringIndex >= StringCount) return;

		Image img = GetString(stringIndex).GetComponent<Image>();
		img.color = color;
		img.enabled = true;
	}

	void Init()
	{
		rectTrans = GetComponent<RectTransform>();
		vLayout = GetComponent<VerticalLayoutGroup>();

		stringThickness = StringProto.GetComponent<RectTransform>().rect.height;
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a grid division as a rational number
///  E.g: 2/4, 4/4 etc
/// </summary>
[System.Serializable]
public class GridDivision
{
	public int Nominator;
	public int Denominator;

	public GridDivision(int nominator, int denominator)
	{
		Nominator = nominator;
		Denominator = denominator;
	}

	/// <summary>
	/// Gets the grid Division in this format:  2/4 where 2 is nominator, 4 is denominator
	/// </summary>
	/// <returns>The as Text.</returns>
	public string GetAsText()
	{
		// The fraction is not reduced: 2/4 prints as "2/4".
		return Nominator + "/" + Denominator;
	}

	/// <summary>
	/// Gets the grid division as float
	/// </summary>
	/// <returns>The as float.</returns>
	public float GetAsFloat()
	{
		// The value is in quarter notes: 1/8 gives 0.5, 1/4 gives 1 and 4/4 gives 4. A zero
		// denominator gives infinity, or NaN when both parts are zero.
		return ((float)Nominator / (float) Denominator)  * 4;
	}
}

/// <summary>
/// Represents button that used for setting the grid division in editor.
/// </summary>
public class GridDivisionButton : MonoBehaviour
{
	// Variables
	public GridDivision GridDivision;

	// Editor Variables
	[SerializeField]
	private Text buttonText;


	/// <summary>
	/// Gets or sets the label.
	/// </summary>
	/// <value>The label.</value>
	public string Label
	{
		get
		{
			return buttonText.text;
		}
		set
		{
			buttonText.text = value;
		}
	}

}

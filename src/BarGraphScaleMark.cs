using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component encapsulting the bar graph scale mark.
/// </summary>
public class BarGraphScaleMark : GraphComponent
{
	[SerializeField]
	private Text label;

	/// <summary>
	/// Gets or sets the label.
	/// </summary>
	/// <value>The label.</value>
	public string Label
	{
		get
		{
			return label.text;
		}

		set
		{
			label.text = value;
		}
	}

	/// <summary>
	/// Gets or sets the position.
	/// </summary>
	/// <value>The position.</value>
	public Vector2 Position
	{
		get
		{
			return RectTransform.anchoredPosition;
		}

		set
		{
			RectTransform.anchoredPosition = value;
		}
	}

	/// <summary>
	/// Gets or sets the Y position.
	/// </summary>
	/// <value>The Y position.</value>
	public float AnchoredPositionY
	{
		get
		{
			return Position.y;
		}

		set
		{
			// Only the Y coordinate changes; the prefab's X offset is kept. The scale marks move
			// along the bar axis only.
			Position = new Vector2(Position.x, value);
		}
	}

	/// <summary>
	/// Gets or sets the X position.
	/// </summary>
	/// <value>The X position.</value>
	public float AnchoredPositionX
	{
		get
		{
			return Position.x;
		}

		set
		{
			// Only the X coordinate changes; the prefab's Y offset is kept.
			Position = new Vector2(value, Position.y);
		}
	}
}

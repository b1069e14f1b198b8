using UnityEngine;

/// <summary>
/// Data for a bar graph.
/// </summary>
public class BarGraphData
{
	/// <summary>
	/// Leaves Value at 0 and Label, Color and Annotation at null.
	/// </summary>
	public BarGraphData()
	{
	}

	/// <summary>
	/// This gives an empty label, whereas Plot with a short labels array passes null.
	/// </summary>
	public BarGraphData(float value) : this(value, string.Empty)
	{
	}

	public BarGraphData(float value, string label) : this(value, label, null, null)
	{
	}

	public BarGraphData(float value, string label, Color? color) : this(value, label, color, null)
	{
	}

	public BarGraphData(float value, string label, string annotation) : this(value, label, null, annotation)
	{
	}

	public BarGraphData(float value, string label, Color? color, string annotation)
	{
		Value = value;
		Label = label;
		Color = color;
		Annotation = annotation;
	}

	/// <summary>
	/// Gets the annotation.
	/// </summary>
	/// <value>The annotation.</value>
	public virtual string Annotation { get; protected set; }

	/// <summary>
	/// Gets the value.
	/// </summary>
	/// <value>The value.</value>
	public virtual float Value { get; protected set; }

	/// <summary>
	/// Gets or sets the label.
	/// </summary>
	/// <value>The label.</value>
	public string Label { get; set; }

	/// <summary>
	/// Gets or sets the color.
	/// </summary>
	/// <value>The color.</value>
	public Color? Color { get; set; }

	public void LabelFormat(string format, params object[] args)
	{
		// The current label fills {0} in the format. For example, the label "Run" with the format
		// "{0}!" becomes "Run!".
		object[] all = new object[(args == null ? 0 : args.Length) + 1];
		all[0] = Label;
		if (args != null)
			args.CopyTo(all, 1);
		Label = string.Format(format, all);
	}
}

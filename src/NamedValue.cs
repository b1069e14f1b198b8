/// <summary>
/// A value paired with a name.
/// </summary>
public class NamedValue
{
    /// <summary>
    /// Creates a named value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="name">The name of the value.</param>
    public NamedValue(object value, string name)
    {
        // Both are set only here. Value is untyped, so readers must cast it to whatever type was
        // stored.
        Value = value;
        Name = name;
    }

    /// <summary>
    /// The value.
    /// </summary>
    public object Value { get; private set; }
    /// <summary>
    /// The name of the value.
    /// </summary>
    public string Name { get; private set; }
}

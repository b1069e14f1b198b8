/// <summary>
/// Adds nothing to BindableInt; in the shown code it only gives each type argument its own class.
/// </summary>
public class BindableReferenceType<T> : BindableInt
{
    public BindableReferenceType()
    {}
}

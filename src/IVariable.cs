/// <summary>
/// A remotely tuned variable as the debug variables page lists it: its name, its default and current
/// values as text, and a local override that can be cleared.
/// </summary>
public interface IVariable
{
    string Name { get; }
    bool IsOverridingValue { get; }
    string GetValueString();
    string GetDefaultValueString();
    void ClearValueOverride();
}

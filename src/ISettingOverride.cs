/// <summary>
/// A named setting whose value override can be enabled or cleared, read as strings.
/// </summary>
public interface ISettingOverride
{
	string Name { get; }
	bool IsOverridingValue { get; }
	void EnableValueOverride();
	void ClearValueOverride();
	string GetValueString();
	string GetDefaultValueString();
}

/*
 * Wraps a Leanplum variable with a local override. While the flag is set, Value returns the stored
 * value instead of the SDK value, and each wrapper registers itself in LeanplumVariableRegistry
 * when it is built.
 */
using UniRx;

public class VariableOverride<T> : IVariable
{
	public bool IsOverridingValue { get; private set; }

	public T Value => IsOverridingValue ? overrideValue : variable.Value;

	public string Name => variable.Name;

	LeanplumSDK.Variable<T> variable;
	T overrideValue;

	public VariableOverride(LeanplumSDK.Variable<T> variable)
	{
		this.variable = variable;
		LeanplumVariableRegistry.AllVariables.Add(this);
	}

	public static implicit operator T(VariableOverride<T> varOverride)
	{
		return varOverride.Value;
	}

	public void SetValueOverride(T value)
	{
		IsOverridingValue = true;
		overrideValue = value;
		LeanplumVariableSynchronizer.Tick();
	}

	public void EnableValueOverride()
	{
		// Stores the current value as the override and triggers a Tick.
		SetValueOverride(Value);
	}

	public void ClearValueOverride()
	{
		// Does not call Tick, so VariablesChanged subscribers are not told that the value
		// reverted.
		IsOverridingValue = false;
	}

	public string GetValueString()
	{
		return Value.ToString();
	}

	public string GetDefaultValueString()
	{
		return variable.GetDefaultValue().ToString();
	}
}

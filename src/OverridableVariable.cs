/// <summary>
/// Wraps a LeanplumSDK variable so that a local value can replace it. Value returns the override
/// while IsOverridingValue is set and the variable's own value otherwise, and the implicit
/// conversion reads Value. Each instance adds itself to VariableDeclarations.AllVariables. Setting
/// an override calls LeanplumVariableSynchronizer.Tick. EnableValueOverride freezes the current
/// value as the override, and clearing keeps the stored value but stops using it.
/// </summary>
public class OverridableVariable<T> : IVariable
{
    public bool IsOverridingValue { get; private set; }
    private LeanplumSDK.Variable<T> variable;
    private T overrideValue;
    public OverridableVariable(LeanplumSDK.Variable<T> sourceVariable)
    {
        variable = sourceVariable;
        VariableDeclarations.AllVariables.Add(this);
    }

    public T Value => IsOverridingValue ? overrideValue : variable.Value;
    public string Name => variable.Name;

    public static implicit operator T(OverridableVariable<T> overridableVariable)
    {
        return overridableVariable.Value;
    }

    public void SetValueOverride(T value)
    {
        IsOverridingValue = true;
        overrideValue = value;
        LeanplumVariableSynchronizer.Tick();
    }

    public void EnableValueOverride()
    {
        SetValueOverride(Value);
    }

    public void ClearValueOverride()
    {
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

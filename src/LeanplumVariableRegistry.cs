using System.Collections.Generic;

/// <summary>Every remotely tuned variable created so far; each adds itself when constructed.</summary>
public static class LeanplumVariableRegistry
{
    public static readonly List<IVariable> AllVariables = new List<IVariable>();

    /// <summary>Drops every local override, so each variable reads its remote value again.</summary>
    public static void Reset()
    {
        foreach (var variable in AllVariables)
            variable.ClearValueOverride();
    }
}

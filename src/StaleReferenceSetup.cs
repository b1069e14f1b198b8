/*
 * Hooks into Unity's test pre-build step with an empty Setup. A private helper returns the value
 * after a named command-line flag, or null when the flag is missing or is the last argument.
 */
using System;
using UnityEngine.TestTools;

public class StaleReferenceSetup : IPrebuildSetup
{
    public void Setup()
    {
    }

    private static string GetCommandLineArgument(string name)
    {
        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == name && args.Length > i + 1)
            {
                return args[i + 1];
            }
        }
        return null;
    }
}

using System;
using UnityEngine;

/// <summary>The app's version (Application.version) as a Version.</summary>
public static class AppVersionInfo
{
    /// <summary>Null when the version text is not of the form "major.minor[.build[.revision]]".</summary>
    public static Version GetVersion()
    {
        try
        {
            return new Version(Application.version);
        }
        catch (ArgumentException)
        {
            return null;
        }
        catch (FormatException)
        {
            return null;
        }
        catch (OverflowException)
        {
            return null;
        }
    }
}

/*
 * Holds a three-part version as an int array. It can be built from numbers or parsed from a
 * separated string, and compares versions part by part from major to build.
 */
using System;
using UnityEngine;

public class VersionNumber
{
    

    public int[] Version { get; private set; }

    public VersionNumber(int major, int minor, int build)
    {
        Version = new int[3]{ major, minor, build };
    }

    public VersionNumber(string versionString, char separator = '.')
    {
        Version = new int[3];
        SetVersionString(versionString, separator);
    }
    
    /// <summary>  
    /// Parses the version string.  
    /// </summary>  
    /// <param name="versionString">  
    /// version xx.xx.xxx  
    /// </param>  
    /// <param name="separator">  
    /// The separator. '.'  
    /// </param>  
    public void SetVersionString(string versionString, char separator = '.')
    {
        ResetVersion();

        if (versionString == null)
        {
            return;
        }

        // Parts beyond the third are ignored, and missing or non-numeric parts stay 0. For
        // example, "1.2.x.9" parses to 1.2.0 and "4" parses to 4.0.0.
        string[] versionStringArray = versionString.Trim().Split(new char[] {separator});

        if (versionStringArray == null || versionStringArray.Length == 0)
        {
            return;
        }

        for (int i = 0, endIndex = Mathf.Min(versionStringArray.Length, Version.Length); i < endIndex; i++)
        {
            int result = 0;
            Version[i] = 0;
            if (int.TryParse(versionStringArray[i], out result))
            {
                Version[i] = result;
            }
        }
    }

    private void ResetVersion()
    {
        for (int i = 0; i < Version.Length; i++)
        {
            Version[i] = 0;
        }
    }
    
    public bool IsEqual(VersionNumber target)
    {
        // Both arrays are compared element by element. A null target throws.
        for (int i = 0; i < Version.Length; i++)
        {
            if (target.Version[i] != Version[i])
            {
                return false;
            }
        }
        return true;
    }
    
    public bool IsGreaterOrEqual(VersionNumber target)
    {
        // The first differing part decides the result. For example, 1.10.0 against 1.9.5 returns
        // true at the second part because 10 > 9, and equal versions return true.
        for (int i = 0; i < Version.Length; i++)
        {
            if (Version[i] > target.Version[i])
            {
                return true;
            }

            if (Version[i] < target.Version[i])
            {
                return false;
            }
        }
        return true;
    }

    public override string ToString()
    {
        return string.Format("{0}.{1}.{2}", Version[0], Version[1], Version[2]);
    }
}

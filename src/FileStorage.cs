/*
 * Wraps file reads, writes and deletes under the app's temporary cache folder, so failures are
 * logged as warnings instead of thrown. Initialize must run before GetCachePath or GetTempPath,
 * since that is where the path is captured. Loading and saving can XOR every byte with the same
 * single-byte key, and applying the key a second time restores the original bytes.
 */
using System;
using System.IO;
using UnityEngine;

public static class FileStorage
{
    private static string cachePath;

    public static void Initialize()
    {
        cachePath = Application.temporaryCachePath;
    }

    public static string GetCachePath()
    {
        return cachePath;
    }

    public static string GetTempPath()
    {
        // Only builds the path; the "tmp" folder is not created here.
        return Path.Combine(FileStorage.GetCachePath(), "tmp");
    }

    public static void DeleteFile(string path)
    {
        // A null path is ignored, and a missing file is not treated as an error.
        if (path == null)
        {
            return;
        }

        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception arg)
        {
            Debug.LogWarning("Catched exception when deleting file: " + path + " Error: " + arg);
        }
    }

    public static byte[] LoadBytes(string path, bool scrambled = false)
    {
        byte[] array;
        try
        {
            array = File.ReadAllBytes(path);
            if (scrambled)
            {
                byte b = 42;
                int i = 0;
                int num = array.Length;
                while (i < num)
                {
                    array[i] = (byte)(array[i] ^ b);
                    i++;
                }
            }
        }
        catch (Exception arg)
        {
            Debug.LogWarning("Catched exception when loading file, cancelling load. file: " + path + " Error: " + arg);
            // Any read failure, including a missing file, returns null to the caller.
            array = null;
        }
        return array;
    }

    public static bool SaveBytes(byte[] data, string path, bool scrambled = false)
    {
        try
        {
            if (scrambled)
            {
                // With scrambling on and null data, nothing is written and the call still returns
                // true.
                if (data != null)
                {
                    byte b = 42;
                    byte[] array = new byte[data.Length];
                    int i = 0;
                    int num = data.Length;
                    while (i < num)
                    {
                        array[i] = (byte)(data[i] ^ b);
                        i++;
                    }
                    // FileMode.Create truncates an existing file, so a save replaces the whole
                    // contents.
                    using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        fileStream.Write(array, 0, array.Length);
                    }
                }
            }
            else
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    fileStream.Write(data, 0, data.Length);
                }
            }
            return true;
        }
        catch (Exception arg)
        {
            Debug.LogWarning("Catched exception saving data to file, cancelling save. file: " + path + " Error: " + arg);
            return false;
        }
    }
}

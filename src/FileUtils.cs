/*
 * Reads, writes and deletes files, catching every exception, logging a warning and returning null
 * or false instead of throwing. Load and save can optionally XOR each byte with one fixed key, so
 * a file saved with encoding is read back correctly only with encoding. Init must run before the
 * cache-path helpers are used.
 */
using System;
using System.IO;
using UnityEngine;

public static class FileUtils
{
  private static string temporaryCachePath;

  public static void Init()
  {
    // Caches the path so later calls don't query Application again; until Init runs,
    // TemporaryCachePath returns null.
    temporaryCachePath = Application.temporaryCachePath;
  }

  public static string TemporaryCachePath()
  {
    return temporaryCachePath;
  }

  public static string TmpFilePath()
  {
    // Path.Combine throws on a null argument, so calling this before Init throws.
    return Path.Combine(TemporaryCachePath(), "tmp");
  }

  public static void DeleteFile(string path)
  {
    // A null path or a missing file is a silent no-op.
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
    catch (Exception e)
    {
      Debug.LogWarning("Catched exception when deleting file: " + path + (e != null ? " Error: " + e.ToString() : string.Empty));
    }
  }

  public static byte[] LoadFile(string path, bool encode = false)
  {
    byte[] data = null;

    try
    {
      data = File.ReadAllBytes(path);

      // The XOR is done in place on the freshly read array; applying the same key twice restores
      // the original bytes.
      if (encode)
      {
        byte key = 42;
        if (data != null)
        {
          for (int it = 0, length = data.Length; it < length; ++it)
          {
            data[it] ^= key;
          }
        }
      }
    }
    catch (Exception e)
    {
      Debug.LogWarning("Catched exception when loading file, cancelling load. file: " + path + (e != null ? " Error: " + e.ToString() : string.Empty));
      // Any read failure, including a missing file, gives null rather than partial data.
      data = null;
    }

    return data;
  }

  public static bool SaveFile(byte[] data, string path, bool encode = false)
  {
    try
    {
      if (encode)
      {
        if (data != null)
        {
          byte key = 42;
          // Encodes into a copy, so the caller's array is left unchanged.
          byte[] encodedData = new byte[data.Length];
          for (int it = 0, length = data.Length; it < length; ++it)
          {
            encodedData[it] = (byte)(data[it] ^ key);
          }
          // FileMode.Create truncates an existing file before writing.
          using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
          {
            output.Write(encodedData, 0, encodedData.Length);
          }
        }
      }
      else
      {
        using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
          output.Write(data, 0, data.Length);
        }
      }

      return true;
    }
    catch (Exception e)
    {
      Debug.LogWarning("Catched exception saving data to file, cancelling save. file: " + path + (e != null ? " Error: " + e.ToString() : string.Empty));
      return false;
    }
  }
}

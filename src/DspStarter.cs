using System;
using UnityEngine;

/// <summary>
/// Starts the DSP side (the native audio engine) at app start, once. Started turns true when the
/// engine exists; the start sequence waits for it before it makes anything that sets song data.
/// A failure to start is logged and leaves Started false.
/// </summary>
public static class DspStarter
{
    public static bool Started { get; private set; }

    public static void Start()
    {
        if (Started)
        {
            return;
        }
        try
        {
            AudioEngine.EnsureInstance();
            Started = true;
            Debug.Log("DSP started");
        }
        catch (Exception exn)
        {
            Debug.LogError("DSP could not be started: " + exn);
        }
    }
}

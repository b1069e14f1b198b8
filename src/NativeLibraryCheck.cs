/*
 * Startup check that the native DSP library loads, plus a popup that reports a failure and then
 * quits the application.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using static PrivarenNative;

internal static class NativeLibraryCheck
{
    [DllImport("Mfplat.dll")]
    [ObfuscationAttribute(Exclude=true)]
    private static extern long MFGetSystemTime();

    public static NativeLibraryCheck.Result CheckLibraries()
    {
        // Both flags start true. Only the DSP probe below can clear one of them, so
        // CanLoadMediaFoundation stays true here.
        NativeLibraryCheck.Result result = new NativeLibraryCheck.Result
        {
            CanLoadDSP = true,
            CanLoadMediaFoundation = true
        };
        try
        {
            // Touching DSPTime.Now forces the native library to be used, and any exception it
            // raises marks the DSP as unavailable.
            DSPTime.Now.GetType();
        }
        catch (Exception)
        {
            result.CanLoadDSP = false;
        }
        return result;
    }

    public static bool ShowProblemIfAny(NativeLibraryCheck.Result checkResult)
    {
        if (!checkResult.IsOk)
        {
            // Returns false after showing the popup and sending the startup report. The quit
            // happens later, when the popup closes.
            GenericChoicePopup.Show("Problem with starting Privaren", "We are not quite sure why this is happening, sorry! Please contact support.", new string[]
            {
                "Contact support"
            }, (Action<int?>)OnProblemPopupClosed, false);
            ErrorReporter.ReportStartupFailure("Unknown issue");
            return false;
        }
        return true;
    }

    private static void OnProblemPopupClosed(int? choice)
    {
        // Choice 0 is the only button, "Contact support". Whatever the choice, including null, the
        // application quits.
        if (choice != null && choice == 0)
        {
            UnityEngine.Application.OpenURL("https://support.example");
        }
        UnityEngine.Application.Quit();
    }

    public struct Result
    {
        public bool CanLoadDSP;

        public bool CanLoadMediaFoundation;

        public bool IsOk
        {
            get
            {
                return this.CanLoadDSP && this.CanLoadMediaFoundation;
            }
        }
    }
}

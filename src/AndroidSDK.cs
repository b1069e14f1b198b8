/*
 * Reads android.os.Build.VERSION.SDK_INT through raw JNI, where "I" is the JNI signature of an int
 * field. Returns null, after logging a warning for exceptions, when the class or field lookup
 * yields a zero handle or a call throws.
 */
using UnityEngine;

public static class AndroidSDK
{
    public static int? Version()
    {
        try
        {
            System.IntPtr version_class = AndroidJNI.FindClass("android/os/Build$VERSION");

            if (System.IntPtr.Zero != version_class)
            {
                var id = AndroidJNI.GetStaticFieldID(version_class, "SDK_INT", "I");

                if (System.IntPtr.Zero != id)
                {
                    var value = AndroidJNI.GetStaticIntField(version_class, id);
                    return value;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Error: GetSDKVersion. " + e);
        }

        return null;
    }
}

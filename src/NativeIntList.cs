using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// Wrapper class for the native interface to C++ one-way linked list. A
// NativeIntList is returned from many native DSP modules as the result of some
// computation, and this wrapper facilitates access to it.

public class NativeIntList
{
    // calls to native DSP module interface
    [DllImport("PrivarenDSP")] static extern void IntListDestroy(System.UIntPtr listHandle);
    /// <summary>
    /// The native count is an int, so it can size the managed list and loop directly.
    /// </summary>
    [DllImport("PrivarenDSP")] static extern int IntListCount(System.UIntPtr listHandle);
    /// <summary>
    /// Indices must stay in 0..count-1, since the native side does no checking.
    /// </summary>
    [DllImport("PrivarenDSP")] static extern int IntListItemAt(System.UIntPtr listHandle, int index); // bounds-unchecked

    // Convert the native list to a managed List<>. Note that this also destroys
    // the native nodes because they are no longer needed and we wish to eliminate
    // the need for explicit memory handling. Neat.
    public static List<int> FromHandle(System.UIntPtr listHandle)
    {
        // The handle is consumed; it must not be used again after this call returns.
        var count = IntListCount(listHandle);

        // Preallocate managed list to avoid incurring copy costs for reallocations
        var values = new List<int>(count);

        // Reads happen before destruction, so every item is copied while the nodes are still
        // valid.
        for (int k = 0; k < count; ++k)
        {
            values.Add(IntListItemAt(listHandle, k));
        }

        // Release the native list
        IntListDestroy(listHandle);

        return values;
    }
}

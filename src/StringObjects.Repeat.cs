/*
 * Base for components that hold one GameObject per instrument string and let subclasses set the
 * count, colour and clearing of strings.
 */
using UniRx;
using UnityEngine;
using Zenject;

public abstract class StringObjects : MonoBehaviour
{
    protected GameObject[] stringObjects;

    public float DistanceBetweenStrings { get; protected set; }

    public int StringCount { get; protected set; }

    public GameObject[] GetGuitarStringObjects() => this.stringObjects;

    public abstract void SetStringCount(int count);

    public abstract void SetStringColor(int stringIndex, Color color);

    public abstract void ClearString(int stringIndex);

    protected GameObject GetString(int stringIndex)
    { 
        //Reverse string indices in mirrored mode
        if (PrivarenSettings.MirroredMode)
        {
            // Mirrored mode flips the index using the current instrument's string count, so with
            // six strings index 0 reads stringObjects[5].
            stringIndex = ProfileManager.CurrentInstrument.GetStringCount() - 1 - stringIndex;
        }
        return stringObjects[stringIndex];

    }
}

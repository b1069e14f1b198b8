/*
 * Base for components that own one GameObject per string; subclasses build them in SetStringCount
 * and colour or clear them by index.
 */
using UnityEngine;

public abstract class StringObjects : MonoBehaviour
{
	public float DistanceBetweenStrings { get; protected set; }

	public int StringCount { get; protected set; }

	protected GameObject[] stringObjects;

	public GameObject[] GetGuitarStringObjects()
	{
		return stringObjects;
	}

	protected GameObject GetString(int stringIndex)
	{
		// In mirrored mode indexes are reversed against the instrument's string count, e.g. 0 of 6
		// maps to 5.
		if (PrivarenSettings.MirroredMode)
		{
			stringIndex = ProfileManager.CurrentInstrument.GetStringCount() - 1 - stringIndex;
		}
		return stringObjects[stringIndex];
	}

	public abstract void SetStringCount(int stringCount);

	public abstract void SetStringColor(int index, Color color);

	public abstract void ClearString(int stringIndex);
}

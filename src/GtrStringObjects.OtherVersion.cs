/*
 * Builds and keeps up the 3D guitar or bass string objects under this transform. SetStringCount
 * destroys the existing strings and spreads the new ones evenly across a 7.2-unit width, centred
 * on zero along local z. It picks each string's prefab, material and thickness from the current
 * instrument and the mirrored-mode setting. Strings get the camera rotator's tilt when they are
 * built and again whenever that tilt changes, and OnStringSpacingChanged listeners are told after
 * each rebuild. Colours go through the cached _Color property id, and white counts as cleared.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GtrStringObjects : StringObjects
{
	public delegate void StringSpacingChangedHandler();

	private const float StringThicknessIncrease = 0.02f;

	private const float fretboardSize = 7.2f;

	public static readonly Color ClearColor = Color.white;

	private int materialColorId;

	public MGP3DCameraRotator CameraTilter;

	public MeshRenderer TrebleStringPrototype;

	public MeshRenderer BassStringPrototype;

	public Material StringMaterial;

	public Material StringBassMaterial;

	public event StringSpacingChangedHandler OnStringSpacingChanged;

	public override void SetStringColor(int stringIndex, Color endColor)
	{
		// Out-of-range indexes are ignored, and GetString applies the mirrored mapping after this
		// check.
		if (stringIndex < 0 || stringIndex >= base.StringCount)
		{
			return;
		}
		Renderer component = GetString(stringIndex).GetComponent<Renderer>();
		// Reading renderer.material gives this renderer its own material instance, so only this
		// string changes colour.
		component.material.SetColor(materialColorId, endColor);
	}

	public override void ClearString(int stringIndex)
	{
		SetStringColor(stringIndex, ClearColor);
	}

	public float GetDistanceBetweenStrings(int endStringIndex, int startStringIndex)
	{
		return GetDistanceBetweenObjects(stringObjects[endStringIndex], stringObjects[startStringIndex]);
	}

	/// <summary>
	/// Adds the gap between the first two strings to the outer span, so the width includes one
	/// extra spacing. With six strings at spacing 1.2, this gives 6.0 + 1.2 = 7.2. At least two
	/// strings are needed.
	/// </summary>
	public float GetStringsSpanWidth()
	{
		return Mathf.Abs(stringObjects[0].transform.position.z - stringObjects[base.StringCount - 1].transform.position.z) + Mathf.Abs(stringObjects[0].transform.position.z - stringObjects[1].transform.position.z);
	}

	public override void SetStringCount(int stringCount)
	{
		// Rebuilds only when the count changes, so the same count keeps the existing strings and
		// their colours.
		if (stringCount != base.StringCount)
		{
			GameObjectUtils.DestroyAll(stringObjects);
			base.StringCount = stringCount;
			// Spacing is 7.2 / 6 = 1.2 for six strings and 1.8 for four.
			base.DistanceBetweenStrings = 7.2f / (float)base.StringCount;
			stringObjects = new GameObject[base.StringCount];
			// Starts at half the total span, e.g. 1.2 × 5 × 0.5 = 3.0, so six strings sit at z =
			// 3.0, 1.8, …, -3.0.
			float num = base.DistanceBetweenStrings * (float)(base.StringCount - 1) * 0.5f;
			for (int i = 0; i < base.StringCount; i++)
			{
				stringObjects[i] = CreateString(i);
				stringObjects[i].transform.parent = base.transform;
				stringObjects[i].transform.localPosition = new Vector3(0f, 0f, num);
				stringObjects[i].transform.localScale = new Vector3(80f, GetStringThickness(i), 1f);
				num -= base.DistanceBetweenStrings;
			}
			// New strings get the current tilt here, because the tilt handler only runs when the
			// tilt changes.
			ApplyStringTilting();
			if (this.OnStringSpacingChanged != null)
			{
				this.OnStringSpacingChanged();
			}
		}
	}

	private void Awake()
	{
		// Caches the property id that SetStringColor uses and subscribes to tilt changes;
		// OnDestroy removes that subscription.
		materialColorId = Shader.PropertyToID("_Color");
		base.transform.localPosition = new Vector3(0f, -0.4f, 0f);
		CameraTilter.OnMainGameplayCameraTiltChanged += HandleOnMainGameplayCameraTiltChanged;
	}

	private GameObject CreateString(int stringIndex)
	{
		MeshRenderer original = UnityEngine.Object.Instantiate(GetStringPrefab(stringIndex));
		original.material = ((ProfileManager.CurrentInstrument != Instrument.BASS) ? StringMaterial : StringBassMaterial);
		return original.gameObject;
	}

	private float GetDistanceBetweenObjects(GameObject startObject, GameObject endObject)
	{
		Vector3 position = startObject.transform.position;
		Vector3 position2 = endObject.transform.position;
		return (position - position2).magnitude;
	}

	private MeshRenderer GetStringPrefab(int stringIndex)
	{
		// In mirrored mode the index is reversed against the instrument's string count, e.g. 0 of
		// 6 becomes 5.
		if (PrivarenSettings.MirroredMode)
		{
			stringIndex = ProfileManager.CurrentInstrument.GetStringCount() - 1 - stringIndex;
		}
		if (ProfileManager.CurrentInstrument == Instrument.BASS)
		{
			return BassStringPrototype;
		}
		if (ProfileManager.CurrentInstrument == Instrument.BASS_2042)
		{
			return TrebleStringPrototype;
		}
		// On other instruments, indexes 0–2 use the treble prototype and 3 and up use the bass
		// prototype.
		if (stringIndex < 3)
		{
			return TrebleStringPrototype;
		}
		return BassStringPrototype;
	}

	private float GetStringThickness(int stringIndex)
	{
		if (PrivarenSettings.MirroredMode)
		{
			stringIndex = ProfileManager.CurrentInstrument.GetStringCount() - 1 - stringIndex;
		}
		if (ProfileManager.CurrentInstrument == Instrument.BASS)
		{
			// Bass thickness is 0.2 + 0.03 × index, so index 3 gives 0.29.
			return 0.2f + 0.03f * (float)stringIndex;
		}
		if (ProfileManager.CurrentInstrument == Instrument.BASS_2042)
		{
			// Index 3 is pinned at 0.11 instead of the 0.16 the formula would give.
			if (stringIndex == 3)
			{
				return 0.11f;
			}
			return 0.1f + 0.02f * (float)stringIndex;
		}
		// Indexes 3 and 4 step back by one, so indexes 2–5 give 0.14, 0.14, 0.16 and 0.20.
		if (stringIndex == 3 || stringIndex == 4)
		{
			return 0.1f + 0.02f * (float)(stringIndex - 1);
		}
		return 0.1f + 0.02f * (float)stringIndex;
	}

	private void HandleOnMainGameplayCameraTiltChanged(float newValue)
	{
		ApplyStringTilting();
	}

	private void ApplyStringTilting()
	{
		// Nothing to tilt before the first SetStringCount.
		if (stringObjects != null)
		{
			Vector3 eulerAngles = new Vector3(CameraTilter.TiltAngleDegrees, 0f, 0f);
			for (int i = 0; i < stringObjects.Length; i++)
			{
				stringObjects[i].transform.localEulerAngles = eulerAngles;
			}
		}
	}

	private void OnDestroy()
	{
		CameraTilter.OnMainGameplayCameraTiltChanged -= HandleOnMainGameplayCameraTiltChanged;
	}
}

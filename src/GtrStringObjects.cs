/*
 * Builds the visible strings of the 3D fretboard for the current instrument, spacing them evenly
 * along local Z and giving each a prefab, a material and a thickness. SetStringCount is the entry
 * point: it replaces the previous strings, tilts them to match the camera tilter, then raises
 * OnStringSpacingChanged so listeners can measure again. The tilt is applied again whenever the
 * camera tilter reports a change, and the query methods read the world positions of the built
 * strings, so they need SetStringCount to have run first.
 */
using System;
using UnityEngine;

public class GtrStringObjects : MonoBehaviour
{
    const float StringThicknessIncrease = 0.02f;

    public MeshRenderer trebleStringPrototype;
    public MeshRenderer bassStringPrototype;

    public Material stringMaterial;
    public Material stringBassMaterial;

    [SerializeField]
    MGP3DCameraRotator cameraTilter;

    GameObject[] gtrStringObjects;

    public Single DistanceBetweenStrings
    {
        get;
        private set;
    }

    public Int32 StringCount
    {
        get;
        private set;
    }

    public delegate void StringSpacingChangedHandler();
    public event StringSpacingChangedHandler OnStringSpacingChanged;

    void HandleOnMainGameplayCameraTiltChanged(float _)
    {
        ApplyStringTilting();
    }

    void ApplyStringTilting()
    {
        if (this.gtrStringObjects == null)
        {
            return;
        }

        var rotation = new Vector3(cameraTilter.TiltAngleDegrees, 0f, 0f);
        for (int i = 0; i < this.gtrStringObjects.Length; i++)
        {
            this.gtrStringObjects[i].transform.localEulerAngles = rotation;
        }
    }

    // Sets the string count and also possibly initializes the strings
    public void SetStringCount(int stringCount)
    {
        // A call with the current count does nothing, even if the instrument has changed since the
        // last build.
        if (stringCount == this.StringCount)
        {
            return;
        }

        ComponentExtensions.DestroyComponents(this.gtrStringObjects);
        this.StringCount = stringCount;
        // The strings share a total of 7.2 units: 6 strings are 1.2 apart and run from z 3.0 down
        // to -3.0, centered on zero.
        this.DistanceBetweenStrings = 7.2f / this.StringCount;
        this.gtrStringObjects = new GameObject[this.StringCount];
        float stringZ = this.DistanceBetweenStrings * (this.StringCount - 1) * 0.5f;

        for (int i = 0; i < this.StringCount; i++)
        {
            this.gtrStringObjects[i] = GetString(i);
            this.gtrStringObjects[i].transform.parent = base.transform;
            this.gtrStringObjects[i].transform.localPosition = new Vector3(0f, 0f, stringZ);
            // An X scale of 80 sets the string's length; the Y scale is its thickness.
            this.gtrStringObjects[i].transform.localScale = new Vector3(80f, GetStringThickness(i), 1f);
            stringZ -= this.DistanceBetweenStrings;
        }

        ApplyStringTilting();

        // Raised after tilting so that listeners measure the final layout.
        if (OnStringSpacingChanged != null)
        {
            OnStringSpacingChanged();
        }
    }

    GameObject GetString(Int32 stringIndex)
    {
        var renderer = Instantiate(GetStringPrefab(stringIndex));
        // Assigning renderer.material gives each string its own material instance.
        renderer.material = ProfileManager.CurrentInstrument == Instrument.Bass ? stringBassMaterial : stringMaterial;
        return renderer.gameObject;
    }

    MeshRenderer GetStringPrefab(Int32 stringIndex)
    {
        // Bass uses the bass prefab for all strings, ukulele the treble prefab for all, and other
        // instruments treble for the first three and bass for the rest.
        if (ProfileManager.CurrentInstrument == Instrument.Bass)
        {
            return bassStringPrototype;
        }
        else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
        {
            return trebleStringPrototype;
        }
        else if (stringIndex < 3)
        {
            return trebleStringPrototype;
        }
        return bassStringPrototype;
    }

    float GetStringThickness(Int32 stringIndex)
    {
        if (ProfileManager.CurrentInstrument == Instrument.Bass)
        {
            // Bass strings 0 to 3 are 0.2, 0.23, 0.26 and 0.29 thick.
            return 0.2f + 0.03f * stringIndex;
        }
        else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
        {
            // Ukulele thicknesses are 0.1, 0.12 and 0.14, then 0.11 for string 3.
            if(stringIndex == 3)
            {
                return 0.11f;
            }
            return 0.1f + StringThicknessIncrease * stringIndex;
        }
        else
        {
            if(stringIndex == 3 || stringIndex == 4)
            {
                // Other instruments repeat a step at string 3, giving 0.1, 0.12, 0.14, 0.14, 0.16
                // and 0.2 for six strings.
                return 0.1f + StringThicknessIncrease * (stringIndex - 1);
            }
            return 0.1f + StringThicknessIncrease * stringIndex;
        }
    }

    void Awake()
    {
        // Lowers the string group under its parent; the strings are placed relative to this
        // transform.
        base.transform.localPosition = new Vector3(0f, -0.4f, 0f);
        this.cameraTilter.OnMainGameplayCameraTiltChanged += this.HandleOnMainGameplayCameraTiltChanged;
    }

    void OnDestroy()
    {
        this.cameraTilter.OnMainGameplayCameraTiltChanged -= this.HandleOnMainGameplayCameraTiltChanged;
    }

    // Gets distance between two strings
    public float GetDistanceBetweenStrings(Int32 firstString, Int32 secondString)
    {
        // Measured in world space, so it reflects the scale and tilt of the parents.
        return GetDistanceBetweenObjects(this.gtrStringObjects[firstString], this.gtrStringObjects[secondString]);
    }

    float GetDistanceBetweenObjects(GameObject first, GameObject second)
    {
        return (first.transform.position - second.transform.position).magnitude;
    }

    public GameObject[] GetGuitarStringObjects()
    {
        return this.gtrStringObjects;
    }

    // Gets how far apart the first and last string are spaced apart
    public float GetStringsSpanWidth()
    {
        // Outer-string distance plus one spacing, e.g. 6.0 + 1.2 = 7.2 for six strings at unit
        // scale; it needs at least two strings.
        return Mathf.Abs(gtrStringObjects[0].transform.position.z - gtrStringObjects[StringCount - 1].transform.position.z)
            + Mathf.Abs(gtrStringObjects[0].transform.position.z - gtrStringObjects[1].transform.position.z);
    }

    // Sets the color for a single string
    public void SetGuitarStringColor(Int32 stringIndex, Color color)
    {
        // Out-of-range indices are ignored.
        if (stringIndex < 0 || stringIndex >= this.StringCount)
        {
            return;
        }
        Renderer component = this.gtrStringObjects[stringIndex].GetComponent<Renderer>();
        component.material.color = color;
    }
}

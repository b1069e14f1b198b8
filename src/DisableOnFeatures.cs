/*
 * On Awake, keeps this object active only when every listed feature is disabled; an empty array
 * keeps it active.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class DisableOnFeatures : MonoBehaviour
{

    public FeatureToggles.Feature[] Features;

    // Use this for initialization
    void Awake()
    {
        if(Features != null)
            gameObject.SetActive(Features.All(f => f.IsDisabled));
    }
}

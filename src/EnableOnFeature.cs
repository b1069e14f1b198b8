/*
 * On Awake, shows or hides this object to match whether one feature is enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnableOnFeature : MonoBehaviour
{
    public FeatureToggles.Feature Feature;

    // Use this for initialization
    void Awake()
    {
        if(Feature != null)
            gameObject.SetActive(Feature.IsEnabled);
    }
}

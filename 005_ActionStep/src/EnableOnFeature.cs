using UnityEngine;
using FeatureFlags;

[ExecuteInEditMode]
public class EnableOnFeature : MonoBehaviour
{
    public FeatureFlag Feature;

    // Use this for initialization
    void Awake()
    {
        // A null Feature leaves the object's active state unchanged.
        if(Feature != null)
            gameObject.SetActive(Feature.IsEnabled);
    }
}

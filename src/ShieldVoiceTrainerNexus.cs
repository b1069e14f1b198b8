/*
 * Colours the Nexus by its energy relative to its maximum energy, sampling the health gradient.
 * Setting either value recolours it, tweened while the component is enabled. Awake caches the
 * renderer and Start applies the first colour without animation.
 */
using DG.Tweening;
using UnityEngine;

public class ShieldVoiceTrainerNexus : MonoBehaviour
{
    const float AnimationTime = 0.1f;

    public Gradient HealthColor;

    private bool animationsEnabled;

    private Renderer nexusRenderer;

    private float energy = 5f;
    private float maximumEnergy = 5f;

    public float Energy
    {
        get { return energy; }
        set
        {
            energy = value;
            UpdateMaterialColor(animationsEnabled);
        }
    }

    public float MaximumEnergy
    {
        get { return maximumEnergy; }
        set
        {
            maximumEnergy = value;
            UpdateMaterialColor(animationsEnabled);
        }
    }

    private void Awake()
    {
        nexusRenderer = GetComponent<Renderer>();
    }

    private void Start()
    {
        UpdateMaterialColor(false);
    }

    private void OnEnable()
    {
        animationsEnabled = true;
    }

    private void OnDisable()
    {
        animationsEnabled = false;
    }

    private void UpdateMaterialColor(bool animate)
    {
        // With energy 2.5 of 5 the gradient is sampled at 0.5. The fraction is clamped, so energy
        // above the maximum uses the end colour.
        var t = Mathf.Clamp01(energy / maximumEnergy);
        var newColor = HealthColor.Evaluate(t);
        if (animate)
            nexusRenderer.material.DOColor(newColor, AnimationTime);
        else
            nexusRenderer.material.color = newColor;
    }
}

/*
 * Draws one incoming enemy or powerup as a head, a body and a tail laid out along a ray from the
 * centre. Every public setter stores its value and then refreshes only the parts that depend on
 * it. The refresh is tweened with DOTween while the component is enabled. Start collects the parts
 * and their renderers, then applies every value without animation. Health relative to
 * MaximumHealth sets how far the body and tail extend along Length and picks the colour from the
 * gradient. Strength sets the thickness. OnDisable stops any running tweens.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ShieldVoiceTrainerIncomingElement : MonoBehaviour
{
    const float AnimationTime = 0.1f;

    /// <summary>
    /// Serializable so that each boost pair can be set per element in the inspector.
    /// </summary>
    [System.Serializable]
    public struct StatsBoost
    {
        public float Constant;
        public float StrengthFactor;
    }

    public GameObject HeadGameObject;
    public GameObject BodyGameObject;
    public GameObject TailGameObject;

    public GameObject[] TargetGameObjects;
    public TextMesh MainText;

    public StatsBoost IncrementWhenReachingNexus;

    public bool DestroyableByShield;
    public StatsBoost IncrementWhenDestroyed;

    public bool AbsorbableByShield = false;
    public StatsBoost IncrementWhenAbsorbed;

    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so setters called while the element is disabled
    /// apply their values immediately.
    /// </summary>
    private bool animationsEnabled;

    private float distance = 10f;
    private float angle = 0f;

    private float length = 10f;
    private Vector3 localPositionOffset = Vector3.zero;

    private float strength = 1f;

    private float health = 1f;
    private float maximumHealth = 1f;

    private bool isTargeted = false;

    [SerializeField]
    private Gradient healthColor;

    private string text;

    /// <summary>
    /// Stays null until Start runs. Until then UpdateColor returns early, and Start applies the
    /// colour itself.
    /// </summary>
    private Renderer[] renderers;

    private GameObject[] composingGameObjects;

    /// <summary>
    /// Changing the angle moves the root and swings the body and tail. The head is not updated
    /// because it does not depend on the angle.
    /// </summary>
    public float Angle
    {
        get { return angle; }
        set
        {
            angle = value;
            UpdateTransform(animationsEnabled);
            UpdateBodyTransform(animationsEnabled);
            UpdateTailTransform(animationsEnabled);
        }
    }

    public float Distance
    {
        get { return distance; }
        set
        {
            distance = value;
            UpdateTransform(animationsEnabled);
        }

    }

    public float Length
    {
        get { return length; }
        set
        {
            length = value;
            UpdateBodyTransform(animationsEnabled);
            UpdateTailTransform(animationsEnabled);
        }
    }

    public Vector3 LocalPositionOffset
    {
        get { return localPositionOffset; }
        set
        {
            localPositionOffset = value;
            UpdateTransform(animationsEnabled);
        }
    }

    /// <summary>
    /// Strength scales the head and the thickness of the body and tail. It is clamped to 0–1 inside
    /// each update, but the stored value is left unclamped.
    /// </summary>
    public float Strength
    {
        get { return strength; }
        set
        {
            strength = value;
            UpdateHeadTransform(animationsEnabled);
            UpdateBodyTransform(animationsEnabled);
            UpdateTailTransform(animationsEnabled);
        }
    }

    public float Health
    {
        get { return health; }
        set
        {
            health = value;
            UpdateBodyTransform(animationsEnabled);
            UpdateTailTransform(animationsEnabled);
            UpdateColor(animationsEnabled);
        }
    }

    public float MaximumHealth
    {
        get { return maximumHealth; }
        set
        {
            maximumHealth = value;
            UpdateBodyTransform(animationsEnabled);
            UpdateTailTransform(animationsEnabled);
            UpdateColor(animationsEnabled);
        }
    }

    public bool IsTargeted
    {
        get { return isTargeted; }
        set
        {
            isTargeted = value;
            UpdateTargetGameObject();
        }
    }

    public Gradient HealthColor
    {
        get { return healthColor; }
        set
        {
            healthColor = value;
            UpdateColor(animationsEnabled);
        }
    }

    public string Text
    {
        get { return text; }
        set
        {
            text = value;
            UpdateTextMesh();
        }
    }

    private void OnEnable()
    {
        animationsEnabled = true;
    }

    /// <summary>
    /// The head, tail and body are gathered here in that order, and missing parts are skipped. A
    /// present part with no Renderer adds a null entry to the renderer array.
    /// </summary>
    private void Start()
    {
        var gameObjects = new List<GameObject>();
        var renderers = new List<Renderer>();
        if (HeadGameObject != null)
        {
            gameObjects.Add(HeadGameObject);
            renderers.Add(HeadGameObject.GetComponent<Renderer>());
        }
        if (TailGameObject != null)
        {
            gameObjects.Add(TailGameObject);
            renderers.Add(TailGameObject.GetComponent<Renderer>());
        }
        if (BodyGameObject != null)
        {
            gameObjects.Add(BodyGameObject);
            renderers.Add(BodyGameObject.GetComponent<Renderer>());
        }
        composingGameObjects = gameObjects.ToArray();
        this.renderers = renderers.ToArray();

        // Applies every stored value instantly, so setters called before Start also take effect.
        UpdateTransform(false);
        UpdateHeadTransform(false);
        UpdateBodyTransform(false);
        UpdateTailTransform(false);
        UpdateColor(false);
        UpdateTargetGameObject();
        UpdateTextMesh();
    }

    /// <summary>
    /// Kills the tweens on the root, the parts and the materials so that none keep running on a
    /// disabled element.
    /// </summary>
    private void OnDisable()
    {
        animationsEnabled = false;

        transform.DOKill();
        if (composingGameObjects != null)
        {
            for (var i = 0; i < composingGameObjects.Length; i++)
                composingGameObjects[i].transform.DOKill();
        }
        if (renderers != null)
        {
            for (var i = 0; i < renderers.Length; i++)
                renderers[i].material.DOKill();
        }
    }

    /// <summary>
    /// Places the root on a circle of radius distance, then adds the offset. At distance 10 and
    /// angle 90 the root sits at (0, 10, 0) before the offset.
    /// </summary>
    private void UpdateTransform(bool animate)
    {
        var cos = distance * Mathf.Cos(angle * Mathf.Deg2Rad);
        var sin = distance * Mathf.Sin(angle * Mathf.Deg2Rad);
        var newPosition = new Vector3(cos, sin, 0f);
        newPosition = newPosition + localPositionOffset;

        if (animate)
            transform.DOLocalMove(newPosition, AnimationTime);
        else
        {
            // The running tween is killed first; otherwise it would overwrite the direct
            // assignment on later frames.
            transform.DOKill();
            transform.localPosition = newPosition;
        }
    }

    private void UpdateHeadTransform(bool animate)
    {
        if (HeadGameObject == null)
            return;

        var clampedStrength = Mathf.Clamp01(strength);
        var newScale = new Vector3(clampedStrength, clampedStrength, clampedStrength);

        if (animate)
            HeadGameObject.transform.DOScale(newScale, AnimationTime);
        else
        {
            HeadGameObject.transform.DOKill();
            HeadGameObject.transform.localScale = newScale;
        }
    }

    /// <summary>
    /// The body is centred halfway along the visible length and stretched along its local y by the
    /// same half-length. It is rotated by angle + 90 so that local y points along the ray. With
    /// length 10 and health 0.5 of 1, the centre sits 2.5 out along the ray and the y scale is 2.5.
    /// A MaximumHealth of 0 or less collapses the body to zero length.
    /// </summary>
    private void UpdateBodyTransform(bool animate)
    {
        if (BodyGameObject == null)
            return;

        var divisionNotZero = maximumHealth > 0f;
        var angleInRadians = angle * Mathf.Deg2Rad;
        var healthPercentage = divisionNotZero ? (health / maximumHealth) : 0f;
        var clampedStrength = Mathf.Clamp01(strength);
        var thickness = clampedStrength * 0.5f;
        var xPositionTrigonometric = length * healthPercentage / 2f;
        var newYPosition = length * healthPercentage / 2f;
        var cos = xPositionTrigonometric * Mathf.Cos(angleInRadians);
        var sin = xPositionTrigonometric * Mathf.Sin(angleInRadians);
        var newPosition = new Vector3(cos, sin, 0f);
        var newScale = new Vector3(thickness, newYPosition, thickness);
        var newRotation = Quaternion.Euler(0f, 0f, angle + 90);

        if (animate)
        {
            BodyGameObject.transform.DORotateQuaternion(newRotation, AnimationTime);
            BodyGameObject.transform.DOLocalMove(newPosition, AnimationTime);
            BodyGameObject.transform.DOScale(newScale, AnimationTime);
        }
        else
        {
            BodyGameObject.transform.DOKill();
            BodyGameObject.transform.rotation = newRotation;
            BodyGameObject.transform.localPosition = newPosition;
            BodyGameObject.transform.localScale = newScale;
        }
    }

    /// <summary>
    /// The tail sits at the far end of the body, at length × health fraction, so with length 10 and
    /// half health it sits 5 out. It is a uniform cube of strength × 0.5.
    /// </summary>
    private void UpdateTailTransform(bool animate)
    {
        if (TailGameObject == null)
            return;

        var divisionNotZero = maximumHealth > 0f;

        var angleInRadians = angle * Mathf.Deg2Rad;
        var healthPercentage = divisionNotZero ? (health / maximumHealth) : 0f;
        var clampedStrength = Mathf.Clamp01(strength);
        var thickness = clampedStrength * 0.5f;
        var positionTrigonometric = length * healthPercentage;
        var cos = positionTrigonometric * Mathf.Cos(angleInRadians);
        var sin = positionTrigonometric * Mathf.Sin(angleInRadians);
        var newPosition = new Vector3(cos, sin, 0f);
        var newScale = new Vector3(thickness, thickness, thickness);

        if (animate)
        {
            TailGameObject.transform.DOLocalMove(newPosition, AnimationTime);
            TailGameObject.transform.DOScale(newScale, AnimationTime);
        }
        else
        {
            TailGameObject.transform.DOKill();
            TailGameObject.transform.localPosition = newPosition;
            TailGameObject.transform.localScale = newScale;
        }
    }

    /// <summary>
    /// Takes a colour from the gradient at the clamped health fraction and applies it to each
    /// part's material. With health 3 of 4 the gradient is sampled at 0.75.
    /// </summary>
    private void UpdateColor(bool animate)
    {
        if (renderers == null)
            return;

        var t = Mathf.Clamp01(health / maximumHealth);
        var newColor = healthColor.Evaluate(t);
        for (var i = 0; i < renderers.Length; i++)
        {
            if (animate)
                renderers[i].material.DOColor(newColor, AnimationTime);
            else
            {
                renderers[i].material.DOKill();
                renderers[i].material.color = newColor;
            }
        }
    }

    /// <summary>
    /// Every target marker is turned on or off together with IsTargeted.
    /// </summary>
    private void UpdateTargetGameObject()
    {
        if (TargetGameObjects == null || TargetGameObjects.Length == 0)
            return;

        for (var i = 0; i < TargetGameObjects.Length; i++)
            TargetGameObjects[i].SetActive(isTargeted);
    }

    /// <summary>
    /// The text object is hidden when the string is null or empty, so no empty label is left
    /// active.
    /// </summary>
    private void UpdateTextMesh()
    {
        if (MainText == null)
            return;

        MainText.text = text;
        MainText.gameObject.SetActive(!string.IsNullOrEmpty(text));
    }
}

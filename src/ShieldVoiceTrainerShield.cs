/*
 * Arranges the shield's node objects evenly around a circle of the current radius. Foreground
 * nodes are scaled and coloured by a clamped strength. Background nodes always use full scale and
 * a fixed colour. Start caches each node's renderer and lays both rings out instantly. Later
 * changes to Radius or Strength are tweened while the component is enabled. Strength only redraws
 * the foreground ring, while Radius redraws both.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ShieldVoiceTrainerShield : MonoBehaviour
{
    const float AnimationTime = 0.05f;

    public GameObject[] Nodes;
    public GameObject[] BackgroundNodes;

    public Gradient StrengthColor;
    public Color ShieldBackgroundColour = new Color(0, 0, 0.3f);

    private bool animationsEnabled;

    private float radius = 1.5f;
    private float strength;

    private Renderer[] nodeRenderers;
    private Renderer[] backgroundNodeRenderers;

    public float Radius
    {
        get { return radius; }
        set
        {
            radius = value;
            UpdateNodes(animationsEnabled);
            UpdateBackgroundNodes(animationsEnabled);
        }
    }

    public float Strength
    {
        get { return strength; }
        set
        {
            strength = value;
            UpdateNodes(animationsEnabled);
        }
    }

    /// <summary>
    /// The renderer arrays are null before Start, so setter updates do nothing until this first
    /// layout.
    /// </summary>
    private void Start()
    {
        nodeRenderers = GetRenderersFromGameObjects(Nodes);
        backgroundNodeRenderers = GetRenderersFromGameObjects(BackgroundNodes);

        UpdateNodes(false);
        UpdateBackgroundNodes(false);
    }

    private void OnEnable()
    {
        animationsEnabled = true;
    }

    private void OnDisable()
    {
        animationsEnabled = false;
    }

    private void UpdateNodes(bool animate)
    {
        var clampedStrength = Mathf.Clamp01(strength);
        var newColor = StrengthColor.Evaluate(clampedStrength);
        UpdateNodesAndRenderers(clampedStrength, newColor, Nodes, nodeRenderers, animate);
    }

    private void UpdateBackgroundNodes(bool animate)
    {
        UpdateNodesAndRenderers(1f, ShieldBackgroundColour, BackgroundNodes, backgroundNodeRenderers, animate);
    }

    private Renderer[] GetRenderersFromGameObjects(GameObject[] gameObjects)
    {
        var renderers = new List<Renderer>();
        for (var i = 0; i < gameObjects.Length; i++)
            renderers.Add(gameObjects[i].GetComponent<Renderer>());
        return renderers.ToArray();
    }

    /// <summary>
    /// The strength parameter hides the field and sets the node thickness, which is 1 for the
    /// background ring. Layout is skipped when either array is missing or their lengths differ.
    /// </summary>
    private void UpdateNodesAndRenderers(float strength, Color color, GameObject[] gameObjects, Renderer[] renderers, bool animate)
    {
        if (gameObjects == null || renderers == null || gameObjects.Length != renderers.Length)
            return;

        var numberOfNodes = gameObjects.Length;
        // Each node is stretched along its local y to one arc segment, the circumference divided
        // by the node count. For radius 1.5 and 12 nodes that is about 0.785.
        var stepI = (Mathf.PI * 2) * radius / numberOfNodes;
        var newScale = new Vector3(strength, stepI, strength);
        for (var i = 0; i < numberOfNodes; i++)
        {
            // Node i sits at i/n of a full turn and is rotated by the same angle. With 12 nodes,
            // node 3 is at 90° and at position (0, 1.5, 0).
            var angle = (i * 2 * Mathf.PI / numberOfNodes);
            var angleDegrees = angle * Mathf.Rad2Deg;
            var localPosition = new Vector3(
                radius * Mathf.Cos(angle),
                radius * Mathf.Sin(angle),
                0f);
            var localRotation = Quaternion.Euler(0f, 0f, angleDegrees);
            var nodeTransform = gameObjects[i].transform;
            var nodeMaterial = renderers[i].material;
            if (animate)
            {
                nodeTransform.DOLocalMove(localPosition, AnimationTime);
                nodeTransform.DOLocalRotateQuaternion(localRotation, AnimationTime);
                nodeTransform.DOScale(newScale, AnimationTime);
                nodeMaterial.DOColor(color, AnimationTime);
            }
            else
            {
                nodeTransform.localPosition = localPosition;
                nodeTransform.rotation = localRotation;
                nodeTransform.localScale = newScale;
                nodeMaterial.color = color;
            }
        }
    }
} 

/*
 * Shows short floating timing texts from a fixed pool of four TextMesh objects built from a
 * prototype in Start. PlayTimingTextAnimation places the next pooled text at a given position,
 * tilts it to the camera angle and restores its colour. Update then moves every visible text
 * upward and fades it out. The pool is used round-robin, so a fifth text reuses the oldest slot
 * even if that text is still visible.
 */
using UnityEngine;

public sealed class NoteTimingTexts : MonoBehaviour {

    public GameObject textPrototype;

    public float movementSpeed = 1.0f;
    public float textAlphaChangeSpeed = 1.0f;

    private const int updateAlphaEveryNthFrame = 3;
    private int poolSize = 4;

    public bool playParticles = false;

    [SerializeField]
    private MGP3DCameraRotator cameraTilter;

    public float beginningLabelVerticalOffset = 0.5f;


    private Color resetColor;

    GameObject[] textsPool;
    TextMesh[] textMeshCache;
    Transform[] textTransformsCache;

    private int nextTextId = 0;
    
    private int alphaUpdateFrame;


    private void Start() {
        Utilities.InstantiateObject(ref textsPool, textPrototype, poolSize, true, true);

        var textComponent = textPrototype.GetComponent<TextMesh>();
        textComponent.color = new Color(1f, 1f, 1f, 0f);
        textComponent.text = "EearlyLltPfc Abi!GodChnus";

        textMeshCache = new TextMesh[poolSize];
        textTransformsCache = new Transform[poolSize];

        for (int i = 0; i < poolSize; i++) {
            textMeshCache[i] = textsPool[i].GetComponent<TextMesh>();
            textTransformsCache[i] = textsPool[i].transform;
        }

        // Captured before alpha is cleared below, so it keeps the pooled text's original alpha,
        // and PlayTimingTextAnimation restores it on each play.
        resetColor = textMeshCache[0].color;

        for (int i = 0; i < poolSize; i++) {
            Color color = textMeshCache[i].color;
            color.a = 0f;
            textMeshCache[i].color = color;
            // Invisible texts are also moved to a local x of -20.
            textTransformsCache[i].localPosition = new Vector3(-20, 0, 0);
        }
    }

    void Update() {
        float deltaTime = Time.smoothDeltaTime;

        float deltaMovement = deltaTime * movementSpeed;
        float deltaAlphaChange = deltaTime * textAlphaChangeSpeed;

        // Cycles 0, 1, 2, so alpha changes only on every third frame while movement runs every
        // frame.
        alphaUpdateFrame++;

        if (alphaUpdateFrame >= updateAlphaEveryNthFrame) {
            alphaUpdateFrame = 0;
        }

        for (int i = 0; i < poolSize; i++) {
            var textColor = textMeshCache[i].color;

            // A negative debug level hides any visible text at once, and because textColor.a is
            // then zero the text also stops moving in this frame.
            if ((int)DebugSettings.Level < 0 && textColor.a > 0)
            {
                textColor.a = 0;
                textMeshCache[i].color = textColor;
            }

            if (textColor.a > 0) {
                var localPos = textTransformsCache[i].localPosition;
                localPos.y += deltaMovement;
                textTransformsCache[i].localPosition = localPos;

                if (alphaUpdateFrame == 0) {
                    // The step is multiplied by the frame interval so the fade rate stays per
                    // second: with 0.02 s frames and speed 1, alpha drops by 0.06 every third
                    // frame. Once alpha reaches zero or below, the text stops both moving and
                    // fading.
                    textColor.a -= deltaAlphaChange * updateAlphaEveryNthFrame;
                    textMeshCache[i].color = textColor;
                }
            }
        }
    }

    /// <summary>
    /// Sets the timing text ready at its correct position so that it is shown.
    /// </summary>
    public void PlayTimingTextAnimation(Vector3 position, string text) {
        if (!isActiveAndEnabled)
            return;

        // Overwrites whichever pool slot is next, whether or not its text is still fading.
        var textMesh = textMeshCache[nextTextId];
        textMesh.GetComponent<MeshRenderer>().sortingOrder = 2;

        textMesh.color = resetColor;
        textMesh.text = text;
        
        var textTransform = textTransformsCache[nextTextId];
        textTransform.localPosition = position;

        // Translate works in local space by default, so the vertical offset follows the tilt set
        // here.
        var rotation = new Vector3(cameraTilter.TiltAngleDegrees, 0, 0);
        textTransform.localEulerAngles = rotation;
        textTransform.Translate(beginningLabelVerticalOffset * Vector3.up);

        UpdateNextTextId();
    }

    private void UpdateNextTextId() {
        nextTextId++;

        if (nextTextId >= poolSize)
            nextTextId = 0;
    }
}

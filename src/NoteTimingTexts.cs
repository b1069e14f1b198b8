using UnityEngine;

public class NoteTimingTexts : MonoBehaviour
{
    public GameObject textPrototype;

    [SerializeField]
    private MGP3DCameraRotator cameraTilter;

    private Color resetColor;
    private GameObject[] textsPool;
    private TextMesh[] textMeshCache;
    private Transform[] textTransformsCache;
    private int nextTextId = 0;
    /// <summary>
    /// Four texts are reused round-robin. A fifth text shown before the first fades out takes over
    /// the oldest.
    /// </summary>
    private int poolSize = 4;
        
    public bool playParticles = false;

    public float movementSpeed = 1;
    public float textAlphaChangeSpeed = 1;
    public float beginningLabelVerticalOffset = 0.5f;

    private const int updateAlphaEveryNthFrame = 3;
    int alphaUpdateFrame = 0;

    void Start()
    {
        ComponentExtensions.CreateNCopies(ref textsPool, textPrototype, poolSize, true, true);
        TextMesh textProto = textPrototype.GetComponent<TextMesh>();
        textProto.color = new Color(1, 1, 1, 0);
        textProto.text = "EearlyLltPfc Abi!God"; // Trigger caching of text render to create space for various letter sizes.
		textMeshCache = new TextMesh[poolSize];
        textTransformsCache = new Transform[poolSize];
        for (int i = 0; i < poolSize; ++i)
        {
            textMeshCache[i] = textsPool[i].GetComponent<TextMesh>();
            textTransformsCache[i] = textsPool[i].transform;
        }
        // Captured before the loop below zeroes alpha, so it keeps the visible alpha.
        resetColor = textMeshCache[0].color;

        for (int i = 0; i < poolSize; ++i)
        {
            Color c = textMeshCache[i].color;
            c.a = 0;
            textMeshCache[i].color = c;
            // Hidden texts start at alpha 0. Update moves and fades only texts with alpha above 0.
            textTransformsCache[i].localPosition = new Vector3(-20, 0, 0);
        }
    }

    void Update()
    {
        float deltaTime = Time.smoothDeltaTime;
        float moveDelta = deltaTime * movementSpeed;
        float alphaDelta = deltaTime * textAlphaChangeSpeed;

        alphaUpdateFrame += 1;
        // Alpha is updated every third frame with three times the delta, so the fade rate matches
        // an every-frame fade. At speed 1 and 60 fps, each step subtracts 0.05, fully fading in
        // about one second.
        if (alphaUpdateFrame >= updateAlphaEveryNthFrame)
            alphaUpdateFrame = 0;

        for(int i = 0; i < poolSize; ++i)
        {
            Color c = textMeshCache[i].color;
            // Only animate texts that are still visible
            if(c.a > 0)
            {
                // Move text upwards
                Vector3 pos = textTransformsCache[i].localPosition;
                pos.y += moveDelta; // Y coordinates toward the players face
                textTransformsCache[i].localPosition = pos;

                // Change text alpha value towards zero (full transparency)
                if (alphaUpdateFrame == 0)
                {
                    // Alpha may go below zero; any value at or below zero stops the animation.
                    c.a -= alphaDelta * updateAlphaEveryNthFrame;
                    textMeshCache[i].color = c;
                }
            }
        }
    }

    /// <summary>
    /// Plays a text animation at the specified position. The animation floats the text while fading it away.
    /// </summary>
    /// <param name="objectPosition"></param>
    /// <param name="timingText"></param>
    public void PlayTimingTextAnimation(Vector3 objectPosition, string timingText)
    {
        if (!isActiveAndEnabled)
            return;

        // nextTextId always stays in 0..poolSize-1, so no bounds check is needed.
        TextMesh textMesh = textMeshCache[nextTextId];
        textMesh.GetComponent<MeshRenderer>().sortingOrder = 1; // Explicitly set sorting for all text objects, since they might end up being used by an emitter prefab, that has lower sorting value. Render queue doesn't do it, because the text equation object has transparent queue value.
        textMesh.color = resetColor;
		textMesh.text = timingText;
        Transform textTransform = textTransformsCache[nextTextId];
        // Move timing text to the position (3d). Also, move it a bit upwards so it doesn't cross all string lines.
        textTransform.localPosition = objectPosition;
    
        // Tilted to the camera angle, so the text faces the camera in both notation views.
        Vector3 angles = new Vector3(cameraTilter.TiltAngleDegrees, 0, 0);
        textTransform.localEulerAngles = angles;
        // Translate works in local space after the rotation, so the offset follows the tilted up
        // axis.
        textTransform.Translate(beginningLabelVerticalOffset * Vector3.up);

        UpdateNextTextId();
    }

    private void UpdateNextTextId()
    {
        ++nextTextId;
        if (nextTextId >= poolSize)
        {
            nextTextId = 0;
        }
    }
}

using UnityEngine;

/// <summary>
/// NGUI texture version of HandImageChanger, updated only on enable.
/// </summary>
public class HandImageChangerTexture : MonoBehaviour
{
    public UITexture HandImage;

    public Texture2D DefaultHand;
    public Texture2D ProtanopiaHand;
    public Texture2D DeuteranopiaHand;
    public Texture2D TritanopiaHand;

    /// <summary>
    /// Start at the enum's default value and false. The assigned texture and rotation must match
    /// those defaults.
    /// </summary>
    private GameState.ColorBlindness prevColorBlindness;
    private bool prevLeftHandedMode;

    private void OnEnable()
    {
        if (GameState.ColorBlindnessMode != prevColorBlindness)
        {
            HandImage.mainTexture = SelectHand();
            prevColorBlindness = GameState.ColorBlindnessMode;
        }

        if (GameState.LeftHandedMode.Value != prevLeftHandedMode)
        {
            // 180° about Y mirrors the image horizontally.
            HandImage.transform.localEulerAngles = GameState.LeftHandedMode.Value ? new Vector3(0f, 180f, 0f) : Vector3.zero;
            prevLeftHandedMode = GameState.LeftHandedMode.Value;
        }
    }

    private Texture2D SelectHand()
    {
        switch (GameState.ColorBlindnessMode)
        {
            case GameState.ColorBlindness.Off:
                return DefaultHand;
            case GameState.ColorBlindness.Protanopia:
                return ProtanopiaHand;
            case GameState.ColorBlindness.Deuteranopia:
                return DeuteranopiaHand;
            case GameState.ColorBlindness.Tritanopia:
                return TritanopiaHand;
        }

        // Any other mode falls back to the default hand.
        return DefaultHand;
    }
}

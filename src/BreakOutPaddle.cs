/*
 * Moves the paddle vertically after the voice magnet, either by pulling it with a physics force or
 * by setting its anchored Y clamped to the play area. SetNoteRange sizes the paddle and its
 * collider to a share of the area. Initialize must run before the MagneticMovement setter or
 * Update, which use the cached components.
 */
using UnityEngine;
using System.Collections.Generic;

public class BreakOutPaddle : MonoBehaviour {

  public const float AttractionMultiplier = 30f;
  private const float AttractionMinimum = 10f;

  public BreakOutVoiceMagnet VoiceMagnet;
  public float StrengthOfAttraction;

  private Rigidbody2D body;
  private RectTransform rect;
  private BoxCollider2D coll;

  private float playAreaHeight;
  private bool magneticMovement;

  public bool MagneticMovement {
    get {
      return this.magneticMovement;
    }
    set {
      this.magneticMovement = value;
      // Outside magnetic mode the body is kinematic, so forces stop moving it and Update positions
      // it directly.
      this.body.isKinematic = !value;
    }
  }

  public void Initialize(float playAreaHeight) {
    this.rect = this.gameObject.GetComponent<RectTransform>();
    this.body = this.gameObject.GetComponent<Rigidbody2D>();
    this.coll = this.gameObject.GetComponent<BoxCollider2D>();
    this.playAreaHeight = playAreaHeight;
  }

  public void AddObjectNameToDictionary(ref Dictionary<GameObjectType, string> dictionary) {
    dictionary.Add(GameObjectType.Paddle, this.gameObject.name);
  }

  void Update() {
    if (this.MagneticMovement) {
      var distance = this.VoiceMagnet.transform.position - this.transform.position;
      var magnitude = this.VoiceMagnet.Force;
      // E.g. a force of 0.5 gives 10 + 15 = 25, scaled by the distance vector so the pull grows
      // with separation.
      this.StrengthOfAttraction = BreakOutPaddle.AttractionMinimum + BreakOutPaddle.AttractionMultiplier * magnitude;
      this.body.AddForce(this.StrengthOfAttraction * distance);
    } else {
      var position = this.VoiceMagnet.GetPosition();
      position = this.GetPositionClampedToScreenHeight(position);
      UIRectTransformUtility.SetAnchoredPositionY(this.rect, position);
    }
  }

  private float GetPositionClampedToScreenHeight(float position) {
    var paddleHeight = UIRectTransformUtility.GetSizeDeltaX(this.rect);
    if (paddleHeight > this.playAreaHeight) {
      return position;
    }
    // The x size delta is the paddle's length; e.g. area 600 and paddle 200 clamp the position to
    // between -200 and 200.
    return Mathf.Clamp(position, (-this.playAreaHeight + paddleHeight) / 2, (this.playAreaHeight - paddleHeight) / 2);
  }

  public void SetNoteRange(int lowestNote, int highestNote) {
    var numNotes = highestNote - lowestNote + 1;
    var paddleSize = 0;
    // Integer Random.Range excludes its maximum, so 4 notes always give 1 and 6 notes 2; with 11
    // notes the default picks 2 or 3.
    switch(numNotes) {
      case 2:
      case 3:
        paddleSize = 1;
        break;
      case 4:
        paddleSize = UnityEngine.Random.Range(1, 2);
        break;
      case 5:
        paddleSize = 2;
        break;
      case 6:
        paddleSize = UnityEngine.Random.Range(2, 3);
        break;
      default:
        paddleSize = UnityEngine.Random.Range(2, Mathf.CeilToInt(numNotes / 2 - 1));
        break;
    }
    // E.g. 600 units and 5 notes give 120 per note, 240 for size 2.
    var height = (this.playAreaHeight / numNotes) * paddleSize;
    UIRectTransformUtility.SetSizeDeltaX(this.rect, height);
    var boundingBox = this.coll.size;
    boundingBox.y = height;
    this.coll.size = boundingBox;
  }
}

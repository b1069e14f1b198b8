/*
 * Player body that rides a platform while landed and flies ballistically between platforms. JumpTo
 * sets a launch velocity that reaches the target after the given time, restores gravity and
 * unparents the player; an upward-facing collision with a platform then stops the body, parents it
 * to that platform and raises LandedOnPlatform.
 */
using System;
using UnityEngine;

public class DeliveryVoiceTrainerPlayer : MonoBehaviour
{
  public DeliveryVoiceTrainerPlatform CurrentPlatform { get; private set; }
  public DeliveryVoiceTrainerPlatform JumpedFromPlatform { get; private set; }
  public bool IsJumping { get { return CurrentPlatform == null; } }

  public System.Action<DeliveryVoiceTrainerPlatform> LandedOnPlatform;

  Transform originalParent;

  Rigidbody2D playerRigidbody2D;

  void Awake()
  {
    playerRigidbody2D = GetComponent<Rigidbody2D>();
  }

  void Start()
  {
    originalParent = transform.parent;
  }

  const float LandingNormalAngleThreshold = 20.0f;
  void OnCollisionEnter2D(Collision2D coll)
  {
    Transform collTransform = coll.transform;
    var platform = collTransform.parent.GetComponent<DeliveryVoiceTrainerPlatform>();
    if (platform != null && IsAcceptableLanding(coll))
    {
      playerRigidbody2D.velocity = Vector2.zero;
      // Zero velocity and gravity keep the player at rest, so it moves only with the platform it
      // is parented to.
      playerRigidbody2D.gravityScale = 0;

      transform.SetParent(platform.transform);

      JumpedFromPlatform = null;
      CurrentPlatform = platform;

      if (LandedOnPlatform != null)
      {
        LandedOnPlatform(platform);
      }
    }
  }

  public void JumpTo(Transform target, float elapsed)
  {
    if (CurrentPlatform == null) return;

    // d = vt+0.5a(t^2)
    // d = vt + 0.5 * (gravity * -1) (t^2)
    // d = vt - 0.5 * gravity * (t^2)
    // d + 0.5 * gravity * (t^2) = vt
    // (d + 0.5 * gravity * (t^2)) / t = v

    // velocity = target height + 0.5 * gravity * time^2 / time
    float vY = (target.position.y - transform.position.y - 0.5f * Physics2D.gravity.y * elapsed * elapsed) / elapsed;
    // Example: with the target 3 units right and 2 up, elapsed 1 and gravity y of -9.81, vY = (2 +
    // 4.905) / 1 = 6.905 and vX = 3.
    float vX = (target.position.x - transform.position.x) / elapsed;

    playerRigidbody2D.gravityScale = 1;
    playerRigidbody2D.velocity = new Vector2(vX, vY);

    transform.SetParent(originalParent);

    JumpedFromPlatform = CurrentPlatform;
    CurrentPlatform = null;
  }

  public void RespawnFromJumpingPlatform(Vector3 offset)
  {
    playerRigidbody2D.gravityScale = 1;
    // Relies on JumpedFromPlatform, which is set only from a jump until the next landing.
    transform.position = JumpedFromPlatform.JumpingPoint.position + offset;
    playerRigidbody2D.velocity = Vector2.zero;
  }

  private bool IsAcceptableLanding(Collision2D coll)
  {
    var contacts = coll.contacts;
    for (int i = 0; i < contacts.Length; i++)
    {
      // A contact counts as a landing when its normal lies within 20 degrees of world up.
      var normalAngle = Mathf.Abs(Vector2.Angle(new Vector2(0, 1), contacts[i].normal));
      if (normalAngle < LandingNormalAngleThreshold)
      {
        return true;
      }
    }
    return false;
  }
}

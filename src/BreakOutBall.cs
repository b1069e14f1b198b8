using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ball for BreakOut game.
/// 
/// Bounces off walls and bricks.
/// Acceleration with each paddle deflection
/// </summary>
public class BreakOutBall : MonoBehaviour
{
    public event BallOutOfScreenEventHandler OnBallOutOfScreen;
    public event BreakOutBlockHitEventHandler<BreakOutBlock> OnBlockHit;
    public event Action<float, bool> OnBallInstruction;
    public event Action OnNoBallInstruction;
    
    /// <summary>
    /// Speed increase per deflection
    /// </summary>
    public float VelocityIncrement = 1.1f;
    private const float MaxStartVelocity = 7f;
    private const float MinStartVelocity = 4f;
    private const float MaxVelocityMagnitude = 18f;
    private const float MinStartAngle = -30f;
    private const float MaxStartAngle = 30f;
    private const float MinBounceAngle = 178f;
    private const float MaxBounceAngle = 60f;

    private const float FadeTime = 0.2f;
    
    private const string SingHigherInstructionText = "Sing higher to deflect!";
    private const string SingLowerInstructionText = "Sing lower to deflect!";

    [SerializeField]
    private Text instructionText;
    [SerializeField]
    private Camera cam;

    private Vector2 velocity;
    private Transform myTransform;
    private Image ballImage;

    private Rigidbody2D body;
    
    private Dictionary<GameObjectType,string> objectNames;
    
    private Vector3 bottomLeftCorner;
    private Vector3 topRightCorner;
    private bool adjustingBallDirection;
    private float ballSize;

    public void Initialize(Dictionary<GameObjectType, string> objectNames)
    {
        body = GetComponent<Rigidbody2D>();
        this.objectNames = objectNames;
        myTransform = transform;
        ballImage = GetComponent<Image>();
        
        // Uses the ball's depth from the camera so the viewport corners are found in the ball's
        // plane.
        Vector3 z = myTransform.position - cam.transform.position;
        bottomLeftCorner = cam.ViewportToWorldPoint(new Vector3(0, 0, z.z));
        topRightCorner = cam.ViewportToWorldPoint(new Vector3(1, 1, z.z));

        ballSize = GetComponent<RectTransform>().rect.height;
    }

    /// <summary>
    /// Resting ball in start position for breakout
    /// </summary>
    public void Reset()
    {
        FadeIn();
        
        // A start angle of ±30° with a speed of 4–7 always sends the ball to the right.
        float angle = UnityEngine.Random.Range(MinStartAngle, MaxStartAngle); 
        float velocity = UnityEngine.Random.Range(MinStartVelocity, MaxStartVelocity);
        body.velocity = GetVelocityVector(velocity, angle);
        gameObject.transform.localPosition = new Vector2(-350, 0);
    }

    /// <summary>
    /// Ball off, like in a game over-ish way.
    /// </summary>
    public void Pause()
    {
        // Stores the velocity only while the ball is moving, so a second Pause does not overwrite
        // the stored velocity with zero.
        if (body.velocity != Vector2.zero)
        {
            velocity = body.velocity;
        }

        body.velocity = Vector2.zero;
        // Cancels a pending ReleaseBall from PauseForSeconds.
        CancelInvoke();
    }

    /// <summary>
    /// Stops the ball and releases it again after the given seconds.
    /// </summary>
    public void PauseForSeconds(float seconds)
    {
        Pause();
        Invoke(nameof(ReleaseBall), seconds);
    }

    /// <summary>
    /// Releasing ball after it was affected by onBallOutOfScreen event, also used by pause
    /// </summary>
    public void ReleaseBall()
    {
        // The stored velocity is zero until the first Pause, so a random start is picked instead.
        if (velocity.magnitude == 0)
        {
            float angle = UnityEngine.Random.Range(MinStartAngle, MaxStartAngle); 
            float velocity = UnityEngine.Random.Range(MinStartVelocity, MaxStartVelocity);
            this.velocity = GetVelocityVector(velocity, angle);
        }
        body.velocity = velocity;
    }

    /// <summary>
    /// Ball continues being where it is, but disappears.
    /// </summary>
    public void FadeOut()
    {
        instructionText.gameObject.SetActive(false);
        ballImage.DOFade(0f, FadeTime).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Gets back to original colors and activates after being hidden
    /// </summary>
    public void FadeIn()
    {
        ballImage.color.WithAlpha(0);
        gameObject.SetActive(true);
        instructionText.gameObject.SetActive(false);
        ballImage.DOFade(1f, FadeTime).SetEase(Ease.InCubic);
    }

    /// <summary>
    /// Throws ball towards bottom corner, at an angle of -150 degrees
    /// </summary>
    public void TutorialStepThrowTowardsBottomCorner()
    {
        FadeIn();
        // Cos(-150°) is negative, so the ball moves left and down toward the paddle side.
        body.velocity = GetVelocityVector(4f, -150f);
        myTransform.localPosition = new Vector2(-150, 0);
    }

    /// <summary>
    /// Throws ball towards top corner, at an angle of 150 degrees
    /// </summary>
    public void TutorialStepThrowTowardsTopCorner()
    {
        FadeIn();
        body.velocity = GetVelocityVector(4f, 150);
        myTransform.localPosition = new Vector2(-150, 0);
    }

    /// <summary>
    /// Returns world position x of ball
    /// </summary>
    public float TutorialGetPositionX()
    {
        return myTransform.position.x;
    }

    /// <summary>
    /// Shows the "Sing higher to deflect" text during tutorial
    /// </summary>
    public void TutorialStepShowHigherText()
    {
        instructionText.gameObject.SetActive(true);
        instructionText.DOFade(1f, FadeTime);
        instructionText.text = SingHigherInstructionText;
    }


    /// <summary>
    /// Shows the "Sing lower to deflect" text during tutorial
    /// </summary>
    public void TutorialStepShowLowerText()
    {
        instructionText.gameObject.SetActive(true);
        instructionText.DOFade(1f, FadeTime);
        instructionText.text = SingLowerInstructionText;
    }

    /// <summary>
    /// Hides instructions texts
    /// </summary>
    public void TutorialHideInstructionTexts()
    {
        instructionText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ball movement, bouncing off blocks and walls, instruction text:
    /// </summary>
    private void Update()
    {
        if (myTransform == null) return;

        // The ray is cast only while the ball moves left. The flag is true when the ray hits
        // something other than the left wall.
        if (body.velocity.x < 0)
        {
            RaycastHit2D hit = Physics2D.Raycast(myTransform.position, body.velocity);
            if (hit.collider != null && hit.collider.CompareTag("RaycastDetection"))
            {
                OnBallInstruction?.Invoke(hit.point.y, hit.collider.name != objectNames[GameObjectType.LeftWall]);
            }
        }
        else
        {
            OnNoBallInstruction?.Invoke();
        }

        CheckBallDirection();
    }

    /// <summary>
    /// When the ball leaves the screen on the right, top or bottom, its velocity is turned back towards the screen
    /// </summary>
    private void CheckBallDirection()
    {
        bool didCollide = false;
        Vector3 myPosition = myTransform.position;
        Vector2 myVelocity = body.velocity;
        // The flag keeps the bounce from repeating every frame while the ball is still outside the
        // screen. It is cleared only once the ball is back inside by at least its own height on
        // every checked side.
        if (!adjustingBallDirection && myPosition.x > topRightCorner.x)
        {
            // Turns the ball back to the left and keeps a horizontal speed of at least 4 with the
            // same sign. For example, 2.5 becomes -2.5 and then -4.
            myVelocity.x = -myVelocity.x;
            myVelocity.x = Mathf.Abs(myVelocity.x) < MinStartVelocity 
                ? MinStartVelocity * Mathf.Sign(myVelocity.x) 
                : myVelocity.x;
            didCollide = true;
        }

        if (!adjustingBallDirection)
        {
            if (myPosition.y < bottomLeftCorner.y || myPosition.y > topRightCorner.y)
            {
                float angle = 30 * Mathf.Deg2Rad;
                // Flips the vertical direction at half strength (sin 30° = 0.5). For example, y =
                // 6 above the top becomes -3.
                myVelocity.y = Mathf.Max(myVelocity.y, MinStartVelocity)
                               * Mathf.Sin(angle)
                               * -Mathf.Sign(myVelocity.y);
                didCollide = true;
            }
        }

        if (didCollide)
        {
            adjustingBallDirection = true;
            body.velocity = myVelocity;
        }
        else if (adjustingBallDirection
            && myPosition.y > (bottomLeftCorner.y + ballSize)
            && myPosition.y < (topRightCorner.y - ballSize)
            && myPosition.x < topRightCorner.x - ballSize
            )
        {
            adjustingBallDirection = false;
        }
    }


    /// <summary>
    /// Determine the directional velocity using angle
    /// </summary>
    private Vector2 GetVelocityVector(float velocity, float angle)
    {
        float rAngle = angle * Mathf.Deg2Rad;
        float x = Mathf.Max(velocity, MinStartVelocity) * Mathf.Cos(rAngle);
        float y = Mathf.Max(velocity, MinStartVelocity) * Mathf.Sin(rAngle);
        return new Vector2(x, y);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        HandleBlockCollision(collision);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Both handlers run for every trigger. The wall handler also adjusts the velocity on a
        // paddle hit, but the paddle handler then replaces it, so this order matters.
        HandleWallCollision(collision);
        HandlePaddleCollision(collision);
    }

    private void HandleBlockCollision(Collision2D collision)
    {
        // Depends on the name that BreakOutBlocks gives to every spawned block.
        if (collision.gameObject.name != objectNames[GameObjectType.Block]) return;

        MenuSounds.Play(MenuSounds.Sound.OK_BLING, 0.8f, false);
        OnBlockHit?.Invoke(collision.gameObject.GetComponent<BreakOutBlock>());
    }

    private void HandlePaddleCollision(Collider2D collision)
    {
        if (collision.gameObject.name != objectNames[GameObjectType.Paddle]) return;

        MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK, 1f, false);
            
        GameObject paddle = collision.gameObject;

        float diff = gameObject.GetComponent<RectTransform>().localPosition.y 
                     - paddle.GetComponent<RectTransform>().localPosition.y;
        float height = TransformExtentions.GetHeight(paddle.GetComponent<RectTransform>());

        // y relative to paddle, from -1 to 1
        float y = (diff / (height / 2f));

        // An offset of -1 to 1 maps to -60° to 60°. Because the angle is measured from +x, the
        // ball always leaves the paddle moving right. Hits past the paddle's edges give a larger
        // angle.
        float angle = y * MaxBounceAngle;

        // The speed grows by 10% per paddle hit, capped at 18. For example, 10 becomes 11 and 17
        // becomes 18. GetVelocityVector also sets a floor of 4.
        float velocity = body.velocity.magnitude;
        velocity *= VelocityIncrement;
        velocity = Mathf.Min(MaxVelocityMagnitude, velocity);

        Vector2 moveVector = GetVelocityVector(velocity, angle);
        body.velocity = moveVector;
    }

    private void HandleWallCollision(Collider2D collision)
    {
        Vector2 v = body.velocity;
        // The left wall does not reflect the ball. It raises the out-of-screen event instead.
        v.x = (collision.name == objectNames[GameObjectType.RightWall]) ? -v.x : v.x;
        v.x = Mathf.Abs(v.x) < MinStartVelocity ? MinStartVelocity * Mathf.Sign(v.x) : v.x;
        v.y = (collision.name == objectNames[GameObjectType.TopWall] || collision.name == objectNames[GameObjectType.BottomWall]) ? -v.y : v.y;
        body.velocity = v;
            
        if (collision.name == objectNames[GameObjectType.LeftWall])
        {
            OnBallOutOfScreen?.Invoke();
                    
            MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE, 1f, false);
        }
    }

    public delegate void BreakOutBlockHitEventHandler<T>(T block);

    public delegate void BallOutOfScreenEventHandler();
}

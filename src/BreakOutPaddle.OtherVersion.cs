/*
 * Moves a paddle to follow a voice magnet, either by pulling a dynamic rigidbody toward it or by
 * placing it directly at the magnet's reported height, clamped inside the play area.
 * MagneticMovement switches the mode and the rigidbody's kinematic flag together. While the intro
 * flag is set, Update does nothing and leaves the intro tweens in control; FinishIntro clears the
 * flag and records the starting height. A tail element shifts its pivot to show which way the
 * paddle moved, instruction text points toward a target note, and the tutorial helpers tween the
 * paddle and loop a pulsing glow.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class BreakOutPaddle : MonoBehaviour
{
	public const float AttractionMultiplier = 30f;
    private const float AttractionMinimum = 10;
	private const float AnimationTime = 2;
	private const float AnimationTailTime = 0.2f;
	private const string HigherText = "Higher!";
	private const string LowerText = "Lower!";
	private const string HoldText = "Hold!";
	private const float higherZRotation = -30f;

	[SerializeField] private BreakOutVoiceMagnet voiceMagnet;
    [SerializeField] private Image paddleImage;
    [SerializeField] private RectTransform paddleGlow;
	[SerializeField] private Text instructionText;
	[SerializeField] private RectTransform instructionTransform;
    [SerializeField] private RectTransform paddleTail;
	[SerializeField] private Rigidbody2D body;
	[SerializeField] private RectTransform rect;
	[SerializeField] private BoxCollider2D coll;

	/// <summary>
	/// Overwritten every frame in magnetic mode, so the serialized value only matters until then.
	/// </summary>
	[SerializeField] private float strengthOfAttraction = 5;

	readonly Vector3 indicatorShrinkScale = new Vector3(1.1f, 1.1f, 1f);
	readonly Vector3 indicatorGrowScale = new Vector3(1.25f, 1.25f, 1f);
	/// <summary>
	/// Scale that the next glow pulse tweens toward; AnimateGlow alternates it between the two
	/// readonly scales.
	/// </summary>
	Vector3 indicatorScaleTarget = new Vector3(1.25f, 1.25f, 1f);
    DG.Tweening.Tweener glowTweener;

	private float previousYPosition;
	private float playAreaHeight;

    private bool introAnimation = true;

    public bool MagneticMovement
	{
		get { return magneticMovement; }

		// A dynamic body is needed for AddForce to move the paddle; in direct mode it is made
		// kinematic so physics does not fight the position writes.
		set
		{
			magneticMovement = value;
			body.isKinematic = !value;
		}
	}

	private bool magneticMovement;

	public void Initialize(float height)
	{
		playAreaHeight = height;
	}

	public void FadeIn()
	{
		paddleImage.DOFade(1, 2);
	}

	public void MoveIntroAnimation (float posY, float time)
	{
		transform.DOMoveY(posY, time / 2);
	}

	public void StartIntro()
	{
		paddleTail.gameObject.SetActive(false);
		introAnimation = true;
    }

	public void FinishIntro()
	{
		introAnimation = false;
        paddleTail.gameObject.SetActive(true);
        // Seeds the speed check in Update with the current height so the first frame does not see
        // a jump.
        previousYPosition = rect.localPosition.y;
	}

	public void ShowInstruction(float notePosition, bool hold)
	{
		if (hold)
		{
			Hold();
			return;
		}

		// Both are world-space y values, and hold takes priority over direction.
		if (notePosition > rect.position.y)
			GoHigher();
		else
			GoLower();
	}

	public void HideInstruction()
	{
		instructionText.gameObject.SetActive(false);
	}

    #region Tutorial

    public void AddObjectNameToDictionary(ref Dictionary<BreakOutTutorialScreens, string> rObjectsNames)
    {
        // Dictionary.Add throws if the Paddle key is already present.
        rObjectsNames.Add(BreakOutTutorialScreens.Paddle, gameObject.name);
    }

    /// <summary>
    /// Tutorial step of moving up
    /// </summary>
    public void TutorialStepMoveUp()
    {
        // Aims half the play area upward, and the clamp pulls it back; for example, area 600 and
        // paddle 100 end at 250.
        float height = GetPositionClampedToScreenHeight(playAreaHeight / 2);
        rect.DOAnchorPosY(height, AnimationTailTime);
        // The tail is placed at the target at once, while the paddle tweens there over 0.2
        // seconds.
        paddleTail.SetLocalY(height);
        paddleTail.DOPivotY(1, AnimationTailTime);
    }

    /// <summary>
    /// Tutorial step of moving down
    /// </summary>
    public void TutorialStepMoveDown()
    {
        float height = GetPositionClampedToScreenHeight(-playAreaHeight / 2);
        rect.DOAnchorPosY(height, AnimationTailTime);
        paddleTail.SetLocalY(height);
        paddleTail.DOPivotY(0, AnimationTailTime);
    }

    /// <summary>
    /// Tutorial step of moving to center
    /// </summary>
    public void TutorialStepMoveCenter()
    {
        int height = 0;
        rect.DOAnchorPosY(height, AnimationTailTime);
        paddleTail.SetLocalY(height);
        paddleTail.DOPivotY(1, AnimationTailTime);
    }

    /// <summary>
    /// start animating of glow sprite
    /// </summary>
    public void TutorialStepStartGlow()
    {
        paddleGlow.gameObject.SetActive(true);
        // Fades in over two thirds of a second after a third-second delay, then starts the endless
        // scale loop.
        paddleGlow.GetComponent<Image>().DOFade(1, 0.6666667f).SetDelay(0.33333334f).OnComplete(AnimateGlow);
    }

    /// <summary>
    /// Stop animating of glow sprite
    /// </summary>
    public void TutorialStepStopGlow()
    {
        // Removing the completion callback stops AnimateGlow from scheduling another pulse; once
        // the current pulse completes and is killed, the glow fades out and is switched off.
        glowTweener.OnComplete(null);
        glowTweener.SetAutoKill(true).OnKill(() =>
        {
            paddleGlow.GetComponent<Image>().DOFade(0, AnimationTailTime).OnComplete(() =>
            {
                paddleGlow.gameObject.SetActive(false);
            });
        });
    }

    /// <summary>
    /// Get position of paddle from different step
    /// </summary>
    /// <returns>position</returns>
    public float TutorialGetPositionX()
    {
        return transform.position.x;
    }

    #endregion

    private void Update()
	{
		if (introAnimation)
			return;

		if (MagneticMovement)
		{
			// The vector is not normalized, so the pull grows with distance as well as with the
			// magnet's force.
			Vector3 direction = voiceMagnet.transform.position - transform.position;
			float forceMultiplyer = voiceMagnet.Force; //0f <> 1f
			// Example: Force 0.5 gives 10 + 30 * 0.5 = 25, and Force 0 still leaves a pull of 10.
			strengthOfAttraction = AttractionMinimum + AttractionMultiplier * forceMultiplyer;
            body.AddForce(strengthOfAttraction * direction);
		}
		else
		{
			float pos = voiceMagnet.GetPosition();
			pos = GetPositionClampedToScreenHeight(pos);
            rect.SetLocalY(pos);
            paddleTail.SetLocalY(pos);

            float deltaY = pos - previousYPosition;
			previousYPosition = pos;
                      
            // A move of more than 2 units in one frame swings the tail pivot to 1 going up or 0
            // going down over 0.2 seconds; slower motion eases it back to the centre over 2
            // seconds.
            if (Mathf.Abs(deltaY) > 2)
            {
                //when paddle goes with thresold speed - paddle tail
                if (deltaY > 0)
	                paddleTail.DOPivotY(1, AnimationTailTime);
                else
	                paddleTail.DOPivotY(0, AnimationTailTime);
            }
            else
               paddleTail.DOPivotY(0.5f, AnimationTime);
        }
	}

	private void GoHigher()
	{
		instructionText.text = HigherText;
		instructionTransform.SetZRotation(higherZRotation);
		instructionText.gameObject.SetActive(true);
	}

	private void GoLower()
	{
		instructionText.text = LowerText;
		// Mirrors the Higher tilt: +30 degrees instead of -30.
		instructionTransform.SetZRotation(higherZRotation*-1);
		instructionText.gameObject.SetActive(true);
    }

	private void Hold()
	{
		instructionText.text = HoldText;
		instructionTransform.SetZRotation(0);
		instructionText.gameObject.SetActive(true);
    }

	private float GetPositionClampedToScreenHeight(float posY)
	{
		float paddleHeight = rect.GetHeight();

		//paddle is bigger than whole screen - doesn't need to clamp it
		if (paddleHeight > playAreaHeight)
			return posY;

        //max value of position paddle, to not go out of screen
        float maxPaddlePos = (playAreaHeight - paddleHeight) / 2;
		// Keeps the whole paddle inside an area centred on 0; for example, area 600 and paddle 100
		// limit the position to -250..250.
		float clampedPos = Mathf.Clamp(posY, -maxPaddlePos , maxPaddlePos);

		return clampedPos;
    }

	public void SetVisibleNotesAmount(int visibleNotesAmount)
	{
		// One note band tall: area 600 with 6 visible notes gives a 100-unit paddle, and the
		// collider height is matched so hits agree with the visuals.
		float paddleHeight = playAreaHeight / visibleNotesAmount;
		rect.SetHeight(paddleHeight);

		Vector2 bounds = coll.size;
		bounds.y = paddleHeight;
		coll.size = bounds;
	}

    private void AnimateGlow()
	{
        glowTweener = paddleGlow.DOScale(indicatorScaleTarget, 0.8f).OnComplete(() =>
        {
			// The x scale picks the next direction: at the grow size the next target is the shrink
			// size, otherwise it is the grow size.
			if (paddleGlow.localScale.x == indicatorGrowScale.x)
				indicatorScaleTarget = indicatorShrinkScale;
			else
				indicatorScaleTarget = indicatorGrowScale;

			AnimateGlow();
        });
	}
}

/*
 * Circular progress dial for daily stars. Initialize stores the count and sets a target fill.
 * Update then grows the ring toward it frame by frame, moves a star marker along the ring, counts
 * the shown stars up and turns gold to green once the ring is full.
 */
using UnityEngine;

using UnityEngine.UI;



using System.Collections.Generic;



public class DailyGoalDial : MonoBehaviour

{

	#region Constants

	private const float MinFillAmount = 0.03f;

	private const float MaxFillAmount = 0.965f;



	private const float BoldCircleThickness = 9.0f;

	private const float SmallBoldCircleThickness = 3.0f;

	#endregion Constants



	#region References

	public Image BoldCircle;

	public Image Star;

	public Image Glow;

	

	public Text StarsCounter;

	public Text TotalStars;

	public Text LabelReached;



	public CanvasGroup GoalReached;



	public bool SmallSize;

	#endregion References



	#region Fields

	private int starsEarned;

	private float targetValue;



	List<string> labelsReached = new List<string>{ "GOAL REACHED", "GOAL DOUBLED", "GOAL TRIPLED", "GOAL OWNED" };



	private float Value

	{

		set

		{

			// Fill is scaled so a met goal stops at MaxFillAmount: 10 of 20 stars gives 0.5 *
			// 0.965 = 0.4825, while 40 of 20 gives 1.93, clamped to 0.965.
			targetValue = Mathf.Max(value, MinFillAmount) * MaxFillAmount;

			targetValue = Mathf.Clamp(targetValue, MinFillAmount, MaxFillAmount);

		}

	}

	#endregion Fields



	#region Public Operations

	public void Initialize(int starsEarned, int dailyGoal)

	{

		// Only the stored count is clamped for the small dial; the fill and label below use the
		// raw parameter. dailyGoal must be nonzero, since the integer division below would throw.
		this.starsEarned = SmallSize ? Mathf.Clamp(starsEarned, 0, dailyGoal) : starsEarned;

		TotalStars.text = SmallSize ? "/" + dailyGoal : "out of " + dailyGoal + " stars";



		Value = (float)starsEarned / (float)dailyGoal;

		// The integer quotient picks the label: 45 of 20 gives 2, GOAL DOUBLED; five or more times
		// clamps to GOAL OWNED.
		int goalReachedIndex = starsEarned / dailyGoal; // Value >= 1 means GOAL X



		if (goalReachedIndex > 0 && LabelReached != null)

		{

			LabelReached.text = labelsReached[Mathf.Clamp(goalReachedIndex, 1, labelsReached.Count) - 1];

		}

	}

	#endregion Public Operations



	#region Unity Callbacks

	private void Awake()

	{

		BoldCircle.fillAmount = 0.0f;

		StarsCounter.text = string.Empty;

		TotalStars.text = string.Empty;

		Value = 0.0f;



		if (GoalReached != null)

		{

			GoalReached.alpha = 0.0f;

		}

	}



	private void Update()

	{

		if (BoldCircle.fillAmount < targetValue)

		{

			float current = BoldCircle.fillAmount;



			// Grows two fill units per second, so a full ring takes about half a second; the clamp
			// keeps it at least MinFillAmount and stops it at the target.
			current += Time.deltaTime * 2.0f;

			current = Mathf.Clamp(current, MinFillAmount, targetValue < MaxFillAmount ? targetValue : MaxFillAmount);



			Color color = (current < MaxFillAmount ? Colors.Badges.Gold : Colors.Green);



			BoldCircle.color = color;

			Star.color = color;



			if (!SmallSize)

			{

				StarsCounter.color = color;

			}

			

			if (Glow != null)

			{

				Color32 c = (current < MaxFillAmount ? Color.white : Colors.Badges.Green1);

				c.a = 40;

				Glow.color = c;

			}



			if (current >= MaxFillAmount && GoalReached != null)

			{

				GoalReached.FadeIn(4.0f, null);

			}



			float boldCircleWidth = BoldCircle.rectTransform.Width() * 0.5f - (SmallSize ? SmallBoldCircleThickness : BoldCircleThickness);

			// At fill 0 the angle is -π/2, giving (0, -radius); the negative sign moves the star
			// clockwise as fill grows.
			float starAngle = -(current + 0.25f) * Mathf.PI * 2.0f; 



			float starX = boldCircleWidth * Mathf.Cos(starAngle);

			float starY = boldCircleWidth * Mathf.Sin(starAngle);



			Star.rectTransform.anchoredPosition = new Vector2(starX, starY);



			float comp = current / targetValue;

			StarsCounter.text = ((int)(starsEarned * comp)).ToString();

			BoldCircle.fillAmount = current;

		}

	}

	#endregion Unity Callbacks

}

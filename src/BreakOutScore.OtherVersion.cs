/*
 * Keeps the running score, the combo counter and the lives display; each consecutive point is
 * worth 1.5 times the previous one until a lives update resets the combo.
 */
using DG.Tweening;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class BreakOutScore : MonoBehaviour
{
	[SerializeField] private Text score;
	[SerializeField] private Text lifes;
	[SerializeField] private Text combo;
	[SerializeField] private Image comboImage;

	private int scoreTotal;
	private int currentValue;
    private int defaultValue = 1000;
	private int currentCombo = 0;

	private const float ScoreMultiplier = 1.5f;

	public int TotalScore
	{
		get { return scoreTotal; }
	}

	private void Awake()
	{
		currentValue = defaultValue;
        Reset();
	}

	public void AddPoint()
	{
        if (scoreTotal == 0)
		{
			score.color = Color.white;
		}

		currentCombo++;
		combo.text = $"x{currentCombo}";

		if(currentValue == defaultValue)
		{
            comboImage.DOFade(1, 1f);
			combo.DOFade(1, 1f);
		}

		scoreTotal += currentValue;
		// Starting at 1000, successive points are worth 1000, 1500, 2250 and 3375.
		currentValue = Mathf.RoundToInt(currentValue * ScoreMultiplier);

		UpdateScore();
	}

	public void UpdateLifes(int lifesAmount)
	{
		currentValue = defaultValue;
		currentCombo = 0;

		lifes.text = lifesAmount.ToString();
		comboImage.DOFade(0, 1f);
		combo.DOFade(0, 1f);
	}

	public void Reset()
	{
		scoreTotal = 0;

		UpdateScore();
	}

	private void UpdateScore()
	{
		var nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
		nfi.NumberGroupSeparator = " ";

		// Shows at least six digits grouped with a space, so 2250 displays as 002 250.
		score.text = scoreTotal.ToString("000,000", nfi);
	}

}

/*
 * Reveals the stage description blocks one at a time and then fades in the closing line.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonExplainerMenu : DailyLessonMenu
{
	public CanvasGroup[] StageDescBlocks;
	public Text ClosingLineText;

	public override void Initialize()
	{
		base.Initialize();

		// Every block and the closing text start transparent, so the fades in Start begin from
		// zero.
		foreach (var block in StageDescBlocks)
		{
			block.alpha = 0;
		}

		ColorExtensions.SetAlpha(ClosingLineText, 0);
	}

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(0.5f);

		foreach (var block in StageDescBlocks)
		{
			block.DOFade(1, 0.5f);
			// Each block starts fading 0.75 s after the previous one, so its 0.5 s fade ends 0.25
			// s before the next begins.
			yield return new WaitForSeconds(0.75f);
		}

		ClosingLineText.CrossFadeAlpha(1, 0.5f, false);
	}
}

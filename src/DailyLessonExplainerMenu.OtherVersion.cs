/*
 * Initialize hides every stage description block and the closing line. The Start coroutine then
 * waits 0.5 s and fades the blocks in one at a time, then fades in the closing line.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonExplainerMenu : DailyLessonMenu
{
    public CanvasGroup[] StageDescBlocks;
    public Text ClosingLineText;

    public override void Initialize(DailyLessonData lesson, Action onClose)
    {
        base.Initialize(lesson, onClose);
        foreach (CanvasGroup canvasGroup in this.StageDescBlocks)
        {
            canvasGroup.alpha = 0f;
        }
        GraphicExtensions.SetAlpha(this.ClosingLineText, 0f);
    }

    /// <summary>
    /// Start runs once, after Initialize has set the starting alphas to zero.
    /// </summary>
    private IEnumerator Start()
    {
        WaitForSeconds initialDelay = new WaitForSeconds(0.5f);
        yield return initialDelay;
        CanvasGroup[] blocks = this.StageDescBlocks;
        for (int i = 0; i < blocks.Length; i++)
        {
            CanvasGroup block = blocks[i];
            block.DOFade(1f, 0.5f);
            // The 0.75 s wait outlasts the 0.5 s fade, so each block finishes before the next one
            // starts.
            yield return new WaitForSeconds(0.75f);
        }
        this.ClosingLineText.CrossFadeAlpha(1f, 0.5f, false);
    }
}

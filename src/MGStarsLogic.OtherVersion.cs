/*
 * Draws the current lick's stars. OnSetStarts and restarts clear every icon. OnSetProgress reads
 * the star count from MGLickLogic and fills that many icons; four stars fill all of them in gold.
 * The starsEarned field remembers the last count drawn, so a star's animation plays only when the
 * count rises by exactly one. A jump such as 0 to 2 fills the icons without animating.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MGStarsLogic : MonoBehaviour
{
    public List<MGStarIcon> StarsList;

    /// <summary>
    /// SetStars does not reset this, so after OnSetStarts the next rise is compared with the count
    /// drawn before it.
    /// </summary>
    private EarnedStars starsEarned;

    private void Awake()
    {
        starsEarned = EarnedStars.Stars0;
        PauseMenuPage.OnRestart_Pressed += ResetUI;
        MiniGameEndMenu.OnRestart_Pressed += ResetUI;
        MGLickLogic.OnPlayNextLick += ResetUI;
        MGLickLogic.OnSetStarts += SetStars;
        MGLickLogic.OnSetProgress += SetValue;
    }

    private void ResetUI()
    {
        starsEarned = EarnedStars.Stars0;
        foreach (MGStarIcon starsList in StarsList)
        {
            starsList.StarIconFiller.fillAmount = 0f;
            starsList.StarIconFiller.color = ColorHEX.White;
        }
    }

    private void OnDestroy()
    {
        PauseMenuPage.OnRestart_Pressed -= ResetUI;
        MiniGameEndMenu.OnRestart_Pressed -= ResetUI;
        MGLickLogic.OnPlayNextLick -= ResetUI;
        MGLickLogic.OnSetStarts -= SetStars;
        MGLickLogic.OnSetProgress -= SetValue;
    }

    private void SetStars()
    {
        foreach (MGStarIcon starsList in StarsList)
        {
            starsList.StarIconFiller.color = ColorHEX.White;
            starsList.StarIconFiller.fillAmount = 0f;
        }
    }

    private void SetValue()
    {
        UpdateStarIcons();
    }

    private void UpdateStarIcons()
    {
        int amountOfStarsEarned = MenuPage<MGLickMenuPage>.Instance.LickLogic.GetAmountOfStarsEarned();
        // Zero stars empties only the first three icons; any icon past the third keeps its state.
        if (amountOfStarsEarned == 0)
        {
            StarsList[0].StarIconFiller.fillAmount = 0f;
            StarsList[1].StarIconFiller.fillAmount = 0f;
            StarsList[2].StarIconFiller.fillAmount = 0f;
        }
        else if (amountOfStarsEarned == 1)
        {
            FillIconStar(StarsList[0].StarIconFiller);
            if (starsEarned == EarnedStars.Stars0)
            {
                StarsList[0].StarIconAnimator.Play();
            }
            starsEarned = EarnedStars.Stars1;
        }
        else if (amountOfStarsEarned == 2)
        {
            FillIconStar(StarsList[0].StarIconFiller);
            FillIconStar(StarsList[1].StarIconFiller);
            if (starsEarned == EarnedStars.Stars1)
            {
                StarsList[1].StarIconAnimator.Play();
            }
            starsEarned = EarnedStars.Stars2;
        }
        else if (amountOfStarsEarned == 3)
        {
            FillIconStar(StarsList[0].StarIconFiller);
            FillIconStar(StarsList[2].StarIconFiller);
            FillIconStar(StarsList[1].StarIconFiller);
            if (starsEarned == EarnedStars.Stars2)
            {
                StarsList[2].StarIconAnimator.Play();
            }
            starsEarned = EarnedStars.Stars3;
        }
        else if (amountOfStarsEarned == 4)
        {
            foreach (MGStarIcon starsList in StarsList)
            {
                FillIconStar(starsList.StarIconFiller);
                starsList.StarIconFiller.color = ColorHEX.UnityColors.Gold;
                if (starsEarned == EarnedStars.Stars3)
                {
                    starsList.StarIconAnimator.Play();
                }
            }
            starsEarned = EarnedStars.Stars4;
        }
    }

    /// <summary>
    /// Fills an icon only if it is empty, so redrawing the same count leaves partly filled icons as
    /// they are.
    /// </summary>
    private void FillIconStar(Image star)
    {
        if (!(star.fillAmount > 0f))
        {
            star.fillAmount = 1f;
        }
    }

    private enum EarnedStars
    {
        Stars0 = 0,
        Stars1 = 1,
        Stars2 = 2,
        Stars3 = 3,
        Stars4 = 4
    }
}

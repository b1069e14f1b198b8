/*
 * Draws the star row for the current lick from events raised by MGLickLogic and the restart menus.
 * OnSetStarts clears the fill and colour of every icon, restarts and OnPlayNextLick clear them and
 * reset starsEarned, and OnSetProgress fills icons up to the count from GetAmountOfStarsEarned.
 * starsEarned remembers the last count drawn so the pop animation plays only when the count rises
 * by exactly one.
 */
using System.Collections.Generic;
using UnityEngine;
public class MGStarsLogic : MonoBehaviour
{
    private enum StarsSwitch { Stars0, Stars1, Stars2, Stars3, Stars4 }
    private StarsSwitch starsEarned;
    public List<MGStarIcon> StarsList;

    private void Awake()
    {
        starsEarned = StarsSwitch.Stars0;

        PauseMenuPage.OnRestart_Pressed += ResetUI;
        MiniGameEndMenu.OnRestart_Pressed += ResetUI;
        MGLickLogic.OnPlayNextLick += ResetUI;
        MGLickLogic.OnSetStarts += SetStars;
        MGLickLogic.OnSetProgress += SetValue;
    }

    private void ResetUI()
    {
        starsEarned = StarsSwitch.Stars0;

        foreach (var starIcon in StarsList)
        {
            starIcon.StarIconFiller.fillAmount = 0.0f;
            starIcon.StarIconFiller.color = Colors.White;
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

    /// <summary>
    /// Unlike ResetUI, this keeps starsEarned, so a later redraw at the same count fills icons
    /// without animating.
    /// </summary>
    private void SetStars()
    {
        foreach (var starIcon in StarsList)
        {
            starIcon.StarIconFiller.color = Colors.White;
            starIcon.StarIconFiller.fillAmount = 0;
        }
    }

    private void SetValue()
    {
        UpdateStarIcons();
    }
	
	/// <summary>
	/// StarsList needs at least three icons, indexes 0 to 2. Jumping from 0 to 2 stars fills two
	/// icons but plays no animation, because starsEarned was not Stars1; the state still moves to
	/// Stars2. Case 0 empties only the first three icons and leaves starsEarned alone, and counts
	/// outside 0 to 4 change nothing.
	/// </summary>
	private void UpdateStarIcons()
    {
        int starsCount = MGLickMenuPage.Instance.LickLogic.GetAmountOfStarsEarned();

        switch (starsCount)
        {
            case 0:
                StarsList[0].StarIconFiller.fillAmount = 0.0f;
                StarsList[1].StarIconFiller.fillAmount = 0.0f;
                StarsList[2].StarIconFiller.fillAmount = 0.0f;
                break;
            case 1:
                FillIconStar(StarsList[0].StarIconFiller);
                if (starsEarned == StarsSwitch.Stars0)
                    StarsList[0].StarIconAnimator.Play();
                starsEarned = StarsSwitch.Stars1;
                break;
            case 2:
                FillIconStar(StarsList[0].StarIconFiller);
                FillIconStar(StarsList[1].StarIconFiller);
                if (starsEarned == StarsSwitch.Stars1)
                    StarsList[1].StarIconAnimator.Play();
                starsEarned = StarsSwitch.Stars2;
                break;
            case 3:
                FillIconStar(StarsList[0].StarIconFiller);
                FillIconStar(StarsList[2].StarIconFiller);
                FillIconStar(StarsList[1].StarIconFiller);
                if (starsEarned == StarsSwitch.Stars2)
                    StarsList[2].StarIconAnimator.Play();
                starsEarned = StarsSwitch.Stars3;
                break;
            // Four stars fill every icon and turn them all gold, animating each one when the
            // previous state was three.
            case 4:
                foreach (var starIcon in StarsList)
                {
                    FillIconStar(starIcon.StarIconFiller);
                    starIcon.StarIconFiller.color = Colors.Badges.Gold;
                    if (starsEarned == StarsSwitch.Stars3)
                        starIcon.StarIconAnimator.Play();
                }
                starsEarned = StarsSwitch.Stars4;
                break;

        }
    }

    /// <summary>
    /// Only fills an empty icon, so icons already filled are left as they are.
    /// </summary>
    private void FillIconStar(UnityEngine.UI.Image iconFiller)
    {
        if (iconFiller.fillAmount <= 0f)
            iconFiller.fillAmount = 1f;
    }
}

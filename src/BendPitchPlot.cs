/*
 * A pooled dot that shows and hides itself with animation clips. Hiding plays the clip but leaves
 * the object active, and `SetUnactive` is what deactivates it.
 */
using UnityEngine;

public class BendPitchPlot : MonoBehaviour
{
    public AnimationClip hideAnimation;
    public AnimationClip showAnimation;

    public void ShowWithAnimation() 
    {
        // An already visible dot is left alone, so redraws don't restart its show animation.
        if (gameObject.activeInHierarchy)
        {
            return;
        }
        gameObject.SetActive(true);
        GetComponent<Animation>().clip = showAnimation;
        GetComponent<Animation>().Play();
    }

    public void HideWithAnimation() 
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        GetComponent<Animation>().clip = hideAnimation;
        GetComponent<Animation>().Play();
    }

    public void SetUnactive() 
    {
        gameObject.SetActive(false);
    }
}

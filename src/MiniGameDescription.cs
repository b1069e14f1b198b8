/*
 * Shows a popup with a question title and info text when MiniGameButtons raises
 * OnButtons_ShowDescription, and raises OnDescriptionShow. OkPressed plays the hide animation and
 * raises OnDescriptionHide at once; 0.25 seconds later it raises OnDescriptionHide_Buttons and
 * deactivates the popup. Each event is null-checked because it may have no listeners.
 */
using System.Collections;
using UnityEngine;

public class MiniGameDescription : MonoBehaviour
{
    public UILabel titleLabel;
    public UILabel textLabel;
    public Animation descriptionAnimation;

    public delegate void DescriptionEvent();
    public static event DescriptionEvent OnDescriptionShow;
    public static event DescriptionEvent OnDescriptionHide;
    public static event DescriptionEvent OnDescriptionHide_Buttons;

    void Awake()
    {
        MiniGameButtons.OnButtons_ShowDescription += SetText;
    }

    void OnDestroy()
    {
        MiniGameButtons.OnButtons_ShowDescription -= SetText;
    }

    public void SetText(MiniGame.QuestionInfo msg)
    {
        gameObject.SetActive(true);
        titleLabel.text = msg.question;
        textLabel.text = msg.info;
        descriptionAnimation.Play("ShowDescription");
        if (OnDescriptionShow != null)
            OnDescriptionShow();
    }

    public void OkPressed()
    {
        descriptionAnimation.Play("HideDescription");
        if (OnDescriptionHide != null)
            OnDescriptionHide();
        StartCoroutine(DisableIt());
    }

    /// <summary>
    /// The 0.25 second wait lets the hide animation play before the object is switched off.
    /// </summary>
    IEnumerator DisableIt()
    {
        yield return new WaitForSeconds(0.25f);

        if (OnDescriptionHide_Buttons != null)
            OnDescriptionHide_Buttons();

        descriptionAnimation.Stop();
        gameObject.SetActive(false);
    }
}

/*
 * Shows an error notification that fades in and later removes itself. Awake caches the canvas
 * group and finds the text and icon under fixed child names. ShowNotification upper-cases the
 * text, fades the group in, bounces the icon once that fade ends, and starts a coroutine that
 * fades out after three seconds and then destroys the object. Disabling the object destroys it at
 * once.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EditorErrorPopup : MonoBehaviour
{
    private GameObject errorIcon;
    /// <summary>
    /// Filled from the child "EditorErrorText" in Awake, so ShowNotification relies on Awake having
    /// run first.
    /// </summary>
    private Text errorText;

    private CanvasGroup canvasGroup;

    private float tweenDuration = 0.2f;
    private float closeDuration = 0.2f;

    void OnDisable()
    {
        Destroy(gameObject);
    }

    void Awake()
    {
        canvasGroup = gameObject.GetComponent<CanvasGroup>();

        Transform error_element_root = transform.Find("EditorErrorElementRoot");
        errorText = error_element_root.transform.Find("EditorErrorText").GetComponent<Text>();
        errorIcon = error_element_root.transform.Find("EditorErrorIcon").gameObject;
    }

    public void ShowIcon(bool show)
    {
        if (errorIcon != null)
        {
            errorIcon.SetActive(show);
        }
    }

    public void ShowNotification(string text)
    {
        errorText.text = text.ToUpper();

        canvasGroup.DOFade(1.0f, tweenDuration).OnComplete(BounceIcon);

        StartCoroutine(WaitAndClose());
    }

    private void BounceIcon()
    {
        if (errorIcon == null || !errorIcon.activeSelf)
        {
            return;
        }

        errorIcon.transform.DOPunchScale(new Vector3(0.2f, 0.2f), tweenDuration, 10, 1.0f);
    }

    private IEnumerator WaitAndClose()
    {
        // The three seconds are counted from the ShowNotification call, so they include the 0.2
        // second fade-in.
        yield return new WaitForSeconds(3.0f);

        canvasGroup.DOFade(0.0f, tweenDuration);

        // Waiting closeDuration lets the fade-out finish before Destroy only while it is at least
        // tweenDuration; both are 0.2 here.
        yield return new WaitForSeconds(closeDuration);

        Destroy(gameObject);
    }
}

/*
 * Toggle button for one song filter option that swaps between an active and an inactive image and
 * reports clicks through Callback. Setting IsActive from code updates the images but never calls
 * Callback; only HandleClick does.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


//Script that control the filter's type button, when the button was active or inactive
public class FilterOptionButton : MonoBehaviour
{
    [SerializeField]
    private GameObject activeImage;

    [SerializeField]
    private GameObject inactiveImage;

    [SerializeField]
    private Text activeLabel;

    [SerializeField]
    private Text inactiveLabel;

    private bool isButtonActive;


    public SongFilterOption Option { get; set; }

    /// <summary>
    /// Writes both labels so the caption stays the same whichever image is visible.
    /// </summary>
    public string Label
    {
        set
        {
            activeLabel.text = value;
            inactiveLabel.text = value;
        }
    }

    public bool IsActive
    {
        get { return isButtonActive; }
        set
        {
            isButtonActive = value;
            this.UpdateButtonImages();
        }
    }

    public Action<SongFilterOption, bool> Callback { get; set; }

    public void HandleClick()
    {
        IsActive = !IsActive;

        if (Callback != null)
        {
            Callback(Option, IsActive);
        }
    }

    private void UpdateButtonImages()
    {
        activeImage.gameObject.SetActive(isButtonActive);
        inactiveImage.gameObject.SetActive(!isButtonActive);
    }

    private void Awake()
    {
        // Syncs the images with the initial inactive state before any IsActive assignment.
        this.UpdateButtonImages();
    }
}

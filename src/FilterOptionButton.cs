/*
 * Toggle button for one song filter option. Each click flips IsActive, which swaps the active and
 * inactive images, then reports the option and its new state to Callback if one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FilterOptionButton : MonoBehaviour
{
    public SongFilterOption Option { get; set; }

    [SerializeField] private GameObject activeImage;
    [SerializeField] private GameObject inactiveImage;
    [SerializeField] private Text activeLabel;
    [SerializeField] private Text inactiveLabel;
    
    private bool isButtonActive = false;

    /// <summary>
    /// Write-only. Both labels get the same text, so it reads the same in either state.
    /// </summary>
    public string Label { 
        set {
            activeLabel.text = value;
            inactiveLabel.text = value;
        }
    }

    public bool IsActive {
        get { return isButtonActive; }
        set {
            isButtonActive = value;
            UpdateButtonImages();
        }
    }

    public Action<SongFilterOption, bool> Callback { get; set; }

    public void HandleClick() {
        IsActive = !IsActive;

        if(Callback != null) {
            Callback(Option, IsActive);
        }
    }

    private void UpdateButtonImages() {
        activeImage.gameObject.SetActive(isButtonActive);
        inactiveImage.gameObject.SetActive(!isButtonActive);
    }

    /// <summary>
    /// Matches the images to the starting false state before any click.
    /// </summary>
    void Awake() {
        UpdateButtonImages();
    }
}

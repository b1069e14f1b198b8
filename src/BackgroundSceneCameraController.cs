/*
 * Keeps the background camera's clear colour equal to the multiplier colour changer's current
 * colour, subscribing in Start and unsubscribing in OnDestroy.
 */
using UnityEngine;

public class BackgroundSceneCameraController : MonoBehaviour {
    public Camera backgroundCamera;
    public ScoreMultiplierColorChanger multiplierColorChanger;

    private void Start() {
        multiplierColorChanger.CurrentColorChanged += UpdateColor;
    }

    private void OnDestroy() {
        multiplierColorChanger.CurrentColorChanged -= UpdateColor;
    }

    private void UpdateColor(object sender, System.EventArgs e) {
        backgroundCamera.backgroundColor = multiplierColorChanger.CurrentColor;
    }
}

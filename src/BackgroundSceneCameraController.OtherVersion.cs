/*
 * Keeps the background camera's clear color matching the score multiplier color, subscribing in
 * Start and unsubscribing in OnDestroy.
 */
using UnityEngine;

public class BackgroundSceneCameraController : MonoBehaviour
{
	public Camera backgroundCamera;
	public ScoreMultiplierColorChanger multiplierColorChanger;

	void Start()
	{
		multiplierColorChanger.CurrentColorChanged += UpdateColor;
	}

	void OnDestroy()
	{
		multiplierColorChanger.CurrentColorChanged -= UpdateColor;
	}

	private void UpdateColor(Color color)
	{
		backgroundCamera.backgroundColor = color;
	}
}

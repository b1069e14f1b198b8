/*
 * A breakout block that gets a random light colour on Awake. Its spawner sets its local position
 * and its size, and the collider is kept the same size as the visible rect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BreakOutBlock : MonoBehaviour
{
	[SerializeField]
	RectTransform rectTransform;
	[SerializeField]
	BoxCollider2D boxCollider2D;
	[SerializeField]
	Image image;

	void Awake()
	{
		image.color = CreateRandomColor();
	}

	public void SetSize(Vector2 size)
	{
		rectTransform.SetSizeDeltaX(size.x);
		rectTransform.SetSizeDeltaY(size.y);
		boxCollider2D.size = size;
	}

	public void SetPosition(Vector3 position)
	{
		gameObject.GetComponent<RectTransform>().localPosition = position;
	}

	Color CreateRandomColor()
	{
		// Each channel is (random + 1) / 2 plus up to 0.25, so it lies between 0.5 and 1.25;
		// randoms of 0.2 and 0.1 give 0.7.
		float R = ((UnityEngine.Random.Range(0f, 1f) + Color.white.r) / 2) + UnityEngine.Random.Range(0f, 0.25f);
		float G = ((UnityEngine.Random.Range(0f, 1f) + Color.white.g) / 2) + UnityEngine.Random.Range(0f, 0.25f);
		float B = ((UnityEngine.Random.Range(0f, 1f) + Color.white.b) / 2) + UnityEngine.Random.Range(0f, 0.25f);
		return new Color(R, G, B);
	}
}

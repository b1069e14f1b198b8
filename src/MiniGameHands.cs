/*
 * Highlights the active hand when MiniGame_Keyboard raises a left or right activation event: that
 * hand is drawn at full alpha and plays its animation, while the other fades to 0.3.
 */
using UnityEngine;

public class MiniGameHands : MonoBehaviour
{
	public UITexture left;
	public UITexture right;
	public Animation leftAnimation;
	public Animation rightAnimation;

	void Awake()
	{
		MiniGame_Keyboard.OnActivate_Left += ActivateLeft;
		MiniGame_Keyboard.OnActivate_Right += ActivateRight;
	}

	void OnDestroy()
	{
		MiniGame_Keyboard.OnActivate_Left -= ActivateLeft;
		MiniGame_Keyboard.OnActivate_Right -= ActivateRight;
	}

	void ActivateLeft()
	{
		SetAlpha(left, 1f);
		SetAlpha(right, 0.3f);
		leftAnimation.Play();
	}

	void ActivateRight()
	{
		SetAlpha(left, 0.3f);
		SetAlpha(right, 1f);
		rightAnimation.Play();
	}

	/// <summary>
	/// Color is a struct, so a copy is changed and then assigned back to the texture.
	/// </summary>
	public static void SetAlpha(UITexture sprite, float alpha)
	{
		Color temp = sprite.color;
		temp.a = alpha;
		sprite.color = temp;
	}
}

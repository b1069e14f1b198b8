/*
 * Shows a coloured message that fades in at a fixed start point, follows the note strip sideways,
 * and hides once it leaves the camera view. Show restarts this sequence, and Update moves the
 * popup only while its alpha is above zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MasteryModePopup : MonoBehaviour
{
	public Image Background;
	public Text Label;
	public CanvasGroup Canvas;
	public Transform InitPos;

	private TabBlocks tabBlocks;

	private float refX;

	private const float FadeSpeed = 3.0f;

	public void Awake()
	{
		Canvas.alpha = 0.0f;
	}

	public void Show(string message, Color color)
	{
		StopAllCoroutines();
		StartCoroutine(ShowCoroutine(message, color));
	}

	public void Update()
	{
		if (!Visible)
			return;

		// Shifts by how far the strip's screen x has moved since refX was taken, scaled by
		// Screen.width.
		var x = tabBlocks != null ? tabBlocks.ToScreenPosition(Vector3.zero).x : 0.0f;
		var pos = InitPos.position + (x - refX) * Screen.width * Vector3.right; // screen / worldspace canvas
		transform.position = pos;
	}

	private bool Visible { get { return Canvas.alpha > 0.0f; } }

	private IEnumerator ShowCoroutine(string message, Color color)
	{
		// hook up to the note strip if necessary
		if (tabBlocks == null)
		{
			var exerciseRoot = GameObject.Find("Gameplay3DElements"); // from MenuTabStaff constructor, doesn't get set as field in most cases
			if (exerciseRoot != null)
			{
				tabBlocks = exerciseRoot.GetComponent<TabBlocks>();
			}
		}

		// refX is read only after the end of the frame.
		yield return new WaitForEndOfFrame();

		refX = tabBlocks != null ? tabBlocks.ToScreenPosition(Vector3.zero).x : 0.0f;

		transform.position = InitPos.position;

		Background.color = color;
		Label.text = message;

		// Rebuilds the layout now so the background fits the new text before it fades in.
		LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);

		// At 3 alpha per second, the fade-in takes about a third of a second.
		while (Canvas.alpha < 1.0f)
		{
			Canvas.alpha += FadeSpeed * Time.deltaTime;
			yield return null;
		}

		var worldCorners = new Vector2();
		var corners = new Vector3[4];
		RectTransform rectTransform = this.transform as RectTransform;
		// Stays shown while it is in view; Update keeps moving it with the strip.
		while (UIRectTransformUtility.IsInCameraView(rectTransform, ref worldCorners, ref corners, 0))
		{
			yield return null;
		}

		Canvas.alpha = 0.0f;
	}
}

/*
 * Places and styles an onset marker by onset type. Awake builds three presets of rotation,
 * position, scale and sprite: two use the triangle sprite and one uses the line sprite. SetOnset
 * picks a preset and applies it to the RectTransform and sprite, or it hides the marker when there
 * is no onset. Awake must run before SetOnset, because the presets and the transform reference are
 * set there.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the onset marker of a voice note
/// </summary>
public class VoiceNoteOnset : MonoBehaviour
{
	public SpriteRenderer SpriteRenderer;
	[SerializeField]
	private Sprite line;
	[SerializeField]
	private Sprite triangle;

	private RectTransform rectTransform;

	private GlottalOnset glottal;
	private GlottalOnset asperate;
	private GlottalOnset smooth;

	/// <summary>
	/// Holds one preset. The rotation is stored as Euler angles around z only.
	/// </summary>
	private struct GlottalOnset
	{
		public Vector3 Rotation;
		public Sprite Sprite;
		public Vector2 Scale;
		public Vector2 Position;

		public GlottalOnset(float rotation, Vector2 position, Vector2 scale, Sprite sprite)
		{
			Rotation = new Vector3(0f, 0f, rotation);
			Position = position;
			Scale = scale;
			Sprite = sprite;
		}
	}

	void Awake()
	{
		rectTransform = GetComponent<RectTransform>();

		glottal = new GlottalOnset(
			90f,
			new Vector2(0.37f, -0.5f),
			new Vector2(3f, 2f),
			triangle);

		asperate = new GlottalOnset(
			-90f,
			new Vector2(-0.5f, -0.5f),
			new Vector2(1.5f, 5f),
			triangle);

		smooth = new GlottalOnset(
			0f,
			new Vector2(0.34f, -0.5f),
			new Vector2(15f, 4f),
			line);
	}

	/// <summary>
	/// A null onset hides the marker. An enum value not handled below leaves the marker as it was.
	/// </summary>
	public void SetOnset(OnsetNotationType? onset)
	{
		if (!onset.HasValue)
		{
			EnableOnset(false);
			return;
		}
		switch (onset.Value)
		{
			case OnsetNotationType.glottal_stop:
			{
				AssignOnset(glottal);
				break;
			}
			case OnsetNotationType.aspirate:
			{
				AssignOnset(asperate);
				break;
			}
			case OnsetNotationType.smooth_onset:
			{
				AssignOnset(smooth);
				break;
			}
		}
	}

	private void AssignOnset(GlottalOnset params_)
	{
		// The object is activated before the transform is set, so a hidden marker can be reused.
		EnableOnset(true);
		rectTransform.localScale = params_.Scale;
		rectTransform.localRotation = Quaternion.Euler(params_.Rotation);
		rectTransform.localPosition = params_.Position;
		SpriteRenderer.sprite = params_.Sprite;
	}

	private void EnableOnset(bool enable)
	{
		// This switches the whole GameObject, so its children show or hide with it.
		gameObject.SetActive(enable);
	}
}

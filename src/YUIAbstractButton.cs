/*
 * A base class for UI buttons that animates scale and image tint on pointer events with DOTween
 * tweens. Each pointer handler checks interactable, then starts a scale tween or a highlight
 * colour tween, killing any previous tween of the same kind first. The original colour of each
 * tinted image is cached in a dictionary. That dictionary is built lazily from the inspector list,
 * or from the child Images if the list is empty, and is rebuilt after SetColor. OnDisable kills
 * both tweens and restores scale, pivot and cached colours.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;

public abstract class YUIAbstractButton : Selectable,
	IPointerClickHandler {
	// Public fields
	public RectTransform RectTransform {
		get {
			return this.transform as RectTransform;
		}
	}

	protected CanvasGroup CanvasGroup {
		get {
			if (this.selfCanvasGroup == null) {
				// Cache result
				this.selfCanvasGroup = this.GetComponent<CanvasGroup>();
			}

			return this.selfCanvasGroup;
		}
	}

	// Protected fields
	[SerializeField]
	protected bool doesMakeClickSound = true;

	[SerializeField]
	protected bool doesPunchScaling = true;

	[SerializeField]
	protected bool doesColorHighlighting = true;

	private const float HoverScale = 1.06f;
	private const float PressScale = 0.98f;
	private const float EffectDurationInSeconds = 0.25f;

	[SerializeField, Header("Images to color")]
	[Tooltip("Leave empty if you want ALL of this instance's Images to be colored.")]
	private List<Image> imagesToColor = new List<Image>();

	private Tween scaleTween, colorTween;
	private CanvasGroup selfCanvasGroup;

	/// <summary>
	/// Maps each tinted Image to its base colour; highlights blend from or to this colour, and
	/// OnDisable writes it back.
	/// </summary>
	private Dictionary<Image, Color> coloringIndex;
	/// <summary>
	/// Child Images are collected at most once, so an auto-collected list that later becomes empty
	/// is not refilled.
	/// </summary>
	private bool haveImagesBeenCollected;

	/// <summary>
	/// Set in Awake only when the parent has no enabled LayoutGroup; when null, scale tweens leave
	/// the pivot alone.
	/// </summary>
	private Vector2? initialPivot;
	// Protected methods
	protected override void Awake() {
		base.Awake();

		var parent = this.RectTransform.parent;
		if (parent != null) {
			var parentLayoutGroup = parent.GetComponent<LayoutGroup>();
			if (parentLayoutGroup == null || !parentLayoutGroup.enabled) {
				this.initialPivot = this.RectTransform.pivot;
			}
		}
	}

	protected override void OnDisable() {
		base.OnDisable();

		// Clean up tweens
		if (this.scaleTween != null) {
			this.scaleTween.Kill();
		}
		if (this.colorTween != null) {
			this.colorTween.Kill();
		}

		if (this.initialPivot.HasValue) {
			// A tween killed mid-run does not fire OnComplete, so the pivot it centred is restored
			// here.
			this.RectTransform.SetPivot(this.initialPivot.Value);
		}
		this.RectTransform.localScale = Vector3.one;

		if (this.doesColorHighlighting) {
			this.SetDefaultColors();
		}
	}

	private List<Image> ImagesToColor {
		get {
			// Auto-collection runs only when highlighting is on and the inspector list is empty;
			// it includes inactive children and this object's own Images.
			if (this.doesColorHighlighting && this.imagesToColor.Count == 0 && !this.haveImagesBeenCollected) {
				this.imagesToColor = this.
					GetComponentsInChildren<Image>(true).
					ToList();
				this.haveImagesBeenCollected = true;
			}
			// Remove nulls caused by inspector assigment
			this.imagesToColor.RemoveAll(image => image == null);

			return this.imagesToColor;
		}
	}

	private Dictionary<Image, Color> ColoringIndex {
		get {
			// Any null entry forces a rebuild; the ImagesToColor getter strips those nulls during
			// the rebuild, so the next access can reuse the cache.
			var hasNullsInColoringInspectorList = this.imagesToColor.Any(image => image == null);
			this.BuildColoringIndex(hasNullsInColoringInspectorList);

			return this.coloringIndex;
		}
	}

	public virtual void OnPointerClick(PointerEventData eventData) {
		if (!this.interactable) {
			return;
		}

		this.OnClick();
	}

	protected virtual void OnClick() {
		if (this.doesMakeClickSound) {
			MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK, 1.0f, false);
		}
	}

	protected void SetInteractable(bool isInteractable) {
		this.interactable = isInteractable;
		this.TryDimming(!isInteractable);
	}

	public override void OnPointerDown(PointerEventData eventData) {
		base.OnPointerDown(eventData);

		if (!this.interactable) {
			return;
		}

		if (this.doesPunchScaling) {
			this.Scale(PressScale);
		}
	}

	public override void OnPointerUp(PointerEventData eventData) {
		base.OnPointerUp(eventData);

		if (!this.interactable) {
			return;
		}

		if (this.doesPunchScaling) {
			this.Scale(1.0f);
		}
	}
	public override void OnPointerEnter(PointerEventData eventData) {
		base.OnPointerEnter(eventData);

		if (!this.interactable) {
			return;
		}

		if (this.doesPunchScaling) {
			this.Scale(HoverScale);
		}
		if (this.doesColorHighlighting) {
			this.Highlight(true, true);
		}
	}

	public override void OnPointerExit(PointerEventData eventData) {
		base.OnPointerExit(eventData);

		if (!this.interactable) {
			return;
		}

		if (this.doesPunchScaling) {
			this.Scale(1.0f);
		}
		if (this.doesColorHighlighting) {
			this.Highlight(false, true);
		}
	}

	public void SetColor(Color32 newColor) {
		this.ImagesToColor.ForEach(image => image.color = newColor);

		// The rebuild makes the new colour the base that highlights start from and that OnDisable
		// restores.
		this.BuildColoringIndex(true);
	}

	protected virtual void InitializeComponent() {
		this.transition = Transition.None;
		this.SetNavigationMode(Navigation.Mode.None);
	}

	// Private methods
	void Scale(float scale) {
		if (this.scaleTween != null) {
			this.scaleTween.Kill();
		}
		// Killing the old tween first lets a new target, such as 0.98 on press during a 1.06
		// hover, start from the current scale without two tweens competing.
		this.scaleTween = this.RectTransform.
			DOScale(Vector3.one * scale, EffectDurationInSeconds).
			SetEase(Ease.OutQuart);

		if (this.initialPivot.HasValue) {
			// A centred pivot makes the button scale around its middle; the saved pivot is put
			// back when the tween completes.
			this.scaleTween.
				OnStart(() => {
					this.RectTransform.SetPivot(Vector2.one * 0.5f);
				}).
				OnComplete(() => {
					this.RectTransform.SetPivot(this.initialPivot.Value);
				});
		}
	}

	private void TryDimming(bool isDimmed) {
		if (this.CanvasGroup != null) {
			// Non-interactable buttons are shown at 0.4 alpha; without a CanvasGroup, no dimming
			// happens.
			this.CanvasGroup.alpha = isDimmed ? 0.4f : 1.0f;
		}
	}

	private void Highlight(bool isHighlighting, bool shouldAnimate) {
		// With no images to tint, this returns before killing any running colour tween.
		if (this.ColoringIndex.Count == 0) {
			return;
		}

		if (this.colorTween != null) {
			this.colorTween.Kill();
		}

		if (shouldAnimate) {
			// Tweens a local value from 0 to 1 over 0.25 s; each update reapplies the blend to
			// every image, so at 0.5 each image sits halfway between its base and highlight
			// colours.
			var lerpAmount = 0.0f;
			this.colorTween = DOTween.
				To(
					() => lerpAmount,
					x => lerpAmount = x,
					1.0f,
					EffectDurationInSeconds
				).
				OnUpdate(() => this.Highlight(isHighlighting, lerpAmount));
		} else {
			this.Highlight(isHighlighting, 1.0f);
		}
	}

	private void Highlight(bool isHighlighting, float lerpAmount) {
		foreach (var imageColorPair in this.ColoringIndex) {
			Highlight(imageColorPair, isHighlighting, lerpAmount);
		}
	}

	private static void Highlight(
		KeyValuePair<Image, Color> imageColorPair,
		bool isHighlighting,
		float lerpAmount
	) {
		// Un-highlighting always starts from the full highlight colour, even if the entry tween
		// was cut short.
		imageColorPair.Key.color = isHighlighting ?
		                           Color.Lerp(
			                           imageColorPair.Value,
			                           imageColorPair.Value.ToHighlightColor(0.1f),
			                           lerpAmount
		                           ) :
		                           Color.Lerp(
			                           imageColorPair.Value.ToHighlightColor(0.1f),
			                           imageColorPair.Value,
			                           lerpAmount
		                           );
	}

	private void SetColor(Color32 newColor, bool shouldAnimate) {
		SetColor((Color)newColor, shouldAnimate);
	}

	private void SetDefaultColors() {
		foreach (var imageColorPair in this.ColoringIndex) {
			imageColorPair.Key.color = imageColorPair.Value;
		}
	}

	private void BuildColoringIndex(bool forceRebuild = false) {
		// Without forceRebuild, an existing index is kept as it is.
		if (this.coloringIndex != null && !forceRebuild) {
			return;
		}

		this.coloringIndex = new Dictionary<Image, Color>();
		foreach (var image in this.ImagesToColor) {
			if (image != null) {
				this.coloringIndex.
					Add(image, image.color);
			}
		}
	}
}

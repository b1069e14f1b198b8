using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// A single item of the bar graph, usually displayed as a bar over at the top
/// of the graph.
/// </summary>
public class BarGraphBar : GraphComponent, IFrugalScrollUnit
{
	[SerializeField]
	protected Image barImage;

	[SerializeField]
	private Text label;

	[SerializeField]
	[Header("Annotation")]
	private Button annotationActiveArea;

	[SerializeField]
	private RectTransform annotationAnchor;

	[SerializeField]
	private RectTransform.Axis layout = RectTransform.Axis.Vertical;

	private Tweener tweener;

	private CompositeDisposable triggerDisposables = new CompositeDisposable();

	protected float maxLength;

	public RectTransform.Axis Layout
	{
		get { return layout; }
	}

	public virtual float Length
	{
		get
		{
			switch (layout)
			{
				case RectTransform.Axis.Horizontal:
					return Width;
				default:
					return Height;
			}
		}

		protected set
		{
			switch (layout)
			{
				case RectTransform.Axis.Horizontal:
					Width = value;
					break;
				default:
					Height = value;
					break;
			}
		}
	}

	protected virtual float Width
	{
		get
		{
			return barImage.rectTransform.rect.width;
		}

		set
		{
			barImage.rectTransform.SetWidth(value);
		}
	}

	protected virtual float Height
	{
		get
		{
			return barImage.rectTransform.rect.height;
		}

		set
		{
			barImage.rectTransform.SetHeight(value);
		}
	}

	#region IFrugalScrollUnit implementation

	/// <summary>
	/// Gets the color.
	/// </summary>
	/// <value>The color.</value>
	public Color? Color
	{
		get
		{
			return barImage.color;
		}

		set
		{
			// A null value leaves the current colour, so a reused bar keeps its previous colour
			// when the new datum has none.
			if (value != null)
			{
				barImage.color = value.Value;
			}
		}
	}

	public BarGraph<BarGraphBar, BarGraphScaleMark>.BarGraphAnnotationCallback OnAnnotate { private get; set; }

	public Action OnDeannotate { private get; set; }

	RectTransform IFrugalScrollUnit.RectTransform
	{
		get
		{
			return RectTransform;
		}
	}

	#endregion

	#region Value bars (the bars of a BarGraphView)

	/// <summary>
	/// Sets the bar's height (BarGraphView passes its share of the full-scale bar's height), grown
	/// over about a quarter second when animated on an active bar. Zero or less hides the bar; an
	/// animated set to zero only hides it.
	/// </summary>
	public void SetBarValue(float height, bool animate = true)
	{
		barImage.enabled = height > 0;
		if (!animate || !gameObject.activeInHierarchy)
		{
			Height = height;
		}
		else if (height > 0)
		{
			StartCoroutine(ScrollRoutine(Height, height));
		}
	}

	public void SetBarColor(Color color)
	{
		barImage.color = color;
	}

	public float GetBarHeight()
	{
		return Height;
	}

	/// <summary>Grows the bar from one height to the other, starting a frame later.</summary>
	protected virtual IEnumerator ScrollRoutine(float fromHeight, float toHeight)
	{
		float progress = 0f;
		yield return null;
		while (progress < 1f)
		{
			progress = Mathf.Clamp01(progress + Time.smoothDeltaTime * 4f);
			Height = Mathf.Lerp(fromHeight, toHeight, progress);
			yield return null;
		}
	}

	#endregion

	/// <summary>
	/// Initialize with the specified maximum length (for animation purposes).
	/// </summary>
	/// <param name="maxLength">Max length.</param>
	public void Initialize(float maxLength)
	{
		this.maxLength = maxLength;
	}

	/// <summary>
	/// Customizes appearance from the specified data object.
	/// </summary>
	/// <param name="data">Data.</param>
	public virtual void CustomizeFromData(BarGraphData data)
	{
		Color = data.Color;

		if (label != null)
		{
			label.text = data.Label;
		}

		// Bars are reused for different data. Clear disposes the previous pointer subscriptions so
		// an old note cannot fire, while keeping the container usable.
		triggerDisposables.Clear();
		TieAnnotation(annotationActiveArea, data.Annotation, annotationAnchor);
	}

	/// <summary>
	/// Sets the length.
	/// </summary>
	/// <param name="length">Length.</param>
	/// <param name="animate">If true, the bar will be animated to the specified value.</param>
	public void SetLength(float length, bool animate)
	{
		// The running tween is killed first so that it cannot overwrite the new length afterwards.
		if (tweener != null)
		{
			tweener.Kill();
		}

		// Inactive bars and zero or negative lengths are set at once without a tween.
		if (!animate || !gameObject.activeInHierarchy || length <= 0)
		{
			Length = length;
		}
		else if (length > 0)
		{
			// The bar restarts from 0 and grows to the target over 0.5 seconds.
			Length = 0;

			tweener = DOTween.To(() => Length, v => Length = v, length, 0.5f).SetEase(Ease.InOutQuart);
		}
	}

	protected void TieAnnotation(Selectable button, string annotation,
	                             RectTransform anchor = null)
	{
		// With no annotation text or no button, no triggers are attached and the bar shows no
		// note.
		if (string.IsNullOrEmpty(annotation) || button == null)
		{
			return;
		}

		if (anchor == null)
		{
			anchor = button.GetComponent<RectTransform>();
		}

		// On mobile a tap shows the note for 1.5 seconds. Elsewhere hovering shows it and leaving
		// hides it.
		if (PlatformDefines.Mobile)
		{
			triggerDisposables.Add(button.OnPointerClickAsObservable()
			                  .Subscribe(_ => OnAnnotate(annotation, anchor, 1.5f)));
		}
		else
		{
			triggerDisposables.Add(button.OnPointerEnterAsObservable()
			                  .Subscribe(_ => OnAnnotate(annotation, anchor, null)));
			triggerDisposables.Add(button.OnPointerExitAsObservable()
			                  .Subscribe(_ => OnDeannotate()));
		}
	}

	protected virtual void OnDestroy()
	{
		triggerDisposables.Dispose();
	}
}

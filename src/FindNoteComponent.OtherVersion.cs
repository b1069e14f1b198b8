/*
 * Base for find-note components: caches the RectTransform and a pointer hit rect, and keeps the
 * level passed to Initialize for subclasses.
 */
using UnityEngine;

public abstract class FindNoteComponent : MonoBehaviour
{
	protected FindNoteLevel level;

	private RectTransform rectTransform;
	public RectTransform RectTransform
	{
		get
		{
			if (this.rectTransform != null) return this.rectTransform;
			rectTransform = GetComponent<RectTransform>();
			return this.rectTransform;
		}
	}

	private Rect? componentRect;
	public Rect ComponentRect
	{
		get
		{
			// Computed once on first access: size scaled by the menu page scale and centred on the
			// position, so 100×50 at scale 0.5 around (200,100) gives 50×25 from (175,87.5).
			if (componentRect != null) return this.componentRect.Value;
			var scale = FindNoteMenuPage.Instance.GetComponent<RectTransform>().localScale;
			var size = this.RectTransform.rect.size;
			size.Scale(scale);
			this.componentRect = new Rect(new Vector2(transform.position.x - size.x / 2.0f, transform.position.y - size.y / 2.0f), size);
			return this.componentRect.Value;
		}
	}

	public virtual void Initialize(FindNoteLevel level)
	{
		this.level = level;
	}

	public abstract void Reset();
}

/*
 * Base for find-note level pieces: it lazily caches the RectTransform and a world-space rect, and
 * subclasses get the level through Initialize and must implement Reset.
 */
using UnityEngine;

public abstract class FindNoteComponent : MonoBehaviour {
    protected FindNoteLevel level;

    RectTransform _rectTransform;
    public RectTransform RectTransform {
        get {
            if (_rectTransform != null) {
                return _rectTransform;
            }

            _rectTransform = GetComponent<RectTransform>();
            return _rectTransform;
        }
    }

    Rect? _componentRect;
    public Rect ComponentRect {
        get {
            if (_componentRect != null) {
                return _componentRect.Value;
            }

            // The size is multiplied by the menu page's local scale.
            Vector3 localScale = MenuPage<FindNoteMenuPage>.Instance.GetComponent<RectTransform>().localScale;
            Vector2 size = RectTransform.rect.size;
            size.Scale(localScale);
            // The rect is centred on the position and cached after the first read, so a later move
            // or rescale does not change it. For example, a 100x40 size at scale 0.5 and position
            // (200,100) gives Rect(175,90,50,20).
            _componentRect = new Rect(RectTransform.position.x - size.x / 2, RectTransform.position.y - size.y / 2, size.x, size.y);
            return _componentRect.Value;
        }
    }

    public virtual void Initialize(FindNoteLevel level) {
        this.level = level;
    }

    public abstract void Reset();
}

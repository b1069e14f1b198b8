using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Adds functionality for expanding the menu by simply attaching it to a layout element
/// </summary>
public class ExpandableMenu : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	// Generic properties
	public CanvasGroup[] contentBeforeExpanding;
	public CanvasGroup[] contentAfterExpanding;
	public UnityEngine.Events.UnityEvent onCollapse;

	const float TransitionSpeed = 10;
	
	public LayoutElement layoutElement;
	public VerticalLayoutGroup layoutGroup;
	public float expandedOffset;

	public bool collapseOnClickOutside = false;

	private bool collapseOnNextClick = false;
	private bool expanding = false;
	private bool expanded = false;
	private float collapsedHeight;
	private float expandedHeight;

	// Initialization and updating
	void Start()
	{
		// Initialize collapsed state: do not show the expanded content
		for (int i = 0; i < contentBeforeExpanding.Length; i ++)
		{
			contentBeforeExpanding[i].alpha = 1;
			contentBeforeExpanding[i].gameObject.SetActive(true);
		}
		for (int i = 0; i < contentAfterExpanding.Length; i ++)
		{
			contentAfterExpanding[i].alpha = 0;
			contentAfterExpanding[i].gameObject.SetActive(false);
		}

		if (layoutElement != null)
		{
			// The starting min height is the collapsed height that collapsing animates back to.
			collapsedHeight = layoutElement.minHeight;
		}
	}

	void OnDisable()
	{
		// Deactivation stops any running coroutine, so clear the in-progress flag.
		expanding = false;
	}

	public void OnPointerEnter(PointerEventData data)
	{
		collapseOnNextClick = false;
	}

	public void OnPointerExit(PointerEventData data)
	{
		// Leaving the menu arms collapse-on-next-click only when collapseOnClickOutside is set.
		// Entering again disarms it.
		if (collapseOnClickOutside)
		{
			collapseOnNextClick = true;
		}
	}

	// Every frame
	void Update()
	{
		// Check if we need to collapse the menu and collapse it if so
		if (expanded && collapseOnNextClick && Input.GetMouseButtonDown(0))
		{
			ToggleExpandedState();
		}

		// Update the min height if the layout group changes
		if (expanded && layoutElement != null && layoutGroup != null)
		{
			// While expanded, tracks the layout group's min height each frame so content changes
			// resize the menu.
			float newExpandedHeight = collapsedHeight + expandedOffset + layoutGroup.minHeight;

			if (expandedHeight != newExpandedHeight)
			{
				expandedHeight = newExpandedHeight;
				layoutElement.minHeight = newExpandedHeight;
			}
		}
	}

	// On layout / state change
	public void ToggleExpandedState()
	{
		// Only expand from here: start state should be set somehow else
		if (expanding || !isActiveAndEnabled) { return; }

		StartCoroutine(ExpandRoutine(!expanded));
	}

	void CalculateExpandedHeight()
	{
		expandedHeight = collapsedHeight + expandedOffset;

		if (layoutGroup == null) { return; }

		foreach (Transform child in layoutGroup.transform)
		{
			// Inactive children and children without a LayoutElement add nothing to the height.
			if (!child.gameObject.activeSelf) {continue;}

			LayoutElement childLE = child.GetComponent<LayoutElement>();
			if (childLE != null)
			{
				expandedHeight += childLE.minHeight;
			}
		}
	}
	
	IEnumerator ExpandRoutine(bool expand)
	{
		CalculateExpandedHeight();

		expanding = true;
		bool didChange = false;

		CanvasGroup[] groupBefore = expand ? contentBeforeExpanding : contentAfterExpanding;

		// Disable before
		for (int i = 0; i < groupBefore.Length; i ++)
		{
			CanvasGroup group = groupBefore[i];
            group.FadeOut(TransitionSpeed, delegate {
				if (group != null) { group.gameObject.SetActive(false); }
			});

			didChange = true;
		}
		
		// The 0.1 s pause happens only when some group is fading out.
		if (didChange)
		{
			yield return new WaitForSeconds(0.1f);
		}

		// Animate the layout element
		if (layoutElement != null && expandedHeight != collapsedHeight)
		{
			float a = 0;
			float from = layoutElement.minHeight;
			float to = expand ? expandedHeight : (float)collapsedHeight;

			while ( a < 1 )
			{
				// Advances at 5 per second, so the resize takes about 0.2 s.
				a += Time.smoothDeltaTime * TransitionSpeed * 0.5f;
				a = Mathf.Clamp(a, 0f, 1f);

				layoutElement.minHeight = Mathf.Lerp(from, to, a);
				yield return null;
			}
		}

		// Execute custom collapse listeners at least
		if (!expand && this.onCollapse != null)
		{
			this.onCollapse.Invoke();
		}

		CanvasGroup[] groupAfter = expand ? contentAfterExpanding : contentBeforeExpanding;
		
		// Enable after
		for (int i = 0; i < groupAfter.Length; i ++)
		{
			groupAfter[i].gameObject.SetActive(true);
			groupAfter[i].FadeIn(TransitionSpeed, null);
		}

		expanding = false;
		// expanded changes only after the animation, so the click-collapse check and height
		// tracking wait until then.
		expanded = expand;
	}
}

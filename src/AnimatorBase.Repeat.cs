using UnityEngine;

/// <summary>
/// Base class for all animators. Performs an animation based on the interpolator's value.
/// Use this class to perform animations that are not supported by the default animators
/// </summary>
[RequireComponent(typeof(Interpolator))]
public abstract class AnimatorBase : MonoBehaviour
{
	/// <summary>
	/// Records a Show call made before Awake, while interpolator is still null, so Awake can apply
	/// it.
	/// </summary>
	private bool showOnAwake;
	private Interpolator interpolator;

	protected virtual float FadeInDuration
	{
		get { return 0.3f; }
	}

	protected virtual float FadeOutDuration
	{
		get { return 0.1f; }
	}

	public FadeState State
	{
		get
		{
			//It is possible to call this before Awake
			return interpolator == null ? FadeState.Out : interpolator.AnimationState;
		}
	}

	protected virtual void Awake()
	{
		interpolator = GetComponent<Interpolator>();
		if (interpolator == null)
		{
			interpolator = gameObject.AddComponent<Interpolator>();
		}
		// The starting pose is applied immediately: 1 is fully shown and 0 is hidden.
		if (showOnAwake)
		{
			interpolator.Show();
			Animate(1f);
		}
		else
		{
			Animate(0f);
		}
		interpolator.FadeInDuration = FadeInDuration;
		interpolator.FadeOutDuration = FadeOutDuration;
	}


	public void Show()
	{
		gameObject.SetActive(true);
		// If Awake has not run yet, the request is stored and applied there.
		if (interpolator == null)
		{
			showOnAwake = true;
		}
		else
		{
			interpolator.Show();
		}
	}

	public void Hide()
	{
		if (interpolator != null)
		{
			interpolator.Hide();
		}
	}

	protected abstract void Animate(float t);

	protected virtual void Update()
	{
		Animate(interpolator.T);
		// Once fully faded out, the object deactivates itself. Update then stops until Show
		// activates it again.
		if (interpolator.AnimationState == FadeState.Out)
		{
			gameObject.SetActive(false);
		}
	}
}

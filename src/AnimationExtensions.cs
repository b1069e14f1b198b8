/*
 * Static helpers that drive a legacy Animation component by setting each AnimationState's time,
 * speed or wrap mode and then playing, sampling or stopping it. The methods that jump to a pose
 * call Sample so the change applies at once, and some then Stop so the pose holds.
 */
using UnityEngine;

public static class AnimationExtensions
{
	public static void PlayWithWrapMode(Animation animation, WrapMode wrapMode)
	{
		foreach (AnimationState state in animation)
		{
			// A state that finished at normalized time 1 is rewound so the clip plays again
			// instead of staying at its end.
			if (state.normalizedTime == 1f)
			{
				state.normalizedTime = 0f;
			}
			state.wrapMode = wrapMode;
			state.speed = 1f;
		}
		animation.Play();
	}

	public static void PlayForward(Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			if (state.normalizedTime == 1f)
			{
				state.normalizedTime = 0f;
			}
			state.speed = 1f;
		}
		animation.Play();
	}

	public static void PlayFromStart(Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			state.time = 0f;
			state.speed = 1f;
		}
		animation.Play();
	}

	/// <summary>
	/// Play comes first, then each state is put at its end with speed -1 and sampled, so the clip
	/// runs from its end back to its start.
	/// </summary>
	public static void PlayBackwards(Animation animation)
	{
		animation.Play();
		foreach (AnimationState state in animation)
		{
			state.normalizedTime = 1f;
			state.speed = -1f;
		}
		animation.Sample();
		animation.Play();
	}

	public static void PlayClip(Animation animation, string clipName)
	{
		foreach (AnimationState state in animation)
		{
			if (state.normalizedTime == 1f)
			{
				// A finished state is rewound here by setting time rather than normalizedTime.
				state.time = 0f;
			}
			state.speed = 1f;
		}
		animation.Play(clipName);
	}

	/// <summary>
	/// Starts the named clip at its last frame with speed -1 so it plays back toward the start.
	/// </summary>
	public static void PlayClipBackwards(Animation animation, string clipName)
	{
		animation[clipName].speed = -1f;
		animation[clipName].time = animation[clipName].length;
		animation.Play(clipName);
	}

	public static void Pause(Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			state.speed = 0f;
		}
	}

	/// <summary>
	/// Enables each state, sets it to 0 and samples it, then stops, leaving the object posed at the
	/// first frame.
	/// </summary>
	public static void ResetToStart(Animation animation)
	{
		animation.Play();
		foreach (AnimationState state in animation)
		{
			state.enabled = true;
			state.normalizedTime = 0f;
		}
		animation.Sample();
		animation.Stop();
	}

	/// <summary>
	/// Speed 0 holds the named clip on its first frame; an unknown clip name does nothing.
	/// </summary>
	public static void HoldClipAtStart(Animation animation, string clipName)
	{
		if (animation[clipName] != null)
		{
			animation[clipName].time = 0f;
			animation[clipName].speed = 0f;
			animation.Play(clipName);
		}
	}

	public static void ResetToEnd(Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			state.enabled = true;
			state.normalizedTime = 1f;
		}
		animation.Sample();
		animation.Play();
		animation.Stop();
	}

	public static void SetNormalizedTime(Animation animation, float normalizedTime)
	{
		foreach (AnimationState state in animation)
		{
			state.normalizedTime = normalizedTime;
		}
		animation.Sample();
		animation.Play();
		animation.Stop();
	}
}

/*
 * Static helpers that drive every state of a legacy Animation, or one named clip, by setting time,
 * normalizedTime, speed or wrap mode and then calling Play, Sample and Stop.
 */
using UnityEngine;

public class AnimationUtility
{
	public static void PlayForward(Animation animation, WrapMode wrapMode)
	{
		// A state sitting exactly at its end (normalizedTime 1) is rewound to 0 before playing;
		// states part-way through continue from where they are.
		foreach (AnimationState state in animation)
		{
			if (state.normalizedTime == 1.0F)
			{
				state.normalizedTime = 0.0F;
			}
			
			state.wrapMode = wrapMode;
			state.speed = 1;
		}
		
		animation.Play();
	}
	
	public static void PlayForward(Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			if (state.normalizedTime == 1.0F)
			{
				state.normalizedTime = 0.0F;
			}
			state.speed = 1;
		}
		
		animation.Play();
	}
	
	public static void PlayFromStart(Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			state.time = 0;
			state.speed = 1;
		}
		
		animation.Play();
	}
	
	public static void PlayBackwardFromEnd(Animation animation)
	{
		// Once each state is at its end with speed -1, Sample applies the end pose right away and
		// Play then runs the states in reverse.
		animation.Play();
		foreach (AnimationState state in animation)
		{
			state.normalizedTime = 1.0F;
			state.speed = -1.0F;
		}
		
		animation.Sample();
		animation.Play();
	}
	
	public static void PlayClipForward(Animation animation, string clipName)
	{
		foreach (AnimationState state in animation)
		{
			if (state.normalizedTime == 1.0F)
			{
				state.time = 0;
			}
			
			state.speed = 1;
		}
		
		animation.Play(clipName);
	}
	
	public static void PlayClipBackward(Animation animation, string clipName)
	{
		animation[clipName].speed = -1;
		animation[clipName].time = animation[clipName].length;
		
		animation.Play(clipName);
	}
	
	/// <summary>
	/// Speed 0 freezes each state in place without stopping it. The play helpers set speed back to
	/// 1.
	/// </summary>
	public static void Pause(Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			state.speed = 0;
		}
	}
	
	public static void RewindToStart(Animation animation)
	{
		// Sampling before Stop leaves the object posed at the start after the animation stops.
		// JumpToEnd uses the same pattern for the end pose.
		animation.Play();
		foreach (AnimationState state in animation)
		{
			state.enabled = true;
			state.normalizedTime = 0.0F;
		}
		animation.Sample();
		animation.Stop();
	}
	
	public static void HoldClipAtStart(Animation animation, string clipName)
	{
		// Does nothing if no clip has this name. Otherwise the clip plays at speed 0, held at time
		// 0.
		if (animation[clipName] != null)
		{
			animation[clipName].time = 0;
			animation[clipName].speed = 0;
			animation.Play(clipName);
		}
	}
	
	public static void JumpToEnd(Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			state.enabled = true;
			state.normalizedTime = 1.0F;
		}
		animation.Sample();
		animation.Play();
		animation.Stop();
	}
	
	public static void JumpToNormalizedTime(Animation animation, float normalizedTime)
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

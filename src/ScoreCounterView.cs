/*
 * Shows a score in a label and, after an optional delay, animates it counting from a start value
 * while a looping counter sound plays and the label pulses in scale.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using Drasaren.DSPUtilities;

public class ScoreCounterView : MonoBehaviour
{
	private const float TargetScale = 1.3f;
	
	public Text ScoreLabel;
	private NativeAudioClip clip;
	
	public void CountToValue( int scoreTo, int scoreFrom = 0, float countTime = 0 )
	{
		// The final value is written at once, so it stays correct when equal values or an inactive
		// object skip the animation.
		this.ScoreLabel.text = scoreTo.ToString();
		
		if (scoreFrom == scoreTo)
		{
			return;
		}
		
		if( gameObject.activeInHierarchy )
		{
			this.StartCoroutine( CountRoutine( scoreFrom, scoreTo, countTime ) );
		}
	}

	private IEnumerator CountRoutine(int scoreFrom, int scoreTo, float countTime)
	{
		yield return new WaitForSeconds( countTime );
		
		Disposable.SafeDispose( ref this.clip );
		this.clip = SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.SES_ScoreCounter);
		this.clip.Play( PrivarenSettings.SoundEffectVolume, true );
		float time = 0;
		while (time < 1)
		{
			// Progress rises by twice the smoothed frame time, so the count takes about half a
			// second; counting from 0 to 200, progress 0.5 shows 100.
			time += Time.smoothDeltaTime * 2;
			
			time = Mathf.Clamp(time, 0, 1);
			
			if (time < 0.25f)
			{
				float t = time / 0.25f;
				
				float scale = Interpolation.Hermite(1, 0, TargetScale, -TargetScale, t);
				
				this.ScoreLabel.transform.localScale = new Vector3(scale, scale, 1);
			}
			else if (time > 0.75f)
			{
				float t = 1 - (time - 0.75f) / 0.25f;
				
				float scale = Interpolation.Hermite(1, 0, TargetScale, -TargetScale, t);
				
				this.ScoreLabel.transform.localScale = new Vector3(scale, scale, 1);
			}
			
			this.ScoreLabel.text = Mathf.RoundToInt(Mathf.Lerp(scoreFrom, scoreTo, time)).ToString();
			
			yield return null;
		}
		this.clip.Stop();
	}
	private void OnDisable()
	{
		Disposable.SafeDispose( ref clip );
	}

}

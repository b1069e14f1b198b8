/*
 * Plays end-of-result audio: a one-shot result sound followed by a looping clip, plus a separate
 * delayed effect sound, all timed by coroutines on the shared CoroutineRunner singleton. The Play
 * methods pick a clip pair and an overlap fraction and hand them to PlayResultSounds, while
 * PlayFullCircleEffect loads its effect clip at once and plays it after a delay. The clip fields
 * and coroutine handles are kept so StopAllSounds can cancel pending playback and release the
 * clips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class NotesResultEffect
{
	#region Fields

	private NativeAudioClip clip;
	private NativeAudioClip loopClip;
	private NativeAudioClip effectClip;
	private Coroutine _playSoundsCoroutine;
	private Coroutine _playSoundsNotMuteCoroutine;
	#endregion

	#region Methods


	public void PlaySuccessSound()
	{		
		// The loop starts when 70% of the success clip has played, so a 2 s clip brings the loop
		// in at 1.4 s, overlapping its last 0.6 s.
		ShowResultSounds( SoundClips.ClipId.SES_SuccessSound, SoundClips.ClipId.SES_SuccessLoop, 0.7f);
	}

	public void PlayFailSound()
	{
		ShowResultSounds( SoundClips.ClipId.SES_FailSound, SoundClips.ClipId.SES_FailLoop, 0.6f );
	}

	public void PlaySuccess80PrecisionSound()
	{
		ShowResultSounds( SoundClips.ClipId.SES_SuccessSound, SoundClips.ClipId.SES_NormalLoop );
	}

	protected void ShowResultSounds( SoundClips.ClipId firstSound, SoundClips.ClipId secondSound, float firstSoundTimePercent = 0.7f )
	{
		this._playSoundsCoroutine = SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine( this.PlayResultSounds( firstSound, secondSound, firstSoundTimePercent ) );
	}

	private IEnumerator PlayResultSounds( SoundClips.ClipId firstSound, SoundClips.ClipId secondSound, float firstSoundTimePercent = 0.7f )
	{
		// Nothing plays while the advertisement page is visible, and this check is made only once,
		// before the 0.1 s wait.
		if( MenuPage<AdvertisementMenuPage>.Visible.Value )
		{
			yield break;
		}

		yield return new WaitForSeconds( 0.1f );

		var audioEngine = AudioEngine.Instance;

		// Clips from an earlier run are released before new ones are loaded into the same fields.
		NativeHelpers.SafeDispose( ref this.clip );
		NativeHelpers.SafeDispose( ref this.loopClip );
		this.clip = SoundClips.LoadSoundClip( audioEngine, firstSound );
		this.loopClip = SoundClips.LoadSoundClip( audioEngine, secondSound );

		this.clip.Play( PrivarenSettings.SoundEffectVolume, false );
		yield return new WaitForSeconds( ( float )this.clip.Length.TotalSeconds * firstSoundTimePercent );

		this.loopClip.Play( PrivarenSettings.SoundEffectVolume, true );
	}

	public void PlayFullCircleEffect( SoundClips.ClipId sound, float delay, bool loop = false )
	{
		if( this.effectClip != null )
		{
			// A request that arrives while the effect is still playing is dropped, not queued.
			if( this.effectClip.IsPlaying )
				return;
			
			this.effectClip.Dispose();
		}

		this.effectClip = SoundClips.LoadSoundClip( AudioEngine.Instance, sound );
				
		this._playSoundsNotMuteCoroutine = SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine( this.PlaySoundAfterDelayNotMute( delay, loop ) );
	}
			
	IEnumerator PlaySoundAfterDelayNotMute( float delay, bool loop = false )
	{
		yield return new WaitForSeconds( delay );
		if( this.effectClip != null && !MenuPage<AdvertisementMenuPage>.Visible.Value )
			this.effectClip.Play( PrivarenSettings.SoundEffectVolume, loop );
	}

	public void StopAllSounds()
	{
		// Stopping the coroutines first keeps a pending loop or delayed effect from starting after
		// its clip has been released.
		if( this._playSoundsCoroutine != null )
		{
			SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine( this._playSoundsCoroutine );
			this._playSoundsCoroutine = null;
		}
		
		if( this._playSoundsNotMuteCoroutine != null )
		{
			SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine( this._playSoundsNotMuteCoroutine );
			this._playSoundsNotMuteCoroutine = null;
		}
		
		NativeHelpers.SafeDispose( ref this.clip);
		NativeHelpers.SafeDispose( ref this.loopClip);
		
		Disposable.SafeDispose( ref this.effectClip );
	}
	#endregion
}

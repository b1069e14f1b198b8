/// <summary>
/// Loads four native audio clips in Awake and disposes each of them in OnDestroy, so the clips live
/// as long as the component. The three skill-group clips all load from the same Star clip id, and
/// the end clip loads from SES_SuccessSound. PlayLevelSound picks a clip by SkillGroup and plays
/// nothing for any other value. Every clip plays through PlaySound with the arguments 1, false,
/// false.
/// </summary>
public class EvaluationMenuSounds : UnityEngine.MonoBehaviour
{
	public enum SkillGroup
	{
		Lead,
		Rhythm,
		Privaren
	}

	private NativeAudioClip leadSound;
	private NativeAudioClip rhythmSound;
	private NativeAudioClip privarenSound;
	private NativeAudioClip endSound;

	private void Awake()
	{
		leadSound = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.Star);
		rhythmSound = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.Star);
		privarenSound = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.Star);
		endSound = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.SES_SuccessSound);
	}

	private void OnDestroy()
	{
		leadSound.Dispose();
		rhythmSound.Dispose();
		privarenSound.Dispose();
		endSound.Dispose();
	}

	public void PlayEndSound()
	{
		PlaySound(endSound);
	}

	public void PlayLevelSound(SkillGroup skillGroup)
	{
		switch (skillGroup)
		{
			case SkillGroup.Lead:
			   PlaySound(leadSound);
			   break;
			case SkillGroup.Rhythm:
			   PlaySound(rhythmSound);
			   break;
			case SkillGroup.Privaren:
			   PlaySound(privarenSound);
			   break;
		}
	}

	private void PlaySound(NativeAudioClip clip)
	{
		clip.Play(1f, false, false);
	}
}

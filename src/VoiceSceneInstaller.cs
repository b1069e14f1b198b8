/*
 * Binds the voice exercise scene. It installs the lesson tab bindings, the evaluator from the
 * current exercise song, the scene's time-to-position mapper, the scoring types and a pool of beat
 * grid lines. The container is registered with MenuManager before the pool is bound.
 */
using Privaren;
using Drasaren.WelEvaluator;
using LanleTor;
using UniRx;
using UnityEngine;
using Zenject;

public class VoiceSceneInstaller : MonoInstaller<VoiceSceneInstaller>
{
	[SerializeField] BeatGridLine beatGridLinePrefab;
	[SerializeField] Transform beatGridLineTransform;
	[SerializeField] PlaybackTimeTo3DVoicePositionMapper playbackTimeTo3DVoicePositionMapper;

	public override void InstallBindings()
	{
		Container.Install<LessonTabInstaller>();
		var exerciseSong = LanleTor.Instance.GetExerciseSong();
		Container.BindInstance<VoiceEvaluator>(exerciseSong.GetVoiceEvaluator()).AsSingle();
		Container.BindInstance<ITimeToPosition<float>>(playbackTimeTo3DVoicePositionMapper).AsSingle();
		Container.Bind<Timewarp3DVoice>().AsSingle();
		Container.Bind<ScoreTickerManager>().AsSingle().NonLazy();
		MenuManager.Instance.RegisterSceneContainer(Container);
		// The pool starts with 30 lines under beatGridLineTransform and grows by one when empty.
		Container.BindMemoryPool<BeatGridLine, BeatGridLine.Pool>()
				 .WithInitialSize(30)
				 .ExpandByOneAtATime()
				 .FromComponentInNewPrefab(beatGridLinePrefab).UnderTransform(beatGridLineTransform);
	}
}

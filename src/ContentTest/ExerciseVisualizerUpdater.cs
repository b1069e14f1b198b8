using System.Collections.Generic;
using UniRx;
using Zenject;
namespace ContentTest
{
	/// <summary>
	/// Ticked every frame; it pushes the track's playback position into the static
	/// annotation processing (AnnotationProcessor) only while updating is switched on.
	/// </summary>
	public class ExerciseVisualizerUpdater : ITickable 
	{
		private bool _shouldUpdateVisualizer;
		private ExerciseAudioTrack _exerciseAudioTrack;

		[Inject]
		public void Initialize(ExerciseAudioTrack exerciseAudioTrack) 
		{
			_exerciseAudioTrack = exerciseAudioTrack;
			AnnotationProcessor.Initialize();
			AnnotationProcessor.LoadPracticeSectionResources(new Progress<float>(_ => { })).Subscribe(); // We don't care about the loading process
		}

		public void SetExerciseData(List<ExerciseAnnotation> exerciseAnnotations)
		{
			AnnotationProcessor.ParseAnnotations(exerciseAnnotations);
		}

		public void SetShouldUpdateVisualizer(bool enabled) 
		{
			_shouldUpdateVisualizer = enabled;
		}

		public void Tick() 
		{
			// This is false until SetShouldUpdateVisualizer(true) is called, so the visualizer
			// stays still after injection.
			if (_shouldUpdateVisualizer) 
			{
				AnnotationProcessor.Update(_exerciseAudioTrack.CurrentPlaybackPosition);
			}		
		}
	}
}

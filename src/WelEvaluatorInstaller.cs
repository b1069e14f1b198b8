/*
 * Binds the exercise song's evaluator as a single shared instance, passing IDisposable as the type
 * to exclude, and binds a content test provider.
 */
using System;
using LanleTor;
using ExtensionUtilities;
using Drasaren.WelEvaluator;
using Zenject;

public class WelEvaluatorInstaller : MonoInstaller<WelEvaluatorInstaller>
{
    public override void InstallBindings()
    {
        ExerciseSong song = DspServices.GetExerciseSong();

        Container
            .BindInterfacesAndSelfToExcludingTypes<WelEvaluator>(typeof(IDisposable))
            .FromInstance(song.GetWelEvaluator())
            .AsSingle();

        // Transient, so each resolve creates a new provider.
        Container
            .BindInterfacesAndSelfTo<ContentTest.ContentTestProvider>()
            .AsTransient();
    }
}

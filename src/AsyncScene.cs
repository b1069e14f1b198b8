using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

/// <summary>
/// A scene that is loaded on Show (through the Zenject scene loader when one is given, so the
/// scene's context gets the extra bindings) and unloaded on Hide or Dispose. Show and Hide are
/// cold: the load starts when the result is subscribed and completes once the scene is in.
/// </summary>
public class AsyncScene : IDisposable
{
    private readonly ZenjectSceneLoader sceneLoader;
    private readonly LoadSceneMode loadMode;
    private bool shown;

    public string SceneName { get; private set; }

    public AsyncScene(string sceneName, LoadSceneMode loadMode) : this(null, sceneName, loadMode)
    {
    }

    private AsyncScene(ZenjectSceneLoader sceneLoader, string sceneName, LoadSceneMode loadMode)
    {
        this.sceneLoader = sceneLoader;
        this.loadMode = loadMode;
        SceneName = sceneName;
    }

    public static AsyncScene Create(ZenjectSceneLoader sceneLoader, string sceneName, LoadSceneMode loadMode)
    {
        return new AsyncScene(sceneLoader, sceneName, loadMode);
    }

    /// <summary>Loads the scene (nothing more when it is shown already).</summary>
    public IObservable<Unit> Show(Action<DiContainer> extraBindings = null)
    {
        return Observable.Defer(() =>
        {
            if (shown)
            {
                return Observable.ReturnUnit();
            }
            shown = true;
            var operation = sceneLoader != null
                ? sceneLoader.LoadSceneAsync(SceneName, loadMode, extraBindings)
                : SceneManager.LoadSceneAsync(SceneName, loadMode);
            return WhenDone(operation);
        });
    }

    /// <summary>Unloads the scene (nothing when it is not shown).</summary>
    public IObservable<Unit> Hide()
    {
        return Observable.Defer(() =>
        {
            if (!shown)
            {
                return Observable.ReturnUnit();
            }
            shown = false;
            return WhenDone(SceneManager.UnloadSceneAsync(SceneName));
        });
    }

    public void Dispose()
    {
        if (shown)
        {
            shown = false;
            SceneManager.UnloadSceneAsync(SceneName);
        }
    }

    private static IObservable<Unit> WhenDone(AsyncOperation operation)
    {
        return Observable.FromCoroutine(() => Wait(operation));
    }

    private static IEnumerator Wait(AsyncOperation operation)
    {
        yield return operation;
    }
}

// Stand-in for Zenject's ZenjectSceneLoader: loads a scene through the engine's SceneManager, handing optional
// extra bindings to the next SceneContext that runs.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public class ZenjectSceneLoader
    {
        public void LoadScene(string sceneName, LoadSceneMode loadMode = LoadSceneMode.Single, Action<DiContainer> extraBindings = null)
        {
            SceneContext.ExtraBindingsInstallMethod = extraBindings;
            SceneManager.LoadScene(sceneName, loadMode);
        }

        public AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode loadMode = LoadSceneMode.Single, Action<DiContainer> extraBindings = null)
        {
            SceneContext.ExtraBindingsInstallMethod = extraBindings;
            return SceneManager.LoadSceneAsync(sceneName, loadMode);
        }
    }
}

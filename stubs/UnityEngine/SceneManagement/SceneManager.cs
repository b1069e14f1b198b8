// Stand-in for UnityEngine.SceneManagement.SceneManager (the Unity engine's scene loading). Scenes are known by name
// and by index (in the order they are first named); their content is not written: a loading scene's objects are made
// by SceneContent (the start's scene table), if set, else loading one creates nothing. A GameObject belongs to the
// scene loading when it is made, else to the active one. A load happens at the start of the next frame: a single load
// destroys the objects of the scenes before (except those kept with DontDestroyOnLoad), the scene's content is made,
// then sceneLoaded is raised; an unload destroys the scene's objects. A scene's objects go together
// (EngineLoop.DestroyTogether: all OnDisable, then all OnDestroy, then all gone).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly List<string> names = new List<string>();
        static readonly List<string> loaded = new List<string>();
        static string active;
        static string loading;

        /// <summary>Not Unity's: makes what the named scene holds as it loads (its context and root objects), since
        /// scenes are not written. Set by the start from its scene table.</summary>
        public static Action<string> SceneContent;

        /// <summary>The scene a GameObject made now belongs to: the one loading, else the active one.</summary>
        internal static string SceneOfNewObjects { get { return loading ?? active; } }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static int IndexOf(string name)
        {
            int i = names.IndexOf(name);
            if (i >= 0) return i;
            names.Add(name);
            return names.Count - 1;
        }

        internal static bool IsLoaded(string name) { return loaded.Contains(name); }

        /// <summary>Makes the named scene the active one at once, as the player does with its first scene.</summary>
        internal static void Begin(string name)
        {
            IndexOf(name);
            loaded.Clear();
            loaded.Add(name);
            active = name;
            MakeContent(name);
            Raise(name, LoadSceneMode.Single);
        }

        static void MakeContent(string name)
        {
            if (SceneContent == null) return;
            loading = name;
            try { SceneContent(name); }
            finally { loading = null; }
        }

        static void Raise(string name, LoadSceneMode mode)
        {
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null) handler(new Scene(name, IndexOf(name)), mode);
        }

        public static Scene GetActiveScene()
        {
            return active == null ? new Scene(null, -1) : new Scene(active, IndexOf(active));
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= names.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded: it is not known");
                return;
            }
            LoadScene(names[sceneBuildIndex], LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Queue(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            bool done = false;
            Queue(sceneName, mode, () => done = true);
            AsyncOperation op = new AsyncOperation();
            op.doneCheck = () => done;
            EngineLoop.Track(op);
            return op;
        }

        /// <summary>Unloads an additively loaded scene at the start of the next frame, destroying its objects.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            bool done = false;
            EngineLoop.beforeFrame += () =>
            {
                EngineLoop.DestroyTogether(Array.FindAll(EngineLoop.AllGameObjects(), go =>
                    !go.isDestroyed && !go.notInScene && ReferenceEquals(go.transform.parent, null) && !go.dontDestroyOnLoad && go.sceneName == sceneName));
                loaded.Remove(sceneName);
                done = true;
            };
            AsyncOperation op = new AsyncOperation();
            op.doneCheck = () => done;
            EngineLoop.Track(op);
            return op;
        }

        static void Queue(string sceneName, LoadSceneMode mode, Action after = null)
        {
            IndexOf(sceneName);
            EngineLoop.beforeFrame += () =>
            {
                Load(sceneName, mode);
                if (after != null) after();
            };
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                EngineLoop.DestroyTogether(Array.FindAll(EngineLoop.AllGameObjects(), go =>
                    !go.isDestroyed && !go.notInScene && ReferenceEquals(go.transform.parent, null) && !go.dontDestroyOnLoad));
                loaded.Clear();
                active = sceneName;
            }
            if (!loaded.Contains(sceneName)) loaded.Add(sceneName);
            if (active == null) active = sceneName;
            MakeContent(sceneName);
            Raise(sceneName, mode);
        }

        internal static void ResetState()
        {
            names.Clear();
            loaded.Clear();
            active = null;
            loading = null;
            sceneLoaded = null;
            SceneContent = null;
        }
    }
}

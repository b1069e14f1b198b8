// Stand-in for UnityEngine.SceneManagement.Scene (the Unity engine's handle of a loaded scene): name and build index.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName;
        readonly int index;

        internal Scene(string name, int buildIndex)
        {
            sceneName = name;
            index = buildIndex;
        }

        public string name { get { return sceneName; } }

        public int buildIndex { get { return sceneName == null ? -1 : index; } }

        public bool isLoaded { get { return sceneName != null && SceneManager.IsLoaded(sceneName); } }

        public bool IsValid() { return sceneName != null; }
    }
}

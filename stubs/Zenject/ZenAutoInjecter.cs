// Stand-in for Zenject's ZenAutoInjecter: a component a prefab carries so that its instances, made with a plain
// Instantiate, are injected as they wake: the whole object, from the container of the context above it, else of
// its scene's SceneContext. An instance the container made (and so injected) is not injected again.
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class ZenAutoInjecter : MonoBehaviour
    {
        bool hasInjected;

        [Inject]
        public void Construct()
        {
            hasInjected = true;
        }

        public void Awake()
        {
            if (hasInjected)
                return;
            hasInjected = true;
            Context context = GetComponentInParent<Context>() ?? EngineLoop.AllGameObjects()
                .Select(g => g.ComponentAsIs<SceneContext>()).FirstOrDefault(c => c != null && c.HasInstalled && c.gameObject.sceneName == gameObject.sceneName);
            (context != null ? context.Container : ProjectContext.Instance.Container).InjectGameObject(gameObject);
        }
    }
}

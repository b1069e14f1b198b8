using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Zenject;

namespace Player
{
    /// <summary>
    /// What the Unity player does at launch with the build's first scene (MainMenu): the ProjectContext with
    /// ProjectInstaller, then the scene's root behaviours (created inactive, their serialized engine-object fields
    /// given blank placeholders), then the scene's context with its installers, then the roots switched on.
    /// The game's classes are named here as the scene and the ProjectContext prefab name them; one that is not
    /// in the build yet is left out of the start and reported in Missing.
    /// </summary>
    public sealed class StartChain
    {
        public const string SceneName = "MainMenu";

        /// <summary>The ProjectContext's MonoInstaller.</summary>
        public static readonly string[] ProjectMonoInstallers = { "ProjectInstaller" };

        /// <summary>The MainMenu scene context's installers: its MonoInstaller, its plain installers, its ScriptableObject installer.</summary>
        public static readonly string[] SceneMonoInstallers = { "MainMenuInstaller" };
        public static readonly string[] SceneNormalInstallers = { "UIScopeForMainMenuRootUIPlaceholders", "PerksAndControlsForMenuInstantiation", "NativeDebugInstaller" };
        public static readonly string[] SceneScriptableObjectInstallers = { "PrefabLinkInstaller" };

        /// <summary>The MainMenu scene's root behaviours.</summary>
        public static readonly string[] RootBehaviours = { "PrivarenInitializer", "MenuManager" };

        /// <summary>Root behaviours whose engine-object fields are a prefab table (MenuManager's pages): blank prefabs, not scene objects.</summary>
        public static readonly string[] PrefabTables = { "MenuManager" };

        public ProjectContext ProjectContext { get; private set; }
        public SceneContext SceneContext { get; private set; }
        public List<GameObject> Roots { get; private set; }

        /// <summary>The chain's classes that are not in the build, so were not started.</summary>
        public List<string> Missing { get; private set; }

        StartChain()
        {
            Roots = new List<GameObject>();
            Missing = new List<string>();
        }

        /// <summary>
        /// The API address setting: the game reads its server's address from the text resource "api_url"; the
        /// start writes it into the engine's data folder before anything reads it.
        /// </summary>
        public static void SetApiAddress(string apiAddress)
        {
            string dataFolder = Path.GetDirectoryName(Application.dataPath);
            string resources = Path.Combine(dataFolder, "Resources");
            Directory.CreateDirectory(resources);
            File.WriteAllText(Path.Combine(resources, "api_url.txt"), apiAddress);
        }

        /// <summary>Creates the contexts and the root behaviours; the frames are run by the caller (EngineLoop.Run).</summary>
        public static StartChain Start(Action<string> log)
        {
            var chain = new StartChain();
            Assembly game = Assembly.Load("Assembly-CSharp");

            EngineLoop.BeginScene(SceneName);

            var projectObject = new GameObject("ProjectContext");
            chain.ProjectContext = projectObject.AddComponent<ProjectContext>();
            var projectInstallers = new List<MonoInstaller>();
            foreach (Type type in chain.Find(game, ProjectMonoInstallers, log))
            {
                var installer = (MonoInstaller)projectObject.AddComponent(type);
                EngineLoop.FillPlaceholders(installer);
                projectInstallers.Add(installer);
            }
            chain.ProjectContext.Installers = projectInstallers;
            log("ProjectContext: installing " + Names(projectInstallers.Select(i => i.GetType())));
            chain.ProjectContext.EnsureIsInitialized();

            foreach (Type type in chain.Find(game, RootBehaviours, log))
            {
                var go = new GameObject(type.Name);
                go.SetActive(false);
                Component root = go.AddComponent(type);
                if (PrefabTables.Contains(type.Name)) GivePagesACanvas(EngineLoop.FillPrefabPlaceholders(root));
                else EngineLoop.FillPlaceholders(root);
                chain.Roots.Add(go);
            }

            var sceneObject = new GameObject("SceneContext");
            chain.SceneContext = sceneObject.AddComponent<SceneContext>();
            var sceneInstallers = chain.Find(game, SceneMonoInstallers, log).Select(t => (MonoInstaller)sceneObject.AddComponent(t)).ToList();
            foreach (var installer in sceneInstallers)
                EngineLoop.FillPlaceholders(installer);
            chain.SceneContext.Installers = sceneInstallers;
            List<Type> normal = chain.Find(game, SceneNormalInstallers, log);
            chain.SceneContext.NormalInstallerTypes = normal;
            List<ScriptableObjectInstaller> scriptable = chain.Find(game, SceneScriptableObjectInstallers, log)
                .Select(t => (ScriptableObjectInstaller)ScriptableObject.CreateInstance(t)).ToList();
            chain.SceneContext.ScriptableObjectInstallers = scriptable;
            log("SceneContext " + SceneName + ": installing " + Names(sceneInstallers.Select(i => i.GetType()).Concat(normal).Concat(scriptable.Select(s => s.GetType()))));
            chain.SceneContext.Run();

            foreach (var go in chain.Roots)
            {
                log("scene root: " + go.name);
                go.SetActive(true);
                foreach (Component root in go.GetComponents<Component>()) LogPagesOpened(root, log);
            }
            return chain;
        }

        /// <summary>Logs each page the root's MenuOpened event reports (MenuManager), so the log shows the screens that open.</summary>
        static void LogPagesOpened(Component root, Action<string> log)
        {
            EventInfo opened = root == null ? null : root.GetType().GetEvent("MenuOpened");
            if (opened == null) return;
            var logger = new PageLogger(log);
            opened.AddEventHandler(root, Delegate.CreateDelegate(opened.EventHandlerType, logger, typeof(PageLogger).GetMethod("Opened")));
        }

        sealed class PageLogger
        {
            readonly Action<string> log;
            public PageLogger(Action<string> log) { this.log = log; }
            public void Opened(object page) { log("page opened: " + page.GetType().Name); }
        }

        /// <summary>Every page prefab has its own Canvas (the page sorts and shows through it): the blank pages get one.</summary>
        static void GivePagesACanvas(IEnumerable<Component> prefabs)
        {
            foreach (Component prefab in prefabs)
            {
                if (prefab != null && prefab.GetComponentInChildren<Canvas>() == null)
                    prefab.gameObject.AddComponent<Canvas>();
            }
        }

        List<Type> Find(Assembly game, IEnumerable<string> names, Action<string> log)
        {
            var found = new List<Type>();
            foreach (string name in names)
            {
                Type type = game.GetType(name);
                if (type == null)
                {
                    Missing.Add(name);
                    log(name + " is not in the build yet: left out of the start");
                }
                else
                {
                    found.Add(type);
                }
            }
            return found;
        }

        static string Names(IEnumerable<Type> types)
        {
            string names = string.Join(", ", types.Select(t => t.Name).ToArray());
            return names.Length == 0 ? "(none)" : names;
        }
    }
}

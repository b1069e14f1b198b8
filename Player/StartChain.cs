using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Player
{
    /// <summary>
    /// What the Unity player does at launch with the build's first scene (MainMenu): the ProjectContext with
    /// ProjectInstaller, then the scene's root behaviours (created inactive, their serialized engine-object fields
    /// given blank placeholders), then the scene's context with its installers, then the roots switched on.
    /// Each scene the game loads later (SceneManager.LoadScene/LoadSceneAsync, ZenjectSceneLoader) is set going the
    /// same way from the scene table (Scenes), as the engine stand-in loads it.
    /// The game's classes are named here as the scenes and the ProjectContext prefab name them; one that is not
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

        /// <summary>The MainMenu scene's root behaviours (TextureHelper: the singleton holding the collections' stand-in
        /// textures, which nothing in the code makes; PrefabLinks: the singleton holding the prefabs that the song editor,
        /// the sheet music and the piano keys instantiate; MenuSpriteMap: the singleton holding the task badges that the
        /// task cards show, which nothing in the code makes either; InstrumentIconMap: the singleton holding the instruments'
        /// icons that the instrument buttons show, nor that; DeepLinkListener: the object the platform hands an
        /// opened link to, OnDeepLink, which nothing in the code makes; GameplayStatusNotifierController: the gameplay status
        /// notifier, which the gameplay's, the tuner's and the practice controls' code reach as a scene object and nothing
        /// makes).</summary>
        public static readonly string[] RootBehaviours = { "PrivarenInitializer", "MenuManager", "PrivarenMenuManager", "TextureHelper", "PrefabLinks", "MenuSpriteMap", "InstrumentIconMap", "DeepLinkListener", "GameplayStatusNotifierController" };

        /// <summary>The MainMenu scene's root object, found by its tag: the song editor puts its canvases under it
        /// (EditorUICanvas.Instance).</summary>
        public const string SceneRootTag = "MainMenuSceneRoot";

        /// <summary>
        /// The scene objects that a root behaviour holds by field (Type.field), with the behaviour the game's code finds on
        /// them, there before the scene's context injects it: the gameplay status notifier's pop-up
        /// (GameplayStatusNotifierController, a MainMenu scene object injected with the MainMenu's bindings, listens to the
        /// gameplay and the tuner and shows through the GameplayStatusNotifierUI on the object it holds).
        /// </summary>
        public static readonly Dictionary<string, string> HeldParts = new Dictionary<string, string>
        {
            { "GameplayStatusNotifierController.GameplayStatusNotifier", "GameplayStatusNotifierUI" },
        };

        /// <summary>Root behaviours whose engine-object fields are a prefab table (MenuManager's pages): blank prefabs, not scene objects.</summary>
        public static readonly string[] PrefabTables = { "MenuManager" };

        /// <summary>
        /// What page prefabs hold besides the page and its Canvas, as the game's code implies: parts it finds there (as
        /// singletons) while the page is open. The tuner page's: the microphone's tuner (MicrophoneHandler, injected with
        /// the microphone feeder as the page is instantiated), the tuning and instrument it shows (TuningsAndInstruments)
        /// and its needle, letter and history (TunerHistory), which find each other in Start; the microphone's last, as the
        /// history switches its listening off when it goes (OnDestroy). The audio set-up page's: its settings (AudioSetup,
        /// injected with the MIDI devices, binding the device, channel, buffer and volume controls).
        /// </summary>
        public static readonly Dictionary<string, string[]> PageParts = new Dictionary<string, string[]>
        {
            { "TunerMenuPage", new[] { "TunerHistory", "TuningsAndInstruments", "MicrophoneHandler" } },
            { "AudioSetupMenuPage", new[] { "AudioSetup" } },
            // The collection form's hints (EditCollectionPage's checks show them through FormValidation.ShowError, which
            // clones the template of the form enabled last).
            { "EditCollectionPage", new[] { "FormValidation" } },
            // The song save page's form: its title and artist checks show their hints the same way.
            { "SongSavePage", new[] { "FormValidation" } },
            // The troubleshooting pages' screens, paged through by their controller: the instrument type question, the
            // hints for the type chosen and the final check (the input page's hints are of a quiet input, the clipping
            // page's of a loud one), whose check marks listen to the input (Part.field:Type: on the object the field holds).
            { "TroubleshootInputMenu", new[] { "TroubleshootInputMenuController", "InstrumentTypeScreen", "SolveScreenTroubleshootInput", "FinalCheckScreen",
                "TroubleshootInputMenuController.volumeCheckMark:SoundLevelCheck", "TroubleshootInputMenuController.midiCheckMark:MidiCheckmark" } },
            { "TroubleshootClippingMenu", new[] { "TroubleshootClippingMenuController", "InstrumentTypeScreen", "SolveScreenTroubleshootClipping", "FinalCheckScreen",
                "TroubleshootClippingMenuController.volumeCheckMark:SoundLevelCheck", "TroubleshootClippingMenuController.midiCheckMark:MidiCheckmark" } },
            // The profile settings page's teachers: the list of the player's teachers, with their invitations to accept or
            // refuse (TeachersList, its rows TeacherRow), is the expandable row that the invitation's link expands
            // (InvitePath: ProfileSettingsMenuPage.TeachersList); it hides itself while the player has no teacher.
            { "ProfileSettingsMenuPage", new[] { "ProfileSettingsMenuPage.teachersList:TeachersList" } },
            // The new home screen's items: the item prefab its rows hold (HomeContentRow.itemPrefab), cloned with a plain
            // Instantiate, carries Zenject's ZenAutoInjecter, which injects each item as it wakes (HomeContentItem takes the
            // shop it opens for a locked song by [Inject] alone).
            { "NewHomeMenuPage", new[] { "NewHomeMenuPage.contentRowPrefab.itemPrefab:Zenject.ZenAutoInjecter" } },
        };

        /// <summary>
        /// The items that prefabs' arrays held (Type.field: one label an item, null for an item without one) where the game's
        /// code implies them but reads them at no fixed index (EngineLoop.PrefabItems): the student row's menu icons, one
        /// for each item of its menu, the last for "Add instrument" (StudentListItem.OnContextButtonClicked); the context
        /// menu's buttons, four at most (GenericContextPopup.ShowInstance); the teacher enrolment's instruments, labelled
        /// (its SelectInstrument finds one by its label and sends the labels; those a teacher invites students for,
        /// StudentManager.AvailableInstruments) and its work options, paired by index with the values it sends (workOptions);
        /// the onboarding's song choice, a song item for each genre it can show (OnboardingSongMenuPage.GenresForView), which
        /// it fills in order and hides the rest of; the song filter's rating stars, one a star (RatingFilters counts a star by
        /// its place in the list; its text ends at "5 stars"); the rating form's stars, one a star (RatingButtons: a star's
        /// place in the list is the rating it gives).
        /// </summary>
        public static readonly Dictionary<string, string[]> PrefabItems = new Dictionary<string, string[]>
        {
            { "StudentListItem.ContextMenuIcons", new string[4] },
            { "GenericContextPopup.ContextButtons", new string[4] },
            { "TeacherEnrollmentForm.Instruments", new[] { "Guitar", "Ukulele", "Bass", "Sax" } },
            { "TeacherEnrollmentForm.WorkOptions", new[] { "Music school", "School", "Private teacher", "Other" } },
            { "OnboardingSongMenuPage.items", new string[4] },
            { "RatingFilters.ratingButtons", new string[5] },
            { "RatingButtons.ratingButtons", new string[5] },
        };

        /// <summary>
        /// The prefabs that a root behaviour links by field (Type.field), each holding the behaviour the game's code asks
        /// of its clone and named after it, as the code finds the clone by that name: the song editor's canvases
        /// (EditorUICanvas.Instance instantiates both, names each clone after its prefab, and the editor finds its tab
        /// canvas with GameObject.Find("TabEditorCanvas")).
        /// </summary>
        public static readonly Dictionary<string, string> LinkedPrefabs = new Dictionary<string, string>
        {
            { "PrefabLinks.editorUIPrefab", "EditorUICanvas" },
            { "PrefabLinks.tabCanvasPrefab", "TabEditorCanvas" },
        };

        /// <summary>
        /// Page prefabs that are overlays (MenuPage.Overlay on: the pages under them stay shown), as the game's code
        /// implies: the tuning tutorial's page shares the screen with the tuner page, which makes room for it on its left
        /// (TunerMenuPage.ShowTutorial); the song filters and the song and collection menus reload the list under them while
        /// they are up (SongsMenuBar.UpdateFilters, SongContextPopup and CollectionContextPopup: ReloadSongPages); the dummy
        /// page, which PrivarenMenuManager opens while any of its gameplay menus is up only to take the back button (it
        /// pauses the song) and shows nothing: the pages under it (the song end screen) stay shown; the songs tour's question,
        /// whose steps point at the songs page's search field, collections and buttons under it (SongMenuPage.ShowSongsGuide);
        /// the developer menu (see UnstackedPages); the video editor's bar of buttons and its event panels, under which the
        /// editor's video and timelines stay shown (a panel sets the timelines up as it opens and saves the times set on them:
        /// VideoEditorMenuPage.SetupSliders, EventData).
        /// </summary>
        public static readonly string[] OverlayPages = { "TuningTutorialMenuPage", "SongFilterMenuPage", "SongContextPopup", "CollectionContextPopup", "DummyMenuPage", "SongsGuideMenuPage",
            "DevMenu", "VideoEditorButtonsMenuPage", "VideoEditorOptionsEventMenuPage", "VideoEditorPitchTestMenuPage", "VideoEditorPitchDrawerMenuPage",
            "VideoEditorSpectrogramMenuPage", "VideoEditorSongSelectionMenuPage", "VideoEditorChaseNoteEventMenuPage", "VideoEditorGenericEventMenuPage" };

        /// <summary>
        /// Page prefabs that are not stacked (MenuPage.PushToStack off), as the game's code implies: the menu bar stays up
        /// under the top pages, which close every stacked page as they open (TopMenuPage: MenuManager.HideMenus); the developer
        /// menu, which stays up over every screen while the development mode is on (its buttons show while its contents are
        /// hidden: DevMenu.ToggleContent; it records and sends performances of the songs played under it), an overlay too.
        /// </summary>
        public static readonly string[] UnstackedPages = { "MenuBar", "DevMenu" };

        /// <summary>
        /// Page prefabs kept when closed (MenuPage.DestroyWhenClosed off), as the game's code implies: the video editor's
        /// creator and its bar of buttons set DestroyWhenClosed only before the close that should destroy them (Hide,
        /// DiscardMenuPage); their other closes (the bar's while an event panel or the save page is up, which reopen it, the
        /// creator's under the video selection) keep them.
        /// </summary>
        public static readonly string[] KeptPages = { "InteractiveVideoEditorMenuPage", "VideoEditorButtonsMenuPage" };

        /// <summary>
        /// The menus of PrivarenMenuManager's prefab table (menuDefinitions), by id: those the game's code opens, closes or
        /// names in its menu transitions. A menu named after a behaviour of the build that is no page holds it (the score
        /// and multiplier shown while a song plays, the practice controls, the mini game).
        /// </summary>
        public static readonly string[] MenuIds =
        {
            "PauseMenuTrigger", "SongTimeLineUI", "ChordNotifierUI", "Karaoke2DLyrics", "MainGamePlayScoreUI", "PracticeModeControlsUI",
            "TunerMenu", "MiniGame", "PaymentMenu", "AndroidPaymentMenu", "AddTeacherEmailMenu",
        };

        /// <summary>One scene the game loads: its SceneContext's installers and its root behaviours.</summary>
        public sealed class SceneEntry
        {
            public string Name;
            /// <summary>The scene whose context is the parent of this one (Zenject's parent contract name), else the ProjectContext.</summary>
            public string Parent;
            public string[] MonoInstallers = new string[0];
            public string[] NormalInstallers = new string[0];
            public string[] ScriptableObjectInstallers = new string[0];
            public string[] RootBehaviours = new string[0];
            public string[] PrefabTables = new string[0];
        }

        /// <summary>
        /// The scene table: the build's scenes (SceneNames.BuildScenes) and the gameplay scenes loaded additively by
        /// MainGameplayController and MiniGameController (AsyncScene), with what the game's code implies they hold.
        /// </summary>
        public static readonly SceneEntry[] Scenes =
        {
            new SceneEntry
            {
                Name = SceneName, MonoInstallers = SceneMonoInstallers, NormalInstallers = SceneNormalInstallers,
                ScriptableObjectInstallers = SceneScriptableObjectInstallers, RootBehaviours = RootBehaviours, PrefabTables = PrefabTables,
            },
            // The gameplay backgrounds: the camera whose colour follows the score multiplier
            // (MainGameplayController.UpdateBackgroundColor and the status pop-ups find it in either one).
            new SceneEntry { Name = "BackgroundScene", RootBehaviours = new[] { "BackgroundSceneCameraController" } },
            new SceneEntry { Name = "VideoKeyingBackgroundScene", RootBehaviours = new[] { "BackgroundSceneCameraController" } },
            // The 3D gameplay of the guitar-like instruments (tablature), on top of a background: its installer binds the
            // lesson's song, evaluator and exercise for the tab blocks; its context's parent is the MainMenu's (the blocks
            // inject the notation and playtime state bound there) and it registers with the MenuManager.
            new SceneEntry { Name = "Gameplay3DElements", Parent = SceneName, MonoInstallers = new[] { "TabSceneInstaller" }, RootBehaviours = new[] { "TabBlocks" } },
            // The 3D gameplay of the voice (SceneVariables.VoiceMainGameplayScene; loaded by MainGameplayController.OtherVersion.cs, the
            // other version of the kept controller), on top of a background: the voice blocks with their camera, beat grid
            // and lyrics.
            new SceneEntry { Name = "Gameplay3DVoice", Parent = SceneName, MonoInstallers = new[] { "VoiceSceneInstaller" }, RootBehaviours = new[] { "VoiceBlocks" } },
        };

        public ProjectContext ProjectContext { get; private set; }
        public SceneContext SceneContext { get; private set; }
        public List<GameObject> Roots { get; private set; }

        /// <summary>The chain's classes that are not in the build, so were not started.</summary>
        public List<string> Missing { get; private set; }

        readonly Assembly game;
        readonly Action<string> log;

        StartChain(Action<string> log)
        {
            this.log = log;
            game = Assembly.Load("Assembly-CSharp");
            Roots = new List<GameObject>();
            Missing = new List<string>();
        }

        /// <summary>
        /// The API address setting: the game reads its server's address from the text resource "api_url"; the
        /// start writes it into the engine's data folder before anything reads it. The server stand-in serves the
        /// content CDN's files too, so the CDN's address (the text resource "cdn_url") is set to the same, and it
        /// stands for the public sites the diagnostic page checks the Internet against (the text resource "ping_urls").
        /// </summary>
        public static void SetApiAddress(string apiAddress)
        {
            string dataFolder = Path.GetDirectoryName(Application.dataPath);
            string resources = Path.Combine(dataFolder, "Resources");
            Directory.CreateDirectory(resources);
            File.WriteAllText(Path.Combine(resources, "api_url.txt"), apiAddress);
            File.WriteAllText(Path.Combine(resources, "cdn_url.txt"), apiAddress);
            File.WriteAllText(Path.Combine(resources, "ping_urls.txt"), string.Join("\n",
                new[] { "www.google.com", "www.wikipedia.org", "www.yahoo.com", "www.baidu.com" }.Select(site => apiAddress + "/sites/" + site)));
            // The media and videos hosts that the code names (the voice teachers' pictures, the video editor's catalogue)
            // are the server stand-in too, which serves the CDN's files: the HTTP stand-in sends them there, as this
            // machine's name lookup would.
            Environment.SetEnvironmentVariable("PRIVAREN_HOSTS", "media.example=" + apiAddress + ",videos.example=" + apiAddress);
        }

        /// <summary>Creates the contexts and the root behaviours; the frames are run by the caller (EngineLoop.Run).
        /// From then on each scene the engine loads is set going from the scene table.</summary>
        public static StartChain Start(Action<string> log)
        {
            var chain = new StartChain(log);
            EngineLoop.PrefabItems = PrefabItems;
            SceneManager.SceneContent = chain.SetGoing;
            EngineLoop.BeginScene(SceneName);
            return chain;
        }

        /// <summary>What the engine does as a scene loads: its root behaviours, then its context with its installers,
        /// then the roots switched on. The ProjectContext is made first, once.</summary>
        void SetGoing(string sceneName)
        {
            SceneEntry scene = Scenes.FirstOrDefault(s => s.Name == sceneName);
            if (scene == null)
            {
                log("scene " + sceneName + " is not in the scene table: nothing set going");
                return;
            }
            if (ProjectContext == null) MakeProjectContext();

            var roots = new List<GameObject>();
            var tablePrefabs = new List<Component>();
            foreach (Type type in Find(scene.RootBehaviours))
            {
                var go = new GameObject(type.Name);
                go.SetActive(false);
                Component root = go.AddComponent(type);
                if (scene.PrefabTables.Contains(type.Name))
                {
                    List<Component> prefabs = EngineLoop.FillPrefabPlaceholders(root);
                    tablePrefabs.AddRange(prefabs);
                    GivePagesACanvas(prefabs);
                    GivePagesTheirParts(prefabs);
                    LayOutTimelines(prefabs);
                }
                else EngineLoop.FillPlaceholders(root);
                GiveMenus(root);
                GiveLinkedPrefabs(root);
                GiveHeldParts(root);
                roots.Add(go);
            }

            if (sceneName == SceneName) MakeSceneObjects();

            var sceneObject = new GameObject("SceneContext");
            var context = sceneObject.AddComponent<SceneContext>();
            context.ContractNames = new[] { sceneName };
            if (scene.Parent != null) context.ParentContractNames = new[] { scene.Parent };
            var sceneInstallers = Find(scene.MonoInstallers).Select(t => (MonoInstaller)sceneObject.AddComponent(t)).ToList();
            foreach (var installer in sceneInstallers)
                EngineLoop.FillPlaceholders(installer);
            context.Installers = sceneInstallers;
            List<Type> normal = Find(scene.NormalInstallers);
            context.NormalInstallerTypes = normal;
            List<ScriptableObjectInstaller> scriptable = Find(scene.ScriptableObjectInstallers)
                .Select(t => (ScriptableObjectInstaller)ScriptableObject.CreateInstance(t)).ToList();
            foreach (ScriptableObjectInstaller installer in scriptable)
                FillAsset(installer, tablePrefabs, 2);
            context.ScriptableObjectInstallers = scriptable;
            log("SceneContext " + sceneName + ": installing " + Names(sceneInstallers.Select(i => i.GetType()).Concat(normal).Concat(scriptable.Select(s => s.GetType()))));
            context.Run();
            if (sceneName == SceneName)
            {
                SceneContext = context;
                Roots = roots;
            }

            foreach (var go in roots)
            {
                log("scene root: " + go.name);
                go.SetActive(true);
                foreach (Component root in go.GetComponents<Component>()) LogPagesOpened(root, log);
            }
        }

        /// <summary>The MainMenu scene's objects that the game's code finds rather than is handed: its root object, found by
        /// its tag (SceneRootTag), the NGUI camera (a Camera with NGUI's UICamera), which PrivarenMenuManager finds as
        /// it wakes and the song editor switches off while it is open, and the EventSystem every Unity UI scene holds
        /// (EventSystem.current: the edit boxes' cover test, the forms' selection, the song editor's pinch), and the hidden
        /// button that opens the developer menu after five quick taps (a Button whose click is DevMenuToggler2D.OnClick).</summary>
        void MakeSceneObjects()
        {
            new GameObject(SceneRootTag).tag = SceneRootTag;
            var nguiCamera = new GameObject("NGUICamera");
            nguiCamera.AddComponent<Camera>();
            nguiCamera.AddComponent<UICamera>();
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            foreach (Type toggler in Find(new[] { "DevMenuToggler2D" }))
            {
                var button = new GameObject(toggler.Name).AddComponent<UnityEngine.UI.Button>();
                var onClick = (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), button.gameObject.AddComponent(toggler), "OnClick");
                button.onClick.AddListener(onClick);
            }
        }

        void MakeProjectContext()
        {
            var projectObject = new GameObject("ProjectContext");
            ProjectContext = projectObject.AddComponent<ProjectContext>();
            var projectInstallers = new List<MonoInstaller>();
            foreach (Type type in Find(ProjectMonoInstallers))
            {
                var installer = (MonoInstaller)projectObject.AddComponent(type);
                EngineLoop.FillPlaceholders(installer);
                projectInstallers.Add(installer);
            }
            ProjectContext.Installers = projectInstallers;
            log("ProjectContext: installing " + Names(projectInstallers.Select(i => i.GetType())));
            ProjectContext.EnsureIsInitialized();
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

        /// <summary>
        /// An asset's references (a ScriptableObject installer's: PrefabLinkInstaller's) are assets too: a ScriptableObject
        /// field gets a blank asset of its type, filled the same way (MenuPrefabs, the page table as an asset, GuideHelper);
        /// a component field the prefab of that type the scene's page table holds (the same page prefabs), else a blank prefab.
        /// </summary>
        static void FillAsset(ScriptableObject asset, List<Component> tablePrefabs, int depth)
        {
            for (Type type = asset.GetType(); type.Assembly.GetName().Name == "Assembly-CSharp"; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (field.GetValue(asset) != null || fieldType.IsAbstract || !field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                    if (typeof(ScriptableObject).IsAssignableFrom(fieldType) && depth > 0)
                    {
                        ScriptableObject held = ScriptableObject.CreateInstance(fieldType);
                        FillAsset(held, tablePrefabs, depth - 1);
                        field.SetValue(asset, held);
                    }
                    else if (typeof(Component).IsAssignableFrom(fieldType))
                        field.SetValue(asset, tablePrefabs.FirstOrDefault(p => p != null && p.GetType() == fieldType) ?? EngineLoop.CreatePrefab(fieldType, field.Name));
                }
        }

        /// <summary>Every page prefab has its own Canvas with its CanvasScaler (the page sorts, scales and shows through
        /// them): the blank pages get them.</summary>
        static void GivePagesACanvas(IEnumerable<Component> prefabs)
        {
            foreach (Component prefab in prefabs)
            {
                if (prefab == null) continue;
                if (prefab.GetComponentInChildren<Canvas>() == null) prefab.gameObject.AddComponent<Canvas>();
                if (prefab.GetComponentInChildren<UnityEngine.UI.CanvasScaler>() == null) prefab.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
            }
        }

        /// <summary>The parts page prefabs hold (PageParts), each on a child of the blank prefab; the overlays (OverlayPages), the unstacked pages (UnstackedPages) and the kept ones (KeptPages).</summary>
        void GivePagesTheirParts(IEnumerable<Component> prefabs)
        {
            foreach (Component prefab in prefabs)
            {
                if (prefab is MenuPage page && OverlayPages.Contains(page.GetType().Name)) page.Overlay = true;
                if (prefab is MenuPage unstacked && UnstackedPages.Contains(unstacked.GetType().Name)) unstacked.PushToStack = false;
                if (prefab is MenuPage kept && KeptPages.Contains(kept.GetType().Name)) kept.DestroyWhenClosed = false;
                string[] parts;
                if (prefab == null || !PageParts.TryGetValue(prefab.GetType().Name, out parts)) continue;
                foreach (string name in parts)
                {
                    // "Part.field:Type": the Type on the object that another part's (or the page's own) field holds (a chain of
                    // fields: of the prefab that field holds); a library's Type by its full name.
                    string[] onField = name.Split(':');
                    foreach (Type part in Find(new[] { onField[onField.Length - 1] }))
                    {
                        GameObject on = null;
                        if (onField.Length == 2)
                        {
                            string[] partAndField = onField[0].Split('.');
                            object held = prefab.GetComponentsInChildren<MonoBehaviour>(true).FirstOrDefault(b => b.GetType().Name == partAndField[0]);
                            foreach (string field in partAndField.Skip(1))
                                held = held == null ? null : held.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(held);
                            on = held as GameObject ?? (held as Component)?.gameObject;
                        }
                        EngineLoop.AddPrefabPart(prefab.gameObject, part, on);
                    }
                }
            }
        }

        /// <summary>
        /// The video editor's timelines (VideoEditorMenuPage's BidirectionalSliders) laid out as the prefab lays them out and
        /// their code measures them (the blanks all lie at one point, where start and end coincide): each timeline as wide as
        /// the screen, its left handle at its left end, the slider's rectangle from that handle's right edge to the right end,
        /// where the right handle and the end point are; the start point on the rectangle's left edge, so it moves with the
        /// handle. A timeline's pause handle is its own rectangle and belongs to that timeline. The page's video knob, where
        /// the timelines of a new event start, is at their start: the video's time 0 (the knob does not follow playback here).
        /// </summary>
        static void LayOutTimelines(IEnumerable<Component> prefabs)
        {
            foreach (Component page in prefabs.Where(p => p != null && p.GetType().Name == "VideoEditorMenuPage"))
            {
                float start = 0f;
                foreach (Component timeline in page.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.GetType().Name == "BidirectionalSlider"))
                {
                    RectTransform left = Held<RectTransform>(timeline, "leftHandler"), rect = Held<RectTransform>(timeline, "sliderRect");
                    RectTransform startPoint = Held<RectTransform>(timeline, "leftStartPoint"), end = Held<RectTransform>(timeline, "rightEndPoint");
                    if (left == null || rect == null || startPoint == null || end == null) continue;
                    var line = (RectTransform)timeline.transform;
                    line.sizeDelta = new Vector2(Screen.width, line.sizeDelta.y);
                    Pin(left, 0f);
                    rect.anchorMin = new Vector2(0f, rect.anchorMin.y);
                    rect.anchorMax = new Vector2(1f, rect.anchorMax.y);
                    rect.offsetMin = new Vector2(left.sizeDelta.x, rect.offsetMin.y);
                    rect.offsetMax = new Vector2(0f, rect.offsetMax.y);
                    startPoint.SetParent(rect, false);
                    Pin(startPoint, 0f);
                    startPoint.sizeDelta = Vector2.zero;
                    Pin(Held<RectTransform>(timeline, "rightHandler"), 1f);
                    Pin(end, 1f);
                    end.sizeDelta = Vector2.zero;
                    Component pause = Held<Component>(timeline, "pauseHandler");
                    if (pause != null)
                    {
                        pause.GetType().GetField("slider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pause, timeline);
                        pause.GetType().GetField("rectTransform", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pause, pause.transform);
                    }
                    start = startPoint.position.x;
                }
                RectTransform knob = Held<RectTransform>(page, "videoKnob");
                if (knob != null) knob.position = new Vector3(start, knob.position.y, knob.position.z);
            }
        }

        /// <summary>A rectangle at its parent's left (0) or right (1) edge, on its own edge of that side.</summary>
        static void Pin(RectTransform rect, float side)
        {
            if (rect == null) return;
            rect.anchorMin = new Vector2(side, rect.anchorMin.y);
            rect.anchorMax = new Vector2(side, rect.anchorMax.y);
            rect.pivot = new Vector2(side, rect.pivot.y);
            rect.anchoredPosition = new Vector2(0f, rect.anchoredPosition.y);
        }

        /// <summary>The component's field of that name (public or serialized), if it holds one of the type.</summary>
        static T Held<T>(Component holder, string field) where T : class
        {
            FieldInfo f = holder.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return f == null ? null : f.GetValue(holder) as T;
        }

        /// <summary>A menu manager's prefab table of menus by id (MenuIds): a blank prefab for each, holding the behaviour
        /// named after it where the build has one that is no page.</summary>
        void GiveMenus(Component root)
        {
            FieldInfo table = root.GetType().GetField("menuDefinitions");
            if (table == null || !table.FieldType.IsArray) return;
            Type menuType = table.FieldType.GetElementType();
            Array menus = Array.CreateInstance(menuType, MenuIds.Length);
            for (int i = 0; i < MenuIds.Length; i++)
            {
                Component menu = EngineLoop.CreatePrefab(menuType, MenuIds[i]);
                menuType.GetField("menuId").SetValue(menu, MenuIds[i]);
                Type held = game.GetType(MenuIds[i]);
                if (held != null && typeof(MonoBehaviour).IsAssignableFrom(held) && !typeof(MenuPage).IsAssignableFrom(held))
                    EngineLoop.AddPrefabPart(menu.gameObject, held);
                menus.SetValue(menu, i);
            }
            table.SetValue(root, menus);
        }

        /// <summary>The root's linked prefabs (LinkedPrefabs): a blank prefab named after the behaviour it holds, with the
        /// Canvas the editor's canvases show through (EditorUICanvas.IsOpen reads it).</summary>
        void GiveLinkedPrefabs(Component root)
        {
            foreach (KeyValuePair<string, string> link in LinkedPrefabs)
            {
                string[] typeAndField = link.Key.Split('.');
                if (typeAndField[0] != root.GetType().Name) continue;
                FieldInfo field = root.GetType().GetField(typeAndField[1]);
                foreach (Type held in Find(new[] { link.Value }))
                {
                    Component prefab = EngineLoop.CreatePrefab(held, held.Name);
                    GivePagesACanvas(new[] { prefab });
                    // A root canvas's rectangle is the screen (the Canvas drives it): the tab editor's view is as wide.
                    ((RectTransform)prefab.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
                    field.SetValue(root, prefab.gameObject);
                }
            }
        }

        /// <summary>The root's held parts (HeldParts): the behaviour on the scene object its field holds.</summary>
        void GiveHeldParts(Component root)
        {
            foreach (KeyValuePair<string, string> held in HeldParts)
            {
                string[] typeAndField = held.Key.Split('.');
                if (typeAndField[0] != root.GetType().Name) continue;
                var holder = root.GetType().GetField(typeAndField[1]).GetValue(root) as GameObject;
                foreach (Type part in Find(new[] { held.Value }))
                    if (holder != null) EngineLoop.AddSceneComponent(holder, part);
            }
        }

        List<Type> Find(IEnumerable<string> names)
        {
            var found = new List<Type>();
            foreach (string name in names)
            {
                Type type = game.GetType(name) ?? typeof(Context).Assembly.GetType(name);
                if (type == null)
                {
                    if (!Missing.Contains(name)) Missing.Add(name);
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

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    // What the job tests share: the start as the host does it, with the saves and options in a folder of the
    // test's own, and the scene content a test builds from the game's concrete classes.
    public static class GameTest
    {
        static string data;

        // The start, then a new game's save as the current one.
        public static void start(int _frames = 120)
        {
            if (data != null && Directory.Exists(data))
                Directory.Delete(data, true);
            data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
            EngineLoop.Reset();
            Program.buildScene();
            EngineLoop.Run(_frames);
            ZaltaTia.Seasons.GameSave.current = ZaltaTia.Seasons.GameSave.createNew();
        }

        // A component on a GameObject of its own, its serialized fields set as the scene would, then awake.
        public static T add<T>(string _name, Transform _parent = null, params (string name, object value)[] _fields) where T : Component
        {
            var go = new GameObject(_name);
            go.SetActive(false);
            if (_parent)
                go.transform.SetParent(_parent, false);
            var c = go.AddComponent<T>();
            foreach (var f in _fields)
                Program.set(c, f.name, f.value);
            go.SetActive(true);
            return c;
        }

        public static void frames(int _count) { EngineLoop.Run(_count); }

        // The title menu and the in-game menu as the boot and managers scenes hold them (a loading panel, the
        // form, a cursor), and the prefabs of the game's form controls, kept inactive as assets are; then the
        // frame in which the menus set themselves up.
        public static (TitleMenu title, TitleMenu ingame) menus()
        {
            var assets = new GameObject("assets");
            assets.SetActive(false);
            var db = ZaltaTia.Seasons.Manager.data.formControlDatabaseGame;
            Program.set(db, "space", part("space", assets.transform).AddComponent<LayoutElement>());
            foreach (var (name, type, widget) in new[] { ("label", typeof(LabelControl), null), ("button", typeof(ButtonField), typeof(Button)),
                ("toggleField", typeof(ToggleField), typeof(Toggle)), ("percentSliderField", typeof(FloatSliderField), typeof(Slider)), ("enumField", typeof(EnumField), typeof(Slider)), ("controlDisplay", typeof(ControlsDisplayField), typeof(Button)) })
            {
                var go = part(name, assets.transform);
                go.AddComponent<UnityEngine.EventSystems.EventTrigger>();
                var c = go.AddComponent(type);
                Program.set(c, "label", go.AddComponent<Text>());
                if (widget != null)
                    Program.set(c, "m_field", go.AddComponent(widget));
                Program.set(db, name, c);
            }
            var e = (Component)Program.get(db, "enumField");
            Program.set(e, "m_fieldLabel", part("value", e.transform).AddComponent<Text>());
            Program.set(e, "prev", part("prev", e.transform).AddComponent<Button>());
            Program.set(e, "next", part("next", e.transform).AddComponent<Button>());
            var controls = (Component)Program.get(db, "controlDisplay");
            foreach (var f in new[] { "m_move", "m_seasons", "m_yap", "m_jump" })
                Program.set(controls, f, part(f, controls.transform).AddComponent<Text>());
            var menus = (menu(true), menu(false));
            frames(1);
            return menus;
        }

        static TitleMenu menu(bool _isMainMenu)
        {
            var go = new GameObject(_isMainMenu ? "title" : "ingame");
            go.SetActive(false);
            var menu = go.AddComponent<TitleMenu>();
            menu.isMainMenu = _isMainMenu;
            menu.loading = part("loading", go.transform);
            menu.loadingText = menu.loading.AddComponent<Text>();
            menu.formContainer = (RectTransform)part("form", go.transform).transform;
            menu.scrollRect = menu.formContainer.gameObject.AddComponent<ScrollRect>();
            menu.uiCursor = part("cursor", go.transform);
            menu.feedbackPlayer = menu.uiCursor.AddComponent<FeedbackPlayer>();
            go.SetActive(true);
            return menu;
        }

        static GameObject part(string _name, Transform _parent)
        {
            var go = new GameObject(_name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(_parent, false);
            return go;
        }

        // A save past the intro, last played in region A1.
        public static ZaltaTia.Seasons.GameSave worldSave()
        {
            var save = ZaltaTia.Seasons.GameSave.createNew();
            save.setCompleted(ZaltaTia.Seasons.Quest.CutsceneIntro);
            save.lastRegion = ZaltaTia.Seasons.RegionId.A1;
            return save;
        }

        // "Continue" on the title menu, _save in the last used slot; then the world scene's content: a world of one
        // region (A1) of two pages, each page's three sub-scenes scenes of the build, its spawn point at x = 10, 20.
        public static (StreamingPage[] pages, TitleMenu ingame) continueGame(ZaltaTia.Seasons.GameSave _save)
        {
            ZaltaTia.Seasons.Manager.save.slots[0].writeContent(_save.saveToJson(false));
            ZaltaTia.Seasons.Manager.save.refresh();
            var (title, ingame) = menus();
            title.formContainer.GetChild(0).GetComponent<ButtonField>().onClick.Invoke();
            var world = new GameObject("world");
            world.SetActive(false);
            var (w, branch, region) = (world.AddComponent<StreamingWorld>(), world.AddComponent<StreamingBranch>(), world.AddComponent<StreamingRegion>());
            (w.branches, w.allRegions, branch.world, branch.regions, region.branch) = (new[] { branch }, new[] { region }, w, new[] { region }, branch);
            region.pagesToExcludeFromPreload = new StreamingPage[0];
            var table = ZaltaTia.BuildSceneTable.instance;
            var pages = new StreamingPage[2];
            for (int p = 0; p < pages.Length; p++)
            {
                pages[p] = add<StreamingPage>("page" + p, world.transform);
                pages[p].spawnPoint = new GameObject("spawn" + p).transform;
                pages[p].spawnPoint.position = new Vector3(10 * p + 10, 0, 0);
                foreach (var f in new[] { "ldScene", "laScene", "sdScene" })
                {
                    var s = add<SubScene>(f + p, pages[p].transform, ("_sceneAssetGuid", f + p), ("needsSceneData", false));
                    table.scenes = table.scenes.Append(new ZaltaTia.BuildScene { assetGuid = s.name, index = table.scenes.Length + 1 }).ToArray();
                    Program.set(pages[p], f, s);
                }
            }
            world.SetActive(true);
            return (pages, ingame);
        }

        // A component with its serialized fields at their defaults, as the serializer leaves them.
        public static T serialized<T>(GameObject _go) where T : Component
        {
            var c = _go.AddComponent<T>();
            Program.fillDefaults(c, 0);
            return c;
        }

        // The player as its prefab holds it (the controller, the parts its init reads, a phantom around the body
        // above the stick circle, a fog slow-down curve), set down standing on the floor under _pos.
        public static PlayerController player(Vector3 _pos)
        {
            var go = new GameObject("Player");
            go.SetActive(false);
            var p = serialized<PlayerController>(go);
            p.visual = new GameObject("visual").transform;
            p.visual.SetParent(go.transform, false);
            p.animator = p.visual.gameObject.AddComponent<Animator>();
            p.animator.runtimeAnimatorController = playerController();
            serialized<PlayerAnimationEventBridge>(p.visual.gameObject).controller = p;
            p.puppet = serialized<Puppet>(p.visual.gameObject);
            (p.stick, p.ai, p.feedbackPlayer, p.gameMaterialSolver) = (serialized<StickOnShape>(go), serialized<PlayerAI>(go), serialized<FeedbackPlayer>(go), serialized<GameMaterialSolver>(go));
            (p.subject, p.microphone, p.phantom, p.spiritParticleSpawner) = (serialized<PlayerCameraSubject>(go), serialized<AudioMicrophone>(go), serialized<Phantom>(go), serialized<PuppetPartParticleSpawner>(go));
            (p.ai.owner, p.phantom.center) = (p, new Vector2(0f, 0.5f));
            Program.set(p.gameMaterialSolver, "stickOnShape", p.stick);
            Program.set(Program.get(Program.get(p, "states"), "idle"), "fogSlowCurve", AnimationCurve.Linear(0f, 1f, 1f, 0.3f));
            go.SetActive(true);
            p.teleportTo(_pos, null, true, false, true, 20f, false);
            return p;
        }

        // The player's animator controller as its asset holds it: idle, the take-off clip with its Jump event, the
        // U-turn clip with its EndUturn event and the climb clip with its EndClimb event, each back to idle at its end.
        static RuntimeAnimatorController playerController()
        {
            var controller = new RuntimeAnimatorController { name = "Player" };
            var idle = controller.AddState("idle", new AnimationClip { length = 1f, isLooping = true });
            controller.AddState("jump loop", clip(1f, 0.1f, PlayerController.AnimationEventType.Jump)).AddTransition(idle, true);
            var uTurn = controller.AddState("u-turn", clip(0.4f, 0.3f, PlayerController.AnimationEventType.EndUturn));
            uTurn.AddStateMachineBehaviour<PlayerAnimatorStateProxy>().state = PlayerController.AnimatorState.UTurn;
            uTurn.AddTransition(idle, true);
            foreach (var trigger in new[] { "u-turn", "u-turn run" })
                idle.AddTransition(uTurn).AddCondition(RuntimeAnimatorController.ConditionMode.If, 0f, trigger);
            var climb = controller.AddState("climbing", clip(0.6f, 0.5f, PlayerController.AnimationEventType.EndClimb));
            climb.AddStateMachineBehaviour<PlayerAnimatorStateProxy>().state = PlayerController.AnimatorState.Climb;
            climb.AddTransition(idle, true);
            return controller;
        }

        static AnimationClip clip(float _length, float _time, PlayerController.AnimationEventType _event)
        {
            var e = new AnimationEvent { time = _time, functionName = "ANIM_PlayerAnimationEvent", intParameter = (int)_event };
            return new AnimationClip { length = _length, events = new[] { e } };
        }

        // The name of the player's current state (StateIdle, StateFall...).
        public static string state(PlayerController _player)
        {
            return Program.get(Program.get(_player, "states"), "m_current").GetType().Name;
        }

        // A level's ground: a carpet through _nodes and its collider.
        public static CarpetCollider floor(params Vector2[] _nodes)
        {
            var go = new GameObject("floor");
            go.SetActive(false);
            var carpet = go.AddComponent<Carpet>();
            carpet.nodes = Array.ConvertAll(_nodes, n => new Swing.Geometry.SplineNode { pos = n });
            var collider = go.AddComponent<CarpetCollider>();
            collider.carpet = carpet;
            go.SetActive(true);
            return collider;
        }

        // A fog zone from _x0 to _x1, 3 high over the ground: a stim emitter sending fog stims, fitted to a box carpet.
        public static CarpetStimEmitter fog(float _x0, float _x1)
        {
            var go = new GameObject("fog");
            go.SetActive(false);
            go.transform.position = new Vector3((_x0 + _x1) * 0.5f, 0f, 0f);
            var carpet = go.AddComponent<Carpet>();
            float h = (_x1 - _x0) * 0.5f;
            carpet.closePolyline = true;
            carpet.nodes = Array.ConvertAll(new[] { new Vector2(-h, 0f), new Vector2(h, 0f), new Vector2(h, 3f), new Vector2(-h, 3f) }, n => new Swing.Geometry.SplineNode { pos = n });
            go.AddComponent<FogStimFactory>();
            var fog = serialized<CarpetStimEmitter>(go);
            fog.carpet = carpet;
            go.SetActive(true);
            return fog;
        }

        static InControl.InputDevice padDevice;

        // The player's pad, attached (in place of the last test's): the test sets its controls' RawValue.
        public static InControl.InputDevice pad()
        {
            InControl.InputManager.DetachDevice(padDevice);
            padDevice = new InControl.InputDevice("Pad");
            InControl.InputManager.AttachDevice(padDevice);
            return padDevice;
        }
    }
}

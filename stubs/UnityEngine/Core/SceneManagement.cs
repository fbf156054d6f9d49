// Stand-in for the Unity engine's SceneManagement: a scene is loaded by name or index as an EMPTY scene on a later frame (no scene files, no build settings: a scene loaded by name has build index -1, one loaded by index has no name).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int nextHandle = 1;
        public readonly int handle = nextHandle++;
        public string name;
        public int buildIndex = -1;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        readonly int m_Handle;
        internal Scene(SceneData data) { m_Handle = data != null ? data.handle : 0; }
        internal SceneData data { get { return SceneManager.Find(m_Handle); } }

        public int handle { get { return m_Handle; } }
        public string name { get { return data?.name; } }
        public int buildIndex { get { return data != null ? data.buildIndex : -1; } }
        public bool isLoaded { get { return data != null && data.isLoaded; } }
        public int rootCount { get { return data != null ? data.roots.Count : 0; } }
        public bool IsValid() { return data != null; }
        public GameObject[] GetRootGameObjects() { return data != null ? data.roots.ToArray() : new GameObject[0]; }
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (data != null) rootGameObjects.AddRange(data.roots);
        }
        static void GetRootGameObjectsInternal(int handle, object resultRootList)
        {
            var d = SceneManager.Find(handle);
            if (d != null) ((List<GameObject>)resultRootList).AddRange(d.roots);
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && s.m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        sealed class Request { public SceneData scene; public bool unload; public LoadSceneMode mode; public AsyncOperation op; public int frame; }

        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<Request> requests = new List<Request>();
        static SceneData active, dontDestroy;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            scenes.Clear();
            requests.Clear();
            dontDestroy = null;
            active = new SceneData { name = "", isLoaded = true };
            scenes.Add(active);
        }

        internal static SceneData Find(int handle)
        {
            foreach (var s in scenes) if (s.handle == handle) return s;
            return dontDestroy != null && dontDestroy.handle == handle ? dontDestroy : null;
        }
        internal static IEnumerable<SceneData> AllSceneData()
        {
            foreach (var s in scenes.ToArray()) yield return s;
            if (dontDestroy != null) yield return dontDestroy;
        }
        internal static SceneData ActiveSceneData() { return active; }
        internal static SceneData DontDestroyScene()
        {
            return dontDestroy ?? (dontDestroy = new SceneData { name = "DontDestroyOnLoad", isLoaded = true });
        }
        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.sceneData = scene ?? active;
            go.sceneData.roots.Add(go);
        }
        internal static void RemoveRoot(GameObject go)
        {
            go.sceneData?.roots.Remove(go);
            go.sceneData = null;
        }
        internal static void MoveToScene(GameObject root, SceneData scene)
        {
            RemoveRoot(root);
            AddRoot(root, scene);
        }

        public static int sceneCount { get { return scenes.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene(scenes[index]); }
        public static Scene GetActiveScene() { return new Scene(active); }
        public static bool SetActiveScene(Scene scene)
        {
            var d = scene.data;
            if (d == null || !d.isLoaded || d == dontDestroy) return false;
            active = d;
            return true;
        }
        public static Scene GetSceneByName(string name)
        {
            foreach (var s in scenes) if (s.name == name) return new Scene(s);
            return default(Scene);
        }
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var s in scenes) if (s.buildIndex == buildIndex) return new Scene(s);
            return default(Scene);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { MoveToScene(go, scene.data); }

        public static void LoadScene(string sceneName) { Load(sceneName, -1, LoadSceneMode.Single, null); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, -1, mode, null); }
        public static void LoadScene(int sceneBuildIndex) { Load("", sceneBuildIndex, LoadSceneMode.Single, null); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load("", sceneBuildIndex, mode, null); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Load(sceneName, -1, LoadSceneMode.Single, new AsyncOperation()); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Load(sceneName, -1, mode, new AsyncOperation()); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Load("", sceneBuildIndex, LoadSceneMode.Single, new AsyncOperation()); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Load("", sceneBuildIndex, mode, new AsyncOperation()); }

        static AsyncOperation Load(string name, int buildIndex, LoadSceneMode mode, AsyncOperation op)
        {
            var scene = new SceneData { name = name, buildIndex = buildIndex };
            scenes.Add(scene);
            requests.Add(new Request { scene = scene, mode = mode, op = op ?? new AsyncOperation(), frame = Time.frameCount });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return Unload(GetSceneByName(sceneName).data); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return Unload(GetSceneByBuildIndex(sceneBuildIndex).data); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return Unload(scene.data); }

        static AsyncOperation Unload(SceneData scene)
        {
            if (scene == null || !scene.isLoaded || scene == dontDestroy) return null;
            int loaded = 0;
            foreach (var s in scenes) if (s.isLoaded) loaded++;
            if (loaded <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + scene.name + ", is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            requests.Add(new Request { scene = scene, unload = true, op = op, frame = Time.frameCount });
            return op;
        }

        // Called at the start of each frame: requests made on an earlier frame complete.
        internal static void ProcessRequests()
        {
            foreach (var r in requests.ToArray())
            {
                if (r.frame >= Time.frameCount) continue;
                if (r.unload) { requests.Remove(r); UnloadNow(r.scene); r.op.Complete(); continue; }
                if (!r.op.allowSceneActivation) { r.op.SetProgress(0.9f); continue; }
                requests.Remove(r);
                if (r.mode == LoadSceneMode.Single)
                    foreach (var s in scenes.ToArray())
                        if (s != r.scene && s.isLoaded) UnloadNow(s);
                r.scene.isLoaded = true;
                if (r.mode == LoadSceneMode.Single || !active.isLoaded || !scenes.Contains(active)) active = r.scene;
                r.op.Complete();
            }
        }

        static void UnloadNow(SceneData scene)
        {
            foreach (var root in scene.roots.ToArray()) PlayerLoop.DestroyGameObject(root);
            scene.isLoaded = false;
            scenes.Remove(scene);
            if (active == scene)
                active = scenes.Find(s => s.isLoaded) ?? (scenes.Count > 0 ? scenes[0] : active);
        }
    }
}

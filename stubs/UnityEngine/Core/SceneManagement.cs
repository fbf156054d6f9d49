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

        public string name { get { return data?.name; } }
        public int buildIndex { get { return data != null ? data.buildIndex : -1; } }
        public int rootCount { get { return data != null ? data.roots.Count : 0; } }
        public bool IsValid() { return data != null; }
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

        public override bool Equals(object other) { return other is Scene s && s.m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        sealed class Request { public SceneData scene; public bool unload; public LoadSceneMode mode; public AsyncOperation op; public int frame; }

        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<Request> requests = new List<Request>();
        static SceneData active;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            scenes.Clear();
            requests.Clear();
            // The starting scene here has an empty name and build index -1, whereas Unity starts
            // in the first scene of the build settings.
            active = new SceneData { name = "", isLoaded = true };
            scenes.Add(active);
        }

        internal static SceneData Find(int handle)
        {
            foreach (var s in scenes) if (s.handle == handle) return s;
            return null;
        }
        internal static IEnumerable<SceneData> AllSceneData()
        {
            foreach (var s in scenes.ToArray()) yield return s;
        }
        internal static SceneData ActiveSceneData() { return active; }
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

        public static int sceneCount { get { return scenes.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene(scenes[index]); }

        /// <summary>
        /// Any name is accepted here and gives a new empty scene, whereas Unity logs an error and
        /// loads nothing for a scene that is not in the build settings.
        /// </summary>
        public static void LoadScene(string sceneName) { Load(sceneName, -1, LoadSceneMode.Single, null); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load("", sceneBuildIndex, mode, null); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Load("", sceneBuildIndex, mode, new AsyncOperation()); }

        static AsyncOperation Load(string name, int buildIndex, LoadSceneMode mode, AsyncOperation op)
        {
            var scene = new SceneData { name = name, buildIndex = buildIndex };
            scenes.Add(scene);
            requests.Add(new Request { scene = scene, mode = mode, op = op ?? new AsyncOperation(), frame = Time.frameCount });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) { return Unload(scene.data); }

        static AsyncOperation Unload(SceneData scene)
        {
            if (scene == null || !scene.isLoaded) return null;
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

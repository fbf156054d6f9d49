// Stand-in for the Unity engine's player loop: sends the script messages in Unity's order (the camera messages after LateUpdate to the scripts on each enabled camera) and runs frames, advancing playing audio sources and the animators that have a controller; nothing is drawn, no physics or input step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The one public entry: the host and the tests run frames through it.
    public static class EngineLoop
    {
        public static void RunFrame() { PlayerLoop.RunFrame(); }
        public static int Run(int maxFrames)
        {
            int n = 0;
            while (n < maxFrames && !Application.hasQuit)
            {
                PlayerLoop.RunFrame();
                n++;
            }
            return n;
        }
        public static void Reset() { PlayerLoop.Reset(); }
    }

    internal static class PlayerLoop
    {
        internal sealed class Invocation { public string method; public float at; }

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

        #region Messages
        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (messages.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount) { found = m; break; }
            messages[key] = found;
            return found;
        }

        internal static void SendMessage(Object target, string name, params object[] args)
        {
            var m = FindMessage(target.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, args);
                // Any message that returns an IEnumerator is started as a coroutine here, Awake
                // and Update included, whereas Unity runs only certain messages, such as Start, as
                // coroutines.
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.isActiveAndEnabled) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }
        static void Send(MonoBehaviour mb, string name) { SendMessage(mb, name); }
        static bool Has(MonoBehaviour mb, string name) { return FindMessage(mb.GetType(), name, 0) != null; }
        #endregion

        #region Lifetime
        internal static void Register(MonoBehaviour mb) { behaviours.Add(mb); }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (!mb.destroyed && !mb.enableCalled && mb.isActiveAndEnabled) Enable(mb);
        }
        internal static void Enable(MonoBehaviour mb)
        {
            if (!mb.awoken) { AwakeAndEnable(mb); return; }
            if (mb.enableCalled) return;
            mb.enableCalled = true;
            Send(mb, "OnEnable");
        }
        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            Send(mb, "OnDisable");
        }

        static void CollectBehaviours(GameObject go, List<MonoBehaviour> into, bool activeOnly)
        {
            if (activeOnly && !go.activeSelf) return;
            foreach (var c in go.components)
                if (c is MonoBehaviour mb) into.Add(mb);
            var t = go.transform;
            for (int i = 0; i < t.childCount; i++) CollectBehaviours(t.GetChild(i).gameObject, into, activeOnly);
        }
        static void CollectObjects(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            var t = go.transform;
            for (int i = 0; i < t.childCount; i++) CollectObjects(t.GetChild(i).gameObject, into);
        }

        internal static void Activate(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            CollectBehaviours(go, list, true);
            foreach (var mb in list)
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }
        internal static void Deactivate(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            CollectBehaviours(go, list, false);
            foreach (var mb in list)
            {
                mb.StopAllCoroutines();
                if (!mb.gameObject.activeInHierarchy) Disable(mb);
            }
        }
        internal static void BroadcastInHierarchy(GameObject go, string message)
        {
            var list = new List<MonoBehaviour>();
            CollectBehaviours(go, list, true);
            foreach (var mb in list)
                if (!mb.destroyed && mb.awoken) Send(mb, message);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            var list = new List<MonoBehaviour>();
            CollectBehaviours(go, list, false);
            foreach (var mb in list) Disable(mb);
            foreach (var mb in list)
            {
                mb.StopAllCoroutines();
                mb.invokes.Clear();
                if (mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
            }
            if (go.destroyed) return;
            var objects = new List<GameObject>();
            CollectObjects(go, objects);
            go.transform.DetachFromParent();
            foreach (var o in objects)
            {
                o.destroyed = true;
                foreach (var c in o.components) c.destroyed = true;
            }
        }
        internal static void DestroyComponent(Component c)
        {
            if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                mb.StopAllCoroutines();
                mb.invokes.Clear();
                if (mb.awoken) Send(mb, "OnDestroy");
            }
            c.gameObject?.RemoveComponent(c);
            c.destroyed = true;
        }

        internal static IEnumerable<Component> AllComponents()
        {
            var objects = new List<GameObject>();
            foreach (var s in SceneManager.AllSceneData())
                foreach (var root in s.roots.ToArray()) CollectObjects(root, objects);
            foreach (var go in objects)
                foreach (var c in go.components.ToArray()) yield return c;
        }
        #endregion

        #region Frame
        static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.started && mb.isActiveAndEnabled; }

        static void StartPending(MonoBehaviour[] list)
        {
            foreach (var mb in list)
                if (!mb.destroyed && mb.awoken && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
        }

        static void Pass(string message)
        {
            var list = behaviours.ToArray();
            if (message != "LateUpdate") StartPending(list);
            foreach (var mb in list)
                if (Runs(mb) && Has(mb, message)) Send(mb, message);
        }

        internal static void RunFrame()
        {
            Time.BeginFrame();
            SceneManager.ProcessRequests();
            while (Time.BeginFixedStep())
            {
                Pass("FixedUpdate");
                Coroutine.ResumeAll(Coroutine.Wait.FixedUpdate);
                Time.EndFixedStep();
            }
            Pass("Update");
            RunInvokes();
            Coroutine.ResumeAll(Coroutine.Wait.Frame);
            Animator.UpdateAll();
            Pass("LateUpdate");
            RenderCameras();
            AudioSource.Advance(Time.unscaledDeltaTime);
            Coroutine.ResumeAll(Coroutine.Wait.EndOfFrame);
            ProcessDestroy();
            behaviours.RemoveAll(b => b.destroyed);
            if (Application.quitRequested)
            {
                Application.quitRequested = false;
                Application.hasQuit = true;
                // Only OnApplicationQuit is sent here; Unity follows it with OnDisable and
                // OnDestroy as the scene is torn down, which this stub never sends on quit.
                foreach (var mb in behaviours.ToArray())
                    if (!mb.destroyed && mb.isActiveAndEnabled) Send(mb, "OnApplicationQuit");
            }
        }

        // Each enabled camera's scripts get OnPreCull and OnPostRender, then OnRenderImage in turn, each
        // effect's destination the next one's source, the last one writing to the camera's target.
        static void RenderCameras()
        {
            foreach (var camera in Object.FindObjectsOfType<Camera>())
            {
                if (!camera.isActiveAndEnabled) continue;
                var list = Array.FindAll(camera.GetComponents<MonoBehaviour>(), Runs);
                foreach (var mb in list) Send(mb, "OnPreCull");
                // OnPreRender, which Unity's built-in pipeline sends between OnPreCull and
                // OnPostRender, is never sent here.
                foreach (var mb in list) Send(mb, "OnPostRender");
                var effects = Array.FindAll(list, mb => FindMessage(mb.GetType(), "OnRenderImage", 2) != null);
                var source = RenderTexture.GetTemporary(camera.pixelWidth, camera.pixelHeight, 24);
                for (int i = 0; i < effects.Length; i++)
                {
                    var destination = i == effects.Length - 1 ? camera.targetTexture : RenderTexture.GetTemporary(camera.pixelWidth, camera.pixelHeight, 24);
                    SendMessage(effects[i], "OnRenderImage", source, destination);
                    source = destination;
                }
            }
        }

        static void RunInvokes()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || mb.invokes.Count == 0) continue;
                foreach (var inv in mb.invokes.ToArray())
                    if (inv.at <= Time.time && mb.invokes.Remove(inv) && !mb.destroyed) SendMessage(mb, inv.method);
            }
        }

        static void ProcessDestroy()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pendingDestroy.FindAll(o => o.destroyAt <= Time.time);
                if (due.Count == 0) return;
                pendingDestroy.RemoveAll(o => o.destroyAt <= Time.time);
                foreach (var o in due)
                    if (!o.destroyed) o.DestroyNow();
            }
        }

        internal static void Reset()
        {
            foreach (var s in SceneManager.AllSceneData())
                foreach (var root in s.roots.ToArray()) DestroyGameObject(root);
            behaviours.Clear();
            pendingDestroy.Clear();
            Coroutine.Clear();
            Animator.Clear();
            SceneManager.Reset();
            Time.Reset();
            Application.quitRequested = Application.hasQuit = false;
        }
        #endregion
    }
}

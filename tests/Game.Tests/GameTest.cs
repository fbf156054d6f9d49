using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    // What the job tests share: the start as the host does it, with the saves and options in a folder of the
    // test's own, and the scene content a test builds from the game's concrete classes.
    public static class GameTest
    {
        static string data;

        public static void start(int _frames = 120)
        {
            if (data != null && Directory.Exists(data))
                Directory.Delete(data, true);
            data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
            EngineLoop.Reset();
            Program.buildScene();
            EngineLoop.Run(_frames);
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
    }
}

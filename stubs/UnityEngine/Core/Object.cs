// Stand-in for the Unity engine's Object lifetime (ids, Unity null, Instantiate, Destroy); it loads no assets and copies serialized fields only as described on Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int nextInstanceId = 1;
        int instanceId = nextInstanceId++;
        string m_Name = "";
        internal bool destroyed;
        internal float destroyAt = -1f;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return instanceId; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        #region Destroy
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            float at = Time.time + Mathf.Max(0f, t);
            if (obj.destroyAt >= 0f && obj.destroyAt <= at) return;
            obj.destroyAt = at;
            PlayerLoop.pendingDestroy.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // The allowDestroyingAssets argument is ignored here; Unity refuses to destroy an
            // asset unless it is true, a case this stub, having no assets, never meets.
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }
        internal virtual void DestroyNow() { destroyed = true; }
        #endregion

        #region Find
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            // Only components on scene objects are searched, so T = GameObject gives an empty
            // array here, whereas Unity also returns the active GameObjects.
            foreach (var c in PlayerLoop.AllComponents())
                if (c is T t && c.gameObject.activeInHierarchy) list.Add(t);
            return list.ToArray();
        }
        #endregion

        #region Instantiate
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null); }

        // A GameObject hierarchy (or a component's) is copied whole; references into the copied
        // hierarchy are re-pointed to the copies. Engine types are copied field by field, each event
        // into an event of its own with the same listeners; the game's types get their serialized
        // fields (public or [SerializeField]) copied, as Unity does.
        static Object Clone(Object original, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> placement)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = CloneFields(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                (copy as ScriptableObject)?.Created();
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var goCopy = CloneHierarchy(srcGo, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c && !(c is Transform)) RemapFields((Component)pair.Value, c, map);
            goCopy.name = srcGo.name + "(Clone)";
            var tr = goCopy.transform;
            if (placement != null)
            {
                tr.SetParentInternal(parent, false);
                tr.position = placement.Item1;
                tr.rotation = placement.Item2;
            }
            else if (parent != null)
            {
                var st = srcGo.transform;
                tr.localPosition = st.position; tr.localRotation = st.rotation; tr.localScale = st.lossyScale;
                tr.SetParentInternal(parent, worldSpace);
                if (!worldSpace) tr.CopyLocal(st);
            }
            else
            {
                tr.localPosition = srcGo.transform.position; tr.localRotation = srcGo.transform.rotation;
            }
            if (goCopy.activeInHierarchy) PlayerLoop.Activate(goCopy);
            return (Object)map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType() == typeof(RectTransform));
            go.SetActiveRaw(src.activeSelf);
            go.layer = src.layer; go.tag = src.tag; go.hideFlags = src.hideFlags;
            map[src] = go;
            var st = src.transform; var dt = go.transform;
            map[st] = dt;
            dt.CopyLocal(st);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)CloneShell(c);
                map[c] = copy;
                go.AttachComponent(copy);
            }
            for (int i = 0; i < st.childCount; i++)
            {
                var child = CloneHierarchy(st.GetChild(i).gameObject, map);
                child.transform.SetParentInternal(dt, false);
            }
            return go;
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static Object CloneShell(Object src)
        {
            var t = src.GetType();
            var copy = (Object)Activator.CreateInstance(t, true);
            copy.name = src.name; copy.hideFlags = src.hideFlags;
            if (src is Behaviour b) ((Behaviour)copy).SetEnabledRaw(b.enabled);
            return copy;
        }

        static Object CloneFields(Object src, Dictionary<object, object> map)
        {
            var copy = CloneShell(src);
            RemapFields(copy, src, map);
            return copy;
        }

        // Copies src's fields (below Object/Component/Behaviour bookkeeping) into dst.
        static void RemapFields(Object dst, Object src, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, engine));
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested collections such as int[][] or List<List<int>> pass this test and get copied,
            // though Unity does not serialize them.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(object).Assembly || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            return IsEngineType(t) || t.IsSerializable;
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool shallow)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Events.UnityEventBase ev) return ev.Copy();
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (v is Array arr)
            {
                if (shallow && !ContainsObjects(t.GetElementType())) return v;
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, shallow), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (shallow && !ContainsObjects(t.GetGenericArguments()[0])) return v;
                var src = (IList)v;
                var copy = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var e in src) copy.Add(CopyValue(e, map, shallow));
                return copy;
            }
            if (shallow || IsEngineType(t) || !t.IsSerializable) return v;
            // Shared instances stay shared and a null field stays null in this copy, whereas
            // Unity's inline serialization gives each field its own copy and fills a null field
            // with a new instance.
            if (map.TryGetValue(v, out var done)) return done;
            object n = t.IsValueType ? v : Activator.CreateInstance(t, true);
            if (!t.IsValueType) map[v] = n;
            for (var bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(n, CopyValue(f.GetValue(v), map, false));
            return n;
        }

        static bool ContainsObjects(Type t) { return typeof(Object).IsAssignableFrom(t); }
        #endregion
    }
}

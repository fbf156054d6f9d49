// Stand-in for the Unity engine's immediate-mode GUI: the GUI state (colors, matrix, skin, enabled) is kept; nothing is drawn and, with no mouse here, no control is ever pressed or dragged.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public enum FocusType { Keyboard = 1, Passive = 2 }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, Repaint = 7, Layout = 8 }

    /// <summary>The GUI event being processed; here always a layout event with the mouse still at the origin.</summary>
    public sealed class Event
    {
        /// <summary>
        /// Never null in this stub, unlike Unity, where it is null outside GUI event handling.
        /// </summary>
        public static Event current { get; } = new Event();

        public EventType type { get; set; } = EventType.Layout;
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
    }

    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }

        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
    }

    public sealed class GUIStyle
    {
        public TextAnchor alignment { get; set; }

        /// <summary>
        /// Always zero here, unlike Unity, which measures the content with the style's font and
        /// padding.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) { return Vector2.zero; }
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public class GUI
    {
        private static GUISkin s_skin;

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static GUISkin skin
        {
            // The first read creates a new skin with default styles, unlike Unity, which gives its
            // built-in skin.
            get { return s_skin ? s_skin : (s_skin = ScriptableObject.CreateInstance<GUISkin>()); }
            set { s_skin = value; }
        }

        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
    }

    public class GUIUtility
    {
        private static readonly Dictionary<int, object> stateObjects = new Dictionary<int, object>();
        private static int lastControlID, controlIDFrame = -1;

        /// <summary>Ids count up from 1 within a frame, as Unity counts them within one GUI event.</summary>
        public static int GetControlID(int hint, FocusType focus, Rect position)
        {
            if (controlIDFrame != Time.frameCount)
            {
                controlIDFrame = Time.frameCount;
                lastControlID = 0;
            }
            return ++lastControlID;
        }

        public static object GetStateObject(Type t, int controlID)
        {
            object state;
            if (!stateObjects.TryGetValue(controlID, out state) || state.GetType() != t)
            {
                stateObjects[controlID] = state = Activator.CreateInstance(t, true);
            }
            return state;
        }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.identity, Vector3.one)
                * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(new Vector3(0f, 0f, angle)), Vector3.one)
                * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one)
                * GUI.matrix;
        }

        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            Vector3 pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.identity, new Vector3(scale.x, scale.y, 1f))
                * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one)
                * GUI.matrix;
        }
    }
}

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Swing {

    /// <summary>
    /// Each Begin must be paired with its End on the same stack. An End with no Begin pops an empty
    /// Stack and throws InvalidOperationException. The stacks are static and shared by every
    /// caller.
    /// </summary>
    public static class GUIExt {
        private readonly static Stack<bool> guiEnabledStack = new Stack<bool>();
        private readonly static Stack<Color> guiColorStack = new Stack<Color>();
        private readonly static Stack<Color> guiBackgroundColorStack = new Stack<Color>();
        private readonly static Stack<Color> guiContentColorStack = new Stack<Color>();
        private readonly static Stack<bool> guiChangedStack = new Stack<bool>();
        private readonly static Stack<GUISkin> guiSkinStack = new Stack<GUISkin>();

        /// <summary>
        /// Combines the localgui enabled state with GUI.enabled and passes it to the GUI classes, saving the previous state first
        /// </summary>
        /// <param name="localGuiEnabled"></param>
        static public bool BeginEnabled(bool localGuiEnabled)
        {
            bool enabled = GUI.enabled;
            guiEnabledStack.Push(enabled);
            // This can only narrow. An already disabled outer scope stays disabled whatever
            // localGuiEnabled says.
            enabled &= localGuiEnabled;
            GUI.enabled = enabled;
            return enabled;
        }

        /// <summary>
        /// Ends the modification of the localgui enabled state after using the BeginEnabled method and restores the state
        /// </summary>
        static public bool EndEnabled()
        {
            // Returns the restored outer state, not the state that was in effect inside the scope.
            bool enabled = guiEnabledStack.Pop();
            GUI.enabled = enabled;
            return enabled;
        }

        /// <summary>
        /// Modifies the localgui color and passes it to the GUI classes, saving the previous state first
        /// </summary>
        /// <param name="localGuiColor"></param>
        static public void BeginColor(Color localGuiColor)
        {
            guiColorStack.Push(GUI.color);
            GUI.color = localGuiColor;
        }

        /// <summary>
        /// Ends the modification of the localgui color after using the BeginColor method and restores the state
        /// </summary>
        static public void EndColor()
        {
            GUI.color = guiColorStack.Pop();
        }

        /// <summary>
        /// Modifies the localgui backgroundcolor and passes it to the GUI classes, saving the previous state first
        /// </summary>
        /// <param name="localGuiBackgroundColor"></param>
        static public void BeginBackgroundColor(Color localGuiBackgroundColor)
        {
            guiBackgroundColorStack.Push(GUI.backgroundColor);
            GUI.backgroundColor = localGuiBackgroundColor;
        }

        /// <summary>
        /// Ends the modification of the localgui backgroundcolor after using the BeginBackgroundColor method and restores the state
        /// </summary>
        static public void EndBackgroundColor()
        {
            GUI.backgroundColor = guiBackgroundColorStack.Pop();
        }

        /// <summary>
        /// Modifies the localgui content color and passes it to the GUI classes, saving the previous state first
        /// </summary>
        /// <param name="localGuiContentColor"></param>
        static public void BeginContentColor(Color localGuiContentColor)
        {
            guiContentColorStack.Push(GUI.contentColor);
            GUI.contentColor = localGuiContentColor;
        }

        /// <summary>
        /// Ends the modification of the localgui content color after using the BeginContentColor method and restores the state
        /// </summary>
        static public void EndContentColor()
        {
            GUI.contentColor = guiContentColorStack.Pop();
        }

        /// <summary>
        /// Modifies the localgui changed and passes it to the GUI classes, saving the previous state first
        /// </summary>
        static public void BeginChangeCheck()
        {
            guiChangedStack.Push(GUI.changed);
            // Cleared so that EndChangeCheck reports only the changes made inside this scope.
            GUI.changed = false;
        }

        /// <summary>
        /// Ends the modification of the localgui changed after using the BeginChangeCheck method and restores the state
        /// </summary>
        static public bool EndChangeCheck()
        {
            bool changed = GUI.changed;
            // The outer flag is OR-ed back in, so an inner change still marks the outer scope as
            // changed.
            GUI.changed |= guiChangedStack.Pop();
            return changed;
        }

        /// <summary>
        /// Modifies the localgui skin and passes it to the GUI classes, saving the previous state first
        /// </summary>
        static public void BeginSkin(GUISkin _localSkin)
        {
            guiSkinStack.Push(GUI.skin);
            GUI.skin = _localSkin;
        }

        /// <summary>
        /// Ends the modification of the localgui skin after using the BeginSkin method and restores the state
        /// </summary>
        static public void EndSkin()
        {
            GUI.skin = guiSkinStack.Pop();
        }

        /// <summary>
        /// Hint for GetControlID. IDs match between layout and repaint only if the same controls
        /// are created in the same order on every event.
        /// </summary>
        static readonly int anchorHash = "DraggableButton".GetHashCode();
        /// <summary>
        /// A button centered on the given position that can be dragged with the mouse
        /// </summary>
        /// <param name="_position">Position of the anchor. Return the new position of the button</param>
        /// <param name="_text">Text displayed by the button</param>
        /// <returns>New position of the anchor</returns>
        public static Vector2 DraggableButton(Vector2 _position, string _text) {
            return DraggableButton(_position, TempContent(_text), GUI.skin.button);
        }

        /// <summary>
        /// A button centered on the given position that can be dragged with the mouse
        /// </summary>
        /// <param name="_position">Position of the anchor. Return the new position of the button</param>
        /// <param name="_text">Text displayed by the button</param>
        /// <returns>New position of the anchor</returns>
        public static Vector2 DraggableButton(Vector2 _position, string _text, GUIStyle _style) {
            return DraggableButton(_position, TempContent(_text), _style);
        }

        /// <summary>
        /// A button centered on the given position that can be dragged with the mouse
        /// </summary>
        /// <param name="_position">Position of the anchor. Return the new position of the button</param>
        /// <param name="_content">Content displayed by the button</param>
        /// <returns>New position of the anchor</returns>
        public static Vector2 DraggableButton(Vector2 _position, GUIContent _content) {
            return DraggableButton(_position, _content, GUI.skin.button);
        }

        /// <summary>
        /// A button centered on the given position that can be dragged with the mouse
        /// </summary>
        /// <param name="_position">Position of the anchor. Return the new position of the button</param>
        /// <param name="_content">Content displayed by the button</param>
        /// <param name="_style">Style displayed by the button</param>
        /// <returns>New position of the anchor</returns>
        public static Vector2 DraggableButton(Vector2 _position, GUIContent _content, GUIStyle _style) {
            // The rect is centred on the anchor. A size of 80x20 at (100,50) gives rect
            // (60,40,80,20).
            Vector2 buttonSize = _style.CalcSize(_content);
            Rect rect = new Rect(_position.x - buttonSize.x * 0.5f, _position.y - buttonSize.y * 0.5f, buttonSize.x, buttonSize.y);
            int controlID = GUIUtility.GetControlID(anchorHash, FocusType.Passive, rect);
            // Keeps the dragging flag across events, keyed by controlID.
            var state = (DraggableButtonState)GUIUtility.GetStateObject(typeof(DraggableButtonState), controlID);
            Event e = Event.current;
            bool hasMouse = rect.Contains(e.mousePosition);
            switch(e.type) {
                case EventType.MouseDown:
                    if(hasMouse) {
                        state.dragging = true;
                    }
                    break;
                case EventType.MouseUp:
                    // Any mouse-up ends the drag, even one outside the rect.
                    state.dragging = false;
                    break;
                case EventType.MouseDrag:
                    if(state.dragging) {
                        // The caller must store the returned position and pass it back on the next
                        // frame, or the button springs back.
                        _position += e.delta;
                        rect.x = _position.x;
                        rect.y = _position.y;
                    }
                    break;
                case EventType.Repaint:
                    // The hover and active flags select the style's hover and pressed looks.
                    _style.Draw(rect, _content, hasMouse, state.dragging, false, false);
                    break;
            }

            return _position;
        }

        /// <summary>
        /// GetStateObject creates this type itself, so it needs a parameterless constructor.
        /// </summary>
        class DraggableButtonState {
            public bool dragging;
        }

        public static void Label(Vector3 _pos, string _label) {
            Label(_pos, new GUIContent(_label));
        }
        public static void Label(Vector3 _worldPos, GUIContent _label) {
            // Requires a camera tagged MainCamera, because Camera.main is null otherwise.
            Vector2 guiPos = Camera.main.worldToGUIPoint(_worldPos);
            Vector2 labelSize = GUI.skin.label.CalcSize(_label);
            Rect rect = RectExtensions.fromPosSize(guiPos, labelSize);
            GUI.Label(rect, _label);
        }
        /// <summary>
        /// Reference content to avoid any alloc
        /// </summary>
        static readonly GUIContent s_tmpContent = new GUIContent();
        /**
         * A static reference avoiding any alloc
         * Store the temp object and return it
         */
        public static GUIContent TempContent(string _label, Texture _image = null, string _tooltip = null) {
            s_tmpContent.text = _label;
            s_tmpContent.image = _image;
            s_tmpContent.tooltip = _tooltip;
            return s_tmpContent;
        }

        // TempContentImage
        /**
         * A static reference avoiding any alloc
         * Store the temp object and return it
         */
        public static GUIContent TempContent(Texture _image) {
            // Text and tooltip are cleared so the previous label does not carry over.
            s_tmpContent.text = null;
            s_tmpContent.image = _image;
            s_tmpContent.tooltip = null;
            return s_tmpContent;
        }

        public static void centeredLabel(Rect _rect, string _content) {
            // Goes through the shared temp content, so _content need not outlive the call.
            centeredLabel(_rect, _content.toTempContent(), GUI.skin.label);
        }
        public static void centeredLabel(Rect _rect, string _content, GUIStyle _style) {
            centeredLabel(_rect, _content.toTempContent(), _style);
        }
        public static void centeredLabel(Rect _rect, GUIContent _content) {
            centeredLabel(_rect, _content, GUI.skin.label);
        }
        public static void centeredLabel(Rect _rect, GUIContent _content, GUIStyle _style) {
            // Changes the style's alignment in place for this draw only. With GUI.skin.label it is
            // the skin's shared style, so the old value is put back.
            TextAnchor prev = _style.alignment;
            _style.alignment = TextAnchor.MiddleCenter;
            GUI.Label(_rect, _content, _style);
            _style.alignment = prev;
        }
    }
}

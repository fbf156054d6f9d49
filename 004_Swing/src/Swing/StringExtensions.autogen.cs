/*
 * Extension methods that turn a string into a GUIContent. toTempContent returns GUIExt's single
 * shared instance, which the next call overwrites. toNewContent allocates a separate object. The
 * overloads that take the tooltip first only reorder the arguments.
 */
using UnityEngine;

namespace Swing {
    public static partial class StringExtensions {
        public static GUIContent toTempContent(this string _label, Texture _image = null, string _tooltip = null) {
            return GUIExt.TempContent(_label, _image, _tooltip);
        }
        public static GUIContent toTempContent(this string _label, string _tooltip, Texture _image = null) {
            return GUIExt.TempContent(_label, _image, _tooltip);
        }
        public static GUIContent toNewContent(this string _label, Texture _image = null, string _tooltip = null) {
            return new GUIContent(_label, _image, _tooltip);
        }
        public static GUIContent toNewContent(this string _label, string _tooltip, Texture _image = null) {
            return new GUIContent(_label, _image, _tooltip);
        }
    }
}

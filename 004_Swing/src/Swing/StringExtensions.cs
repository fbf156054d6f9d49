/*
 * String helpers as extension methods, mostly thin wrappers over framework calls, with
 * splitCamelCase building its result in one pass through a StringBuilder.
 */
using System.Text;

namespace Swing {
	public static partial class StringExtensions {
		public static string format(this string _format, params object[] _args) {
			return string.Format(_format, _args);
		}

		public static string removeStart(this string _this, string _start) {
			return _this.StartsWith(_start) ? _this.Substring(_start.Length) : _this;
		}

		/// <summary>
		/// "splitCamelCase" gives "split Camel Case".
		/// </summary>
		public static string splitCamelCase(this string _this) {
			var builder = new StringBuilder(_this.Length + 8);
			for (int i = 0; i < _this.Length; i++) {
				char c = _this[i];
				// A space goes only before an upper-case letter whose previous letter is not
				// upper-case, so runs stay joined: "getID" gives "get ID", since D follows the
				// upper-case I.
				if (i > 0 && char.IsUpper(c) && !char.IsUpper(_this[i - 1]))
					builder.Append(' ');
				builder.Append(c);
			}
			return builder.ToString();
		}

		public static bool isNullOrEmpty(this string _this) {
			return string.IsNullOrEmpty(_this);
		}
	}
}

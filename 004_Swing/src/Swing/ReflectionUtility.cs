using System;
using System.Reflection;

namespace Swing {
	public static class ReflectionUtility {
		/// <summary>
		/// A delegate to the static method _methodName of _type, public or not. Null when the type
		/// has no such method.
		/// </summary>
		public static T getStaticDelegate<T>(Type _type, string _methodName) where T : class {
			MethodInfo method = _type.GetMethod(_methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			return method == null ? null : Delegate.CreateDelegate(typeof(T), method) as T;
		}
	}
}

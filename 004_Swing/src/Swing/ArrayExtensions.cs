using System;
using System.Collections.Generic;

namespace Swing {
	public static class ArrayExtensions {
		public static bool isNullOrEmpty<T>(this ICollection<T> _this) {
			return _this == null || _this.Count == 0;
		}

		/// <summary>
		/// Makes _array at least _minLength long, keeping its items. A longer array is left as is.
		/// </summary>
		public static void grow<T>(ref T[] _array, int _minLength) {
			if (_array == null || _array.Length < _minLength)
				Array.Resize(ref _array, _minLength);
		}

		/// <summary>
		/// Resizes to _length and fills every empty slot with a new item.
		/// </summary>
		public static void resizeNew<T>(ref T[] _array, int _length) where T : new() {
			Array.Resize(ref _array, _length);
			for (int i = 0; i < _length; i++) {
				if (_array[i] == null)
					_array[i] = new T();
			}
		}

		public static T[] createNew<T>(int _length) where T : new() {
			var result = new T[_length];
			for (int i = 0; i < _length; i++)
				result[i] = new T();
			return result;
		}

		/// <summary>
		/// Removes the first occurrence of _item, shrinking the array by one.
		/// </summary>
		public static void remove<T>(ref T[] _array, T _item) {
			int index = Array.IndexOf(_array, _item);
			if (index < 0)
				return;
			var result = new T[_array.Length - 1];
			Array.Copy(_array, 0, result, 0, index);
			Array.Copy(_array, index + 1, result, index, _array.Length - index - 1);
			_array = result;
		}

		public static T first<T>(this IList<T> _this) {
			return _this[0];
		}

		public static T last<T>(this IList<T> _this) {
			return _this[_this.Count - 1];
		}

		public static bool all<T>(this IList<T> _this, Func<T, bool> _predicate) {
			for (int i = 0; i < _this.Count; i++)
				if (!_predicate(_this[i]))
					return false;
			return true;
		}

		public static bool exists<T>(this IList<T> _this, Func<T, bool> _predicate) {
			for (int i = 0; i < _this.Count; i++)
				if (_predicate(_this[i]))
					return true;
			return false;
		}

		public static int count<T>(this IList<T> _this, Func<T, bool> _predicate) {
			int result = 0;
			for (int i = 0; i < _this.Count; i++)
				if (_predicate(_this[i]))
					result++;
			return result;
		}

		/// <summary>
		/// The first item matching _predicate, or default when none does.
		/// </summary>
		public static T find<T>(this T[] _this, Predicate<T> _predicate) {
			return Array.Find(_this, _predicate);
		}

		public static bool contains<T>(this T[] _this, T _item) {
			return Array.IndexOf(_this, _item) >= 0;
		}

		/// <summary>
		/// A random element; the array must not be empty.
		/// </summary>
		public static T element<T>(this T[] _this) {
			return _this[UnityEngine.Random.Range(0, _this.Length)];
		}

		public static int indexOf<T>(this T[] _this, T _item) {
			return Array.IndexOf(_this, _item);
		}

		public static TOut[] convertAll<T, TOut>(this T[] _this, Converter<T, TOut> _converter) {
			return Array.ConvertAll(_this, _converter);
		}

		public static T[] clone<T>(this T[] _this) {
			return (T[])_this.Clone();
		}

		/// <summary>
		/// Sorts the objects by name, ordinal order.
		/// </summary>
		public static void sortByName<T>(this T[] _this) where T : UnityEngine.Object {
			Array.Sort(_this, (a, b) => string.CompareOrdinal(a.name, b.name));
		}
	}

	public static class ListExtensions {
		/// <summary>
		/// Adds _item unless the list already holds it.
		/// </summary>
		public static void addOnce<T>(this List<T> _this, T _item) {
			if (!_this.Contains(_item))
				_this.Add(_item);
		}

		/// <summary>
		/// Removes and returns the first item matching _match, or default when none does.
		/// </summary>
		public static T findAndRemove<T>(this List<T> _this, Predicate<T> _match) {
			int index = _this.FindIndex(_match);
			if (index < 0)
				return default(T);
			T item = _this[index];
			_this.RemoveAt(index);
			return item;
		}

		public static int findAndRemoveAll<T>(this List<T> _this, Predicate<T> _match) {
			return _this.RemoveAll(_match);
		}
	}
}

using System;
using System.Collections.Generic;

namespace Swing {
	/// <summary>
	/// Reuses lists instead of allocating them. Released lists are cleared.
	/// </summary>
	public class ListPool<T> {
		public static readonly ListPool<T> shared = new ListPool<T>();

		readonly Stack<List<T>> free = new Stack<List<T>>();

		/// <summary>
		/// Holds a pooled list for a using block and releases it on Dispose.
		/// </summary>
		public struct Pooled : IDisposable {
			public readonly List<T> item;
			readonly ListPool<T> pool;

			public Pooled(ListPool<T> _pool, List<T> _item) {
				pool = _pool;
				item = _item;
			}

			public void Dispose() {
				pool.release(item);
			}
		}

		public List<T> acquire() {
			return free.Count > 0 ? free.Pop() : new List<T>();
		}

		public void release(List<T> _list) {
			_list.Clear();
			free.Push(_list);
		}

		public Pooled get() {
			return new Pooled(this, acquire());
		}
	}
}

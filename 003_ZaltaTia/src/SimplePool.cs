using System.Collections.Generic;

namespace ZaltaTia
{
	/// <summary>
	/// Reuses items instead of allocating them: acquire hands back a released item, or a new one
	/// when none is free.
	/// </summary>
	public abstract class SimplePool<T> where T : new()
	{
		private readonly Stack<T> free = new Stack<T>();

		public T acquire()
		{
			return free.Count > 0 ? free.Pop() : new T();
		}

		public void release(T _item)
		{
			onRelease(_item);
			free.Push(_item);
		}

		protected virtual void onRelease(T _item)
		{
		}
	}
}

using System.Collections.Generic;

namespace ZaltaTia
{
	/// <summary>
	/// A pool that tells its subclass about each step of an item's life: created once, acquired and
	/// released any number of times, destroyed by trim or clear. Only free items are destroyed.
	/// </summary>
	public abstract class ComplexPool<T> where T : new()
	{
		private readonly Stack<T> free = new Stack<T>();
		private int itemCount;

		protected abstract void onCreateItem(T _item);
		protected abstract void onDestroyItem(T _item);
		protected abstract void onAcquireItem(T _item);
		protected abstract void onReleaseItem(T _item);

		public T acquire()
		{
			T item;
			if (free.Count > 0)
			{
				item = free.Pop();
			}
			else
			{
				item = new T();
				++itemCount;
				onCreateItem(item);
			}
			onAcquireItem(item);
			return item;
		}

		public void release(T _item)
		{
			onReleaseItem(_item);
			free.Push(_item);
		}

		/// <summary>
		/// Destroys free items until no more than _count items exist, acquired ones included.
		/// </summary>
		public void trim(int _count)
		{
			while (itemCount > _count && free.Count > 0)
			{
				onDestroyItem(free.Pop());
				--itemCount;
			}
		}

		public void clear()
		{
			trim(0);
		}
	}
}

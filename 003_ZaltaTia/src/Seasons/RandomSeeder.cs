/*
 * System.Random is not serialized, so only seed is saved. Each draw goes through a lazy property
 * that builds the generator from seed when it is missing, as after loading. reseed stores a fresh
 * seed before rebuilding.
 */
using System;
using Swing;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// A serialized seed and the generator it starts: reset() replays the same draws.
	/// </summary>
	[Serializable]
	public class RandomSeeder
	{
		public int seed;

		[NonSerialized]
		private Random m_random;

		public RandomSeeder()
		{
		}

		public RandomSeeder(int _seed)
		{
			seed = _seed;
			reset();
		}

		private Random random
		{
			get
			{
				if (m_random == null)
				{
					reset();
				}
				return m_random;
			}
		}

		public void reset()
		{
			m_random = new Random(seed);
		}

		public void reseed()
		{
			seed = Environment.TickCount ^ new Random().Next();
			reset();
		}

		public int nextInt()
		{
			return random.Next();
		}

		/// <summary>
		/// In [0, 1).
		/// </summary>
		public float nextFloat()
		{
			return (float)random.NextDouble();
		}

		public float nextFloat(FloatRange _range)
		{
			return _range.lerp(nextFloat());
		}

		public Angle nextAngle(AngleRange _range)
		{
			return Angle.lerp(_range.min, _range.max, nextFloat());
		}

		public bool nextBool()
		{
			return random.Next(2) == 1;
		}

		public T nextItem<T>(T[] _items)
		{
			// Next(Length) returns 0 to Length - 1, so an empty array throws on the index.
			return _items[random.Next(_items.Length)];
		}
	}
}

using UnityEngine;

namespace ZaltaTia
{
	/// <summary>
	/// Keeps the duration of the last frames, oldest first from cursor, for a frame time graph.
	/// </summary>
	public abstract class FpsGraph : BaseMonoBehaviour
	{
		public float[] frameTimes = new float[120];

		public int cursor { get; private set; }

		protected override void Update()
		{
			base.Update();
			frameTimes[cursor] = Time.unscaledDeltaTime;
			cursor = (cursor + 1) % frameTimes.Length;
		}
	}
}

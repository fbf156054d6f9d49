using UnityEngine;
using UnityEngine.UI;
using ZaltaTia;

namespace CinemaDirector.Swing
{
	/// <summary>
	/// Scrolls the credits: one text per line under content, placed from runtimeCursor 0 (content at
	/// scrollStart) to 1 (content at scrollEnd). The lines are built once, on the first
	/// checkPopulated.
	/// </summary>
	public abstract class CreditsScroller : BaseMonoBehaviour
	{
		public string[] lines;
		public Text linePrefab;
		public RectTransform content;
		public float scrollStart;
		public float scrollEnd;

		private bool populated;
		private float cursor;

		public float runtimeCursor
		{
			get { return cursor; }
			set
			{
				cursor = value;
				content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Lerp(scrollStart, scrollEnd, cursor));
			}
		}

		public void checkPopulated()
		{
			if (populated)
			{
				return;
			}
			populated = true;
			foreach (string line in lines)
			{
				Text text = instantiate(linePrefab, content);
				text.text = line;
			}
		}
	}
}

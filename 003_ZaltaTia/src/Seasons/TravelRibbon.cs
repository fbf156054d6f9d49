using Swing;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// A travel ribbon released by its activator: it unrolls by growing the ribbon's length cursor
	/// and its travel triggers are live only while it is fully shown.
	/// </summary>
	public abstract class TravelRibbon : RibbonComponent
	{
		public FeedbackPlayer feedbackPlayer;
		public float unrollDuration = 2f;
		[Tooltip("The travel triggers, enabled only while the ribbon is shown")]
		public GameObject[] triggers = new GameObject[0];

		public ITrabelRibbonActivator activator { get; set; }

		float cursorTarget;
		bool unrolling;

		public void show(bool _instant)
		{
			cursorTarget = 1f;
			if (_instant)
				setCursor(1f);
			else
				unrolling = true;
		}

		public void hide(bool _instant)
		{
			cursorTarget = 0f;
			if (_instant)
				instantReset();
			else
				unrolling = true;
		}

		/// <summary>
		/// The appear feedback plays at _from, then the ribbon unrolls over unrollDuration.
		/// </summary>
		public void doTravelRibbonOpeningSequence(Vector2 _from)
		{
			if (feedbackPlayer)
				feedbackPlayer.play(Feedback.bank.travelRibbon.appear, _from);
			setCursor(0f);
			show(false);
		}

		void instantReset()
		{
			unrolling = false;
			setCursor(0f);
			if (feedbackPlayer)
				feedbackPlayer.stop(Feedback.bank.travelRibbon.idle, true);
		}

		protected override void Update()
		{
			base.Update();
			if (!ribbon)
				return;
			bool live = ribbon.lengthCursor >= 1f && (activator == null || activator.isTravelVisible());
			foreach (var t in triggers)
			{
				if (t && t.activeSelf != live)
					t.SetActive(live);
			}
			if (!unrolling)
				return;

			float speed = unrollDuration > 0f ? Time.deltaTime / unrollDuration : 1f;
			setCursor(ribbon.lengthCursor + Mathf.Clamp(cursorTarget - ribbon.lengthCursor, -speed, speed));
			if (ribbon.lengthCursor != cursorTarget)
				return;

			unrolling = false;
			if (cursorTarget == 1f && feedbackPlayer)
				feedbackPlayer.play(Feedback.bank.travelRibbon.idle);
		}

		void setCursor(float _cursor)
		{
			if (ribbon)
				ribbon.lengthCursor = _cursor;
		}
	}
}

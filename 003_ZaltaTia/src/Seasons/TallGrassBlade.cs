/*
 * Grass blade drawn as a ribbon whose length cursor moves between 0 (hidden), a random short
 * retracted length and 1 (full). Each grow or retract stops the running animation before it starts
 * a new one, so at most one animation coroutine runs per blade. isMoving reports whether that
 * coroutine is still alive.
 */
using UnityEngine;
using System.Collections;

namespace ZaltaTia.Seasons
{
	public abstract class TallGrassBlade : Geometry.RibbonComponent
	{
		/// <summary>
		/// A new random value from this range is taken on each retract, so retracted blades end at
		/// slightly different lengths.
		/// </summary>
		public Swing.FloatRange retractCursor = new Swing.FloatRange(0.18f, 0.21f);
		public FeedbackPlayer feedbackPlayer;

		public void grow(float _delay, bool _instant = false)
		{
			// Stopping first makes a new request replace the one in progress instead of fighting
			// it.
			this.stopCoroutine();
			if (_instant)
				applyLengthCursor(1f);
			else
			{
				this.startCoroutine(1f, 1f, _delay);
				this.feedbackPlayer.play(Feedback.bank.tallGrassBlade.grow);
			}
		}

		public void retract(float _delay, bool _instant = false)
		{
			this.stopCoroutine();
			if (_instant)
				this.applyLengthCursor(this.retractCursor.random);
			else
			{
				this.startCoroutine(this.retractCursor.random, 1f, _delay);
				this.feedbackPlayer.play(Feedback.bank.tallGrassBlade.ungrow);
			}
		}

		public void hide()
		{
			this.stopCoroutine();
			this.applyLengthCursor(0f);
		}

		/// <summary>
		/// True from startCoroutine until the animation ends or is stopped; TallGrass polls this
		/// before it sends its reveal event.
		/// </summary>
		public bool isMoving { get { return this.lengthCursorCoroutine != null; } }

		private IEnumerator animateLengthCursor(float _to, float _speed, float _delay)
		{
			yield return Wait.forSeconds(_delay);

			// The start length is read after the delay, so the animation starts from wherever the
			// ribbon is at that moment.
			var from = this.ribbon.lengthCursor;
			var to = _to;

			bool done = false;
			// The move always lasts 1 second; after 0.25 s t is 0.25, and the last frame clamps
			// timeLeft to 0 so that t is exactly 1 and the ribbon lands on the target.
			float timeLeft = 1f;
			float time = timeLeft;
			while (!done)
			{
				timeLeft -= Time.deltaTime;
				if (timeLeft < 0f)
				{
					timeLeft = 0f;
					done = true;
				}

				float t = 1f - timeLeft/time;
				float cursor = Mathf.Lerp(from, to, t.smooth());

				applyLengthCursor(cursor);
				yield return null;
			}

			this.coroutineDone();
		}

		private void applyLengthCursor(float _t)
		{
			this.ribbon.lengthCursor = _t;
		}

		private void startCoroutine(float _to, float _speed, float _delay)
		{
			this.lengthCursorCoroutine = this.StartCoroutine(this.animateLengthCursor(_to, _speed, _delay));
		}

		private void stopCoroutine()
		{
			if(this.lengthCursorCoroutine != null)
			{
				this.StopCoroutine(this.lengthCursorCoroutine);
				// The handle is cleared so that isMoving turns false at once.
				this.lengthCursorCoroutine = null;
			}
		}

		private void coroutineDone()
		{
			this.lengthCursorCoroutine = null;
		}

		private Coroutine lengthCursorCoroutine;
	}
}

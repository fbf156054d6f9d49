// Stand-in for the CinemaDirector cutscene sequencer: a cutscene plays the items found on its children along its own clock; no tracks, editor, scrubbing preview or looping.
using System.Linq;
using UnityEngine;

namespace CinemaDirector
{
	public enum CutsceneState
	{
		Inactive,
		Playing,
		Paused,
	}

	/// <summary>
	/// Advances its running time by Time.deltaTime * PlaybackSpeed in Update while playing. Each item triggers when the
	/// time passes its Firetime, gets UpdateTime while it runs and End once the time passes its EndTime. While a sync
	/// is held (beginSync .. endSync) the time stops at the sync point.
	/// </summary>
	public partial class Cutscene : MonoBehaviour
	{
		public float Duration = 30f;
		public float PlaybackSpeed = 1f;

		private float runningTime;
		private int syncCount;
		private TimelineItem[] items = new TimelineItem[0];

		public CutsceneState State { get; private set; }

		public float RunningTime
		{
			get { return runningTime; }
			set { moveTo(value, value - runningTime); }
		}

		public virtual void Play()
		{
			if (State == CutsceneState.Inactive)
			{
				items = GetComponentsInChildren<TimelineItem>().OrderBy(item => item.Firetime).ToArray();
				foreach (TimelineItem item in items)
				{
					item.reset();
				}
				runningTime = 0f;
				syncCount = 0;
				State = CutsceneState.Playing;
				moveTo(0f, 0f);
			}
			else if (State == CutsceneState.Paused)
			{
				State = CutsceneState.Playing;
			}
		}

		public void Pause()
		{
			if (State == CutsceneState.Playing)
			{
				State = CutsceneState.Paused;
			}
		}

		/// <summary>Stops the items that run and rewinds to the start.</summary>
		public void Stop()
		{
			foreach (TimelineItem item in items)
			{
				if (item.isRunning)
				{
					item.Stop();
				}
			}
			runningTime = 0f;
			State = CutsceneState.Inactive;
		}

		/// <summary>Runs to the end at once: what has not run triggers and ends, then the cutscene finishes.</summary>
		public virtual void Skip()
		{
			if (State == CutsceneState.Inactive)
			{
				return;
			}
			for (int i = 0; i <= items.Length && runningTime < Duration; i++)
			{
				syncCount = 0;
				moveTo(Duration, Duration - runningTime);
			}
			finish();
		}

		public void beginSync()
		{
			syncCount++;
		}

		public void endSync()
		{
			if (syncCount > 0)
			{
				syncCount--;
			}
		}

		protected virtual void Update()
		{
			if (State != CutsceneState.Playing || syncCount > 0)
			{
				return;
			}
			float deltaTime = Time.deltaTime * PlaybackSpeed;
			moveTo(Mathf.Min(runningTime + deltaTime, Duration), deltaTime);
			if (runningTime >= Duration && syncCount == 0)
			{
				finish();
			}
		}

		private void finish()
		{
			foreach (TimelineItem item in items)
			{
				if (item.isRunning)
				{
					item.end();
				}
			}
			State = CutsceneState.Inactive;
		}

		/// <summary>
		/// Moves the time forward or back. Forward, items trigger, update and end in Firetime order, and a sync begun by
		/// an item holds the time at that item's Firetime. Back, items past the new time are reversed.
		/// </summary>
		private void moveTo(float _time, float _deltaTime)
		{
			if (_time < runningTime)
			{
				for (int i = items.Length - 1; i >= 0; i--)
				{
					items[i].rewindTo(_time);
				}
				runningTime = _time;
				return;
			}
			foreach (TimelineItem item in items)
			{
				if (item.Firetime <= _time)
				{
					runningTime = Mathf.Max(runningTime, item.Firetime);
				}
				if (item.triggerIfReached(_time) && syncCount > 0)
				{
					return;
				}
				item.runTo(_time, _deltaTime);
			}
			runningTime = _time;
		}
	}
}

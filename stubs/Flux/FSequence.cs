// Stand-in for the Flux sequencer: a sequence plays the events found on its children along its own frame clock; no tracks, editor, animation or audio events.
using System.Linq;
using UnityEngine;

namespace Flux
{
	/// <summary>
	/// Plays its events as frames pass: CurrentTime moves by Time.deltaTime * Speed in Update while playing, and
	/// each event triggers when the time reaches its start, updates while it lasts and finishes at its end. A
	/// sequence that reaches its end stops as Stop does.
	/// </summary>
	public partial class FSequence : MonoBehaviour
	{
		public int FrameRate = 60;
		public int Length = 600;
		public float Speed = 1f;

		private FEvent[] events;
		private bool playing;
		private bool paused;

		public float CurrentTime { get; private set; }
		public float LengthTime { get { return (float)Length / FrameRate; } }
		public bool IsInit { get { return events != null; } }
		public bool IsPlaying { get { return playing && !paused; } }
		public bool IsPaused { get { return paused; } }

		public virtual void Init()
		{
			events = GetComponentsInChildren<FEvent>().OrderBy(e => e.StartFrame).ToArray();
			foreach (FEvent e in events)
			{
				e.init(this);
			}
		}

		/// <summary>Resumes a paused sequence, otherwise plays from the first frame.</summary>
		public void Play()
		{
			if (paused)
			{
				Resume();
				return;
			}
			Play(0);
		}

		/// <summary>Plays from _startFrame: the events before it run and finish at once.</summary>
		public void Play(int _startFrame)
		{
			if (!IsInit)
			{
				Init();
			}
			Stop();
			playing = true;
			moveTo(Mathf.Clamp((float)_startFrame / FrameRate, 0f, LengthTime));
		}

		public void Pause()
		{
			if (playing)
			{
				paused = true;
			}
		}

		public virtual void Resume()
		{
			paused = false;
		}

		/// <summary>Stops the events that have triggered and rewinds to the first frame.</summary>
		public void Stop()
		{
			if (IsInit)
			{
				foreach (FEvent e in events)
				{
					e.stop();
				}
			}
			playing = paused = false;
			CurrentTime = 0f;
		}

		protected virtual void Update()
		{
			if (!IsPlaying)
			{
				return;
			}
			moveTo(Mathf.Clamp(CurrentTime + Time.deltaTime * Speed, 0f, LengthTime));
			if (Speed >= 0f ? CurrentTime >= LengthTime : CurrentTime <= 0f)
			{
				Stop();
			}
		}

		private void moveTo(float _time)
		{
			if (_time >= CurrentTime)
			{
				foreach (FEvent e in events)
				{
					e.moveForward(_time);
				}
			}
			else
			{
				for (int i = events.Length - 1; i >= 0; i--)
				{
					events[i].moveBackward(_time);
				}
			}
			CurrentTime = _time;
		}
	}
}

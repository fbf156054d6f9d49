/*
 * Makes each shot a sequence that, on init or resume, activates its own root objects and
 * deactivates the roots of every other shot in the shared list, before the base sequence starts.
 */
using Flux;
using UnityEngine;

namespace Flux.Swing
{
	public class FluxShot : FSequence
	{
		public FluxShotList shotList;

		public GameObject[] roots;

		public override void Init()
		{
			setActive();
			base.Init();
		}

		public override void Resume()
		{
			setActive();
			base.Resume();
		}

		private void setActive()
		{
			foreach (FluxShot shot in shotList.shots)
			{
				shot.setActive(shot == this);
			}
		}

		private void setActive(bool _active)
		{
			GameObject[] array = roots;
			foreach (GameObject gameObject in array)
			{
				gameObject.SetActive(_active);
			}
		}

		private void log(string _msg)
		{
			Debug.Log(string.Format("[{0}] {1}", $"FluxShot - '{name}'", _msg));
		}
	}
}

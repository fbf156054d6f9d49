using System;
using System.Collections;
using UnityEngine;

namespace ZaltaTia
{
	/// <summary>
	/// Shared yield instructions for coroutines. forNextFrame is null, which resumes the coroutine
	/// on the next frame.
	/// </summary>
	public static class Wait
	{
		public static readonly YieldInstruction forNextFrame = null;
		public static readonly WaitForEndOfFrame forEndOfFrame = new WaitForEndOfFrame();

		public static WaitForSeconds forSeconds(float _seconds)
		{
			return new WaitForSeconds(_seconds);
		}

		/// <summary>
		/// Calls _action at the end of the current frame, on a coroutine of _owner.
		/// </summary>
		public static Coroutine delayEndOfFrame(MonoBehaviour _owner, Action _action)
		{
			return _owner.StartCoroutine(delayEndOfFrame(_action));
		}

		private static IEnumerator delayEndOfFrame(Action _action)
		{
			yield return forEndOfFrame;
			_action();
		}
	}
}

/*
 * Holds an Animator reference and hashes of four animator names, computed once by
 * Animator.StringToHash. Callers can then pass int ids instead of hashing the strings on each
 * call.
 */
using System;
using UnityEngine;

namespace Swing.Animation
{
	public class FernTipAnimator
	{
		[Serializable]
		public class Parameters
		{
			public Animator animator;

			public readonly static int notActivableHash = Animator.StringToHash("Not Activable");
			public readonly static int activableHash = Animator.StringToHash("Activable");
			public readonly static int activatingHash = Animator.StringToHash("Activating");
			public readonly static int activatedHash = Animator.StringToHash("Activated");
		}

		public Parameters parameters;
	}
}

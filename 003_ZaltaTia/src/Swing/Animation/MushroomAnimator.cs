/*
 * Holds an Animator reference and cached hashes of four names, computed once by
 * Animator.StringToHash and used as int ids.
 */
using System;
using UnityEngine;

namespace Swing.Animation
{
	public class MushroomAnimator
	{
		[Serializable]
		public class Parameters
		{
			public Animator animator;

			public readonly static int sporeToBudHash = Animator.StringToHash("Spore To Bud");
			public readonly static int budToGrownHash = Animator.StringToHash("Bud To Grown");
			public readonly static int openHash = Animator.StringToHash("Open");
			public readonly static int closeHash = Animator.StringToHash("Close");
		}

		public Parameters parameters;
	}
}

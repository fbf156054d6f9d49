/*
 * Plays a leaf's corrupted idle animation from Start and switches to the plain idle animation when
 * onCorruptEnd is called.
 */
using UnityEngine;
using System;
using Swing;
using Swing.Geometry;
using UnityEngine.Assertions;
using Random = System.Random;


namespace ZaltaTia.Seasons
{
	[ExecuteInEditMode]
	public abstract class LianaLeaf : BaseMonoBehaviour
	{
		public Animator animator;
		
		private static class AnimStates
		{
			/// <summary>
			/// The state names are hashed once, when the class is first used, so later Play calls
			/// pass ints instead of strings.
			/// </summary>
			public static readonly int idle = Animator.StringToHash("idle");
			public static readonly int idleCorrupted = Animator.StringToHash("idle corrupted");
		}

		protected override void Start()
		{
			base.dummy_Start();
			animator.Play(AnimStates.idleCorrupted);
		}

		public void onCorruptEnd()
		{
			animator.Play(AnimStates.idle);
		}
	}
}

using System;

namespace ZaltaTia.Seasons
{
	public abstract partial class PlayerController
	{
		/// <summary>
		/// The four season powers share their values with Season, so a Season casts to its Power.
		/// </summary>
		public enum Power
		{
			Spring,
			Summer,
			Autumn,
			Winter,
			Spirit,
			SpiritReceptacle,
		}

		/// <summary>
		/// Each bit is 1 shifted by its Power value, so the season bits match SeasonMask.
		/// </summary>
		[Flags]
		public enum PowerMask
		{
			None = 0,
			Spring = 1 << (int)Power.Spring,
			Summer = 1 << (int)Power.Summer,
			Autumn = 1 << (int)Power.Autumn,
			Winter = 1 << (int)Power.Winter,
			Spirit = 1 << (int)Power.Spirit,
			SpiritReceptacle = 1 << (int)Power.SpiritReceptacle,
		}

		public enum AnimatorState
		{
			Idle,
			Walk,
			Run,
			UTurn,
			Climb,
			Afraid,
			Drift,
		}

		/// <summary>
		/// Sent by the animation clips through PlayerAnimationEventBridge.
		/// </summary>
		public enum AnimationEventType
		{
			Jump,
			EndClimb,
			EndUturn,
			CantUturnOnUturn,
		}

		/// <summary>
		/// Preinit is 0, the state before init has run.
		/// </summary>
		private enum LifeCycleState
		{
			Preinit,
			Initialized,
			SkipUpdate,
		}
	}
}

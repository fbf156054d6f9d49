/*
 * Describes a surface material asset with two bit-flag sets, one for collision behaviour and one
 * for gameplay behaviour. Each boolean property masks a single bit and compares it. Three
 * properties are inverted: receiveShadows, canBeGrabbed and isCastingProjectile return true when
 * their "Not" bit is clear, so a material with no flags set still casts shadows, can be grabbed
 * and casts projectiles.
 */
using System;
using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class GameMaterial : BaseScriptableObject
	{
		[Flags]
		public enum CollisionFlags
		{
			[Tooltip("Single-sided = traversable, otherwise solid")]
			SingleSided = 1 << 0,
			
			[Tooltip("Always consider the edge as EdgeType.Floor, no matter what the actual angle")]
			ForceFloor = 1 << 1,

			[Tooltip("Fake flag to avoid -1 flag")]
			X = -1 << 31
		}
		
		// never modify those values as flag are serialized
		[Flags]		
		public enum GameplayFlags
		{
			Water 				= 1 << 0,
			Ice 				= 1 << 1,
			WetMud 				= 1 << 2,
			NotCastingShadows 	= 1 << 3,
			NotGrabbable		= 1 << 4,
			MovingPlatform		= 1 << 5,
			NotCastingProjectile = 1 << 6,
		}		
		
		[Tooltip("Physics-related flags")]
		public CollisionFlags	collisionFlags;
		
		[Tooltip("Gameplay-related flags")]
		public GameplayFlags	gameplayFlags;

		// temp. We need this because we can't retrieve a config with editor tools easily #firehose
		public FeedbackMaterial	feedbackMaterial;

		/// <summary>
		/// The result is true only when that exact bit is set, whatever the other bits are.
		/// </summary>
		public bool		singleSided				{ get { return (collisionFlags & CollisionFlags.SingleSided) == CollisionFlags.SingleSided; } }
		public bool		forceFloor				{ get { return (collisionFlags & CollisionFlags.ForceFloor) == CollisionFlags.ForceFloor; } }
		public bool		isWater					{ get { return (gameplayFlags & GameplayFlags.Water) == GameplayFlags.Water; } }
		public bool		isIce					{ get { return (gameplayFlags & GameplayFlags.Ice) == GameplayFlags.Ice; } }
		public bool		isWetMud				{ get { return (gameplayFlags & GameplayFlags.WetMud) == GameplayFlags.WetMud; } }
		/// <summary>
		/// This is inverted: it returns true while NotCastingShadows is clear. canBeGrabbed and
		/// isCastingProjectile below follow the same pattern.
		/// </summary>
		public bool		receiveShadows			{ get { return (gameplayFlags & GameplayFlags.NotCastingShadows) != GameplayFlags.NotCastingShadows; } }
		public bool		canBeGrabbed			{ get { return (gameplayFlags & GameplayFlags.NotGrabbable) != GameplayFlags.NotGrabbable; } }
		public bool		isMovingPlatform		{ get { return (gameplayFlags & GameplayFlags.MovingPlatform) == GameplayFlags.MovingPlatform; } }
		public bool		isCastingProjectile		{ get { return (gameplayFlags & GameplayFlags.NotCastingProjectile) != GameplayFlags.NotCastingProjectile; } }
	}
}

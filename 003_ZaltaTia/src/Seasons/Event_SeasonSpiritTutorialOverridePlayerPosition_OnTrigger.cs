/*
 * Keeps a static stack of transforms that override where the player is considered to be, and a
 * trigger component that pushes its transform on enter and removes it on exit. While any override
 * is registered, the most recently added one decides the returned position. With no override, the
 * live player position is returned.
 */
using UnityEngine;
using System.Collections.Generic;
using Swing;
using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	public static class SeasonSpiritTutorialManager
	{
		private static readonly List<Transform> playerPositionOverrides = new List<Transform>();
		private static Vector2 lastPlayerValidPosition;

		public static void registerPlayerPositionOverride(Transform _transform)
		{
			playerPositionOverrides.addOnce(_transform);
		}

		public static void unregisterPlayerPositionOverride(Transform _transform)
		{
			playerPositionOverrides.Remove(_transform);
		}

		/// <summary>
		/// The last list entry wins. With no override, the position is refreshed only while the
		/// player is active, so an inactive player yields the last cached position, which is the
		/// zero vector if none was ever recorded.
		/// </summary>
		public static Vector2 getPlayerAttractPosition(out bool isOverride)
		{
			isOverride = playerPositionOverrides.Count > 0;
			if(isOverride)
			{
				return playerPositionOverrides[playerPositionOverrides.Count - 1].position2d();
			}

			var player = Manager.main.player;
			if(!player.isInactive())
			{
				lastPlayerValidPosition = Manager.main.player.transform.position2d();
			}
			return lastPlayerValidPosition;
		}
	}
	
	public abstract class SeasonSpiritTutorialOverridePlayerPositionOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public Transform playerPositionOverride;

		/// <summary>
		/// Enter and Exit pick the transform with the same expression, so the exit removes the
		/// transform that the enter registered. Other trigger states are ignored.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			switch(_event.state)
			{
				case TriggerData.State.Enter:
					SeasonSpiritTutorialManager.registerPlayerPositionOverride(
						playerPositionOverride ? playerPositionOverride : transform
					);
					break;
				case TriggerData.State.Exit:
					SeasonSpiritTutorialManager.unregisterPlayerPositionOverride(
						playerPositionOverride ? playerPositionOverride : transform
					);
					break;
			}
		}
	}
}

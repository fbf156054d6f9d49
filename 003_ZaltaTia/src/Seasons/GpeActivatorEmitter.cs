/*
 * Hands out activators on request. GpeActivatorReceiver calls onActivationRequest, which takes a
 * pooled activator of the right kind or spawns a new one, then sends it toward the receiver.
 * Emitters register with the gameplay manager while enabled, and activators report themselves
 * through onPoolEnter and onPoolExit.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
	public class GpeActivatorEmitterEvent : EventData
	{
		public enum State
		{
			Enter,
			Exit
		}

		public State state;
		public GpeActivatorEmitter emitter;
	}

	/// <summary>
	/// Representation of a player/spirit parameter to activate a gpe
	/// </summary>
	public abstract class GpeActivatorEmitter : BaseMonoBehaviour
	{
		public enum Type
		{
			Player,
			SeasonSpirit
		}

		public Type type;

		[Header("internal")]
		[Asset]
		[SerializeField] GpeActivator activatorPrefab;

		[Asset]
		[SerializeField] GpeActivator activatorAutumnPrefab;
		[Asset]
		[SerializeField] GpeActivator activatorSpringPrefab;
		[SerializeField, Asset] GpeActivator activatorSummerPrefab;
		[Asset]
		[SerializeField] GpeActivator activatorWinterPrefab;

		[SerializeField] Transform spawnRoot;

		#region engine

		protected override void OnEnable()
		{
			base.OnEnable();
			Manager.gameplay.register(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			Manager.gameplay.unregister(this);
		}

		#endregion

		#region interface

		public bool isVisibleOnCamera( Rect rect )
		{
			// Only the 2D position is tested, so depth does not affect visibility.
			return rect.Contains( transform.position2d() );
		}

		public GpeActivator onActivationRequest( GpeActivatorReceiver _receiver, ActivableGpeQueryResult _query )
		{
			//fetch
			GpeActivator activator = getActivator();

			//setup
			activator.headToReceiver( _receiver, _query );

			//ret
			return activator;
		}

		#endregion

		#region manage pool of GpeActivator

		/// <summary>
		/// Idle activators available for reuse; addOnce keeps each one in the list at most once.
		/// </summary>
		readonly List<GpeActivator> activatorPool = new List<GpeActivator>();

		public void onPoolEnter( GpeActivator _activator )
		{
			activatorPool.addOnce( _activator );
		}

		public void onPoolExit( GpeActivator _activator )
		{
			activatorPool.Remove( _activator );
		}


		GpeActivator getActivator()
		{
			GpeActivator prefab = activatorPrefab;

			// The seasonal prefab is used for spirit emitters or when the player has any season
			// power; a season not listed in the switch keeps the default prefab.
			if( type == Type.SeasonSpirit || Manager.main.player.hasAnySeasonPower )
			{
				switch( Manager.seasons.season )
				{
				case Season.Autumn: prefab = activatorAutumnPrefab; break;
				case Season.Spring: prefab = activatorSpringPrefab; break;
				case Season.Summer: prefab = activatorSummerPrefab; break;
				case Season.Winter: prefab = activatorWinterPrefab; break;
				}
			}
			
			// Reuse matches by activator type, not by prefab instance, and removes the match from
			// the pool so it is not handed out twice.
			GpeActivator activator = activatorPool.findAndRemove( _activator => _activator.type == prefab.type );

			if( activator )
				return activator;

			// New instances spawn beside spawnRoot, under its parent, and the setup callback sets
			// their emitter to this one.
			return instantiate<GpeActivator>( prefab , spawnRoot.parent , _instance => _instance.emitter = this );
		}

		#endregion
	}
}

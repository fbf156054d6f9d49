/*
 * Marks a point that an activator travels to, and decides when its gpe may be activated. The
 * gameplay manager tracks enabled receivers. checkActivationRequest queries the gpe and, when it
 * answers, asks the emitter for an activator and waits in PengingActivation. onActivation or
 * onCancelActivation then clears the activator and moves the state on, and the gpe finishes
 * activation through a callback. slotPosition gives the point the activator heads to, following
 * the camera along a custom spline or line when one is set.
 */
using UnityEngine;
using Swing.Geometry;
using Swing;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Representation of a communication point which will be taken by a gpe activator
	/// </summary>
	public abstract class GpeActivatorReceiver : BaseMonoBehaviour
	{
		public enum State
		{
			PendingQuery,
			PengingActivation,
			Activating,
			/// <summary>
			/// Kept by a receiver whose activator stays on it as a yap activator.
			/// </summary>
			YapActivation,
			/// <summary>
			/// A finished activation leaves the receiver ready for the next query.
			/// </summary>
			Done = PendingQuery
		}

		[System.Serializable]
		public struct VisibilityRect
		{
			public Vector2 offset;
			public Vector2 size;

			public Rect worldRect( Transform _transform )
			{
				return new Rect( _transform.TransformPoint(offset) , _transform.TransformVector(size) );
			}
		}

		[System.Serializable]
		public struct CustomReception
		{
			[System.Serializable]
			public struct Line
			{
				public Transform pt1 , pt2;
			}

			public Spline spline;
			public Transform transform;
			public Line line;
		}

		public CustomReception customReception;

		[Tooltip("if this receiver is not visible on camera, it can take visibility on another receiver. Useful when wanting dependent stuff to be activated at the same time")]
		public GpeActivatorReceiver visibilityFallback;

		[Tooltip("if using visibility rect, the receiver will accept to be activated the moment the rect become visible to screen. Useful if we want to make sure something will activate a little bit earlier")]
		public bool useVisibilityRect;

		[DependsOn(nameof(useVisibilityRect))]
		public VisibilityRect visibilityRect;

		[Tooltip("skip the activation if the progress sheet match")]
		public QuestProgressEvaluator skipActivation;

		Vector3 position;
		State state = State.PendingQuery;

		[Interface(typeof( IActivableGpe ))]
		[SerializeField] BaseMonoBehaviour m_activableGpe;
		public IActivableGpe activableGpe => ( IActivableGpe )m_activableGpe;

		public GpeActivator activator;
		public Vector3 slotPosition
		{
			get
			{
				updatePosition();

				return position;
			}
		}

		/// <summary>
		/// Frame of the last slotPosition computation; -1 makes the first read compute.
		/// </summary>
		int lastPositionUpdateFrame = -1;

		void updatePosition()
		{
			// Caches per frame, so repeated reads in the same frame reuse the last result.
			if( lastPositionUpdateFrame >= Time.frameCount )
				return;

			lastPositionUpdateFrame = Time.frameCount;

			//custom layout
			if( customReception.spline )
			{
				//we raycast the screen on the spline that will give us a good 3d sample
				Vector3 screenPos = Manager.camera.position;
				Spline spline = customReception.spline;
				// The camera position is moved into spline space and snapped to the nearest point,
				// which is turned into a length along the spline and back into a world point.
				Math2d.ClosestPointToPolyLineResult cp = spline.getClosestPoint( spline.transform.InverseTransformPoint( screenPos ) );

				float distance = spline.getDistanceAtEdgeT( cp.index , cp.edgeT );

				position = spline.transform.TransformPoint( spline.getPosAtDistance( distance ) );
			}
			else if( customReception.line.pt1 && customReception.line.pt2 )
			{
				Vector2 screenPos = Manager.camera.position;
				Vector2 v1 = customReception.line.pt1.position2d();
				Vector2 v2 = customReception.line.pt2.position2d();

				float norm = Vector2.Distance( v1 , v2 );
				// Clamps the divisor so that coinciding end points do not divide by zero.
				Vector2 dir = ( v2 - v1 ) / Mathf.Max( norm , 0.01f );
				// Projects the camera onto the segment. E.g. with v1 (0,0) and v2 (10,0), camera
				// (4,3) gives t 4 and p (4,0), d1·d2 negative, so p is kept; camera (12,1) gives p
				// (12,0), d1·d2 positive, so v2 is used.
				float t = dir.dot( screenPos - v1 );

				if( t < 0 )
					position = v1;
				else
				{
					Vector2 p = v1 + dir * t;
					Vector2 d1 = p - v1;
					Vector2 d2 = p - v2;
					position = d1.dot( d2 ) < 0 ? p : v2;
				}

				// The line math is 2D, so depth comes from the receiver itself.
				position.z = transform.position.z;
			}
			else if( customReception.transform )
				position = customReception.transform.position;
			else
				position = transform.position;
		}

		internal bool isPendingActiation()
		{
			return state == State.PengingActivation;
		}

		void goToState( State _state )
		{
			state = _state;
		}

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

		public bool isVisibleOnCamera( Rect _rect )
		{
			// A matching progress sheet hides the receiver even from its fallback.
			if( skipActivation.matchesCurrentSaveStrict )
				return false;

			if( useVisibilityRect == true )
			{
				if( _rect.Overlaps( visibilityRect.worldRect( transform ) ) )
					return true;
			}
			else if( _rect.Contains( slotPosition ) )
				return true;

			// Uses another receiver's visibility when this one's own test fails.
			return visibilityFallback && visibilityFallback.isVisibleOnCamera( _rect );
		}

		public void onActivation( GpeActivator _activator , State _stateOnActivation )
		{
			activator = null;
			goToState( State.Activating );

			// The state stays Activating until the gpe invokes this callback, which applies the
			// state the caller chose.
			activableGpe.onActivation( _activator , ()=>
			{
				goToState( _stateOnActivation );
			});
		}
		
		public void onCancelActivation( GpeActivator _activator )
		{
			activator = null;
			goToState( State.PendingQuery );
		}

		public bool shouldCancelActivation( GpeActivator _activator )
		{
			return activableGpe.shouldCancelActivation( _activator );
		}

		public void checkActivationRequest( GpeActivatorEmitter _emitter )
		{
			switch( state )
			{
				// Also covers Done, which shares this value; YapActivation and the other states
				// ignore requests.
				case State.PendingQuery : 
				{
					if( Manager.seasons.isTransitioning )
						return;

					if( _emitter.type == GpeActivatorEmitter.Type.SeasonSpirit )
						return;

					ActivableGpeQueryResult query = activableGpe.queryActivation();
					
					if( query == ActivableGpeQueryResult.None )
						return;

					// Set before asking the emitter, so further requests are ignored while the
					// activator travels.
					goToState( State.PengingActivation );

					activator = _emitter.onActivationRequest( this , query );

					break;
				}
				case State.PengingActivation : 
				{
					break;
				}
				case State.Activating : 
				{
					break;
				}
			}
		}

		#endregion
	}
}

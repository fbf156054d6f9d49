/*
 * Places its object at a point along a ribbon and notifies listeners when that point passes into
 * or out of the ribbon's grown length. Each Update runs isAbove to compare the attach distance
 * with the grown length. It sends AboveAttachDistance or BelowAttachDistance events on
 * transitions, and while above it moves and rotates the object at the sampled spline point.
 * OnEnable sends the current side so listeners start in sync.
 */
using UnityEngine;
using System;
using ZaltaTia;
using ZaltaTia.Seasons;

namespace Swing.Geometry {
	public abstract class RibbonAttachPoint : BaseMonoBehaviour {

	
		#region typing
		/// <summary>
		/// The numeric values are explicit and not in declaration order, so reordering the members
		/// does not change them.
		/// </summary>
		public enum RotationMode {
            FollowCurveUp = 1,
            KeepLocalRotation = 2,
            KeepWorldRotation = 3,
            FollowCurveDown = 5,
            FollowCurveRight = 0,
            FollowCurveLeft = 4,
            Custom = 6
		}
		
		public interface ICustomRotationProvider {
			void updatePivot (RibbonAttachPoint _attach, SplinePoint _point, Vector3 _pos, Vector3 _normal, float _scale);
		}
		
		#endregion
		
		#region inspektor
		/// <summary>
		/// Named aliases for the boolean state field.
		/// </summary>
		private const bool Below = false;
		private const bool Above = true;
		public Ribbon ribbon;
		[Range(0, 1)]
		public float distanceCursor;
		public float distanceOffset;
		[Range(-2, 2)]
		public float normalCursor;
		public float normalOffset;

		#endregion

		#region logic
		/// <summary>
		/// Holds Above or Below; updatePivot compares it against isAbove to detect transitions.
		/// </summary>
		bool state = false;
		
		public RotationMode rotationMode = RotationMode.KeepLocalRotation;
		public bool attachToTip = true;
		
		public ICustomRotationProvider customRotationProvider {get; set;}
		public GameObject[] listeners;
		
		/// <summary>
		/// Example: cursor 0.5 on a 10-unit ribbon with offset 1 gives 6.
		/// </summary>
		public float attachDistance{
			get{ return distanceCursor * ribbon.totalLength + distanceOffset;}
		}
		#endregion
		
		///////////////////////////////////////////
		#region UNITY MESSAGES
		///////////////////////////////////////////
		
		
		protected override void OnEnable() {
			base.OnEnable ();
			float _dist;
			if (isAbove(out _dist)) {
				state = Above;
				sendEvent (AttachPointEvent.State.AboveAttachDistance);
			} else {
				state = Below;
				sendEvent (AttachPointEvent.State.BelowAttachDistance);
			}
		}

		protected override void Update () {
			base.Update ();
			updatePivot();
		}
		
		public void forceUpdatePivot() {
			updatePivot ();
		}
		#endregion
		
		#region METHODS
		/// <summary>
		/// With attachToTip, _curDist is measured back from the growing tip. Example: totalLength
		/// 10, lengthCursor 0.6 and attachDistance 5 give a tip distance of 4 and _curDist 1, which
		/// counts as above. Otherwise the attach distance itself is returned, and the point is
		/// above while it is less than the grown length, 6 in this example.
		/// </summary>
		private bool isAbove(out float _curDist) {
			if (attachToTip) {
				var distFromTip = ribbon.totalLength * (1f - ribbon.lengthCursor);
				_curDist =  attachDistance - distFromTip;
				return _curDist >= 0f;
			} else {
				var currDist = ribbon.totalLength * ribbon.lengthCursor;
				_curDist = attachDistance;
				return _curDist < currDist;
			}
		}
		
		private void updatePivot() {
			float distCursor;
			if (isAbove(out distCursor)) {
				// Events fire only on transitions, not on every frame spent above.
				if (state == Below) {
					state = Above;
					sendEvent (AttachPointEvent.State.AboveAttachDistance);
				}
			} else {
				if (state == Above) {
					state = Below;
					sendEvent (AttachPointEvent.State.BelowAttachDistance);
					// Entering Below still places the object once, snapped to distance 0 when
					// measuring from the tip.
					if (attachToTip ) {
						distCursor = 0;
					}
				} else {
					// While the point stays below, the object keeps its last position and
					// rotation.
					return;
				}
				
			}
			
			var pivot = ribbon.at(distCursor);
			var pos = pivot.pos;
			// The offset direction is perpendicular to the curve direction at that point.
			var normal = pivot.dir.perpendicular();
			var scale = pivot.scale;
			// normalCursor is scaled by the ribbon width at that point, and normalOffset is added
			// unscaled.
			transform.localPosition2d ((pos + normal * (normalCursor * scale + normalOffset)).xy ());
			switch (rotationMode) {
            case RotationMode.KeepWorldRotation:
                transform.right = Vector3.right;
                break;
            case RotationMode.FollowCurveRight:
				// The new axis is perpendicular to the normal, so it lies along the curve.
				var newNormal = -normal.perpendicular(); 
				transform.localRight(newNormal);
				break;
            case RotationMode.FollowCurveLeft:
				newNormal = -normal.perpendicular(); 
				transform.localRight(-newNormal);
				break;
            case RotationMode.FollowCurveUp:
				newNormal = -normal.perpendicular(); 
				transform.localUp(newNormal);
				break;
            case RotationMode.FollowCurveDown:
				newNormal = -normal.perpendicular(); 
				transform.localUp(-newNormal);
				break;
			case RotationMode.Custom:
				// Custom mode needs customRotationProvider to be assigned.
				customRotationProvider.updatePivot(this, pivot, pos, normal, scale);
				break;
			case RotationMode.KeepLocalRotation:
				break;
			// Any value outside the declared members throws.
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
		
		#region Events
		private void sendEvent(AttachPointEvent.State _state) {
			// Returns before using the pool when there are no listeners.
			if (listeners.Length == 0) {return;}
			var pool = EventPool<AttachPointEvent>.shared;
			var newvent = pool.acquire ();
			newvent.sender = this;
			newvent.state = _state;
			foreach(var listener in listeners) {
				listener.sendEvent (newvent);	
			}
			// The event goes back to the shared pool right after dispatch, so listeners must not
			// keep a reference to it.
			pool.release (newvent);
		}
		#endregion
		#endregion

	}
}

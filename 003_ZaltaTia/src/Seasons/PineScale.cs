/*
 * Raises a ribbon-mounted scale from an offset below into its base height and scales it along the
 * ribbon. The base Y is captured once, either on first use by setUnborn or setBorn or in Start.
 * born starts the rise that Update animates. The open-close component is closed on reset and
 * triggered by grow or by trigger events.
 */
using UnityEngine;
using Swing.Geometry;
using Swing;

namespace ZaltaTia.Seasons {
	public abstract class PineScale : RibbonComponent, IEventListener<TriggerData> {
		//////////////////////////
		// INSPEKTOR
		/////////////////////////
		public RibbonOpenClose openClose;

		/// <summary>
		/// Interpolated by the ribbon's length cursor in onSplineUpdate.
		/// </summary>
		public FloatRange scaleX = 1f;
		public FloatRange scaleY = 1f;

		public float yOffset = 3f;
		public float birthTime = 1f;

		//////////////////////////
		// LOGIC
		/////////////////////////

		private float baseY;
		private bool baseYinitDone = false;

		public void setUnborn() {
			// Captures the base first so the offset is added to the original height rather than to
			// an already shifted one.
			initBaseY ();
			transform.positionY (baseY + yOffset);
			openClose.forceClose ();
		}
		public void setBorn() {
			// Goes through setUnborn so the open-close is force-closed before the scale is put
			// back at its base height.
			setUnborn ();
			transform.positionY (baseY);
		}

		float birthTimer = 0f;
		bool birth;
		public void born() {
			birth = true;
			birthTimer = 0f;
		}


		//////////////////////////
		// UNITY MESSAGES
		/////////////////////////

		protected override void Start () {
			base.Start ();
			initBaseY ();
		}
		private void initBaseY() {
			if (baseYinitDone) {return;}
			baseYinitDone = true;
			baseY = transform.positionY ();
		}

		protected override void Update () {
			base.Update ();
			if (!birth) {return;}
			// The lerp factor is the raw elapsed time, clamped to 1 by Mathf.Lerp. Example: with
			// birthTime 2 the scale reaches baseY after one second and stays there for the last
			// second.
			transform.positionY (Mathf.Lerp(baseY + yOffset, baseY, birthTimer));
			birthTimer += Time.deltaTime;
			if (birthTimer > birthTime) {
				birth = false;
			}
		}

		/// <summary>
		/// Each call with a handler subscribes it again, so repeated calls add duplicate
		/// subscriptions.
		/// </summary>
		public void grow(RibbonOpenClose.OnStateChanged _func = null) {
			openClose.trigger ();
			if (_func != null) {
				openClose.onStateChanged += _func;
			}
		}

		public void forceOpen() {
			if (!openClose.isOpen) {
				openClose.forceOpen ();
			}
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _event) {
			openClose.trigger ();
		}

		public override void onSplineUpdate (SplineUpdateType _updateType)	{
			base.onSplineUpdate (_updateType);
			// Example: scaleX from 0.5 to 1 at lengthCursor 0.5 gives an X scale of 0.75.
			transform.localScale2d(new Vector2(scaleX.lerp(ribbon.lengthCursor), scaleY.lerp(ribbon.lengthCursor)));
		}

	}
}

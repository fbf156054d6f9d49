/*
 * Cutscene camera component that registers with the camera manager while enabled and forces a
 * render settings blender update when enabled. It switches its own GameObject on when it receives
 * a trigger Enter event and off for any other trigger state. The camera manager reads its
 * transition settings. The two cutscene-driven lerp properties report a begin or end mode change
 * to the camera manager before they store the shared lerp value.
 */
using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// This script is attached to cutscene cameras, enable / disable them through trigger ;)
	/// </summary>
	public abstract class CutsceneCamera  : BaseMonoBehaviour,IEventListener<TriggerData>
	{
		public bool affectGamePosition = false;
		public float lerpSpeedIn = 1f;
		public float lerpSpeedOut = 1f;
		[Tooltip("if set to true, will let the subjects update the camera position")]
		public bool allowSubjectsUpdate = true;
		public enum LerpMode
		{
			Cut,
			SmoothIn,
			SmoothOut,
			SmoothInOut,
			CutsceneDriven,
		}
		[Tooltip("if not set to cut, the cutscene cam will try to make a lame transition between the game camera and the cutscene camera")]
		public LerpMode lerpMode;
		[Tooltip("if set to true, will let the camera manager adds a little idle move in to the position")]
		public bool allowIdleMove = false;
		
		protected override void OnEnable()
		{
			dummy_OnEnable();
			Manager.camera.register(this);
			Manager.render.forceRenderSettingsBlenderUpdate();
		}
		
		protected override void OnDisable()
		{
			dummy_OnDisable();
			Manager.camera.unregister(this);
		}

		/// <summary>
		/// Any trigger state other than Enter deactivates the GameObject, which runs OnDisable and
		/// unregisters the camera.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			gameObject.SetActive(_data.state == TriggerData.State.Enter);
		}
		public void alignWithCamera()
		{
			// Snaps this camera onto the camera manager's current position, so a transition can
			// start from where the game camera is.
			transform.position = Manager.camera.position;
		}
		public bool active
        {
			get {return gameObject.activeSelf;}
			set { gameObject.SetActive(value); }
        }
		public float cutsceneDrivenTransitionLerp
		{
			get;
			set;
		}
		enum CutsceneLerpMode
		{
			Invalid,
			Begin,
			End,
		}
		CutsceneLerpMode cutsceneLerpMode = CutsceneLerpMode.Invalid;

		/// <summary>
		/// The camera manager is notified only on a real mode change, so setting the value many
		/// times within one phase reports the change once.
		/// </summary>
		void goToCutsceneLerpMode(CutsceneLerpMode _mode)
		{
			if (cutsceneLerpMode == _mode)
				return;
			cutsceneLerpMode = _mode;
			Manager.camera.onCutsceneCameraDrivenLerpModeChange();
		}
		/// <summary>
		/// Both CS_ properties read and write the same cutsceneDrivenTransitionLerp. They differ
		/// only in which mode they switch to first, and the mode-change notification runs before
		/// the new value is stored.
		/// </summary>
		public float CS_cutsceneDrivenTransitionLerpBegin
		{
			get{ return cutsceneDrivenTransitionLerp; }
			set{ goToCutsceneLerpMode(CutsceneLerpMode.Begin); cutsceneDrivenTransitionLerp = value; }
		}
		public float CS_cutsceneDrivenTransitionLerpEnd
		{
			get{ return cutsceneDrivenTransitionLerp; }
			set{ goToCutsceneLerpMode(CutsceneLerpMode.End); cutsceneDrivenTransitionLerp = value; }
		}
	}
}

/*
 * Ties the static InControl InputManager to this component's lifecycle. Enabling sets input up
 * once, each Update pumps it, focus, pause and level-load events are passed on, and disabling
 * stops all vibration and then resets it.
 */
using ZaltaTia;
using InControl;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class GamepadManager : BaseMonoBehaviour
	{
		public bool enableXInput = true;

		protected override void OnEnable()
		{
			base.dummy_OnEnable();
			init();
		}

		protected override void OnDisable()
		{
			base.dummy_OnDisable();
			clear();
		}

		void init() {
			// Because IsSetup is static, a second enabled manager returns here and leaves the
			// existing setup alone.
			if (InputManager.IsSetup) {
				return;
			}
			// Assigned before SetupInternal runs, so the setting is in place during setup.
			InputManager.EnableXInput = enableXInput;
			if (InputManager.SetupInternal())
			{
				// Vibrations are stopped only when SetupInternal returns true.
				stopAllVibrations();
			}
			InputManager.init();
		}

		void clear()
		{
			// Returns early if input was never set up or has already been reset.
			if ( !InputManager.IsSetup ) {
				return;
			}
			// Runs before ResetInternal, while the device list can still be walked.
			stopAllVibrations();
			InputManager.ResetInternal();
		}

		public void stopAllVibrations() {
			foreach ( InputDevice id in InputManager.Devices ) {
				id.Vibrate( 0f );
			}
		}

		protected override void Update() {
			base.dummy_Update();

			InputManager.UpdateInternal();
		}

		protected override void OnApplicationFocus( bool _focused ) {
			base.dummy_OnApplicationFocus( _focused );
			InputManager.OnApplicationFocus( _focused );
		}

		protected override void OnApplicationPause( bool _paused ) {
			base.dummy_OnApplicationPause( _paused );
			InputManager.OnApplicationPause( _paused );
		}

		protected override void OnLevelWasLoaded() {
			base.dummy_OnLevelWasLoaded();
			InputManager.OnLevelWasLoaded();
		}
	}
}

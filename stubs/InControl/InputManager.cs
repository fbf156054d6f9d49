// Stand-in for the InControl input library: the manager updates its devices once a tick; it finds no hardware, and no device is attached (nothing feeds one yet).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
	public static partial class InputManager
	{
		private static readonly List<InputDevice> devices = new List<InputDevice>();

		public static ReadOnlyCollection<InputDevice> Devices { get; } = devices.AsReadOnly();

		/// <summary>The attached device that last had input (the first attached until then), or Null.</summary>
		public static InputDevice ActiveDevice { get; private set; } = InputDevice.Null;

		public static ulong CurrentTick { get; private set; }
		public static bool IsSetup { get; private set; }
		public static bool EnableXInput { get; set; }

		public static bool SetupInternal()
		{
			IsSetup = true;
			return true;
		}

		/// <summary>Ends the setup; attached devices stay attached, they belong to their feeder.</summary>
		public static void ResetInternal()
		{
			IsSetup = false;
		}

		/// <summary>Starts a new tick: every attached device applies the values fed since the last tick.</summary>
		public static void UpdateInternal()
		{
			CurrentTick++;
			float deltaTime = UnityEngine.Time.unscaledDeltaTime;
			foreach (InputDevice device in devices)
			{
				device.Update(CurrentTick, deltaTime);
				if (device.hasInput)
				{
					ActiveDevice = device;
					PlayerAction.LastCommonInputType = BindingSourceType.DeviceBindingSource;
				}
			}
		}

		public static void OnApplicationFocus(bool _focused)
		{
		}

		public static void OnApplicationPause(bool _paused)
		{
		}

		public static void OnLevelWasLoaded()
		{
		}
	}
}

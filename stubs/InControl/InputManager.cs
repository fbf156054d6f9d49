// Stand-in for the InControl input library: the manager keeps the devices the host or a test attaches and updates them once a tick; it finds no hardware.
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

		public static void AttachDevice(InputDevice _device)
		{
			if (devices.Contains(_device))
			{
				return;
			}
			devices.Add(_device);
			if (ActiveDevice == InputDevice.Null)
			{
				ActiveDevice = _device;
			}
		}

		public static void DetachDevice(InputDevice _device)
		{
			devices.Remove(_device);
			if (ActiveDevice == _device)
			{
				ActiveDevice = devices.Count > 0 ? devices[0] : InputDevice.Null;
			}
		}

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

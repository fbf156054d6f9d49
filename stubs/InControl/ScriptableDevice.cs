// Stand-in for the InControl input library, with the game's own scripted device (works for real): the game's AI writes its stick and buttons here instead of a pad.
using System;
using System.Collections.Generic;

namespace InControl.Engine.Swing
{
	/// <summary>
	/// A device driven by code. inputs holds the sticks, setButtonDown presses a button for one update, and
	/// relayed action buttons follow the real in-game device. Update applies all of it as the device's values.
	/// </summary>
	public class ScriptableDevice : InputDevice
	{
		[Flags]
		public enum ActionButtonMask
		{
			None = 0,
			A = 1,
			B = 2,
			X = 4,
			Y = 8,
		}

		public class Inputs
		{
			public float leftX;
			public float leftY;
			public float rightX;
			public float rightY;

			public void reset()
			{
				leftX = leftY = rightX = rightY = 0f;
			}
		}

		public readonly Inputs inputs = new Inputs();

		private readonly HashSet<InputControlType> buttonsDown = new HashSet<InputControlType>();
		private ActionButtonMask relayedButtons;

		public ScriptableDevice() : base("Scriptable")
		{
		}

		public void setButtonDown(InputControlType _button)
		{
			buttonsDown.Add(_button);
		}

		public void startRelayActionButtons(ActionButtonMask _mask)
		{
			relayedButtons = _mask;
		}

		public void stopRelayActionButtons()
		{
			relayedButtons = ActionButtonMask.None;
		}

		/// <summary>Resets the sticks and the pressed buttons, values of the current tick included.</summary>
		public void clear()
		{
			inputs.reset();
			buttonsDown.Clear();
			clearControls();
		}

		public override void Update(ulong _tick, float _deltaTime)
		{
			LeftStick.Set(inputs.leftX, inputs.leftY);
			RightStick.Set(inputs.rightX, inputs.rightY);
			InputDevice real = InputManager.ActiveInGameDeviceOrNoInputDevice;
			relay(ActionButtonMask.A, InputControlType.Action1, real);
			relay(ActionButtonMask.B, InputControlType.Action2, real);
			relay(ActionButtonMask.X, InputControlType.Action3, real);
			relay(ActionButtonMask.Y, InputControlType.Action4, real);
			base.Update(_tick, _deltaTime);
			buttonsDown.Clear();
		}

		private void relay(ActionButtonMask _mask, InputControlType _button, InputDevice _real)
		{
			float value = (relayedButtons & _mask) != 0 ? _real.GetControl(_button).Value : 0f;
			GetControl(_button).RawValue = buttonsDown.Contains(_button) ? 1f : value;
		}
	}
}

// Stand-in for the InControl input library: a device is a set of controls fed by the host, a test or the game's AI; it reads no hardware, and vibrating only keeps the motor values last set.
using System.Collections.Generic;

namespace InControl
{
	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice("None", false);

		private readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

		public string Name { get; private set; }
		public bool IsSupportedOnThisPlatform { get; private set; }

		public InputControl AnyButton { get; private set; }
		public TwoAxisInputControl DPad { get; private set; }
		public TwoAxisInputControl LeftStick { get; private set; }
		public TwoAxisInputControl RightStick { get; private set; }

		public InputDevice(string _name) : this(_name, true)
		{
		}

		private InputDevice(string _name, bool _supported)
		{
			Name = _name;
			IsSupportedOnThisPlatform = _supported;
			foreach (InputControlType type in System.Enum.GetValues(typeof(InputControlType)))
			{
				controls[type] = new InputControl(type);
			}
			AnyButton = new InputControl(InputControlType.Action1);
			DPad = twoAxis(InputControlType.DPadLeft, InputControlType.DPadRight, InputControlType.DPadUp, InputControlType.DPadDown);
			LeftStick = twoAxis(InputControlType.LeftStickLeft, InputControlType.LeftStickRight, InputControlType.LeftStickUp, InputControlType.LeftStickDown);
			RightStick = twoAxis(InputControlType.RightStickLeft, InputControlType.RightStickRight, InputControlType.RightStickUp, InputControlType.RightStickDown);
		}

		private TwoAxisInputControl twoAxis(InputControlType _left, InputControlType _right, InputControlType _up, InputControlType _down)
		{
			return new TwoAxisInputControl(controls[_left], controls[_right], controls[_up], controls[_down]);
		}

		public InputControl GetControl(InputControlType _type)
		{
			return controls[_type];
		}

		public InputControl Action1 { get { return controls[InputControlType.Action1]; } }
		public InputControl Action2 { get { return controls[InputControlType.Action2]; } }
		public InputControl Action4 { get { return controls[InputControlType.Action4]; } }
		public InputControl LeftTrigger { get { return controls[InputControlType.LeftTrigger]; } }

		// The game's names for the action buttons of a pad.
		public InputControl buttonA { get { return Action1; } }
		public InputControl buttonB { get { return Action2; } }
		public InputControl buttonY { get { return Action4; } }

		/// <summary>True when any control of the device is past its press threshold this tick.</summary>
		internal bool hasInput
		{
			get
			{
				foreach (InputControl control in controls.Values)
				{
					if (control.IsPressed)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>Applies each control's RawValue as its value for this tick.</summary>
		public virtual void Update(ulong _tick, float _deltaTime)
		{
			if (this == Null)
			{
				return;
			}
			float any = 0f;
			foreach (InputControl control in controls.Values)
			{
				control.UpdateWithValue(control.RawValue, _tick);
				if (control.Type <= InputControlType.Command)
				{
					any = System.Math.Max(any, control.Value);
				}
			}
			AnyButton.UpdateWithValue(any, _tick);
		}

		protected void clearControls()
		{
			foreach (InputControl control in controls.Values)
			{
				control.ClearValues();
			}
			AnyButton.ClearValues();
		}

		public float LeftMotor { get; private set; }
		public float RightMotor { get; private set; }

		public void Vibrate(float _intensity)
		{
			Vibrate(_intensity, _intensity);
		}

		public void Vibrate(float _leftMotor, float _rightMotor)
		{
			LeftMotor = _leftMotor;
			RightMotor = _rightMotor;
		}
	}
}

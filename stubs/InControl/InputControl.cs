// Stand-in for the InControl input library: controls hold the values their feeder (host, test, the game's AI devices) sets; no hardware is read.
using UnityEngine;

namespace InControl
{
	public enum InputControlType
	{
		Action1, Action2, Action3, Action4,
		LeftBumper, RightBumper, LeftTrigger, RightTrigger, Command,
		DPadLeft, DPadRight, DPadUp, DPadDown,
		LeftStickLeft, LeftStickRight, LeftStickUp, LeftStickDown,
		RightStickLeft, RightStickRight, RightStickUp, RightStickDown,
	}

	public enum BindingSourceType
	{
		None, DeviceBindingSource, KeyBindingSource, MouseBindingSource, UnknownDeviceBindingSource,
	}

	/// <summary>
	/// One button or half-axis in 0..1. A feeder sets RawValue (applied at the device's next update) or calls
	/// UpdateWithValue; WasPressed/WasReleased compare the value with the one of the previous tick.
	/// </summary>
	public class InputControl
	{
		public const float PressThreshold = 0.5f;

		public InputControlType Type { get; private set; }
		public float RawValue { get; set; }
		public float Value { get; private set; }
		public float LastValue { get; private set; }
		public ulong UpdateTick { get; private set; }

		public InputControl(InputControlType _type)
		{
			Type = _type;
		}

		public void UpdateWithValue(float _value, ulong _tick)
		{
			if (_tick > UpdateTick)
			{
				LastValue = Value;
				UpdateTick = _tick;
			}
			Value = Mathf.Clamp01(_value);
		}

		public void ClearValues()
		{
			RawValue = Value = LastValue = 0f;
		}

		public bool IsPressed { get { return Value > PressThreshold; } }
		public bool LastState { get { return LastValue > PressThreshold; } }
		public bool WasPressed { get { return IsPressed && !LastState; } }

		public static implicit operator bool(InputControl _control) { return _control.IsPressed; }
	}

	/// <summary>A stick or pad made of its four direction controls.</summary>
	public class TwoAxisInputControl
	{
		public InputControl Left { get; private set; }
		public InputControl Right { get; private set; }
		public InputControl Up { get; private set; }
		public InputControl Down { get; private set; }

		public TwoAxisInputControl(InputControl _left, InputControl _right, InputControl _up, InputControl _down)
		{
			Left = _left;
			Right = _right;
			Up = _up;
			Down = _down;
		}

		/// <summary>Feeds the stick: x and y in -1..1 are split onto the direction controls' RawValue.</summary>
		public void Set(float _x, float _y)
		{
			Right.RawValue = Mathf.Max(_x, 0f);
			Left.RawValue = Mathf.Max(-_x, 0f);
			Up.RawValue = Mathf.Max(_y, 0f);
			Down.RawValue = Mathf.Max(-_y, 0f);
		}
	}
}

// Stand-in for the InControl input library: actions read device controls through fixed default bindings; no rebinding, keyboard or mouse sources.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// Reads the strongest of its bound controls on the device of its set, each time it is asked.
	/// </summary>
	public class PlayerAction
	{
		public static BindingSourceType LastCommonInputType { get; internal set; }

		private readonly PlayerActionSet owner;
		private readonly InputControlType[] bindings;

		public string Name { get; private set; }

		public PlayerAction(string _name, PlayerActionSet _owner, params InputControlType[] _bindings)
		{
			Name = _name;
			owner = _owner;
			bindings = _bindings;
		}

		private float read(bool _last)
		{
			InputDevice device = owner.readDevice;
			float value = 0f;
			foreach (InputControlType binding in bindings)
			{
				InputControl control = device.GetControl(binding);
				value = Mathf.Max(value, _last ? control.LastValue : control.Value);
			}
			return value;
		}

		public float Value { get { return read(false); } }
		public float LastValue { get { return read(true); } }
		public bool IsPressed { get { return Value > InputControl.PressThreshold; } }
		public bool LastState { get { return LastValue > InputControl.PressThreshold; } }
		public bool WasPressed { get { return IsPressed && !LastState; } }

		public BindingSourceType LastInputType
		{
			get { return owner.readDevice == InputDevice.Null ? BindingSourceType.None : BindingSourceType.DeviceBindingSource; }
		}

		public static implicit operator bool(PlayerAction _action) { return _action.IsPressed; }
		public static implicit operator float(PlayerAction _action) { return _action.Value; }
	}

	/// <summary>Two axes made of four actions: X is right minus left, Y is up minus down.</summary>
	public class PlayerTwoAxisAction
	{
		public PlayerAction Left { get; private set; }
		public PlayerAction Right { get; private set; }
		public PlayerAction Down { get; private set; }
		public PlayerAction Up { get; private set; }

		public PlayerTwoAxisAction(PlayerAction _left, PlayerAction _right, PlayerAction _down, PlayerAction _up)
		{
			Left = _left;
			Right = _right;
			Down = _down;
			Up = _up;
		}

		public float X { get { return Right.Value - Left.Value; } }
		public float Y { get { return Up.Value - Down.Value; } }
		public Vector2 Value { get { return new Vector2(X, Y); } }
		public Vector2 LastValue { get { return new Vector2(Right.LastValue - Left.LastValue, Up.LastValue - Down.LastValue); } }
		public bool IsPressed { get { return Left.IsPressed || Right.IsPressed || Down.IsPressed || Up.IsPressed; } }
		public bool LastState { get { return Left.LastState || Right.LastState || Down.LastState || Up.LastState; } }
		public bool WasPressed { get { return IsPressed && !LastState; } }
		public bool HasChanged { get { return Value != LastValue; } }

		public static implicit operator Vector2(PlayerTwoAxisAction _action) { return _action.Value; }
	}

	/// <summary>
	/// Actions reading one device: Device when set, otherwise the active device. While the set is disabled
	/// it no longer reads real devices (its actions read released), but a scripted device of the game's AI
	/// assigned as Device still drives it.
	/// </summary>
	public class PlayerActionSet
	{
		public InputDevice Device { get; set; }

		internal System.Func<bool> isEnabled = () => true;

		public bool Enabled { get { return isEnabled(); } }

		internal InputDevice readDevice
		{
			get
			{
				InputDevice device = Device ?? InputManager.ActiveDevice;
				if (!Enabled && !(device is Engine.Swing.ScriptableDevice))
				{
					return InputDevice.Null;
				}
				return device;
			}
		}

		protected PlayerAction action(string _name, params InputControlType[] _bindings)
		{
			return new PlayerAction(_name, this, _bindings);
		}
	}
}

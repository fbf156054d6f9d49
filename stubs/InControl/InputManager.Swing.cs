// Stand-in for the InControl input library, with the game's own additions: its action sets and the counted disabling of in-game and menu input (these work for real).
namespace InControl
{
	public static partial class InputManager
	{
		private static int disableInGameCount;
		private static int disableInMenuCount;

		public static InGameActions inGameActions { get; private set; }
		public static InGameActions inGameActionsAlwaysRealInput { get; private set; }
		public static InGameSpiritActions inGameSpiritActions { get; private set; }
		public static InMenuActions inMenuActions { get; private set; }
		public static InCutsceneActions inCutsceneActions { get; private set; }

		static InputManager()
		{
			init();
		}

		/// <summary>Builds the game's action sets with input enabled.</summary>
		public static void init()
		{
			disableInGameCount = 0;
			disableInMenuCount = 0;
			inGameActions = new InGameActions { isEnabled = () => inGameInputEnabled };
			inGameActionsAlwaysRealInput = new InGameActions { isEnabled = () => inGameInputEnabled };
			inGameSpiritActions = new InGameSpiritActions { isEnabled = () => inGameInputEnabled };
			inMenuActions = new InMenuActions { isEnabled = () => inMenuInputEnabled };
			inCutsceneActions = new InCutsceneActions();
		}

		public static bool inGameInputEnabled { get { return disableInGameCount == 0; } }
		public static bool inMenuInputEnabled { get { return disableInMenuCount == 0; } }

		public static void beginDisableInGameInput()
		{
			disableInGameCount++;
		}

		public static void endDisableInGameInput()
		{
			if (disableInGameCount > 0)
			{
				disableInGameCount--;
			}
		}

		public static void beginDisableInMenuInput()
		{
			disableInMenuCount++;
		}

		public static void endDisableInMenuInput()
		{
			if (disableInMenuCount > 0)
			{
				disableInMenuCount--;
			}
		}

		/// <summary>The active device, or the Null device while in-game input is disabled.</summary>
		public static InputDevice ActiveInGameDeviceOrNoInputDevice
		{
			get { return inGameInputEnabled ? ActiveDevice : InputDevice.Null; }
		}
	}

	public class InGameActions : PlayerActionSet
	{
		public readonly PlayerAction jump, yap, debugYap;
		public readonly PlayerAction moveLeft, moveRight, moveUp, moveDown;
		public readonly PlayerAction seasonSelectorLeft, seasonSelectorRight, seasonSelectorUp, seasonSelectorDown;
		public readonly PlayerAction openSeasonSelector;
		public readonly PlayerAction openSeasonSelectorWithStickLeft, openSeasonSelectorWithStickRight, openSeasonSelectorWithStickUp, openSeasonSelectorWithStickDown;
		public readonly PlayerTwoAxisAction openSeasonSelectorWithStick;
		public readonly PlayerAction cheatFly1, cheatFly2, cheatHyperSpeed;

		// Up, Up, Down, Down, Left, Right, Left, Right on the move actions.
		private readonly PlayerAction[] cheatcodeSequenceFly;
		private int cheatcodeSequenceFlyIndex;

		public bool cheatCodeFlyDone { get; private set; }

		public InGameActions()
		{
			jump = action("Jump", InputControlType.Action1);
			yap = action("Yap", InputControlType.Action3);
			debugYap = action("DebugYap", InputControlType.Action4);
			moveLeft = action("MoveLeft", InputControlType.LeftStickLeft, InputControlType.DPadLeft);
			moveRight = action("MoveRight", InputControlType.LeftStickRight, InputControlType.DPadRight);
			moveUp = action("MoveUp", InputControlType.LeftStickUp, InputControlType.DPadUp);
			moveDown = action("MoveDown", InputControlType.LeftStickDown, InputControlType.DPadDown);
			seasonSelectorLeft = action("SeasonSelectorLeft", InputControlType.LeftStickLeft, InputControlType.DPadLeft);
			seasonSelectorRight = action("SeasonSelectorRight", InputControlType.LeftStickRight, InputControlType.DPadRight);
			seasonSelectorUp = action("SeasonSelectorUp", InputControlType.LeftStickUp, InputControlType.DPadUp);
			seasonSelectorDown = action("SeasonSelectorDown", InputControlType.LeftStickDown, InputControlType.DPadDown);
			openSeasonSelector = action("OpenSeasonSelector", InputControlType.RightTrigger);
			openSeasonSelectorWithStickLeft = action("OpenSeasonSelectorWithStickLeft", InputControlType.RightStickLeft);
			openSeasonSelectorWithStickRight = action("OpenSeasonSelectorWithStickRight", InputControlType.RightStickRight);
			openSeasonSelectorWithStickUp = action("OpenSeasonSelectorWithStickUp", InputControlType.RightStickUp);
			openSeasonSelectorWithStickDown = action("OpenSeasonSelectorWithStickDown", InputControlType.RightStickDown);
			openSeasonSelectorWithStick = new PlayerTwoAxisAction(openSeasonSelectorWithStickLeft, openSeasonSelectorWithStickRight, openSeasonSelectorWithStickDown, openSeasonSelectorWithStickUp);
			cheatFly1 = action("CheatFly1", InputControlType.LeftBumper);
			cheatFly2 = action("CheatFly2", InputControlType.RightBumper);
			cheatHyperSpeed = action("CheatHyperSpeed", InputControlType.LeftTrigger);
			cheatcodeSequenceFly = new[] { moveUp, moveUp, moveDown, moveDown, moveLeft, moveRight, moveLeft, moveRight };
		}

		/// <summary>
		/// Called once a frame: follows the presses of the fly cheat code and answers true on the frame it
		/// completes. A press of another move action starts the code over.
		/// </summary>
		public bool checkCheatcodeSequenceFly()
		{
			PlayerAction pressed = null;
			foreach (PlayerAction move in new[] { moveUp, moveDown, moveLeft, moveRight })
			{
				if (move.WasPressed)
				{
					pressed = move;
				}
			}
			if (pressed is null)
			{
				return false;
			}
			if (!ReferenceEquals(pressed, cheatcodeSequenceFly[cheatcodeSequenceFlyIndex]))
			{
				cheatcodeSequenceFlyIndex = ReferenceEquals(pressed, cheatcodeSequenceFly[0]) ? 1 : 0;
				return false;
			}
			cheatcodeSequenceFlyIndex++;
			if (cheatcodeSequenceFlyIndex < cheatcodeSequenceFly.Length)
			{
				return false;
			}
			cheatcodeSequenceFlyIndex = 0;
			cheatCodeFlyDone = true;
			return true;
		}
	}

	public class InGameSpiritActions : PlayerActionSet
	{
		public readonly PlayerAction moveLeft, moveRight, moveUp, moveDown, yap, dash;
		public readonly PlayerTwoAxisAction move;

		public InGameSpiritActions()
		{
			moveLeft = action("MoveLeft", InputControlType.LeftStickLeft, InputControlType.DPadLeft);
			moveRight = action("MoveRight", InputControlType.LeftStickRight, InputControlType.DPadRight);
			moveUp = action("MoveUp", InputControlType.LeftStickUp, InputControlType.DPadUp);
			moveDown = action("MoveDown", InputControlType.LeftStickDown, InputControlType.DPadDown);
			move = new PlayerTwoAxisAction(moveLeft, moveRight, moveDown, moveUp);
			yap = action("Yap", InputControlType.Action1);
			dash = action("Dash", InputControlType.Action3);
		}
	}

	public class InMenuActions : PlayerActionSet
	{
		public readonly PlayerAction validate, back, deleteSave, pause, unpause, left, right, up, down;
		public readonly PlayerTwoAxisAction twoAxisAction;

		public InMenuActions()
		{
			validate = action("Validate", InputControlType.Action1);
			back = action("Back", InputControlType.Action2);
			deleteSave = action("DeleteSave", InputControlType.Action3);
			pause = action("Pause", InputControlType.Command);
			unpause = action("Unpause", InputControlType.Command);
			left = action("Left", InputControlType.LeftStickLeft, InputControlType.DPadLeft);
			right = action("Right", InputControlType.LeftStickRight, InputControlType.DPadRight);
			up = action("Up", InputControlType.LeftStickUp, InputControlType.DPadUp);
			down = action("Down", InputControlType.LeftStickDown, InputControlType.DPadDown);
			twoAxisAction = new PlayerTwoAxisAction(left, right, down, up);
		}
	}

	public class InCutsceneActions : PlayerActionSet
	{
		public readonly PlayerAction skip;
		public readonly PlayerTwoAxisAction scroll;

		public InCutsceneActions()
		{
			skip = action("Skip", InputControlType.Action1);
			scroll = new PlayerTwoAxisAction(action("ScrollLeft", InputControlType.LeftStickLeft), action("ScrollRight", InputControlType.LeftStickRight),
				action("ScrollDown", InputControlType.LeftStickDown), action("ScrollUp", InputControlType.LeftStickUp));
		}
	}
}

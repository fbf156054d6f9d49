using UnityEngine;
using InControl;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Static access point for the managers. Most fields stay null until the matching manager
    /// assigns itself, as CutsceneManager does in initInternal. save and platform are created when
    /// this type initializes.
    /// </summary>
    public static class Manager
    {
        public static CutsceneManager cutscene;
        public static UpdateManager update;
        public static GameplayManager gameplay;
        public static RumbleManager rumble;
        public static SteamManager steam;
        public static AudioManager audio;
        public static CameraManager camera;
        public static GameMain main;
        public static StreamingManager streaming;
        public static StreamingWorld world;
        public static DataMain data;
        public static FeedbackManager feedback;
        public static SeasonsManager seasons;
        public static RenderManager render;
        public static UIManager ui;
        public static readonly GameSaveManager save = new GameSaveManager();
        public static readonly PlatformManager platform = new PlatformManager();

        /// <summary>
        /// gamepad is the in-game device, while gamepadActive is whichever device InControl reports
        /// as active.
        /// </summary>
        public static InputDevice gamepad { get { return InputManager.ActiveInGameDeviceOrNoInputDevice; } }
        public static InputDevice gamepadActive { get { return InputManager.ActiveDevice; } }
    }
}

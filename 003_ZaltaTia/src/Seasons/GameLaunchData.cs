/*
 * Describes how a game run starts: its launch context, first season, allowed seasons, player form
 * and spawn, and the checkpoint to use.
 */
using System;

using UnityEngine;

namespace ZaltaTia.Seasons {
	//================================================================================
	// 
	public enum GameLaunchContext {
		Game,
		DebugMenu,
		EditorWorking,
		GameOver
	}

	//--------------------------------------------------------------------------------
	public struct GameLaunchData {
		public Season startSeason;
		public SeasonMask availableSeasons;

		public bool playerIsSpirit;
        /// <summary>
        /// This is Nullable, so a spawn position may be absent; check HasValue before reading
        /// Value.
        /// </summary>
        public Nullable<Vector3> playerSpawnPos;
        public bool playerSpawnRight;

		public int checkpointId;
		public RegionId checkpointRegion;
		public bool checkpointSpawnRight;
	}
}

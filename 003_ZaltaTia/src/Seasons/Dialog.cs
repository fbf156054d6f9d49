/*
 * Describes a dialog asset: its text entries, each with a delay before it, and how far the player
 * is held back while it plays.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public class DialogAttribute : PropertyAttribute
	{
	}

	public abstract class Dialog : BaseScriptableObject
	{
		#region Types

		public enum PlayerAction
		{
			Free,
			RestrictedMove,
			/// <summary>
			/// DoNothing has the same value as Free, so the two compare equal and serialize the
			/// same way.
			/// </summary>
			DoNothing = Free,
		}

		[Serializable]
		public class Item
		{
			[DatabaseTextId]
			public string textID;
			public float preDelay;
		}

		#endregion

		#region Variables

		[Tooltip("if a dialog with a flag different from Free, the fox will enter AI mode and will not be fully controlable by player, used to make sure the player cannot run too fast when several cutscenes are near each other")]
		public PlayerAction playerAction;
		public Item[] items;

		public static DialogBank bank
		{
			get
			{
				// The bank is looked up through the audio manager on every access, so each read
				// reflects its current value.
				return Manager.audio.dialogBank;
			}
		}

		#endregion
	}
}

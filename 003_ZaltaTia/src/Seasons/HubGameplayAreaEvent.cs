/*
 * Event data sent to the hub area, naming which hub event fired.
 */
using System;
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public class HubGameplayAreaEvent : EventData
	{
		public enum Type
		{
			NotSoCloseDialogTriggered
		}

		public Type type;
	}
}

/*
 * A menu page: its form, object, transform and title, and whether it locks menu navigation or
 * hides the background.
 */
using UnityEngine;

using ZaltaTia.UI;

namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IMenuPage {
		Form form { get; }
		GameObject gameObject { get; }
		Transform transform { get; }
		string title { get; }
		bool lockMenuNavigation { get; }
		bool hideBackground { get; }
	}
}

/*
 * Supplies the IMenuPage members that menu pages share. BaseMenuPage exposes its own form, game
 * object, transform and abstract title through explicit interface members, and never locks
 * navigation or hides the background. MenuPageGraphics fixes the title as an empty string.
 */
#pragma warning disable 618 //ignore the obsolete warning

using UnityEngine;
using UnityEngine.UI;

using ZaltaTia.UI;

namespace ZaltaTia.Seasons{
	public abstract class BaseMenuPage : BaseMonoBehaviour, IMenuPage{
		protected readonly Form form = new Form();
		
		Form IMenuPage.form{ get{ return form; } }
		
		GameObject IMenuPage.gameObject { get { return gameObject; } }
		Transform IMenuPage.transform { get { return transform; } }
		
		protected abstract string title{ get; }
		
		string IMenuPage.title { get { return title; } }
		
		bool IMenuPage.lockMenuNavigation { get { return false; } }
		
		bool IMenuPage.hideBackground { get { return false; } }
		

	}//cls BaseMenuPage

public abstract class MenuPageGraphics : BaseMenuPage {
	protected override string title { get{ return ""; } }
}//cls MenuPageGraphics
}//ns SWing

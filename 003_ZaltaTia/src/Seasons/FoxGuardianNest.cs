/*
 * Exposes animator triggers that raise or lower a nest, instantly or animated, with CS_ methods
 * that cutscenes can call; CS_downInstant and CS_upInstant simply forward to hide and show.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class FoxGuardianNest : BaseMonoBehaviour
	{
		public static int upInstant = Animator.StringToHash("up instant");
		public static int up = Animator.StringToHash("up");
		public static int downInstant = Animator.StringToHash("downInstant");


		public Animator animator;
	
		public void show()
		{
			animator.SetTrigger( upInstant );
		}

		public void hide()
		{
			animator.SetTrigger( downInstant );
		}

		public void CS_revealDone()
		{
			animator.SetTrigger( downInstant );
		}

		public void CS_downInstant()
		{
			hide();
		}

		public void CS_upInstant()
		{
			show();
		}
	}
}

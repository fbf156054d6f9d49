/*
 * Drives the season manager from cutscene calls. The plain season methods request a change through
 * setSeason with the assigned feedback player, while the Instant variants call setLaunchSeason
 * without it. An optional coroutine keeps cycling seasons until it is stopped, and its handle is
 * shared by the start method, the stop method and OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Swing;
using ZaltaTia;

/// <summary>
/// Gamedesign can create those helper for a specific UnityEvent that needs the season to change onTrigger. Then we need to create a new prefab from this helper.
/// </summary>
namespace ZaltaTia.Seasons
{
	public abstract class CutsceneSeasonChangeHelper : BaseMonoBehaviour
	{
		[Tooltip("the feedback player that will play the season change")]
		public FeedbackPlayer feedbackPlayer;

		/// <summary>
		/// Handle of the running cycle, or null when none runs. autoChangeCycleStop needs it to end
		/// the loop.
		/// </summary>
		Coroutine autoChangeCycleCoroutine;

		public FloatRange timeBetweenAutoChangeCycle = new FloatRange(5, 10);


		public void toWinter()
		{
			changeSeason(Season.Winter);
		}
		
		public void toAutumn()
		{
			changeSeason(Season.Autumn);
		}
		
		public void toSpring()
		{
			changeSeason(Season.Spring);
		}
		
		public void toSummer()
		{
			changeSeason(Season.Summer);
		}
		
		public void toWinterInstant()
		{
			Manager.seasons.setLaunchSeason(Season.Winter);
		}
		
		public void toAutumnInstant()
		{
			Manager.seasons.setLaunchSeason(Season.Autumn);
		}
		
		public void toSpringInstant()
		{
			Manager.seasons.setLaunchSeason(Season.Spring);
		}
		
		public void toSummerInstant()
		{
			Manager.seasons.setLaunchSeason(Season.Summer);
		}
		
		void changeSeason(Season _season)
		{
			Manager.seasons.setSeason(_season, feedbackPlayer);
		}
	
		protected override void OnDisable()
		{
			dummy_OnDisable();
			// Ends the endless cycle and clears its handle whenever the component is disabled.
			autoChangeCycleStop();
		}

		public void autoChangeCycleStart()
		{
			if (!Application.isPlaying)
				return;
			autoChangeCycleCoroutine = StartCoroutine(autoChangeCycle());
		}
		
		public void autoChangeCycleStop()
		{
			if (!Application.isPlaying)
				return;

			if (autoChangeCycleCoroutine != null)
			{
				StopCoroutine(autoChangeCycleCoroutine);
				autoChangeCycleCoroutine = null;
			}
		}

		IEnumerator autoChangeCycle()
		{
			while(true)
			{
				// Each pass waits for a delay picked inside timeBetweenAutoChangeCycle from a
				// random fraction, then waits out any running transition so that a new change
				// never overlaps it.
				yield return Wait.forSeconds(timeBetweenAutoChangeCycle.lerp(Random.value));
				while (Manager.seasons.isTransitioning)
					yield return Wait.forNextFrame;

				Season current = Manager.seasons.season;
				Season next = current;
				// Cycles Autumn to Spring to Summer to Winter and back to Autumn. A season outside
				// these cases keeps next equal to current.
				switch(current)
				{
				case Season.Autumn:
					next = Season.Spring;
					break;
				case Season.Spring:
					next = Season.Summer;
					break;
				case Season.Summer:
					next = Season.Winter;
					break;
				case Season.Winter:
					next = Season.Autumn;
					break;
				}

				changeSeason(next);
			}
		}
	}
}

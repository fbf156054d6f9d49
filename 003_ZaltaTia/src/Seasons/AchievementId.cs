/*
 * Numbers achievements in groups of ten: story from 1, dream from 11, altar from 21, fresco from
 * 31 and extra from 41. Within a group, each member is one above the one before it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum AchievementId
	{
		[UnityEngine.Tooltip("after spirit intro")]
		Story1 = 1,
		[UnityEngine.Tooltip("after the Bear wakes up in part 2")]
		Story2,
		[UnityEngine.Tooltip("upon entering the first nightmare")]
		Story3,
		[UnityEngine.Tooltip("upon entering the third nightmare")]
		Story4,
		[UnityEngine.Tooltip("after the Seed gets back to the hub")]
		Story5,
		[UnityEngine.Tooltip("after the end credits")]
		Story6,
		[UnityEngine.Tooltip("after the Fox becomes a guardian (back to glade)")]
		Story7, 

		/// <summary>
		/// Explicit start values fix the numbers whatever the source order, so Altar4 is 24 and
		/// Dream1 is 11 even though Dream1 is listed after Fresco4 (34).
		/// </summary>
		Altar1 = 21,
		Altar2,
		Altar3,
		Altar4,

		Fresco1 = 31,
		Fresco2,
		Fresco3,
		Fresco4,

		Dream1 = 11,
		Dream2,
		Dream3,
		Dream4,
		
		Extra1 = 41,
		Extra2,
	}

}

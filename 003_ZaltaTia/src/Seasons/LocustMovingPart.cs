/*
 * Empty virtual hooks, each with an instant flag, for movement start and stop.
 */
using UnityEngine;
namespace ZaltaTia.Seasons
{
	public abstract class LocustMovingPart : BaseMonoBehaviour
	{
		public virtual void onMoveStart(bool _instant){}
		public virtual void onMoveStop(bool _instant){}
	}
}

/*
 * While moving, shows only the hint link nearest to this object once it has stayed nearest for
 * over half a second. Update runs only between onMoveStart and onMoveStop, hints start hidden, and
 * all are hidden again on stop.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class LocustMovingPlatformRevealHint : LocustMovingPart
	{
		public LocustLink[] hints;
		
		private LocustLink nearestLinkPrev;
		private LocustLink nearestLink;
		private float timeSameNearest;
		protected override void Awake ()
		{
			base .Awake ();
			// Update stays off until a move starts.
			enabled = false;
		}
		protected override void Start ()
		{
			base .Start ();
			for(int i =0;i<hints.Length;++i)
			{
				hints[i].setVisible(false,true);
			}
		}
		public override void onMoveStart (bool _instant)
		{
			base.onMoveStart(_instant);
			enabled = true;
		}
		public override void onMoveStop (bool _instant)
		{
			base .onMoveStop (_instant);
			foreach(var hint in hints)
			{
				hint.setVisible(false,_instant);
			}
			enabled = false;
		}
		protected override void Update ()
		{
			base .Update ();
			float minDistance = float.MaxValue;
			this.nearestLinkPrev = (this.nearestLink);
			this.nearestLink = null;
			var thisPosition = transform.position2d();
			for(int i=0;i<hints.Length;++i)
			{
				var hint = hints[i];
				// This position is converted into the ribbon's local space before asking for its
				// closest point.
				var p = hint.ribbon.getClosestPoint(hint.ribbon.transform.InverseTransformPoint(thisPosition));
				if(p.distance < minDistance)
				{
					nearestLink = hint;
					minDistance = p.distance;
				}
			}
			if(nearestLink == this.nearestLinkPrev)
			{
				this.timeSameNearest +=Time.deltaTime;
			}else
			{
				this.timeSameNearest = 0;
			}
			bool on = Manager.main.player.hasPower(PlayerController.Power.Spirit);
			// At 60 fps the same link must win about 30 consecutive frames; without Spirit every
			// link is hidden instantly instead.
			if(nearestLink != null && this.timeSameNearest > 0.5f)
			{
				nearestLink.setVisible(on,!on);
				for( int i = 0 ;i < hints.Length ; ++i)
				{
					var hint = hints[i];
					if(hint == nearestLink)
					{
						continue;
					}
					hint.setVisible(false,!on);
				}
			}
		}
	}
}

using System.Collections;
using UnityEngine;
using Swing;
using Swing.PatchAnimation;
using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	using Ribbon = Swing.Geometry.Ribbon;

	/// <summary>
	/// Hides or shows a root sprite and, on request, reveals it once a tracked point passes the
	/// sprite's position along a ribbon.
	/// </summary>
	public abstract class SpiritEaterCompost : BaseMonoBehaviour
	{
		[Header("internal")]
		public FeedbackPlayer feedbackPlayer;
		public CompostFeedbackBank bank;

		public Transform rootSprite;
		
		public void enabledInstant(bool _enable)
		{
			if(!rootSprite) return;
			rootSprite.gameObject.SetActive(_enable);
		}

		public void autoEnableOnExpand(Ribbon _ribbon, Transform _pointToTrack)
		{
			StartCoroutine(autoEnableOnExpandCoroutine(_ribbon, _pointToTrack));
		}

		/// <summary>
		/// The sprite's position is projected onto the ribbon once to get its distance along the
		/// path. The coroutine then projects the tracked point every frame and ends after the first
		/// reveal. Whether the sprite's up vector points against the path direction chooses which
		/// of two reveal rules applies.
		/// </summary>
		private IEnumerator autoEnableOnExpandCoroutine(Ribbon _ribbon, Transform _pointToTrack)
		{
			var tr = this.rootSprite;

			Vector2 pos = tr.position2d();
			Math2d.ClosestPointToPolyLineResult closest = _ribbon.getClosestPoint(_ribbon.transform.InverseTransformPoint(pos));
			float distOnPath = _ribbon.getDistanceAtEdgeT(closest.index, closest.edgeT);
			Vector3 pathDir = _ribbon.transform.TransformVector(_ribbon.getDirAtDistance(distOnPath));
			Vector3 dir = tr.up;
			var facing = Vector3.Dot(pathDir, dir) < 0;
			
			bool triggered = false;
			bool idleTriggered = false;
			while(!triggered)
			{
				Math2d.ClosestPointToPolyLineResult trackedClosest = _ribbon.getClosestPoint(_ribbon.transform.InverseTransformPoint(_pointToTrack.position2d()));
				float trackedDistOnPath = _ribbon.getDistanceAtEdgeT(trackedClosest.index, trackedClosest.edgeT);

				if(facing)
				{
					// When the sprite faces against the path, it appears as soon as the tracked
					// point's distance reaches its own.
					if(trackedDistOnPath >= distOnPath)
					{
						triggered = true;
						if(feedbackPlayer && bank)
						{
							feedbackPlayer.play(bank.appearExplode);
						}
						enabledInstant(true);
					}
				}
				else
				{
					// In the other orientation, the tracked point must be at least 0.1 beyond the
					// sprite. For example, with the sprite at 10, a tracked distance of 10.1
					// reveals it.
					if(distOnPath <= trackedDistOnPath - 0.1f) // NOTE: can't match exactly...
					{
						triggered = true;
						if(feedbackPlayer && bank)
						{
							feedbackPlayer.stop(bank.willAppearPreview);
							feedbackPlayer.play(bank.appearExplode);
						}
						enabledInstant(true);
					}
					else
					{
						// The preview plays once while the tracked point is behind the sprite and
						// less than 3 away. With the sprite at 10, a tracked distance of 8 gives a
						// gap of 2, which starts the preview.
						if(distOnPath > trackedDistOnPath && distOnPath - trackedDistOnPath < 3 && !idleTriggered)
						{
							idleTriggered = true;
							if(feedbackPlayer && bank)
							{
								feedbackPlayer.play(bank.willAppearPreview);
							}
						}
					}
				}
				yield return Wait.forNextFrame;
			}
		}
	}
}

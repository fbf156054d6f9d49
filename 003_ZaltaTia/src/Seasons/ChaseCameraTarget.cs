using Swing;
using UnityEngine;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// S - A camera target that can make the camera rotate with its up direction.
    /// </summary>
    public abstract class ChaseCameraTarget : CameraTarget
    {
		/// <summary>
		/// if the camera should rotate with the player or not
		/// </summary>
		public bool orientateCamera = true;
		
		Angle angleTarget;
		
		/// <summary>
		/// Sets the orientation up.
		/// </summary>
		public void setOrientationUp(Vector2 _up)
		{
			// With orientation off, the angle snaps to zero and angleTarget is left unchanged.
			if (!orientateCamera)
			{
				angle = Angle.zero;
				return;
			}

			angleTarget = Angle.fromDirection(_up.inversePerpendicular());
		}

		protected override void Update()
		{
			base.Update();
			
			
			if (orientateCamera)
			{
			//UPDATE Angle
				Angle d = Angle.getShortestDelta(angle, angleTarget);
				
				// The angle eases along the shortest delta at twice the remaining gap per second,
				// so it never turns the long way round.
				angle += d * Time.deltaTime *2f;
			}
		}

    }
}

/*
 * Registers the component with the camera manager while enabled and computes the screen offset the
 * camera should apply to it. Each Update compares the position with the previous frame's position
 * to decide whether the target is moving. The stored facing side follows isFacingRight only after
 * sustained movement, or, when allowFacingUpdateWhenNotMoving is set, once the reported facing has
 * stayed the same long enough. Update then eases screenOffset toward screenTargetOffset.
 * getScreenOffset recomputes screenTargetOffset from the facing-adjusted screen percentage, and
 * Start and postTeleport call resetPosition so that a jump in position is not read as movement.
 */
using System;
using Swing;
using UnityEngine;
using UnityEngine.Serialization;
using ZaltaTia;
 
namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Project/Classes/CameraTarget.cs
    /// 
    /// S - Every objects the camera can target have to inherit from this base.
    /// The camera will register and deal with the object.
    /// </summary>
    public abstract class CameraTarget:BaseMonoBehaviour
    {
		#region PROPERTY
		[SerializeField][FormerlySerializedAs("priority")] int _priority;
		public int      priority      { get { return _priority; } set { _priority = value; } }

		[SerializeField][FormerlySerializedAs("maxZoomOverride")] float _maxZoomOverride;
		public float    maxZoomOverride { get { return _maxZoomOverride; } set { _maxZoomOverride = value; } }
		[SerializeField][FormerlySerializedAs("instantScreenTarget")]
		bool m_instantScreenTarget;
		public bool     instantScreenTarget{get { return m_instantScreenTarget; } set { m_instantScreenTarget = value; } }
		#endregion

		#region SCREEN OFFSET COMPUTE

		[SerializeField][FormerlySerializedAs("screenPercentageMin")]
		Vector2 screenPercentage = Vector2Ext.uniform(0.5f);
		[Range(0, 15), SerializeField]
		float screenTargetSpeedMin = 0.01f;
		[Range(0, 15), SerializeField]
		float screenTargetSpeedMax = 5f;
		/// <summary>
		/// The slower min speed is used only while stationary facing updates are allowed and the
		/// target is not moving; in every other case the max speed is used.
		/// </summary>
		float screenTargetSpeed
		{
			get
			{ 
				if ( allowFacingUpdateWhenNotMoving  &&  !moving)
				{
					return screenTargetSpeedMin;
				}
				return screenTargetSpeedMax;
			}
		}
		[Range(0, 2), SerializeField]
		float minTimeMove = 0.01f;
		[Range(0, 2), SerializeField]
		float minDeltaMove = 0.01f;
		[SerializeField][DependsOn("allowFacingUpdateWhenNotMoving")]
		protected float minTimeAutoUpdateFacing = 0.1f;
		[SerializeField]
		protected bool allowFacingUpdateWhenNotMoving = false;
		public bool ignoreCollisions = false;
		Vector2 screenTargetOffset = Vector2.zero;
		Vector2 screenOffset = Vector2.zero;
		
		Vector2 prevPos;
		float timeMove = 0;
		float timeSinceNewFacing = 0;
		bool  isFacingRightPrev = false;
		bool  moving = false;

		bool facingRight = true;

		protected virtual Vector3 getPosition()
		{
			return transform.position;
		}
		public Vector2 position
		{
			get{
				return getPosition();
			}
		}
		public float depth{get{return getPosition().z;}}

		public Angle angle{get;set;}
		
		public Vector2 offset{get{return Vector2.zero;}}
		
		public Vector2 targetSpeedFactorMultiplier{get{return new Vector2(1f,1f);}}
		
		

		protected virtual bool isFacingRight{get{return true;}}

		Vector2 getFacingScreenPercentage()
		{
			// Facing right mirrors the horizontal percentage: with screenPercentage.x at 0.3,
			// facing right gives 0.7 and facing left keeps 0.3.
			Vector2 facingScreenPercentage = new Vector2(facingRight?(1f-screenPercentage.x):screenPercentage.x,screenPercentage.y);
			return facingScreenPercentage;
		}

		public void setScreenPercentage(Vector2 _percentage)
		{
			facingRight = true;
			screenPercentage = _percentage;
		}

		/// <summary>
		/// With width 1920, height 1080, percentage (0.3, 0.4) and facing right, x becomes 0.7 and
		/// y flips to 0.6, so the target offset is (0.7*1920-960, 0.6*1080-540) = (384, 108).
		/// </summary>
		public Vector2 getScreenOffset(bool _instant, float _screenWitdh, float _screenHeight)
		{
			float screenWitdh2 = _screenWitdh * 0.5f;
			float screenHeight2 = _screenHeight * 0.5f;
			
			Vector2 facingScreenPercentage = getFacingScreenPercentage();
			facingScreenPercentage.y = 1f-facingScreenPercentage.y;
			screenTargetOffset=new Vector2(facingScreenPercentage.x * _screenWitdh - screenWitdh2,facingScreenPercentage.y * _screenHeight - screenHeight2);
			
			// Without a snap, the returned screenOffset is the value eased by Update, so it can
			// lag behind the target offset that was just computed.
			if (_instant || instantScreenTarget)
			{
				screenOffset = screenTargetOffset;
			}
			return screenOffset;
		}
		#endregion


		#region MAIN
		protected override void OnEnable()
		{
			dummy_OnEnable();
			Manager.camera.register(this);
		}
		
		protected override void OnDisable()
		{
			dummy_OnDisable();
			Manager.camera.unregister(this);
		}

		protected override void Start()
		{
			dummy_Start();
			resetPosition();
		}

		public void postTeleport()
		{
			resetPosition();
		}

		/// <summary>
		/// Without this reset, the first Update after a teleport would measure the whole jump as
		/// one frame of movement.
		/// </summary>
		protected virtual void resetPosition()
		{
			prevPos = position;
			facingRight = isFacingRight;
		}
		protected override void Update()
		{
			dummy_Update();
			
			float dt = Time.deltaTime;
			
			//UPDATE SCREEN POSITION 

			Vector2 pos = position;

			// The squared length is compared against the squared threshold, which avoids a square
			// root. The distance is measured per frame, so the same speed can count as moving at a
			// low frame rate and as still at a high one.
			Vector2 delta = (prevPos - pos);
			prevPos = pos;
			moving = delta.sqrMagnitude > (minDeltaMove * minDeltaMove);
			if (moving)
			{
				timeMove += dt;
			}
			else
			{
				timeMove = 0;
			}
			// The facing side is adopted only after the target has moved continuously for longer
			// than minTimeMove. Any still frame resets timeMove to zero.
			if (timeMove > minTimeMove)
			{
				facingRight = isFacingRight;
			}
			// A change in the reported facing restarts the timer. The new facing is adopted once
			// it has stayed unchanged for more than minTimeAutoUpdateFacing, even if the target
			// never moves.
			if ( allowFacingUpdateWhenNotMoving)
			{
				if (isFacingRightPrev != isFacingRight)
				{
					isFacingRightPrev = isFacingRight;
					timeSinceNewFacing = 0f;
				}
				if (timeSinceNewFacing > minTimeAutoUpdateFacing)
				{
					facingRight = isFacingRight;
				}
				timeSinceNewFacing += dt;
			}

			// Each frame closes the fraction screenTargetSpeed*dt of the remaining gap. For
			// example, with speed 5 and dt 0.02, 10% of the gap is covered.
			Vector2 offsetDelta = screenTargetOffset - screenOffset;
			screenOffset += offsetDelta * screenTargetSpeed*  dt;
		}

		#endregion
       
        


    }
}

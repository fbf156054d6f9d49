/*
 * Moves a set of parts along a path, looping on a closed path and ping-ponging on an open one.
 * Parts move while their locust ring slot is active or while quest progress allows it. Start
 * records each part's normalized position and its offset from the path. Update advances that
 * position and places the part at the path point plus its offset. Parts get a start or stop
 * callback on each change of movement state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class LocustMovingElement : BaseMonoBehaviour
	{
		[Tooltip("time to do a loop, or a ping")]
		public float time = 2f;

		public int locustRingSlotIndex;

		[Tooltip("the objects that will follow the path")]
		public LocustMovingPart[] movingParts;

		[Tooltip("the path followed by objects. If closed path, then objects will loop, if not object will ping pong")]
		public CinematicPath path;

		[Tooltip("if progress is compatible, the moving element will be active")]
		public QuestProgressEvaluator skipToMoving;

		bool pingPong;
		float totalLen;
		bool progressAllowMove;

		List<MovingPartInfo> movingPartInfos;

		enum MoveState
		{
			Invalid,
			NotMoving,
			Moving,
		}

		MoveState moveState;

		void goToMoveState(MoveState _moveState, bool _instant = false)
		{
			// moveState starts as Invalid, so Start's first NotMoving call always reaches the
			// parts, and does so instantly.
			if (moveState == _moveState) return;
			moveState = _moveState;

			switch (_moveState)
			{
				case MoveState.Moving:
				{
					foreach (var _movingPart in movingParts)
					{
						_movingPart.onMoveStart(_instant);
					}

					break;
				}
				case MoveState.NotMoving:
				{
					foreach (var _movingPart in movingParts)
					{
						_movingPart.onMoveStop(_instant);
					}

					break;
				}
			}
		}

		protected override void Start()
		{
			base.Start();

			pingPong = !path.ribbon.closePolyline;
			totalLen = pingPong ? path.ribbon.totalLength : path.ribbon.totalClosedLength;


			movingPartInfos = new List<MovingPartInfo>(movingParts.Length);
			foreach (var _movingPart in movingParts)
			{
				float _dist = path.getClosestDistance(_movingPart.transform.position2d());
				// For example, a part 3 units along a 12-unit path starts at t 0.25 and keeps its
				// offset from the path.
				float _t = _dist / totalLen;
				var _movingPartInfo = new MovingPartInfo
				{
					movingPart = _movingPart,
					t = _t,
					offset = _movingPart.transform.position2d() - path.getWorldPos2dAtDistance(_dist)
				};
				movingPartInfos.Add(_movingPartInfo);
			}

			if (LocustManager.locustRing && !LocustManager.locustRing.slotExists(locustRingSlotIndex))
			{
				Debug.LogError("slot {0} not existing in the locust ring".format(locustRingSlotIndex));
			}

			progressAllowMove = skipToMoving.matchesCurrentSaveStrict;
			goToMoveState(MoveState.NotMoving, true);
		}

		protected override void Update()
		{
			base.Update();

			// With no ring registered, or with matching progress, the parts always move.
			if (!progressAllowMove && LocustManager.locustRing && !LocustManager.locustRing.isSlotActive(locustRingSlotIndex))
			{
				goToMoveState(MoveState.NotMoving);
				return;
			}

			goToMoveState(MoveState.Moving);

			// This reduces to deltaTime / time. With time 2 and a 0.02 s frame, t grows by 0.01,
			// so one pass takes 2 seconds.
			float _deltaNorm = Time.deltaTime * totalLen / time / totalLen;

			foreach (var _info in movingPartInfos)
			{
				float _t = _info.t;
				_t += _info.sign * _deltaNorm;
				if (pingPong)
				{
					if (_info.sign > 0f && _t > 1f)
					{
						_t = 1f;
						_info.sign = -1f;
					}
					else if (_info.sign < 0f && _t < 0f)
					{
						_t = 0f;
						_info.sign = 1f;
					}
				}
				else
				{
					if (_t > 1f)
					{
						// On closed paths, t past 1 wraps back to the start.
						_t %= 1f;
					}
				}

				_info.t = _t;
				// Ping-pong positions go through smooth() for easing near the ends, while loops
				// stay linear.
				float _lenToUse = pingPong ? _t.smooth() : _t;
				_info.movingPart.transform.position2d(_info.offset + path.getWorldPos2dAtDistance(_lenToUse * totalLen));
			}
		}

		class MovingPartInfo
		{
			public LocustMovingPart movingPart;
			public float t;
			public Vector2 offset;
			public float sign = 1f;
		}
	}
}

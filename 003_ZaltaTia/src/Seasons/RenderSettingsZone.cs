/*
 * Defines a rectangular world zone that registers with Manager.render while enabled and reports
 * how strongly its render settings should apply at a given point. updateBlend stores a 0..1 factor
 * in blendWeightFactor, and getFinalBlendWeight multiplies that stored factor by the inspector
 * blendWeight. Bounds come from the RectTransform cached in OnEnable. Falloff uses either a single
 * blendRadius around the rect or a separate radius for each side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Swing;

namespace ZaltaTia.Seasons
{
	public abstract class RenderSettingsZone : BaseMonoBehaviour
	{
		[Serializable] public struct PerSideRadius
		{
			public float	top;
			public float	bottom;
			public float	left;
			public float	right;
			/// <summary>
			/// Clamps each side radius to be non-negative.
			/// </summary>
			public void			validate()	{ top = Math.Max(top, 0); bottom = Math.Max(bottom, 0); left = Math.Max(left, 0); right = Math.Max(right, 0); }
		}
		
		[DependsOn("unbounds", DependsOnAttribute.Mode.Hide, true)] public bool		usePerSideRadius = false;
		[DependsOn("usePerSideRadius")]	               public PerSideRadius	perSideRadius = default(PerSideRadius);
		[Tooltip("to help choose what render setting has the priority when they register for blending during the same frame")]
		public int		blendPriority = 0;
		[Range(0f, 1f)]
		public float	blendWeight = 1;
		[Tooltip("the zone has no limits")]
		public bool		unbounds = false;
		[DependsOn("unbounds", DependsOnAttribute.Mode.Hide, true)] [Tooltip("the distance outside the zone from where the blend will start occurs")]
		public float	blendRadius = 5;
		/// <summary>
		/// The factor comes from the most recent updateBlend call. For example, a factor of 0.5 and
		/// a blendWeight of 0.8 give 0.4.
		/// </summary>
		public float	getFinalBlendWeight() { return blendWeightFactor * blendWeight; }		
		
		[SerializeField, Interface(typeof(ICommandBufferPostProcess))] private List<MonoBehaviour> m_postprocess = null;
		public List<MonoBehaviour>				postprocess { get { return m_postprocess; } }
		
		public RenderSettingsData	renderSettings;

		private RectTransform	rectTransform = null;
		/// <summary>
		/// Written only by updateBlend. It keeps its last value across calls that return without
		/// assigning it.
		/// </summary>
		private float			blendWeightFactor = 1;


		/// <summary>
		/// Mirrors the enabled state so that updateBlend reports no influence while the zone is
		/// disabled.
		/// </summary>
		private bool	enabledInternal = false;


		protected override void OnEnable()
		{
			base.OnEnable();
			
			enabledInternal = true;
			// Cached here because updateBlend reads world bounds from it on every call.
			rectTransform = GetComponent<RectTransform>();
			Manager.render.register(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			
			enabledInternal = false;
			Manager.render.unregister(this);
		}
		
		/// <summary>
		/// Returns whether the point falls within the zone or its blend margin, and updates
		/// blendWeightFactor. An unbounded zone always gives full weight.
		/// </summary>
		public bool		updateBlend(Vector2 _point)
		{
			if(!enabledInternal)
				return false;
				
			if(unbounds)
			{
				blendWeightFactor = 1f;
				return true;
			}

			if(usePerSideRadius)
			{
				// The inflated rect grows max by right/top and shrinks min by left/bottom. This is
				// why rpDist holds negated values.
				Vector2 rmDist = new Vector2(perSideRadius.right,perSideRadius.top),	rpDist = new Vector2(-perSideRadius.left,-perSideRadius.bottom);
				Vector2 min = rectTransform.worldOffsetMin(), max = rectTransform.worldOffsetMax(), inflmin = min + rpDist, inflmax = max + rmDist;

				// Is the point even inside the inflated rect?
				if(!( inflmin.lesser(_point) && inflmax.greater(_point) ))
				{
					blendWeightFactor = 0f;
					return false;
				}
				
				// Is the point inside the original rect? If so, we're inside the zone
				if(min.lesser(_point) && max.greater(_point))
				{
					blendWeightFactor = 1f;
					return true;
				}
				
				// OK, we're in the inflated bounds but not in the zone anymore, let see on which side of the zone we are
				//  left side
				if(_point.x < min.x)
				{
					float radiusDist = Mathf.Abs(inflmin.x - min.x);
					// The weight falls linearly from 1 at the edge to 0 at the inflated edge. With
					// min.x 10, left radius 4 and point.x 7, the result is 1 - 3/4 = 0.25. A zero
					// radius gives 0.
					blendWeightFactor = radiusDist > 0f ? 1f - (Mathf.Abs(_point.x - min.x) / radiusDist) : 0f;
					return true;
				}
				
				//  right side
				if(_point.x > max.x)
				{
					float radiusDist = Mathf.Abs(inflmax.x - max.x);
					blendWeightFactor = radiusDist > 0f ? 1f - (Mathf.Abs(_point.x - max.x) / radiusDist) : 0f;
					return true;
				}

				//  bottom side
				if(_point.y < min.y)
				{
					float radiusDist = Mathf.Abs(inflmin.y - min.y);
					// Horizontal sides are tested first, so a corner point is weighted by its x
					// distance only.
					blendWeightFactor = radiusDist > 0f ? 1f - (Mathf.Abs(_point.y - min.y) / radiusDist) : 0f;
					return true;
				}

				//  top side
				if(_point.y > max.y)
				{
					float radiusDist = Mathf.Abs(inflmax.y - max.y);
					blendWeightFactor = radiusDist > 0f ? 1f - (Mathf.Abs(_point.y - max.y) / radiusDist) : 0f;
					return true;
				}

				// it means we are outside the inflated bound, which we tested already so it should never happen
				blendWeightFactor = 0;
			}
			else
			{			
				Vector2 radius = new Vector2(blendRadius, blendRadius);
				
				Vector2 min = rectTransform.worldOffsetMin();
				Vector2 max = rectTransform.worldOffsetMax();
				
				// This test checks that the rect overlaps a square of half-size blendRadius around
				// the point. When it fails, the method returns false without touching
				// blendWeightFactor.
				if(!(min.lesser(_point+radius) && max.greater(_point-radius)))
					return false;
				
				if(blendRadius > 0)
				{
					// dist is the largest per-axis distance outside the rect and is negative
					// inside it, so the clamp gives a weight of 1 there. For example, with
					// blendRadius 5 and the point 2 beyond max.x, the weight is 1 - 0.4 = 0.6.
					float dist = Mathf.Max(Mathf.Max(min.x - _point.x, _point.x - max.x), Mathf.Max(min.y - _point.y, _point.y - max.y));
					blendWeightFactor = 1f - Mathf.Clamp01(dist/blendRadius);
				}
				else
				{
					// A non-positive radius gives full weight to any point that passed the overlap
					// test.
					blendWeightFactor = 1;
				}
				
				return true;
			}

			// Reached only from the per-side branch after it has set the factor to 0.
			return true;
		}
	}
}

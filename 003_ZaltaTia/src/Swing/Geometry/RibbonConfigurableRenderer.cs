/*
 * Turns an editable list of SegmentData entries into ribbon mesh segments. Each enabled entry
 * becomes one RibbonMeshSegment with a distance range along the ribbon, a UV mapping and optional
 * tiling, and it is appended to the first RibbonMesh. sync copies the entry's settings, plus the
 * renderer's normals mode, into a mesh-parameter object that the segment keeps.
 */
using System;
using ZaltaTia;
using UnityEngine;
// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Swing.Geometry {
	public abstract class RibbonConfigurableRenderer : BaseRibbonRenderer {
		[Serializable]
		public class SegmentData {
			public string name;
			public bool enabled = true;
			public float width = 1.0f;
			[ValidatorRange( 0.001f, float.PositiveInfinity )] public float tessellationLength = 1.0f;
			[ValidatorRange( 1, 32 )] public int tessellationY = 2;
			[Range( 0.0f, 1.0f )] public float startCursor = 0.0f;
			[Range( 0.0f, 1.0f )] public float endCursor = 1.0f;
			public float startOffset = 0.0f;
			public float endOffset = 0.0f;
			public Rect uvRect = new Rect( 0, 0, 1, 1 );
			public bool tile = false;
			[ValidatorRange( 0, 8 )] [DependsOn( "tile" )] public int tileSnap = 0;
			[DependsOn( "tile" )] public float tileLength = 2.0f;
			[DependsOn( "tile" )] public bool attachToTip = true;
			public RibbonExtrusionProfile extrusionProfile;
			public float extrusionProfileRatio = 1f;

			/// <summary>
			/// One instance per entry, reused. Each sync overwrites it and returns that same object
			/// instead of a new one.
			/// </summary>
			readonly RibbonMeshParams data = new RibbonMeshParams();

			internal RibbonMeshParams sync( RibbonConfigurableRenderer _owner ) {
				data.extrusionWidth = width;
				data.extrusionProfile = extrusionProfile;
				data.normalsMode = _owner.generateNormalsMode;
				data.tessellationLength = tessellationLength;
				data.tessellationY = tessellationY;
				data.attachToTip = attachToTip;
				data.tileSnap = tileSnap;
				return data;
			}
		}

		public SegmentData[] segments = new SegmentData[1];

		protected override void initSegments( RibbonMesh[] _segmentsArray ) {
			// Every enabled entry goes into the first mesh only, so _segmentsArray needs at least
			// one element.
			RibbonMesh seg = _segmentsArray[ 0 ];

			float totalLength = ribbon.totalLength;
			for ( int i = 0, n = segments.Length; i < n; ++i ) {
				SegmentData config = segments[ i ];
				if ( config.enabled ) {
					RibbonMeshSegment s = RibbonMeshSegment.getDefault();
					// Each end is a fraction of the ribbon length plus an offset counted in
					// widths. For example, total 10, startCursor 0.2, startOffset 1 and width 0.5
					// give distA 2.5.
					float distA = config.startCursor * totalLength + config.startOffset * config.width;
					float distB = config.endCursor * totalLength + config.endOffset * config.width;
					float segmentLengthTotal = distB - distA;
					Rect uvRect = config.uvRect;
					if ( config.tile ) {
						// Tile count is the segment length divided by the tile length scaled by
						// width, times the UV width. For example, length 6, uv width 1, tileLength
						// 2 and width 1 give u 3.
						float u = segmentLengthTotal * uvRect.width / ( config.tileLength * config.width );
						if ( config.tileSnap > 0 ) {
							// u is multiplied by tileSnap, passed through roundOrOne and divided
							// back, so the result steps in units of 1/tileSnap.
							u = Math2d.roundOrOne( u * config.tileSnap ) / config.tileSnap;
						}
						if ( config.attachToTip ) {
							// U runs from -u up to 0. RibbonUV.fromRect maps it from startDist to
							// endDist, so the texture phase stays fixed at the far end as the
							// length changes.
							uvRect.xMin = -u;
							uvRect.xMax = 0;
						}
						else {
							uvRect.xMin = 0;
							uvRect.xMax = u;
						}
					}
					s.startDist = distA;
					s.endDist = distA + segmentLengthTotal;
					s.extrusionRatio = config.extrusionProfileRatio;
					s.uv = RibbonUV.fromRect( uvRect, s.startDist, s.endDist );
					// Refreshes the entry's shared parameters from its current settings before the
					// segment is added.
					s.data = config.sync( this );
					seg.add( ref s );
				}
			}
		}
	}
}

/*
 * A spline control point. It holds a position, left and right tangents with per-side Smooth and
 * Snapped flags, a tangent mode, a roll angle and a scale. initBezier links the node to the
 * following node and builds the edge between them: a cubic Bezier43 for position and a Bezier41
 * for scale, sampled for distance lookups. The query members then read that edge. Tangents must be
 * final before initBezier, since the edge is built from them, and anything that reads next needs
 * initBezier to have run.
 */
using System;
using ZaltaTia;
using UnityEngine;

namespace Swing.Geometry {
	[Serializable]
	public class SplineNode {
		public Vector3 pos = Vector3.zero;
		public PointTangentMode tangentMode;
		public EdgeTangentFlags leftFlags;
		public EdgeTangentFlags rightFlags;

		// Main tangents
		public Vector3 leftTan;
		public Vector3 rightTan;

		public bool isLinear {
			get { return tangentMode == PointTangentMode.Linear; }
		}

		public bool isSmooth {
			get { return tangentMode == PointTangentMode.Smooth; }
		}

		public bool isBroken {
			get { return tangentMode == PointTangentMode.Broken; }
		}

		public bool isAuto {
			get { return tangentMode == PointTangentMode.Auto; }
		}

		/// <summary>
		/// True only when no flags are set, that is, linear and not snapped. cleanupTangents then
		/// points this tangent at the neighbour.
		/// </summary>
		public bool leftLinearUnsnapped {
			get { return leftFlags == 0; }
		}

		public bool leftLinear {
			// Parsed as (masked == Smooth) == false, so it is true when the Smooth flag is clear.
			get { return ( leftFlags & EdgeTangentFlags.Smooth ) == EdgeTangentFlags.Smooth == false; }
			set {
				if ( value ) {
					leftFlags &= ~EdgeTangentFlags.Smooth;
				}
				else {
					leftFlags |= EdgeTangentFlags.Smooth;
				}
			}
		}

		public bool leftSmooth {
			get { return ( leftFlags & EdgeTangentFlags.Smooth ) == EdgeTangentFlags.Smooth; }
			set {
				if ( value ) {
					leftFlags |= EdgeTangentFlags.Smooth;
				}
				else {
					leftFlags &= ~EdgeTangentFlags.Smooth;
				}
			}
		}

		public bool leftSnapped {
			get { return ( leftFlags & EdgeTangentFlags.Snapped ) == EdgeTangentFlags.Snapped; }
			set {
				if ( value ) {
					leftFlags |= EdgeTangentFlags.Snapped;
				}
				else {
					leftFlags &= ~EdgeTangentFlags.Snapped;
				}
			}
		}

		public bool rightLinearUnsnapped {
			get { return rightFlags == 0; }
		}

		public bool rightLinear {
			get { return ( rightFlags & EdgeTangentFlags.Smooth ) == EdgeTangentFlags.Smooth == false; }
			set {
				if ( value ) {
					rightFlags &= ~EdgeTangentFlags.Smooth;
				}
				else {
					rightFlags |= EdgeTangentFlags.Smooth;
				}
			}
		}

		public bool rightSmooth {
			get { return ( rightFlags & EdgeTangentFlags.Smooth ) == EdgeTangentFlags.Smooth; }
			set {
				if ( value ) {
					rightFlags |= EdgeTangentFlags.Smooth;
				}
				else {
					rightFlags &= ~EdgeTangentFlags.Smooth;
				}
			}
		}

		public bool rightSnapped {
			get { return ( rightFlags & EdgeTangentFlags.Snapped ) == EdgeTangentFlags.Snapped; }
			set {
				if ( value ) {
					rightFlags |= EdgeTangentFlags.Snapped;
				}
				else {
					rightFlags &= ~EdgeTangentFlags.Snapped;
				}
			}
		}

		/// <summary>
		/// The getter returns the right tangent. The setter keeps the two sides exactly opposed.
		/// </summary>
		public Vector3 tan {
			get { return rightTan; }
			set {
				rightTan = value;
				leftTan = -value;
			}
		}

		/// <summary>
		/// Set by the up setter. While false, initBezier recomputes m_up from rightTan and angle.
		/// Neither field is serialized, so a custom up is not saved.
		/// </summary>
		[NonSerialized] bool useCustomUp = false;

		[NonSerialized] Vector3 m_up = Vector3.up;

		public Vector3 up {
			get { return m_up; }
			set {
				m_up = value;
				useCustomUp = true;
			}
		}

		[Tooltip( "Roll Angle" )] public Angle angle;

		[NonSerialized] public BezierEdge43Scaled bezierEdge = new BezierEdge43Scaled();

		public float scale = 1.0f;

		public bool isEdgeLinear {
			// Linear only when neither this node's right side nor the next node's left side is
			// smooth. It reads next, so it needs initBezier first.
			get { return ( rightFlags & EdgeTangentFlags.Smooth ) != EdgeTangentFlags.Smooth && ( next.leftFlags & EdgeTangentFlags.Smooth ) != EdgeTangentFlags.Smooth; }
		}

		public bool isEdgeSmooth {
			get { return ( rightFlags & EdgeTangentFlags.Smooth ) == EdgeTangentFlags.Smooth || ( next.leftFlags & EdgeTangentFlags.Smooth ) == EdgeTangentFlags.Smooth; }
		}

		public bool open = false;

		/// <summary>
		/// Set by initBezier and null until then. getRotationAtT and the isEdge properties depend
		/// on it.
		/// </summary>
		SplineNode next;

		public void initBezier( SplineNode _n1 ) {
			next = _n1;
			float sc0 = scale;
			float sc1 = next.scale;
			if ( isEdgeSmooth ) {
				// Smooth curve
				bezierEdge.bezier = createBezier( this, next );
				bezierEdge.scaleBezier = new Bezier41( sc0, sc0, sc1, sc1 );

				float eLength = bezierEdge.bezier.evaluateLength( 4 );
				// About four samples per unit of length. For example, length 2.3 gives ceil(9.2),
				// which is 10 samples.
				int eSteps = (int)Math2d.ceil( eLength * 4 );
				bezierEdge.sample( eSteps );
			}
			else {
				// Even on a straight path, different end scales get dense sampling. Only the
				// equal-scale case uses a single sample.
				if ( !sc0.approx( sc1 ) ) {
					bezierEdge.bezier = Bezier43.linear( pos, next.pos );
					bezierEdge.scaleBezier = Bezier41.linear( sc0, sc1 );
					float eLength = ( next.pos - pos ).magnitude;
					int eSteps = (int)Math2d.ceil( eLength * 4 );
					bezierEdge.sample( eSteps );
				}
				else {
					// Linear scale, linear path
					bezierEdge.bezier = Bezier43.linear( pos, next.pos );
					bezierEdge.scaleBezier = new Bezier41( sc0, sc0, sc1, sc1 );
					bezierEdge.sample( 1, 1.0f );
				}
			}
			if ( !useCustomUp ) {
				Vector3 rightN = rightTan.normalized;
				// Default up is a vector perpendicular to the right tangent, rolled about that
				// tangent by the roll angle. At angle 0 it is rightN.perpendicular() unchanged.
				m_up = Quaternion.AngleAxis( angle.deg, rightN ) * rightN.perpendicular();
			}
		}

		public static Bezier43 createBezier( SplineNode _n0, SplineNode _n1 ) {
			// Tangents are offsets from each endpoint, so the second node's left tangent gives the
			// inner control point from the far end.
			return new Bezier43( _n0.pos, _n0.pos + _n0.rightTan, _n1.pos + _n1.leftTan, _n1.pos );
		}

		public float length {
			get { return bezierEdge.length; }
		}

		public float startDist {
			get { return bezierEdge.startDist; }
		}

		public float endDist {
			get { return bezierEdge.endDist; }
		}

		public float scaledLength {
			get { return bezierEdge.scaledLength; }
		}

		public float scaledStartDist {
			get { return bezierEdge.scaledStartDist; }
		}

		public float scaledEndDist {
			get { return bezierEdge.scaledEndDist; }
		}

		public float getTAtDistance( float _dist ) {
			return bezierEdge.getTAtDistance( _dist );
		}

		public float getDistanceAtT( float _t ) {
			return bezierEdge.getDistanceAtT( _t );
		}

		public float getTAtScaledDistance( float _dist ) {
			return bezierEdge.getTAtScaledDistance( _dist );
		}

		public float getScaledDistanceAtT( float _t ) {
			return bezierEdge.getScaledDistanceAtT( _t );
		}

		public Vector3 getPosAtT( float _t ) {
			return bezierEdge.bezier.getPos( _t );
		}

		public Vector3 getTanAtT( float _t ) {
			return bezierEdge.bezier.getTan( _t );
		}

		public Vector3 getDirAtT( float _t ) {
			return bezierEdge.bezier.getDir( _t );
		}

		public void getRotationAtT( float _t, out Vector3 _right, out Vector3 _up, out Vector3 _forward ) {
			_right = bezierEdge.bezier.getTan( _t );
			// Ups are slerped between the two nodes and then made orthogonal to the normalized
			// tangent. Forward is right crossed with up.
			_up = Vector3.Slerp( up, next.up, _t );
			Vector3.OrthoNormalize( ref _right, ref _up );
			_forward = Vector3.Cross( _right, _up );
		}

		public float getScaleAtT( float _t ) {
			return bezierEdge.scaleBezier.getPos( _t );
		}

		/// <summary>
		/// Copies position, mode, flags and tangents only. Up, angle, scale, open and the edge keep
		/// their defaults.
		/// </summary>
		public SplineNode clone() {
			return new SplineNode {
				pos = pos,
				tangentMode = tangentMode,
				leftFlags = leftFlags,
				rightFlags = rightFlags,
				leftTan = leftTan,
				rightTan = rightTan
			};
		}

		/// <summary>
		/// Takes the three nodes in order; only the middle one is changed.
		/// </summary>
		public static void cleanupTangents( SplineNode _n0, SplineNode _n1, SplineNode _n2 ) {
			_n1.cleanupTangents( _n0, _n2 );
		}

		void cleanupTangents( SplineNode _n0, SplineNode _n2 ) {
			// Each mode sets the flags first. Broken matches no case and keeps its flags and
			// tangents.
			switch ( tangentMode ) {
				case PointTangentMode.Linear:
					leftLinear = true;
					rightLinear = true;
					break;

				case PointTangentMode.Smooth:
					leftSmooth = true;
					rightSmooth = true;
					leftTan = -rightTan;
					break;

				case PointTangentMode.Auto:
					leftSmooth = true;
					rightSmooth = true;
					// Auto points along the chord between the neighbours. For example, n0 at the
					// origin and n2 at (2,0,0) give rightTan (1,0,0).
					rightTan = (_n2.pos - _n0.pos).normalized;
					leftTan = -rightTan;
					break;
			}

			// A Linear side that is also Snapped has nonzero flags, so it keeps its stored
			// tangent.
			if ( leftLinearUnsnapped ) {
				leftTan = (_n0.pos - pos).normalized;
			}
			if ( rightLinearUnsnapped ) {
				rightTan = (_n2.pos - pos).normalized;
			}

			// Coincident points normalize to zero. Vector3.right is substituted so the tangent is
			// never zero.
			if ( leftTan == Vector3.zero ) {
				leftTan = Vector3.right;
			}
			if ( rightTan == Vector3.zero ) {
				rightTan = Vector3.right;
			}
		}
	}
}

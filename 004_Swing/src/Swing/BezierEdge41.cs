using System;

namespace Swing {
	/// <summary>
	/// Represents a Bezier Curve Edge, i.e. a single link in a Bezier Spline Curve.
	/// </summary>
	public class BezierEdge41 {
		/// <summary>
		/// The Bezier Curve
		/// </summary>
		public Bezier41 bezier;
		
		/// <summary>
		/// The distance to the start of the edge.
		/// </summary>
		public float startDist;

		/// <summary>
		/// Cumulative distance at each sample, with sampleCount+1 entries. samples[0] is 0 and
		/// samples[sampleCount] equals length.
		/// </summary>
		float[] samples;

		public BezierEdge41() {}

		public BezierEdge41(Bezier41 _bezier) {
			this.bezier = _bezier;
		}


		public float length { get; private set; }
		public float endDist { get { return startDist + length; } }
		public int sampleCount { get; private set; }
		public float sampleStep { get; private set; }
		
		
		/// <summary>
		/// Using a step of 1/count puts the last sample on t = 1, which getDistanceAtT assumes. A
		/// bare sample(n) call binds here, not to the defaulted overload.
		/// </summary>
		public void sample(int _sampleCount) {
			this.sample(_sampleCount, 1.0f/_sampleCount);
		}
		
		public void sample(int _sampleCount=8, float _sampleStep=0.125f) {
			sampleCount = _sampleCount;
			sampleStep = _sampleStep;
			
			// Grows or shrinks to sampleCount+1 entries, and creates the array on the first call.
			Array.Resize(ref samples, sampleCount+1);
			
			length = 0;
			
			// The first sample is 0.
			samples[0] = 0;
			
			// The other samples store the total arc length up to the point they sample.
			float prevPos = bezier.p0;
			float t = sampleStep;
			for(int i=1; i<=sampleCount; i++) {
				float pos = bezier.getPos(t);
				// Signed differences telescope, so length ends as getPos at the last t minus p0.
				length += pos - prevPos; // As an optimization, accumulate as going along.
				samples[i] = length;
				prevPos = pos;
				t += sampleStep;
			}
		}

		/// <summary>
		/// Gets the "edge t" parameter for some given positionvalue.
		/// </summary>
		/// <returns>The edge t.</returns>
		/// <param name="_distance">Position we want to find.</param>
		public float getTAtDistance(float _distance) {
			int sampleIndex = 0;
			return getTAtDistance(_distance, ref sampleIndex);
		}
		/// <summary>
		/// Scans forward from _sampleIndex, so a caller with rising distances can pass the index
		/// back in to resume. The scan expects samples to rise with the index. Example: samples
		/// {0,2,5}, step 0.5, distance 3.5 gives index 1, weight 0.5, t 0.75.
		/// </summary>
		public float getTAtDistance(float _distance, ref int _sampleIndex) {
			while(_sampleIndex < sampleCount) {
				float sampleNextDist = samples[_sampleIndex+1];
				if(_distance <= sampleNextDist) {
					float sampleDist = samples[_sampleIndex];
					
					// Get the weighted t between the sample t's.
					float weightedT = (_distance - sampleDist) / (sampleNextDist - sampleDist);
					return sampleStep * (_sampleIndex + weightedT);
				} else {
					_sampleIndex++;
				}
			}
			
			// Past the last sample, this clamps to t = 1 and leaves the index on the final
			// segment.
			_sampleIndex = sampleCount-1;
			return 1.0f;
		}


		public float getDistanceAtT(float _edgeT) {
			// At t 1 the index below would read samples[sampleCount+1], so length is returned
			// instead.
			if(_edgeT >= 1.0f) {
				return length;
			}
			
			// Relies on sampleCount, not sampleStep. Example: 8 samples and t 0.3 give 2.4, a lerp
			// between samples[2] and samples[3] by 0.4.
			float floatSampleIndex = _edgeT * sampleCount;
			int sampleIndex = (int)floatSampleIndex;
			float weightedT = floatSampleIndex-sampleIndex;

			return Math2d.lerp(samples[sampleIndex], samples[sampleIndex+1], weightedT);
		}


		public BezierPoint41 atT(float _t) {
			BezierPoint41 point;
			point.edge = this;
			// -1 marks a point built from a lone edge rather than from a curve's edge array.
			point.edgeIndex = -1;
			point.edgeT = _t;
			return point;
		}

		public BezierPoint41 atDistance(float _distance) {
			BezierPoint41 point;
			point.edge = this;
			point.edgeIndex = -1;
			point.edgeT = getTAtDistance(_distance);
			return point;
		}

		#region Get Pos & tan AtT
		
		/// <summary>
		/// Gets the position at some given "t".
		/// </summary>
		/// <returns>The position at some given "t".</returns>
		/// <param name="_t">"t".</param>
		public float getPosAtT(float _t) {
			return bezier.getPos(_t);
		}
		
		/// <summary>
		/// Gets the tangent at some given "t".
		/// </summary>
		/// <returns>The tangent at some given "t".</returns>
		/// <param name="_t">"t".</param>
		public float getTanAtT(float _t) {
			return bezier.getTan(_t);
		}

		/// <summary>
		/// Gets the normalized slope tangent at some given "t".
		/// </summary>
		/// <returns>The normalized slope tangent at some given "t".</returns>
		/// <param name="_t">"t".</param>
		public float getDirAtT(float _t) {
			return bezier.getDir(_t);
		}
		
		public void getPosTanAtT(float _t, out float _pos, out float _tan) {
			_pos = bezier.getPos(_t);
			_tan = bezier.getTan(_t);
		}

		public void getPosDirAtT(float _t, out float _pos, out float _normalizedDir) {
			_pos = bezier.getPos(_t);
			_normalizedDir = bezier.getDir(_t);
		}

		#endregion

		#region Get Pos & Slope AtDistance (position)

		/// <summary>
		/// Gets the position at some given position on the edge.
		/// </summary>
		/// <returns>The position at position.</returns>
		/// <param name="_dist">"_dist".</param>
		public float getPosAtDistance(float _dist) {
			return this.getPosAtT(this.getTAtDistance(_dist));
		}
		
		/// <summary>
		/// Gets the slope at some given position on the edge.
		/// </summary>
		/// <returns>The slope at position.</returns>
		/// <param name="_dist">"_dist".</param>
		public float getTanAtDistance(float _dist) {
			return this.getTanAtT(this.getTAtDistance(_dist));
		}

		public void getPosTanAtDistance(float _dist, out float _pos, out float _tan) {
			this.getPosTanAtT(this.getTAtDistance(_dist), out _pos, out _tan);
		}
		
		#endregion
	}
}

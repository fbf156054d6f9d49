using System;
using UnityEngine;

namespace Swing {
	/// <summary>
	/// A single link of a Bezier curve, with a table of arc lengths to convert distance and t.
	/// </summary>
	public class BezierEdge42 {
		public Bezier42 bezier;

		/// <summary>
		/// The distance to the start of the edge along the whole curve.
		/// </summary>
		public float startDist;

		/// <summary>
		/// Cumulative chord length at t = i * sampleStep, sampleCount+1 entries, samples[0] = 0.
		/// </summary>
		float[] samples;

		public float length { get; private set; }
		public float endDist { get { return startDist + length; } }
		public int sampleCount { get; private set; }
		public float sampleStep { get; private set; }

		public void sample(int _sampleCount) {
			sample(_sampleCount, 1.0f/_sampleCount);
		}

		public void sample(int _sampleCount, float _sampleStep) {
			sampleCount = _sampleCount;
			sampleStep = _sampleStep;
			Array.Resize(ref samples, sampleCount+1);

			length = 0;
			samples[0] = 0;
			Vector2 prevPos = bezier.p0;
			float t = sampleStep;
			for(int i=1; i<=sampleCount; i++) {
				Vector2 pos = bezier.getPos(t);
				length += (pos - prevPos).magnitude;
				samples[i] = length;
				prevPos = pos;
				t += sampleStep;
			}
		}

		public float getTAtDistance(float _distance) {
			for(int i=0; i<sampleCount; i++) {
				float sampleNextDist = samples[i+1];
				if(_distance <= sampleNextDist) {
					float sampleDist = samples[i];
					float weightedT = (_distance - sampleDist) / (sampleNextDist - sampleDist);
					return sampleStep * (i + weightedT);
				}
			}
			return 1.0f;
		}

		public float getDistanceAtT(float _edgeT) {
			if(_edgeT >= 1.0f) {
				return length;
			}
			float floatSampleIndex = _edgeT * sampleCount;
			int sampleIndex = (int)floatSampleIndex;
			return Math2d.lerp(samples[sampleIndex], samples[sampleIndex+1], floatSampleIndex-sampleIndex);
		}
	}
}

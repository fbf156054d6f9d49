/*
 * Approximates one curve segment as a polyline of evenly spaced parameter samples and stores
 * cumulative chord lengths, both plain and divided by a scalar curve sampled at the same
 * parameters. These tables convert between distance and parameter in either direction by linear
 * interpolation within one sample segment. sample must be called before any distance query, since
 * it sizes the tables and sets sampleCount, sampleStep and both lengths.
 */
using System;
using UnityEngine;

namespace Swing
{
	public class BezierEdge43Scaled
	{
		public Bezier43  bezier;
		public float startDist;
		
		/// <summary>
		/// Cumulative length at parameter i times sampleStep, with sampleCount + 1 entries and
		/// samples[0] = 0.
		/// </summary>
		private float[] samples;
		
		public Bezier41  scaleBezier;
		public float scaledStartDist;
		private float[] scaledSamples;
		
		
		// metrics {
		
		public float length { get; private set; }
		
		public float endDist
		{
			get { return startDist + length; }
		}
		
		public int sampleCount { get; private set; }
		public float sampleStep { get; private set; }
		
		public void sample(int _sampleCount)
		{
			sample(_sampleCount, 1.0f/_sampleCount);
		}
		
		public float getTAtDistance(float _distance)
		{
			int sampleIndex = 0;
			return getTAtDistance(_distance, ref sampleIndex);
		}
		
		/// <summary>
		/// Scans forward from _sampleIndex, so a caller asking for increasing distances can pass
		/// the same index back and skip segments already passed; e.g. with samples[2] = 1.0 and
		/// samples[3] = 1.5 and a step of 0.125, a distance of 1.2 lies 0.4 through segment 2 and
		/// gives t = 0.125 * 2.4 = 0.3.
		/// </summary>
		public float getTAtDistance(float _distance, ref int _sampleIndex)
		{
			while(_sampleIndex < sampleCount)
			{
				float segEnd = samples[_sampleIndex+1];
				if(_distance <= segEnd)
				{
					float segStart = samples[_sampleIndex];
					float t = (_distance-segStart) / (segEnd-segStart);
					return sampleStep * (_sampleIndex + t);
				}
				
				++_sampleIndex;
			}
			
			// Past the last sample the index is left on the final segment and t is clamped to 1.
			_sampleIndex = sampleCount-1;
			return 1.0f;
		}
		
		public float getDistanceAtT(float _edgeT)
		{
			// At t = 1 idLow would equal sampleCount and idLow + 1 would run past the table, so
			// the full length is returned directly.
			if(_edgeT >= 1.0f) return length;
			
			// Inverse of getTAtDistance: t = 0.3 with 8 samples gives 2.4, i.e. 40% of the way
			// from samples[2] to samples[3].
			float sampleId = _edgeT*sampleCount;
			int idLow = (int)sampleId;
			float idHiLerp = sampleId-idLow;
			return Math2d.lerp(samples[idLow], samples[idLow+1], idHiLerp);
		}
		
		// } metrics
		
		
		
		
		public BezierPoint43Scaled atT(float _t)
		{
			BezierPoint43Scaled result;
			result.edge = this;
			// -1 marks that the point is not tied to a position in a curve's edge list.
			result.edgeIndex = -1;
			result.edgeT = _t;
			
			return result;
		}
		
		public BezierPoint43Scaled atDistance(float _distance)
		{
			BezierPoint43Scaled result;
			result.edge = this;
			result.edgeIndex = -1;
			result.edgeT = getTAtDistance(_distance);
			
			return result;
		}
		
		public Vector3 getPosAtT(float _t)
		{
			return bezier.getPos(_t);
		}
		
		public Vector3 getTanAtT(float _t)
		{
			return bezier.getTan(_t);
		}
		
		public Vector3 getDirAtT(float _t)
		{
			return bezier.getDir(_t);
		}
		
		public void getPosTanAtT(float _t, out Vector3 _pos, out Vector3 _tan)
		{
			_pos = bezier.getPos(_t);
			_tan = bezier.getTan(_t);
		}
		
		public void getPosDirAtT(float _t, out Vector3 _pos, out Vector3 _normalizedDir)
		{
			_pos = bezier.getPos(_t);
			_normalizedDir = bezier.getDir(_t);
		}
		
		
		public Vector3 getPosAtDistance(float _dist)
		{
			return getPosAtT(getTAtDistance(_dist));
		}
		
		public Vector3 getTanAtDistance(float _dist)
		{
			return getTanAtT(getTAtDistance(_dist));
		}
		
		public void getPosTanAtDistance(float _dist, out Vector3 _pos, out Vector3 _tan)
		{
			getPosTanAtT(getTAtDistance(_dist), out _pos, out _tan);
		}
		
		
		
		
		public BezierEdge43Scaled()
		{
		}
		
		/// <summary>
		/// Both curves must be set before sample runs, because it reads their start points and
		/// evaluates both at each step.
		/// </summary>
		public BezierEdge43Scaled(Bezier43 _geoBezier, Bezier41 _scaleBezier)
		{
			bezier = _geoBezier;
			scaleBezier = _scaleBezier;
		}
		
		
		public float scaledLength { get; private set; }
		
		public float scaledEndDist
		{
			get { return scaledStartDist + scaledLength; }
		}
		
		public void sample(int _sampleCount=8, float _sampleStep=0.125f)
		{
			sampleCount = _sampleCount;
			sampleStep = _sampleStep;
			
			// Each table needs one entry per step plus the starting point.
			Array.Resize(ref samples, sampleCount+1);
			Array.Resize(ref scaledSamples, sampleCount+1);
			
			// first one is starting point
			length = 0.0f;
			samples[0] = 0.0f;
			
			scaledLength = 0.0f;
			scaledSamples[0] = 0.0f;
			
			Vector3 pos = bezier.p0;
			float scale = scaleBezier.p0;
			float t = sampleStep;
			for(int i=1; i<=sampleCount; ++i)
			{
				
				Vector3 nextPos = bezier.getPos(t);
				float delta = (nextPos-pos).magnitude;
				length += delta;
				samples[i] = length;
				
				float nextScale = scaleBezier.getPos(t);
				// Each chord is divided by the mean of the scale at its two ends, e.g. a chord of
				// 2 between scales 1 and 3 adds 2 / 2 = 1 to the scaled length.
				float deltaScale = (scale+nextScale)*0.5f;
				scaledLength += delta/deltaScale;
				scaledSamples[i] = scaledLength;
				
				pos = nextPos;
				scale = nextScale;
				// t advances by accumulation, so the last sample reaches t = 1 only when
				// sampleStep times sampleCount equals 1.
				t += sampleStep;
			}
		}
		
		public float getTAtScaledDistance(float _distance)
		{
			int sampleIndex = 0;
			return getTAtScaledDistance(_distance, ref sampleIndex);
		}
		
		public float getTAtScaledDistance(float _distance, ref int _sampleIndex)
		{
			while(_sampleIndex < sampleCount)
			{
				float segEnd = scaledSamples[_sampleIndex+1];
				if(_distance <= segEnd)
				{
					float segStart = scaledSamples[_sampleIndex];
					float t = (_distance-segStart) / (segEnd-segStart);
					return sampleStep * (_sampleIndex + t);
				}
				
				++_sampleIndex;
			}
			
			_sampleIndex = sampleCount-1;
			return 1.0f;
		}
		
		public float getScaledDistanceAtT(float _edgeT)
		{
			if(_edgeT >= 1.0f) return scaledLength;
			
			float sampleId = _edgeT*sampleCount;
			int idLow = (int)sampleId;
			float idHiLerp = sampleId-idLow;
			return Math2d.lerp(scaledSamples[idLow], scaledSamples[idLow+1], idHiLerp);
		}
	}
}

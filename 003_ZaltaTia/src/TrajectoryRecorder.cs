/*
 * Records a travelled path as a ring buffer of points spaced sampleLength apart, so a caller can
 * ask for the position a given distance behind the latest one. One init overload only sizes the
 * buffer; the others also seed it with a straight line or with points along a Bezier curve. update
 * appends evenly spaced samples toward each new position and keeps the leftover distance, and
 * getPos steps back from the newest sample by distance and interpolates between neighbouring
 * samples. offset moves every stored point by the same amount.
 */
using Swing;
using UnityEngine;

namespace ZaltaTia
{
    public class TrajectoryRecorder
    {
        private float sampleLength;
        private Vector2[] samples;

        /// <summary>
        /// The head is the physical slot of the oldest sample and the next one to be overwritten.
        /// The newest sample sits just before it.
        /// </summary>
        private int samplesHead; // sample with index samples.lenth - 1 (ie the latest one)
        private float sampleRest;

        public void init(
            float _trajectoryLength /** m */,
            float _sampleLength /** m */ = 0.1f)
        {
            sampleLength = _sampleLength;
            // For example, 5 m of trajectory with 0.1 m samples gives 50 samples, plus 10, for 60
            // in total.
            var sampleCount = Mathf.FloorToInt(_trajectoryLength / sampleLength);
            // add a safety factor for low fps
            sampleCount += 10;
            samples = new Vector2[sampleCount];
            samplesHead = 0;
            sampleRest = 0f;
        }

		public void init(float _trajectoryLength/** m */, float _sampleLength/** m */, Vector2 _pos, Vector2 _dir)
		{
			init(_trajectoryLength, _sampleLength);
			for (int i = 0, max = samples.Length; i < max; ++i)
			{
				// With the head at 0, logical and physical order match: the last slot is _pos, and
				// each earlier slot is one sampleLength further back along -_dir. _dir must be
				// unit length for that spacing to hold.
				samples[i] = _pos - sampleLength * (max - 1 - i) * _dir;
			}

			lastPos = _pos;
		}

		public void init(float _trajectoryLength, /** m */float _sampleLength, BezierCurve43 _curve)
		{
 			// A curve shorter than one sample falls back to a straight line at the origin,
 			// pointing right.
 			if (_curve.length < _sampleLength)
			{
				init(_trajectoryLength, _sampleLength, Vector2.zero, Vector2.right);
				return;
			}

			init(_trajectoryLength, _sampleLength);

            int trajectoryLength = samples.Length;

			// search a sample as far as it should but in the curve
			if ( _curve.length >= sampleLength * trajectoryLength)
            {
                for (int i = 0; i < trajectoryLength; ++i)
                {
					float l = sampleLength * (trajectoryLength - 1 - i);

					samples[i] = (Vector2)_curve.atDistance(l).pos;
                }
            }
            else
            {
                // For example, with 60 samples, a 2.35 m curve and 0.1 m samples, matchingLength
                // is 23 and firstMatchingSample is 36. Slots 36 to 59 come from the curve (at
                // distances 2.3 down to 0), and slots 0 to 35 are extrapolated.
                int matchingLength = Mathf.FloorToInt(_curve.length / sampleLength);
                
                int firstMatchingSample = trajectoryLength - 1 - matchingLength;
                
                for (int i = firstMatchingSample; i < trajectoryLength; ++i)
                {
                    float l = sampleLength * (trajectoryLength - 1 - i);

                    samples[i] = (Vector2)_curve.atDistance(l).pos;
                }

                Vector2 start = samples[firstMatchingSample];
                // The direction points from the oldest curve sample toward the next newer one, so
                // subtracting it puts the extrapolated samples beyond the curve's far end at
                // regular spacing.
                Vector2 dir = (samples[firstMatchingSample + 1] - start).normalized;

                for (int i = 0; i < firstMatchingSample; ++i)
                {
                    samples[i] = start - dir * (firstMatchingSample - i) * sampleLength;
                }
            }

			lastPos = samples[trajectoryLength - 1];
        }

		public bool isInit { get { return samples != null && samples.Length > 0; } }

        public void offset(Vector2 _delta)
        {
            // The whole history moves rigidly, so the spacing between samples and sampleRest stay
            // the same.
            lastPos += _delta;
            for (int i = 0; i < samples.Length; ++i)
            {
                samples[i] += _delta;
            }
        }

        /// <summary>
        /// Starting from the newest stored sample, a sample is placed every sampleLength along the
        /// straight line to _pos while strictly more than one sampleLength remains. Each one
        /// overwrites the oldest slot and moves the head, wrapping to 0. For example, from (0,0) to
        /// (0.25,0) with 0.1 spacing, samples are added at 0.1 and 0.2 and 0.05 remains.
        /// </summary>
        public void update(Vector2 _pos)
        {
            lastPos = _pos;

            Vector2 lastSampledPos = samples[getSampleIndex(samples.Length - 1)];
            Vector2 plannedSampleDir = (_pos - lastSampledPos).normalizedOr0();

            var dist = (_pos - lastSampledPos).magnitude;

			while (dist > sampleLength)
            {
                Vector2 plannedSamplePos = lastSampledPos + plannedSampleDir * sampleLength;
                samples[samplesHead] = plannedSamplePos;
                ++samplesHead;
                if (samplesHead >= samples.Length)
                {
                    samplesHead = 0;
                }
                lastSampledPos = plannedSamplePos;
                dist -= sampleLength;
			}

            // sampleRest is the gap between the newest sample and lastPos; getPos subtracts it to
            // measure from that sample.
            sampleRest = Mathf.Max(0f, dist);
        }

        public Vector2 getPos(float _dist/**m, max trajectoryLength */)
        {
            var latestSampleIndex = getSampleIndex(samples.Length - 1);
            Vector2 latestSample = samples[latestSampleIndex];
            
            if (_dist < sampleLength)
            {
                // Below one sampleLength, the result blends from lastPos toward the newest sample
                // using the full sampleLength as the scale.
                return Math2d.lerp(lastPos, latestSample, _dist / sampleLength);
            }
            
            _dist -= sampleRest;
            // For example, with 0.1 spacing, a rest of 0.05 and _dist 0.38: the adjusted distance
            // 0.33 gives 3 whole steps and a remainder of 0.03. The result is 30% of the way from
            // the fourth-newest sample toward the next older one.
            var sampleAdvancement = (int)(_dist / sampleLength);
            var sampleFromTailIndex = samples.Length - sampleAdvancement - 1;
            var distFromSample = _dist - sampleAdvancement * sampleLength;
            
            var interpolationSampleIndex = getSampleIndex(sampleFromTailIndex);
            var previousSampleIndex = getSampleIndex(sampleFromTailIndex - 1);
            Vector2 interpolationSample = samples[interpolationSampleIndex];
            Vector2 previousSample = samples[previousSampleIndex];
            
            return Math2d.lerp(interpolationSample, previousSample, distFromSample / sampleLength);
        }

        #region getters / setters
        public Vector2 lastPos { get; private set; }
        #endregion
        #region implementation
        /// <summary>
        /// Maps a logical index (0 oldest, Length-1 newest) to a physical slot by adding the head
        /// and wrapping once. For example, with length 60 and head 10, logical 59 becomes 69, which
        /// wraps to slot 9.
        /// </summary>
        private int getSampleIndex(int _i)
        {
            var idx = samplesHead + _i;
            if (idx >= samples.Length)
            {
                idx -= samples.Length;
            }
            return idx;
        }
        #endregion

    }
}

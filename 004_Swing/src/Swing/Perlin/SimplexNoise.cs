namespace Swing.Perlin {
	/// <summary>
	/// One-dimensional simplex noise, smooth and in [0, 1].
	/// </summary>
	public static class SimplexNoise {
		static readonly byte[] perm = buildPermutation();

		static byte[] buildPermutation() {
			// A fixed shuffle, so the noise is the same on every run.
			var p = new byte[512];
			var rng = new System.Random(1234);
			var source = new byte[256];
			for (int i = 0; i < 256; i++)
				source[i] = (byte)i;
			for (int i = 255; i > 0; i--) {
				int j = rng.Next(i + 1);
				byte tmp = source[i];
				source[i] = source[j];
				source[j] = tmp;
			}
			for (int i = 0; i < 512; i++)
				p[i] = source[i & 255];
			return p;
		}

		static float grad(int _hash, float _x) {
			int h = _hash & 15;
			float g = 1.0f + (h & 7);
			return ((h & 8) != 0 ? -g : g) * _x;
		}

		public static float Generate(float _x) {
			int i0 = (int)System.Math.Floor(_x);
			int i1 = i0 + 1;
			float x0 = _x - i0;
			float x1 = x0 - 1.0f;

			float t0 = 1.0f - x0 * x0;
			t0 *= t0;
			float n0 = t0 * t0 * grad(perm[i0 & 0xff], x0);

			float t1 = 1.0f - x1 * x1;
			t1 *= t1;
			float n1 = t1 * t1 * grad(perm[i1 & 0xff], x1);

			// The sum lies within about [-2.53, 2.53]; 0.395 brings it to [-1, 1].
			float n = 0.395f * (n0 + n1);
			return (n + 1.0f) * 0.5f;
		}
	}
}

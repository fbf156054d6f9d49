using UnityEngine;
using ZaltaTia.Seasons;
using SimplexNoise = Swing.Perlin.SimplexNoise;

namespace ZaltaTia
{
	using FeedbackCamera = ZaltaTia.Seasons.FeedbackCamera;

	/// <summary>
	/// One running camera shake. update gives the offset for the elapsed time; a shake that does
	/// not loop ends after its duration, a looping one runs until stop.
	/// </summary>
	public class CameraShakeInstance
	{
		private FeedbackCamera feedbackCamera;
		private float time;
		private float nextRandomTime;
		private bool playing;

		public Vector3 offset { get; private set; }

		public void play(FeedbackCamera _feedbackCamera)
		{
			feedbackCamera = _feedbackCamera;
			time = 0f;
			nextRandomTime = 0f;
			offset = Vector3.zero;
			playing = true;
		}

		public void stop()
		{
			playing = false;
			offset = Vector3.zero;
		}

		public bool isPlaying()
		{
			return playing;
		}

		public void update(float _dt)
		{
			if (!playing)
			{
				return;
			}
			time += _dt;
			float duration = feedbackCamera.duration;
			if (!feedbackCamera.loop && time >= duration)
			{
				stop();
				return;
			}

			// The power curve runs over the duration; a looping shake starts it again each period.
			float power = 1f;
			if (feedbackCamera.usePower && duration > 0f)
			{
				power = feedbackCamera.power.Evaluate(Mathf.Repeat(time, duration) / duration);
			}
			Vector3 amplitude = feedbackCamera.amplitude * power;

			switch (feedbackCamera.shakeType)
			{
				case FeedbackCamera.ShakeType.Random:
					// A new random offset is drawn frequency times a second and held in between.
					if (time >= nextRandomTime)
					{
						nextRandomTime = time + 1f / feedbackCamera.randomParam.frequency;
						offset = new Vector3(
							Random.Range(-1f, 1f) * amplitude.x,
							Random.Range(-1f, 1f) * amplitude.y,
							Random.Range(-1f, 1f) * amplitude.z);
					}
					break;

				case FeedbackCamera.ShakeType.Perlin:
					var perlin = feedbackCamera.perlinParam;
					offset = new Vector3(
						(SimplexNoise.Generate(time * perlin.speed.x + perlin.offset.x) - 0.5f) * 2f * amplitude.x,
						(SimplexNoise.Generate(time * perlin.speed.y + perlin.offset.y) - 0.5f) * 2f * amplitude.y,
						(SimplexNoise.Generate(time * perlin.speed.z + perlin.offset.z) - 0.5f) * 2f * amplitude.z);
					break;
			}
		}
	}
}

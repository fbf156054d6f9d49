/*
 * Drives Manager.camera.cutsceneShakeOffset every frame, also in edit mode, from either smooth
 * simplex noise or stepped random values. The offset is scaled per axis by amplitude and overall
 * by power. OnDisable puts the offset back to zero. Both methods do nothing while Manager.camera
 * is missing or destroyed.
 */
using UnityEngine;
using ZaltaTia;
using Swing.Perlin;

namespace ZaltaTia.Seasons
{
	//! Helper to help you configure and control the camera shake during a cutscene.
	[ExecuteInEditMode]
	public abstract class CutsceneCameraShakeHelper : BaseMonoBehaviour
	{
		[System.Serializable]
		public struct RandomParam
		{
			public float frequency;
		}
		
		[System.Serializable]
		public struct PerlinParam
		{
			public Vector3 speed;
			public Vector3 offset;
		}

		public enum ShakeType
		{
			Random,
			Perlin
		}
		
		public ShakeType shakeType;
		public Vector3 amplitude; 
		public float power;
		public RandomParam randomParam = new RandomParam {
			frequency = 30.0f	
		};
		
		public PerlinParam perlinParam = new PerlinParam {
			speed = Vector3.one,
			offset = new Vector3(100.0f, -100.0f, 0.0f),
		};
		
		/// <summary>
		/// Holds the realtimeSinceStartup of the last random offset; it starts at 0, so the first
		/// offset waits one interval of real time.
		/// </summary>
		private float timeSinceLastShake;

		protected override void Update()
		{
			base.dummy_Update();
			
			if(!Manager.camera)
			{
				return;
			}
			
			switch(shakeType)
			{
			case ShakeType.Perlin:
				// Each axis samples noise along real time, unaffected by time scale, at its own
				// speed and offset, then computes (n − 0.5) × 2 × amplitude × power. For example,
				// n = 0.75, amplitude.x = 2 and power = 1 give 0.25 × 2 × 2 × 1 = 1.
				Vector3 newOffset = new Vector3(
					(SimplexNoise.Generate(Time.realtimeSinceStartup * perlinParam.speed.x + perlinParam.offset.x) - 0.5f) * 2 * amplitude.x * power,
					(SimplexNoise.Generate(Time.realtimeSinceStartup * perlinParam.speed.y + perlinParam.offset.y) - 0.5f) * 2 * amplitude.y * power,
					(SimplexNoise.Generate(Time.realtimeSinceStartup * perlinParam.speed.z + perlinParam.offset.z) - 0.5f) * 2 * amplitude.z * power);
				Manager.camera.cutsceneShakeOffset = newOffset;
				break;
			case ShakeType.Random:
				// Turns shakes per second into seconds between shakes: 30 gives about 0.033 s, and
				// zero or a negative value gives 0, so a new offset is picked every frame.
				float frequencyInSec = randomParam.frequency > 0 ? 1.0f / randomParam.frequency : 0.0f;
				
				float realTimeSinceLastShake = Time.realtimeSinceStartup - timeSinceLastShake;
				if(realTimeSinceLastShake < frequencyInSec)
				{
					// Between shakes the previous offset stays on the camera unchanged.
					return;
				}
				
				timeSinceLastShake = Time.realtimeSinceStartup;
				
				Vector3 randomOffset = new Vector3(
					Random.Range(-amplitude.x, amplitude.x) * power,
					Random.Range(-amplitude.y, amplitude.y) * power,
					Random.Range(-amplitude.z, amplitude.z) * power);
				Manager.camera.cutsceneShakeOffset = randomOffset;
				break;
			default:
				return;
			}
		}
		
		protected override void OnDisable()
		{
			base.dummy_OnDisable();
			
			if(!Manager.camera)
			{
				return;
			}

			Manager.camera.cutsceneShakeOffset = Vector3.zero;
		}
		
	}
}

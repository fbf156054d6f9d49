/*
 * Plays a one-shot light burst, then destroys its object. Its particle systems are set to stop
 * looping, and its ribbon trails slide their UV offset from a start value to an end value. The
 * light color comes from the owner's crystal tint when the owner is a Crystal, otherwise from
 * mainColor.
 */
using Swing;
using Swing.Geometry;
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	using RibbonRenderer = Swing.Geometry.RibbonRenderer;

	public abstract class LightBurst : FeedbackPrefab
	{
		[Serializable]
		public class WhirlTrail
		{
			public RibbonRenderer ribbon;
			public Vector2 startEndUvOffset;
			public float time;
			private float timeLeft;
			
			public bool done { get; private set; }
			
			public void init( Color _color ) {
				timeLeft = time;
				done = false;
				ribbon.uvStartOffset.x = startEndUvOffset.x;
				ribbon.color = _color.a( 1f );
			}
			
			/// <summary>
			/// The blend factor is one minus the seconds left, clamped by Mathf.Lerp; for example,
			/// 0.25 s left gives 75% of the way from x to y. On the frame time runs out, timeLeft
			/// is clamped to 0, so the end offset y is written once before updates stop.
			/// </summary>
			public void update() {
				if( done ) { return; }
				timeLeft -= Time.deltaTime;
				if( timeLeft < 0f ) {
					done = true;
					timeLeft = 0f;
				}
				ribbon.uvStartOffset.x = Mathf.Lerp(
					startEndUvOffset.x, startEndUvOffset.y, 1f - timeLeft );
			}
		}
		
		public Color mainColor = Color.white;
		public ParticleSystem[] particles;
		public WhirlTrail[] whirlTrails;
		public StimEmitter stim;
		
		protected override void Start() {
			base.dummy_Start();
			
			if( stim ) { stim.sender = owner; }
			
			Color lightColor = owner is Crystal
				? (owner as Crystal).tint.colors.target
				: mainColor;
			
			foreach( var part in particles ) {
				part.loop = false;
			}
			
			foreach( var trail in whirlTrails ) {
				trail.init( lightColor );
			}
		}
		
		protected override void Update() {
			base.dummy_Update();
			
			foreach( var trail in whirlTrails ) { trail.update(); }
			
			// The object is destroyed only once every trail is done and no particle system is
			// still playing.
			if( whirlTrails.all( w => w.done ) ) {
				if( !particles.exists( p => p.isPlaying ) )
				{ Destroy( gameObject ); }
			}
		}
	}
}

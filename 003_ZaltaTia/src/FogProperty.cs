/*
 * Drives fog material parameters on every MeshRenderer under this object through one shared
 * property block. OnEnable gathers the renderers, pushes the current values and registers for
 * season changes, and OnDisable unregisters. Update advances the noise and UV scroll offsets and
 * re-pushes the block whenever either one moved. Each instant season change also re-pushes it, so
 * the seasonal colors and textures take their new target values.
 */
using UnityEngine;
using UnityEngine.Serialization;
using ZaltaTia.Seasons;
using Swing.PatchAnimation;

using Math = Swing.Math2d;
using Color = UnityEngine.Color;

namespace ZaltaTia{

	public abstract class FogProperty : BaseMonoBehaviour, ISeasonInstantChangeListener, IEditorSeasonInstantChangeListener{
		public SeasonColors seasonsColor = Color.white;
		
		public SeasonColors startColor = Color.white;
		public SeasonColors endColor = Color.white.a(0f);
		
		public bool useSingleTexture = true;
		[DependsOn("useSingleTexture", false)] public Texture main;
		[DependsOn("useSingleTexture", true)] public SeasonTextures seasonMain;
		
		public Texture noise;
		public SeasonColors seasonsNoiseColor = Color.black.a(0f);
		[FormerlySerializedAs("noiseScale")][Range(0f, 2f)]public float noiseScaleX;
		public bool uniformScale = true;
		[DependsOn("uniformScale", true)][Range(0f, 2f)]public float noiseScaleY;
		public float noiseAngle;
		[Range(0f, 10f)]public float noiseVelocity;
		[Range(0f, 5f)]public float noiseBrightness;
		
		[Range(0f, 1f)]public float lightInflucence;
		
		public bool uvScroll;
		[DependsOn("uvScroll", false)] public SeasonVector2 uvScrollSpeed;
		
		private Vector2 cumulativeScrollSpeed = Vector2.zero;
	
		private MeshRenderer[] meshRendererArray;
		private SwingMaterialPropertyBlock propertyBlock;

		protected override void OnEnable () {
			dummy_OnEnable();
			// Inactive children are included. The block is built from the first renderer, so at
			// least one MeshRenderer must exist or indexing [0] throws.
			meshRendererArray = gameObject.GetComponentsInChildren<MeshRenderer>(true);
			propertyBlock = new SwingMaterialPropertyBlock(meshRendererArray[0]);
			applyPropertyBlock();
			
			registerCallback();
		}
		
		protected override void OnDisable(){
			dummy_OnDisable();
			unregisterCallback();
		}
		
		private Vector2 noiseOffset = Vector2.zero;
		
		private void registerCallback(){
			Manager.seasons.register(this as ISeasonInstantChangeListener);
			Manager.seasons.register(this as IEditorSeasonInstantChangeListener);
		}
		
		private void unregisterCallback(){
			Manager.seasons.unregister(this as ISeasonInstantChangeListener);
			Manager.seasons.unregister(this as IEditorSeasonInstantChangeListener);
		}
		
		protected override void Update () {
			dummy_Update();
			
			float deltaTime = Time.deltaTime;
			bool changed = false;
			
			//UV scrolling
			if(uvScroll){
				// This holds an accumulated offset. It drops by the seasonal speed times frame
				// time every frame while uvScroll is on, and keeps its value when scrolling is
				// turned off.
				cumulativeScrollSpeed -= uvScrollSpeed.lerp * deltaTime;
				changed = true;
			}
			
			if(noise){
				// The direction is noiseAngle turned by 180 degrees, so a noiseAngle of 0 uses 180
				// degrees. The offset then grows by that vector times noiseVelocity times frame
				// time.
				var offset = Math.getVector( (noiseAngle + 180) * Mathf.Deg2Rad );
				noiseOffset += offset * noiseVelocity * deltaTime;
				
				changed = true;
			}
			
			if(changed) applyPropertyBlock();
		}
		
		void ISeasonInstantChangeListener.onSeasonInstantChange(Season _season){
			applyPropertyBlock();
		}
		
		void IEditorSeasonInstantChangeListener.onEditorSeasonInstantChange (Season _season){
			applyPropertyBlock();
		}
		
		public void applyPropertyBlock(){
			// With uniformScale on, Y copies X: noiseScaleX 0.5 and noiseScaleY 1.2 give (0.5,
			// 0.5). With it off, they give (0.5, 1.2).
			Vector2 noiseScale = new Vector2(noiseScaleX, uniformScale ? noiseScaleX : noiseScaleY);
			
			propertyBlock.SetColor(ShaderID._Color, seasonsColor.target);
			
			propertyBlock.SetColor(ShaderID._StartColor, startColor.target);
			propertyBlock.SetColor(ShaderID._EndColor, endColor.target);
			
			propertyBlock.SetColor(ShaderID._NoiseColor, seasonsNoiseColor.target);
			propertyBlock.SetVector(ShaderID._NoiseScaleAndOffset, noiseScale.concat(noiseOffset));
			propertyBlock.SetFloat(ShaderID._NoiseBright, noiseBrightness);
			
			propertyBlock.SetVector(ShaderID._UvScroll, cumulativeScrollSpeed);
			
			propertyBlock.SetFloat(ShaderID._LightInfluence, lightInflucence);
			propertyBlock.SetFloat(ShaderID._LightAttenuation, 1f);
			
			// The main texture comes from main or from the current season's texture. A null
			// texture, or a null noise, leaves that slot unset in this call.
			var texture = useSingleTexture ? main : seasonMain.target;
			if(texture) propertyBlock.SetTexture(ShaderID._MainTex, texture);
			
			if(noise) propertyBlock.SetTexture(ShaderID._NoiseTex, noise);
			
			// The same block goes to every renderer, so all children share identical fog values.
			for(int i = 0; i < meshRendererArray.Length; i++){
				var mr = meshRendererArray[i];
				mr.SetPropertyBlock(propertyBlock.block);
			}
		}

}//cls FogProperty
}//ns Swing

/*
 * Renders the scene's slices for one camera by recording commands into a single CommandBuffer and
 * running them at once with Graphics.ExecuteCommandBuffer, which clears the buffer after each run.
 * init attaches the buffer to the camera and allocates the light, frame, mask, wind, transition
 * and reflection targets. render(RenderEvent) then drives each frame: OnPreCull resizes targets,
 * places the camera and binds globals, and OnPostRender culls, sorts and draws. A frame normally
 * draws into the camera's active target; during a season transition it draws each season into its
 * own frame buffer and blends the two through a transition mask. A render-target stack and an
 * ambient-color stack hold the state that prepare and the passes read.
 */
using System.Collections.Generic;
using ZaltaTia;
using ZaltaTia.Seasons;
using Swing.PatchAnimation;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZaltaTia.Seasons{

	/*
	 * This script renders each object with custom render target
	 * and forwards decorators/effects from the scene to the rendering
	 */
	public class CameraRenderer {
		private const bool isSceneView = false;
  
		private RenderManagerData data;

		private CameraEvent commandBufferEvent;
		private Camera renderCam;
		private CommandBuffer cb;
		private RenderContext context;
    
    	[System.NonSerialized]
    	ZPrepassHelper zPrepass;
		
		private RenderTarget lightBackRT; //horizontal flat light mask
		private RenderTarget lightFrontRT; //horizontal flat light mask
		private RenderTarget maskRT; //visible stars mask
		private RenderTarget windRT; //wind velocity
		private RenderTarget transitionRT; //visibility mask
		private RenderTarget frameRT1; //screen buffer
		private RenderTarget frameRT2; //screen buffer2
		private RenderTarget reflectionRT;
		private RenderTarget reflectionExtraDataRT;
    
		/// <summary>
		/// Reused by the two-target reflection pass, so binding both targets needs no new array.
		/// </summary>
		private readonly RenderTargetIdentifier[] mrt2 = new RenderTargetIdentifier[2];
		
		//dynamic RenderTarget list
		private readonly List<RenderTarget> renderTargetList = new List<RenderTarget>(10);

		//special rendering
		private Material seasonTransitionBlitMaterial;
		private Material copyBlur;
		
		//===================
		//renderTarget methods
		private RenderTarget addRenderTarget(RenderTargetType _type, string _name, float _sizeFactor = 1f, RenderTargetDepthType _depthOverride = RenderTargetDepthType.Auto){
			var result = new RenderTarget(_type, renderCam, _sizeFactor, _depthOverride);
			result.name = _name;
			renderTargetList.Add(result);
			return result;
		}
		
		private void resizeRenderTargets(){
      		// Each target checks its own size against the camera. This runs once per frame from
      		// preRender, before anything draws.
      		foreach(var target in renderTargetList) target.checkSize();
		}
		
		/// <summary>
		/// Passed as the description for the distortion grab texture and for the blur.
		/// </summary>
		private RenderTarget currentRtInfo { get { return frameRT1; } }
		
		private readonly Stack<RenderTargetIdentifier> renderTargetStack = new Stack<RenderTargetIdentifier>(10);
		
		private RenderTargetIdentifier currentRT;
    
		/// <summary>
		/// Makes the target current both here and in the shared RenderContext that slices and
		/// distortion masks draw with.
		/// </summary>
		private void pushRenderTarget(RenderTargetIdentifier _renderTarget){
			renderTargetStack.Push(_renderTarget);
			currentRT = _renderTarget;
			context.currentRT = currentRT;
		}
    
		private void popRenderTarget(){
			renderTargetStack.Pop();
			// Once the stack is empty, currentRT falls back to a default identifier.
			currentRT = renderTargetStack.Count > 0 ? renderTargetStack.Peek() : default(RenderTargetIdentifier);
		}
    
    
		//===================
		//initialization/release methods
		public void init(Camera _camera){
			data = Manager.data.render;

			zPrepass = new ZPrepassHelper();
			renderCam = _camera;
			cb = new CommandBuffer() { name = "Seasons" };
			context = new RenderContext() { cb = cb };
			commandBufferEvent = CameraEvent.AfterForwardAlpha;
			// Buffers on this event are removed first, so a repeated init does not attach a second
			// copy.
			renderCam.RemoveCommandBuffers(commandBufferEvent);
			renderCam.AddCommandBuffer(commandBufferEvent, cb);
			
			lightBackRT = addRenderTarget(RenderTargetType.LightBuffer, "lightBackRT", 0.5f, RenderTargetDepthType.Auto);
			lightFrontRT = addRenderTarget(RenderTargetType.LightBuffer, "lightFrontRT", 0.5f, RenderTargetDepthType.Auto);
			frameRT1 = addRenderTarget(RenderTargetType.FrameBuffer, "frameRT1", 1f, RenderTargetDepthType.Auto);
			frameRT2 = addRenderTarget(RenderTargetType.FrameBuffer, "frameRT2", 1f, RenderTargetDepthType.Auto);
			maskRT = addRenderTarget(RenderTargetType.MaskBuffer, "maskRT", 0.5f, RenderTargetDepthType.Auto);
			transitionRT = addRenderTarget(RenderTargetType.MaskBuffer, "transitionRT", 0.5f, RenderTargetDepthType.Auto);
			windRT = addRenderTarget(RenderTargetType.MaskBuffer, "windRT", 0.5f, RenderTargetDepthType.Auto);
			reflectionRT = addRenderTarget(RenderTargetType.MaskBuffer, "reflectionRT", 0.5f, RenderTargetDepthType.Auto);
			// Only the reflection extra-data target overrides depth, to DepthOnly. It also serves
			// as the depth buffer for the two-target reflection pass.
			reflectionExtraDataRT = addRenderTarget(RenderTargetType.MaskBuffer, "reflectionExtraDataRT", 0.5f, RenderTargetDepthType.DepthOnly);
			
			seasonTransitionBlitMaterial = new Material(data.seasonTransitionShader) { hideFlags = HideFlags.HideAndDontSave };
			
			initBlur();

			PuppetPartRenderer.setSkinningModeKeyword();
		}
    
		public void destroy(){    
			// Hands the view matrix back to the camera's transform, undoing the override that
			// preRender sets each frame.
			if(renderCam) renderCam.ResetWorldToCameraMatrix();
			
			foreach(var target in renderTargetList) target.destroy();
			renderTargetList.Clear();
			
			copyBlur.destroy();
			seasonTransitionBlitMaterial.destroy();
		}
    
		private void checkCommandBufferChanged(){
			// Only a commandBufferEvent other than AfterForwardAlpha triggers a full teardown,
			// removal of every camera buffer and re-initialization.
			if(commandBufferEvent == CameraEvent.AfterForwardAlpha) return;
			destroy();
			renderCam.RemoveAllCommandBuffers();
			init(renderCam);
		}
		
		//===================
    	public void render(RenderEvent _event){
    		// OnPreRender does nothing. The pre-cull step comes before the post-render step in a
    		// frame: it clears the buffer, resizes targets and binds the globals that drawing
    		// uses.
    		switch (_event){
    			case RenderEvent.OnPreCull: preRender(); break;
    			case RenderEvent.OnPreRender: break;
    			case RenderEvent.OnPostRender: render(); break;
    			case RenderEvent.LateUpdate: checkCommandBufferChanged(); break;
    		}
    	}
		
		//===========================================
		//general methods
		private void preRender(){
			// The buffer is cleared even when there are no slices, so commands left from a
			// previous frame never run.
			cb.Clear();
			
			var renderManager = Manager.render;
			var slices = renderManager.slices;
			if(slices.Length == 0) return;
			
			renderCam.hdr = true;
			
			resizeRenderTargets();
			
			//renderPosition/renderRotation are computed in Scene.preRender
			renderCam.worldToCameraMatrix = Matrix4x4.TRS(Manager.camera.renderPosition, Manager.camera.renderRotation, new Vector3(1, 1, -1)).inverse;
			// The view matrix set just above flips Z with scale -1 because Unity's camera space
			// looks down negative Z. The frustum planes are updated only after that override.
			FrustumCulling.updateFrustumPlanes(renderCam);
			
			updateShaderBindings();
			renderManager.preCull();
		}
		
		private void render(){
			var renderManager = Manager.render;
			// Slices draw through this context during the frame. It is set back to null once
			// drawing ends.
			renderManager.context = context;
			
			var slices = renderManager.slices;
			// Every later step indexes slices[0], so an empty slice array ends the frame here.
			if(slices.Length == 0) return;
			
			renderManager.cullAndSort();
			
			//CommandBuffer specific
			var initialRT = RenderTexture.active == null ? new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget) : new RenderTargetIdentifier(RenderTexture.active);
			
			var seasons = Manager.seasons;
			// The season is switched instantly twice, so after this block the active season is
			// seasons.to.
			if(seasons.isTransitioning){
				//render the current season into frameRT2
				seasons.setSeasonInstant(seasons.from);
				renderFrame(frameRT2);
				
				//render the second season into frameRT1
				seasons.setSeasonInstant(seasons.to);
				renderFrame(frameRT1);
				
				//render the transition mask with the new season
				renderSeasonTransitionMask(slices[0]);
				
				//blend buffers with transition mask
				seasonTransitionBlitMaterial.SetTexture(ShaderID._MainTex, frameRT1);
				seasonTransitionBlitMaterial.SetTexture(ShaderID._BlendTex, frameRT2);
				seasonTransitionBlitMaterial.SetColor("_Color", data.seasonTransitionColor);
				seasonTransitionBlitMaterial.SetTexture("_Noise", data.seasonTransitionNoise);
				seasonTransitionBlitMaterial.SetFloat("_Distortion", data.seasonTransitionDistortStrength);
				// This is the fraction of the transition still left: 0.5 seconds left of 2 gives
				// 0.25.
				seasonTransitionBlitMaterial.SetFloat("_TransitionTime", seasons.transitionTimeLeft / seasons.transitionTime);
				
				// Pass 0 of the transition material combines frameRT1 (the to season) with
				// frameRT2 (the from season, bound as _BlendTex) into the output.
				cb.Blit(frameRT1, initialRT, seasonTransitionBlitMaterial, 0);
				execute();
			}else{
				renderFrame(initialRT);
			}
			
			// Runs any commands that the steps above left queued.
			if(cb.sizeInBytes > 0){
				execute();
			}
			
			restoreShaderBindings();
			renderManager.context = null;
		}
		
		//===========================================
		//methods related to clear, opaque and transparent passes
		public void renderPostprocess(RenderTexture _source, RenderTexture _destination){
			// Two stages share frameRT1 as the intermediate. Amplify writes the source into
			// frameRT1, then bloom reads frameRT1 and writes the caller's destination.
			var destination = _destination;
			_destination = frameRT1;
			
			var colorRemapParameters = Manager.render.getColorRemapParameters();   
			AmplifyUtility.amplify(renderCam, _source, _destination, colorRemapParameters);                 
			       
			_source = _destination;
			_destination = destination;
			
			var bloomParameters = Manager.render.getBloomParameters();     
			BloomUtility.bloom(renderCam, _source, _destination, bloomParameters);                                
			
		}
		
		private void renderFrame(RenderTargetIdentifier _renderTarget){
			pushRenderTarget(_renderTarget);
			
			// Clear binds the target pushed above and clears it to black before any slice draws.
			render(RenderPass.Clear, false);
			// The depth prepass runs only when the render data asks for one.
			if(data.zPrepassMode != ZPrepassMode.NoPass){
				render(RenderPass.ZPrepass, false);
			}
			renderSlices();
			
			popRenderTarget();
		}
		
		private void renderSlices() {	
			// The default ambient color stays at the bottom of the stack for the whole frame. Each
			// non-empty slice pushes its own color on top and pops it afterwards.
			pushAmbiantColor(Manager.render.defaultAmbiantColor.target);
			
			var fogPrevious = Manager.render.getFogParametersFrom(Manager.seasons.season); 
			var fogNext = Manager.render.getFogParametersTo(Manager.seasons.season);
			float factor = Manager.render.getFogParametersLerpFactor();
			// Fog blends between the from and to parameters for the current season by the lerp
			// factor. It runs at once, before any slice draws.
			ShaderUtility.setFogParameters(cb, fogPrevious, fogNext, factor);
			execute();

			var slices = Manager.render.slices;
			// render() already returned on an empty slice array, so slices[0] exists here.
			var backgroundSlice = slices[0];
			
			//skybox should be rendered before wind/visibility
			renderWindArea(backgroundSlice);
			// Wind and visibility are rendered once, from the background slice only, before the
			// slice loop.
			renderVisibilityMask(backgroundSlice);
			
			for(int i = 0, l = slices.Length; i < l; i++){
				var slice = slices[i];
				
				//check if slice should be drawn
				if(!RenderOptions.shouldDrawSlice(slice)) continue;
				if(slice.skipRendering) continue;
				
				//if slice is empty, check if we need to blur it anyway
				if(slice.objects.Count == 0){
					// An empty slice still blurs what earlier slices drew when its blur scope is
					// PreviousSlices.
					if(Manager.render.getBlurParameters(slice.type).scope == BlurScope.PreviousSlices){
						beginBlur(slice);
						endBlur(slice);
					}
				}else{
					var sliceRendersettings = Manager.render.getSliceRenderSettings(slice.type);
					// The FrontLight clear reads this color through currentAmbiantColor, so each
					// slice's front light buffer starts at that slice's ambient tint.
					pushAmbiantColor(sliceRendersettings.seasonsAmbiantColor.target);
					
					slice.enableShaderKeywords();
					
					//render lights
					render(slice, RenderPass.BackLight, true);
					// Back light clears to black and front light to the ambient color, each in its
					// own buffer. updateShaderBindings binds both buffers globally as _BackLight
					// and _FrontLight.
					render(slice, RenderPass.FrontLight, true);

					//render water reflection
					renderReflection(slice);

					//blur
					beginBlur(slice);
					
					//render object on top of the blurred buffer
					render(slice, RenderPass.Object, true);
					
					//render distortion masks
					renderDistortionMask(slice);
					
					// With PreviousSlices scope, this blurs the current target in place after this
					// slice's objects and distortion masks are drawn.
					endBlur(slice);
					
					if(cb.sizeInBytes > 0) execute();
					
					slice.disableShaderKeywords();
					
					popAmbiantColor();
				}
			}
			
			// Post-process effects run once, after all slices, on the target the frame is drawing
			// into.
			renderPostprocess();
			
			popAmbiantColor();
		}
		
		private void renderPostprocess(){

			var postprocess = Manager.render.getPostProcess();

			if(postprocess.isNullOrEmpty()) return;

			var initialRT = currentRT;
			// One temporary texture with no depth, sized like frameRT1, is the ping-pong partner
			// of the current target.
			var rt = RenderTexture.GetTemporary(frameRT1.width, frameRT1.height, 0);
			var rtId = new RenderTargetIdentifier(rt);
			
			int i = 0;
			foreach(var pp in postprocess){
				// Even-indexed effects read the current target and write the temporary; odd ones
				// do the reverse. With three effects the chain is current to temp, temp to
				// current, current to temp.
				if (i % 2 == 0){
					pp.onRenderImage(cb, initialRT, rtId);
				}else{
					pp.onRenderImage(cb, rtId, initialRT);
				}
				execute();
				++i;
			}
			
			// An odd count leaves the result in the temporary, so it is copied back. Three effects
			// end with i = 3 and one extra blit.
			if (i % 2 != 0){
				cb.Blit(rtId, initialRT);
				execute();
			}

			RenderTexture.ReleaseTemporary(rt);
		}
		
		private void renderReflection(RenderSlice _slice){
			var reflections = _slice.waterReflections;
			
			// Slices without water reflections skip the pass and never touch the SWING_REFLECTION
			// keyword.
			if(reflections.Count == 0) return;
			
			Shader.EnableKeyword("SWING_REFLECTION");
			
			var chosenOne = reflections[0];
			
			// With several reflections, the one with the lowest evaluateRenderPriority is drawn,
			// and ties keep the earlier entry. A single reflection is used without being
			// evaluated.
			if(reflections.Count > 1){
				var distance = float.MaxValue;
				var camPoint = Manager.camera.renderPosition;
				for(int i = 0; i < reflections.Count; i++){
					var reflection = reflections[i];
					var renderPriority = reflection.evaluateRenderPriority(renderCam, camPoint);
					if(renderPriority < distance){
						distance = renderPriority;
						chosenOne = reflection;
					}
				}
			}
			
			//bind water reflection parameters to shader
			chosenOne.bindSurfaceParameters();
			
			// The soft pass applies only on Playground slices whose chosen reflection asks for it.
			// It draws the extra-data target and the color target in two separate passes instead
			// of the combined two-target pass.
			bool softPassOverride = chosenOne.useSoftPass && _slice.type == RenderSliceType.Playground;
			
			if(softPassOverride){
				Shader.EnableKeyword("SWING_REFLECTION_SOFT_PASS");
				render(_slice, RenderPass.WaterReflectionSoftPass);
				Shader.DisableKeyword("SWING_REFLECTION_SOFT_PASS");
				
				render(_slice, RenderPass.WaterReflection);
			}else{
				render(_slice, RenderPass.WaterReflectionMRT);	
			}
			
			Shader.SetGlobalTexture(ShaderID._ReflectionBuffer, reflectionRT);
			Shader.SetGlobalTexture(ShaderID._ReflectionExtraBuffer, reflectionExtraDataRT);
			
			Shader.DisableKeyword("SWING_REFLECTION");
		}
		
		private void renderDistortionMask(RenderSlice _slice){
			var distortionMasks = _slice.distortionMasks;
			
			if(distortionMasks.Count == 0) return;
			
			// One temporary grab texture, registered as _GrabTexture and described by frameRT1,
			// serves all masks of the slice.
			var rt = cb.getTemporaryRT(ShaderID._GrabTexture, currentRtInfo);
			
			for(int i = 0, l = distortionMasks.Count; i < l; i++){
				var distortionMask = distortionMasks[i];
				// The frame is copied again before every mask, so each mask sees the masks drawn
				// before it. Blit changes the bound target, so currentRT is bound again before
				// drawing.
				cb.Blit(currentRT, rt);
				cb.SetRenderTarget(currentRT);
				
				//render distortion
				distortionMask.render(context);
			}
			
			cb.ReleaseTemporaryRT(rt);
			
			execute();
		}
		
		private void renderWindArea(RenderSlice _slice){
			// Only the background slice is passed here, so its wind areas decide the wind buffer
			// for the whole frame.
			if(_slice.windAreas.Count > 0){
				//render wind area to its own render target
				render(_slice, RenderPass.WindArea);

				//send render target and corresponding parameters to shader
				Shader.SetGlobalTexture(ShaderID._WindBuffer, windRT);
			}else{
				//on slice without wind, simply pass default black texture to shader
				Shader.SetGlobalTexture(ShaderID._WindBuffer, data.blackTexture);
			}
		}
		
		private void renderVisibilityMask(RenderSlice _slice){
			if(_slice.visibilityMasks.Count > 0){
				//render masks to its own render target
				render(_slice, RenderPass.VisibilityMask);
			
				//send render target and corresponding parameters to shader
				ShaderUtility.setMaskBuffer(maskRT, RenderMask.Type.Visibility);
			}else{
				ShaderUtility.setMaskBuffer(data.blackTexture, RenderMask.Type.Visibility);
			}
		}
		
		private void renderSeasonTransitionMask(RenderSlice _slice){
			// This is called only during a transition, with the background slice, after both
			// seasons have been drawn.
			if(_slice.seasonMasks.Count > 0){
				//render masks to its own render target
				render(_slice, RenderPass.SeasonTransition);
			
				//send render target and corresponding parameters to shader
				ShaderUtility.setMaskBuffer(transitionRT, RenderMask.Type.SeasonTransition);
			}else{
				ShaderUtility.setMaskBuffer(data.blackTexture, RenderMask.Type.SeasonTransition);
			}
		}
		
		//===========================================
		//methods related to the ScreenCopy pass
		private void initBlur(){
			copyBlur = new Material(data.singleSliceCopyBlurShader) { hideFlags = HideFlags.HideAndDontSave };
		}
		
		private void beginBlur(RenderSlice _slice){
			var blurRset = Manager.render.getBlurParameters(_slice.type);
			switch(blurRset.scope){
				// SingleSlice is rejected here and in endBlur, so any slice configured that way
				// throws during rendering.
				case BlurScope.SingleSlice: throw new System.NotImplementedException("BlurScope.SingleSlice not supported in CommandBuffer mode");
				case BlurScope.None:    break;
				case BlurScope.PreviousSlices:    break; //nothing to do here
			}
		}
		
		private void endBlur(RenderSlice _slice){
			var blurRset = Manager.render.getBlurParameters(_slice.type);
			switch(blurRset.scope){
				case BlurScope.SingleSlice: throw new System.NotImplementedException("BlurScope.SingleSlice not supported in CommandBuffer mode");
				case BlurScope.None:   break;
				case BlurScope.PreviousSlices:
          			// Source and destination are both currentRT, so the blur happens in place, and
          			// it runs immediately.
          			BlurUtility.blur(cb, currentRtInfo, currentRT, currentRT, blurRset);
          			execute();
          			break;
			}
		}
		
		//===========================================
		//CommandBuffer Utility methods
		private void render(RenderSlice _slice, RenderPass _pass, bool _execute = true){
			// prepare binds and clears the pass target before the slice records its draws.
			prepare(_pass);
			_slice.render(context);
			if(_execute) execute();
		}
		
		private void render(List<RenderSlice> _slices, RenderPass _pass){
			prepare(_pass);
			foreach(var slice in _slices){
				slice.render(context);	
			}
			execute();
		}
		
		/// <summary>
		/// Handles passes not tied to one slice. ZPrepass draws every drawable slice; the other
		/// passes only run what prepare queued, such as the Clear.
		/// </summary>
		private void render(RenderPass _pass, bool _avoidClear = false){
			prepare(_pass, _avoidClear);
			switch(_pass){
				case RenderPass.ZPrepass:
					zPrepass.zPrepassBegin(context);
					var slices = Manager.render.slices;
					// Slices go from last to first, the reverse of the main loop. The draw filters
					// are the same, but empty slices are skipped.
					for(int i = slices.Length - 1; i >= 0; i--){
						var slice = slices[i];
						if(RenderOptions.shouldDrawSlice(slice) && !slice.skipRendering && slice.objects.Count > 0){
							slice.render(context);	//don't skip disabled slices to avoid flickering on transparent objects
						}
					}
					execute();
					zPrepass.zPrepassEnd(context);
					break;
				default: execute(); break;
			}
		}
		
		private Color clearColor{ get{ return Color.black; } }
		
		/// <summary>
		/// Each pass binds its own target and clears it with a pass-specific color. Object,
		/// ZPrepass and Clear use the current stack target. Only ZPrepass, SeasonTransition and
		/// VisibilityMask pick a replacement shader; every other pass hands null to the camera.
		/// </summary>
		private void prepare(RenderPass _pass, bool _avoidClear = false){
			context.pass = _pass;
			
			Shader shader = null;

			switch (_pass){
				case RenderPass.ClearTransparent: cb.SetRenderTarget(currentRT); cb.ClearRenderTarget(true, true, Color.clear); break;
				case RenderPass.Clear: cb.SetRenderTarget(currentRT); cb.ClearRenderTarget(true, true, clearColor); break;
				case RenderPass.ZPrepass: cb.SetRenderTarget(currentRT); shader = data.zPrepassShader; break;
				
				case RenderPass.WaterReflectionSoftPass: cb.SetRenderTarget(reflectionExtraDataRT); cb.ClearRenderTarget(true, true, Color.black); break;
				case RenderPass.WaterReflection: cb.SetRenderTarget(reflectionRT); cb.ClearRenderTarget(true, true, Color.black); break;
				case RenderPass.WaterReflectionMRT:
					mrt2[0] = reflectionRT;
					mrt2[1] = reflectionExtraDataRT;
					// Both reflection targets are written at once, with reflectionExtraDataRT
					// supplying depth.
					cb.SetRenderTarget(mrt2, reflectionExtraDataRT);
				cb.ClearRenderTarget(true, true, Color.black); break;
				
				case RenderPass.Object: cb.SetRenderTarget(currentRT); break;
				case RenderPass.BackLight: cb.SetRenderTarget(lightBackRT); cb.ClearRenderTarget(true, true, Color.black); break;
				// This peeks the ambient stack, so FrontLight must run while renderSlices has a
				// color pushed. On an empty stack, Peek throws.
				case RenderPass.FrontLight: cb.SetRenderTarget(lightFrontRT); cb.ClearRenderTarget(true, true, currentAmbiantColor); break;
				
				// SeasonTransition is the only pass that can skip its clear, through _avoidClear.
				case RenderPass.SeasonTransition: cb.SetRenderTarget(transitionRT); if(!_avoidClear) cb.ClearRenderTarget(true, true, Color.black); shader = data.maskShader; break;
				case RenderPass.VisibilityMask: cb.SetRenderTarget(maskRT); cb.ClearRenderTarget(true, true, Color.clear); shader = data.maskShader; break;
				case RenderPass.WindArea: cb.SetRenderTarget(windRT); cb.ClearRenderTarget(true, true, Color.clear); break;
			}
			
			//mask shaders
			renderCam.SetReplacementShader(shader, null);
		}
		
		private void execute(){
			// Commands run immediately rather than at the camera event. Clearing afterwards means
			// each call starts with an empty buffer.
			Graphics.ExecuteCommandBuffer(cb);
			cb.Clear();
		}
		
		//===========================================
		//shader parameters binding method
		private void updateShaderBindings(){
			updateShaderBindings_UnscaledTime();
			
			Shader.SetGlobalTexture(ShaderID._BackLight, lightBackRT);
			Shader.SetGlobalTexture(ShaderID._FrontLight, lightFrontRT);
			Shader.SetGlobalFloat(ShaderID._CameraFar, renderCam.farClipPlane);
		}
		
		private void updateShaderBindings_UnscaledTime(){
			var rawTime = UnityEngine.Time.realtimeSinceStartup;
			// At 10 seconds since startup this gives (0.5, 10, 20, 30). Real time keeps advancing
			// even when the time scale is zero.
			var v = new Vector4(rawTime / 20f, rawTime, rawTime * 2f, rawTime * 3f);
			Shader.SetGlobalVector(ShaderID._UnscaledTime, v);
		}
		
		private void restoreShaderBindings(){
		}
		
		
		//===========================================
		//color methods
		private Color currentAmbiantColor{ get{ return ambiantColorStack.Peek(); } }
		
		private readonly Stack<Color> ambiantColorStack = new Stack<Color>(10);
		
		private void pushAmbiantColor(Color _color){ ambiantColorStack.Push(_color); }
		private void popAmbiantColor(){ ambiantColorStack.Pop(); }
		
	}//cls CameraRenderer
	
}//ns Swing

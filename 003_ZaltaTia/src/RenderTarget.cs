/*
 * Wraps one RenderTexture whose size, format, depth bits and filter mode come either from a
 * RenderTargetType or from explicit dimensions. The texture is rebuilt when those settings change.
 * Camera-bound targets take their size from the camera's pixel size times cameraSizeMultiplier.
 * checkSize re-reads that size and rebuilds only on a mismatch, while changeSize always rebuilds
 * with the given dimensions. Every rebuild goes through createRenderTexture, which destroys the
 * previous texture and keeps its name. Implicit conversions let an instance be passed wherever a
 * RenderTexture or RenderTargetIdentifier is accepted.
 */
using System;
using UnityEngine;
namespace ZaltaTia
{
	public class RenderTarget
	{
        /// <summary>
        /// The light and frame buffers take hdrTextureFormat when camera.hdr is set and
        /// sdrTextureFormat otherwise.
        /// </summary>
        const RenderTextureFormat hdrTextureFormat = RenderTextureFormat.ARGBFloat;
        const RenderTextureFormat sdrTextureFormat = RenderTextureFormat.ARGBHalf;
        public readonly RenderTargetType type;
        public readonly Camera camera;
        public readonly RenderTextureFormat format;
        public readonly int depth;
        /// <summary>
        /// Stays bilinear unless the type switch sets Point; the width/height constructor keeps
        /// this default.
        /// </summary>
        public readonly FilterMode filterMode = FilterMode.Bilinear;
        /// <summary>
        /// True only for camera-sized types; checkSize returns at once when it is false.
        /// </summary>
        private readonly bool useCameraSize;
        public RenderTexture renderTexture { get; private set; }
        /// <summary>
        /// Both conversions read renderTexture at call time, so after a rebuild they yield the new
        /// texture.
        /// </summary>
        public static implicit operator RenderTexture(RenderTarget _this)
        {
            return _this.renderTexture;
        }
        public static implicit operator UnityEngine.Rendering.RenderTargetIdentifier(RenderTarget _this)
        {
            return new UnityEngine.Rendering.RenderTargetIdentifier(_this.renderTexture);
        }
        public RenderBuffer depthTexture
        {
            get
            {
                return this.renderTexture.depthBuffer;
            }
        }
		public int width { get; private set; }
		public int height { get; private set; }
		
		/// <summary>
		/// Scale applied to the camera's pixel size in setSizeFromCamera; a change takes effect on
		/// the next checkSize.
		/// </summary>
		public float cameraSizeMultiplier = 1f;
		
		public RenderTarget(RenderTargetType _type, Camera _camera, float _cameraSizeMultiplier = 1f, RenderTargetDepthType _depthOverride = RenderTargetDepthType.Auto)
		{
			this.type = _type;
			this.camera = _camera;
			this.cameraSizeMultiplier = _cameraSizeMultiplier;
			
			// FogVolumeBuffer has a fixed 400x300 size, while every other type reads the camera
			// here, so camera must be non-null for them.
			switch(this.type)
			{
                case RenderTargetType.FogVolumeBuffer:
                    this.format = hdrTextureFormat;
                    this.depth = 16;
                    this.useCameraSize = false;
                    this.width = 400;
                    this.height = 300;
                    break;
                    
				case RenderTargetType.LightBuffer:
					this.format = (this.camera.hdr == true) ? hdrTextureFormat : sdrTextureFormat;
					this.depth = 0;
					this.useCameraSize = true;
					setSizeFromCamera();
					break;
					
				case RenderTargetType.BlurBuffer:
					this.format = RenderTextureFormat.ARGB32;
					this.depth = 0;
					this.useCameraSize = true;
					setSizeFromCamera();
					break;
					
				case RenderTargetType.FrameBuffer:
					this.filterMode = FilterMode.Point;
					this.format = (this.camera.hdr == true) ? hdrTextureFormat : sdrTextureFormat;
					this.depth = 24;
					this.useCameraSize = true;
					setSizeFromCamera();
					break;
					
				case RenderTargetType.ZPrepass:
					this.filterMode = FilterMode.Point;
					this.format = RenderTextureFormat.Depth;
					this.depth = 24;
					this.useCameraSize = true;
					setSizeFromCamera();
					break;
					
				case RenderTargetType.MaskBuffer:
					this.format = RenderTextureFormat.ARGB32;
					this.depth = 0;
					this.useCameraSize = true;
					setSizeFromCamera();
					break;
					
				
				default: throw new ArgumentOutOfRangeException("_type");
			}
			
			// Auto matches no case, so the depth picked by the type switch stays; the other values
			// replace it, e.g. a BlurBuffer with DepthOnly gets 16 depth bits.
			RenderTargetDepthType depthType = _depthOverride;
			switch(depthType)
			{
				case RenderTargetDepthType.DepthAndStencil :
					this.depth = 24;
					break;
				case RenderTargetDepthType.DepthOnly :
					this.depth = 16;
					break;
				case RenderTargetDepthType.None :
					this.depth = 0;
					break;
			}
			
			createRenderTexture();
		}
		
		public RenderTarget(int _width, int _height)
		{
			// Fixed-size target not tied to a camera, so checkSize never resizes it.
			this.type = RenderTargetType.RenderTexture;
			this.camera = null;
			this.useCameraSize = false;
			this.width = _width;
			this.height = _height;
			this.format = RenderTextureFormat.ARGB32;
			this.depth = 0;
			
			createRenderTexture();
		}
		
		
		public void destroy()
		{
			if(this.renderTexture)
			{
				ObjectExt.destroy(this.renderTexture);
			}
		}
		
		/// <summary>
		/// Truncates toward zero, then clamps to at least 1: a 1920x1080 camera at multiplier 0.5
		/// gives 960x540, and a multiplier small enough to yield 0 still gives 1x1.
		/// </summary>
		void setSizeFromCamera()
		{
			width = (int)( camera.pixelWidth * cameraSizeMultiplier );
			height = (int)( camera.pixelHeight * cameraSizeMultiplier );
			width = Mathf.Max(1, width);
			height = Mathf.Max(1, height);
		}
		
		/// <summary>
		/// filterMode is not compared, so a filter change alone never triggers a rebuild here.
		/// </summary>
		bool needsRebuild
		{
			get
			{
				return this.renderTexture == null 
						|| this.renderTexture.width != width
						|| this.renderTexture.height != height
						|| this.renderTexture.format != format
                        || this.renderTexture.depth != depth;
			}
		}
		
		public void checkSize()
		{
			if(this.useCameraSize == false)
				return;
			
			setSizeFromCamera();
			if (needsRebuild == true)
			{
				createRenderTexture();
			}
		}
		
		/// <summary>
		/// Rebuilds even if the size is unchanged; for camera-sized targets the next checkSize
		/// replaces these dimensions with the camera's.
		/// </summary>
		public void changeSize(int _width, int _height)
		{
			this.width = _width;
			this.height = _height;
			createRenderTexture();
		}
		
		/// <summary>
		/// The first build names the texture after the type; later builds carry over the name of
		/// the texture they replace, so a name set through the name property survives resizes.
		/// HideAndDontSave keeps the texture out of the hierarchy and out of saved scenes.
		/// </summary>
		void createRenderTexture()
		{
			string name;
			
			if(this.renderTexture)
			{
				name = this.renderTexture.name;
				ObjectExt.destroy(this.renderTexture);
			}
			else
			{
				name = this.type.ToString();
			}
			
			this.renderTexture = new RenderTexture(width, height, depth, format);
			this.renderTexture.hideFlags = HideFlags.HideAndDontSave;
			
			this.renderTexture.filterMode = this.filterMode;
			this.renderTexture.Create();
			this.renderTexture.name = name;
		}
		
		/// <summary>
		/// Reads and writes renderTexture directly, so it needs a built texture; both constructors
		/// build one before returning.
		/// </summary>
		public string name
		{
			get
			{
				return this.renderTexture.name;
			}
			
			set
			{
				this.renderTexture.name = value;
			}
		}

        
	}
}

/*
 * Base render manager that registers itself as Manager.render on init, numbers and initializes its
 * render slices, and passes preCull and cullAndSort on to every slice in array order. It owns a
 * RenderSettingsBlender, which is updated each LateUpdate and answers the blur, bloom, fog,
 * color-remap and post-process queries and the zone registration. Static helpers turn a world z
 * and a sorting order into an integer sort weight, and the cullAndSort variants do so only for
 * visible renderers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ZaltaTia.Seasons
{
	public abstract class RenderManager : BaseManager
	{
		public BloomParameters defaultBloomParameters;
		public SeasonColors defaultAmbiantColor = Color.gray;
		
		RenderSettingsBlender renderSettingsBlender = new RenderSettingsBlender();
		public RenderSettingsData defaultRenderSettings => Manager.data.render.defaultRenderSettings;
		
		[CustomLabel]
		public RenderSlice[] slices;
		[NonSerialized] public bool isInit = false;

		// temp var
		const float minDepthStep = 0.0001f;
		const float depthScale = 1000000;
		
		/// <summary>
		/// Negating z makes a smaller z give a larger weight. For example, z 0.5 with order 3 gives
		/// -500000 + 3 = -499997, while z 0.4 gives -399997. The order only changes the result
		/// between objects whose z differs by less than about order / 1000000.
		/// </summary>
		public static int computeSortingWeight(float _worldZ, int _sortingOrder)
			=> (int)(_worldZ * -1f * depthScale) + _sortingOrder;

		public static int computeSortingWeight(Transform _transform, Renderer _renderer)
			=> (int)(_transform.position.z * -1f * depthScale) + _renderer.sortingOrder;
	
		public static int computeSortingWeight(Transform _transform, int _sortingOrder)
			=> (int)(_transform.position.z * -1f * depthScale) + _sortingOrder;

		/// <summary>
		/// Returns false with weight 0 for renderers outside the frustum. The int weight is widened
		/// into the long out parameter.
		/// </summary>
		public static bool cullAndSort(Renderer _renderer, Transform _transform, out long _sortingWeight)
		{
			if (FrustumCulling.isVisible(_renderer))
			{
				_sortingWeight = computeSortingWeight(_transform.position.z, _renderer.sortingOrder);
				return true;
			}

			_sortingWeight = 0;
			return false;
		}
		
		public static bool cullAndSort(Renderer _renderer, Transform _transform, int _sortingOrder, out long _sortingWeight)
		{
			if (FrustumCulling.isVisible(_renderer))
			{
				_sortingWeight = computeSortingWeight(_transform.position.z, _sortingOrder);
				return true;
			}

			_sortingWeight = 0;
			return false;
		}
		
		void initSlices()
		{
			for (int i = 0, count = slices.Length; i < count; i++)
			{
				var slice = slices[i];	
				// Each slice's order is its index in the serialized array, and it is assigned
				// before the slices are initialized.
				slice.order = i;
			}
		}
		
		/// <summary>
		/// Searches in array order, so the first slice with the id wins, and it returns null when
		/// none matches.
		/// </summary>
		public RenderSlice getSlice(RenderSliceID _id)
		{
			for (int i = 0, count = slices.Length; i < count; i++)
			{
				var slice = slices[i];
				if(slice.id == _id)
					return slice;
			}

			return null;
		}

		protected override void initInternal()
		{
			Manager.render = this;
			initSlices();
			initCullingGroups();
			renderSettingsBlender.init();
		}
		
		protected override void OnDestroy()
		{
			dummy_OnDestroy();
			destroyCullingGroups();
		}

		void initCullingGroups()
		{
			// isInit keeps the slices from being initialized twice and lets destroyCullingGroups
			// skip slices that were never initialized.
			if(isInit)
				return;
			
			isInit = true;

			for (int i = 0, count = slices.Length; i < count; i++)
			{
				var slice = slices[i];
				slice.init();
			}	
		}
	
		void destroyCullingGroups()
		{
			if(!isInit)
				return;
			
			isInit = false;
			
			for (int i = 0, count = slices.Length; i < count; i++)
			{
				var slice = slices[i];
				slice.destroy();
			}
		}
		
		public void tryPreloadShaders()
		{
			// Does nothing unless preloading is enabled in the render data; otherwise it calls
			// WarmUp on each configured collection.
			if (!Manager.data.render.preloadShaders) 
				return;
			
			var collections = Manager.data.render.shadersToPreload;
			
			foreach (var collection in collections)
			{
				collection.WarmUp();
			}
		}

		public void preCull()
		{
			for (int i = 0, count = slices.Length; i < count; i++)
			{
				var slice = slices[i];
				slice.preCull();
			}
		}
		
		public void cullAndSort()
		{
			for (int i = 0, count = slices.Length; i < count; i++)
			{
				var slice = slices[i];
				slice.cullAndSort();
			}
		}

		/// <summary>
		/// Blended settings are refreshed once here per LateUpdate, and
		/// forceRenderSettingsBlenderUpdate gives an extra refresh outside it.
		/// </summary>
		protected override void LateUpdate()
		{
			dummy_LateUpdate();
			renderSettingsBlender.update();
		}
	
		public void forceRenderSettingsBlenderUpdate()
			=> renderSettingsBlender.update();

		public void register(RenderSettingsZone _zone)
			=> renderSettingsBlender.register(_zone);
	
		public void unregister(RenderSettingsZone _zone)
			=> renderSettingsBlender.unregister(_zone);

		public SliceRenderSettings getSliceRenderSettings(RenderSliceType _type)
			=> renderSettingsBlender.getSliceRenderSettings(_type);
		
		public BlurParameters getBlurParameters(RenderSliceType _sliceType)
			=> renderSettingsBlender.getBlurParameters(_sliceType);
		
		public AmplifyParameters getColorRemapParameters()
			=> renderSettingsBlender.getColorRemapParameters();

		public BloomParameters getBloomParameters()
			=> renderSettingsBlender.getBloomParameters();
	
		public FogParameters getFogParametersFrom(Season _season)
			=> renderSettingsBlender.getFogParametersFrom(_season);
		
		public FogParameters getFogParametersTo(Season _season)
			=> renderSettingsBlender.getFogParametersTo(_season);

		public float getFogParametersLerpFactor()
			=> renderSettingsBlender.getFogParametersLerpFactor();

		public List<ICommandBufferPostProcess> getPostProcess()
			=> renderSettingsBlender.getPostProcess();
		
		public RenderContext context { get; set; }
	
	}

	/// <summary>
	/// Blurs the whole camera image through BlurUtility's immediate RenderTexture path, using the
	/// parameters stored on the component.
	/// </summary>
	public abstract class Blur : ZaltaTia.BaseMonoBehaviour
	{
		[UnityEngine.Serialization.FormerlySerializedAs("parameter")]
		public BlurParameters parameters = BlurParameters.defaultParameters;

		protected override void OnRenderImage(RenderTexture _source, RenderTexture _destination)
		{
			BlurUtility.blur(_source, _destination, parameters);
		}
	}
}

/*
 * Collects named shader values from serialized lists and writes them onto a set of renderers
 * through one shared SwingMaterialPropertyBlock. The values are plain and seasonal vectors, colors
 * and floats, plus textures. OnEnable builds the block from the chosen renderers, sets up running
 * totals for entries flagged timeCumulative, applies once, and then registers for season changes,
 * each of which reapplies. While any running total exists, Update grows the totals and reapplies
 * every frame. Seasonal colors and floats use the season set through overrideSeason when there is
 * one, otherwise the seasons manager's current season.
 */
using UnityEngine;
namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Provides control over several properties applied to a Renderer component. It will react to seasonal change.
	/// </summary>
	public abstract class GenericMaterialPropertyBlock :BaseMonoBehaviour, ISeasonInstantChangeListener, IEditorSeasonInstantChangeListener
	{
		//Vector4
		[System.Serializable]
		public class Vector4PropertyBlock
		{
			public string name;
			public Vector4 vector;
			/// <summary>
			/// When set, the shader gets a running total instead of this vector; the total starts
			/// at zero and grows by vector per second.
			/// </summary>
			public bool timeCumulative;
		}
		public System.Collections.Generic.List<Vector4PropertyBlock> vectors;

		//SeasonVector4
		[System.Serializable]
		public class SeasonVector4PropertyBlock
		{
			public string name;
			public SeasonVector4 value;
			/// <summary>
			/// When set, the running total grows by value.lerp per second; otherwise value.target
			/// is sent.
			/// </summary>
			public bool timeCumulative;
		}
		public System.Collections.Generic.List<SeasonVector4PropertyBlock> seasonVectors;

		//Float
		[System.Serializable]
		public class FloatPropertyBlock
		{
			public string name;
			public float floatValue;
			public bool timeCumulative;
		}
		public System.Collections.Generic.List<FloatPropertyBlock> floats;

		//SeasonFloats
		[System.Serializable]
		public class SeasonFloatsPropertyBlock
		{
			public string name;
			/// <summary>
			/// Indexed by the resolved season when the block is filled.
			/// </summary>
			public SeasonFloats value;
		}
		public System.Collections.Generic.List<SeasonFloatsPropertyBlock> seasonFloats;

		//Color
		[System.Serializable]
		public class ColorPropertyBlock
		{
			public string name;
			public Color color;
		}
		public System.Collections.Generic.List<ColorPropertyBlock> colors;

		//SeasonColors
		[System.Serializable]
		public class SeasonColorsPropertyBlock
		{
			public string name;
			/// <summary>
			/// Initialized from Color.white.
			/// </summary>
			public SeasonColors value = Color.white;
		}
		public System.Collections.Generic.List<SeasonColorsPropertyBlock> seasonColors;

		//Texture
		[System.Serializable]
		public class TexturePropertyBlock
		{
			public string name;
			public Texture2D texture;
		}
		public System.Collections.Generic.List<TexturePropertyBlock> textures;

		//rendering options
		public bool onlyAffectSpecificRenderers = false;
		/// <summary>
		/// Read only when onlyAffectSpecificRenderers is true, and only at the first successful
		/// build.
		/// </summary>
		[DependsOn("onlyAffectSpecificRenderers")]
		public Renderer[] specificRenderers;

		//cumulative time
		bool hasCumulative;
		/// <summary>
		/// Keyed by the entry instance, so two entries with the same shader name keep separate
		/// totals.
		/// </summary>
		System.Collections.Generic.Dictionary<Vector4PropertyBlock, Vector4> cumulativeVectors;
		System.Collections.Generic.Dictionary<SeasonVector4PropertyBlock, Vector4> cumulativeSeasonVectors;
		System.Collections.Generic.Dictionary<FloatPropertyBlock, float> cumulativeFloats;

		/// <summary>
		/// Renderers that receive the block, captured once at build time.
		/// </summary>
		Renderer[] rendererArray;
		/// <summary>
		/// Stays null until a usable first renderer is found; fill and apply do nothing while it is
		/// null.
		/// </summary>
		SwingMaterialPropertyBlock propertyBlock;

		/// <summary>
		/// Initialize the materialPropertyBlock, register the callback and apply the block
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			buildPropertyBlock();
			// Must run before applyPropertyBlock: filling reads the cumulative dictionaries for
			// every flagged entry, and they must already hold those keys.
			buildCumulative();
			applyPropertyBlock();
			registerCallback();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			unregisterCallback();
		}

		#region callback
		void registerCallback()
		{
			// Without a seasons manager no callbacks are registered, so values are applied only
			// from OnEnable and Update.
			if (!Manager.seasons)
				return;

			Manager.seasons.register( this );
			Manager.seasons.register( (IEditorSeasonInstantChangeListener) this );
		}

		void unregisterCallback()
		{
			if (!Manager.seasons)
				return;

			Manager.seasons.unregister( this );
			Manager.seasons.unregister( (IEditorSeasonInstantChangeListener) this );
		}
		#endregion

		protected override void Update()
		{
			base.Update();
			updateCumulative();
		}

		void ISeasonInstantChangeListener.onSeasonInstantChange(Season _season)
		{
			applyPropertyBlock();
		}

		void IEditorSeasonInstantChangeListener.onEditorSeasonInstantChange(Season _season)
		{
			applyPropertyBlock();
		}

		void buildCumulative()
		{
			// Existing totals are kept through ContainsKey, so disabling and re-enabling resumes
			// from the previous total instead of restarting at zero.
			hasCumulative = false;
			//vectors
			if (vectors != null)
				foreach (Vector4PropertyBlock propVec in vectors)
					if (propVec.timeCumulative)
					{
						hasCumulative = true;
						if (cumulativeVectors == null)
							cumulativeVectors = new System.Collections.Generic.Dictionary<Vector4PropertyBlock, Vector4>( 1 );

						if (!cumulativeVectors.ContainsKey( propVec ))
							cumulativeVectors.Add( propVec, Vector4.zero );
					}
			//seasonVectors
			if (seasonVectors != null)
				foreach (SeasonVector4PropertyBlock sPropVec in seasonVectors)
					if (sPropVec.timeCumulative)
					{
						hasCumulative = true;
						if (cumulativeSeasonVectors == null)
							cumulativeSeasonVectors = new System.Collections.Generic.Dictionary<SeasonVector4PropertyBlock, Vector4>( 1 );

						if (!cumulativeSeasonVectors.ContainsKey( sPropVec ))
							cumulativeSeasonVectors.Add( sPropVec, Vector4.zero );
					}
			//floats
			if (floats != null)
				foreach (FloatPropertyBlock propFloat in floats)
					if (propFloat.timeCumulative)
					{
						hasCumulative = true;
						if (cumulativeFloats == null)
							cumulativeFloats = new System.Collections.Generic.Dictionary<FloatPropertyBlock, float>( 1 );

						if (!cumulativeFloats.ContainsKey( propFloat ))
							cumulativeFloats.Add( propFloat, 0f );
					}
		}

		void updateCumulative()
		{
			if (!hasCumulative)
				return;

			// Iterates over a copy of the keys, because writing through the indexer while
			// enumerating Keys would invalidate the enumerator.
			if (cumulativeVectors != null)
				foreach (Vector4PropertyBlock propVec in new System.Collections.Generic.List<Vector4PropertyBlock>( cumulativeVectors.Keys ))
					cumulativeVectors[propVec] += propVec.vector * Time.deltaTime;

			if (cumulativeSeasonVectors != null)
				foreach (SeasonVector4PropertyBlock sPropVec in new System.Collections.Generic.List<SeasonVector4PropertyBlock>( cumulativeSeasonVectors.Keys ))
					cumulativeSeasonVectors[sPropVec] += sPropVec.value.lerp * Time.deltaTime;

			if (cumulativeFloats != null)
				foreach (FloatPropertyBlock propFloat in new System.Collections.Generic.List<FloatPropertyBlock>( cumulativeFloats.Keys ))
					cumulativeFloats[propFloat] += propFloat.floatValue * Time.deltaTime;

			// Reapplies every frame so the growing totals reach the renderers.
			applyPropertyBlock();
		}

		void buildPropertyBlock()
		{
			// Built only once: later changes to the renderer settings or children are not picked
			// up.
			if (propertyBlock != null)
				return;

			// GetComponentsInChildren with true includes inactive children as well as this
			// object's own renderer.
			rendererArray = onlyAffectSpecificRenderers ? specificRenderers : gameObject.GetComponentsInChildren<Renderer>( true );
			// The block is created from the first renderer only; if that entry is missing, no
			// block exists and nothing is ever applied.
			if (rendererArray.Length > 0 && rendererArray[0])
				propertyBlock = new SwingMaterialPropertyBlock( rendererArray[0] ); //specificRenderers can be empty
		}

		/// <summary>
		/// Once set by overrideSeason, it stays set; nothing shown clears it.
		/// </summary>
		bool overrideSeasonTarget;
		Season seasonOverride;
		
		/// <summary>
		/// Forces the season used to fill the property block, whatever the current season is.
		/// </summary>
		public void overrideSeason(Season _season)
		{
			overrideSeasonTarget = true;
			seasonOverride = _season;
			
			// Builds first so that an override issued before OnEnable still finds a block to fill.
			buildPropertyBlock();
			applyPropertyBlock();
		}

		/// <summary>
		/// Writes colors, then vectors, floats and textures. The season is seasonOverride when
		/// overriding; otherwise it is the manager's season, and with no manager it falls back to
		/// seasonOverride, which is Season's default value if never set.
		/// </summary>
		void fillPropertyBlock()
		{
			if (propertyBlock == null)
				return;

			//Get season
			Season season = overrideSeasonTarget ? seasonOverride : ( Manager.seasons ? Manager.seasons.season : seasonOverride );

			//Colors
			if (!colors.isNullOrEmpty())
				foreach (var p in colors)
					propertyBlock.SetColor( p.name, p.color );

			if (!seasonColors.isNullOrEmpty())
				foreach (var p in seasonColors)
					propertyBlock.SetColor( p.name, p.value[season] );

			//Vectors
			if (!vectors.isNullOrEmpty())
				foreach (var p in vectors)
					propertyBlock.SetVector( p.name, p.timeCumulative ? cumulativeVectors[p] : p.vector );

			// Non-cumulative seasonal vectors send value.target and ignore the resolved season.
			if (!seasonVectors.isNullOrEmpty())
				foreach (var p in seasonVectors)
					propertyBlock.SetVector( p.name, p.timeCumulative ? cumulativeSeasonVectors[p] : p.value.target );

			//Floats
			if (!floats.isNullOrEmpty())
				foreach (var p in floats)
					propertyBlock.SetFloat( p.name, p.timeCumulative ? cumulativeFloats[p] : p.floatValue );

			if (!seasonFloats.isNullOrEmpty())
				foreach (var p in seasonFloats)
					propertyBlock.SetFloat( p.name, p.value[season] );

			//Textures
			if (!textures.isNullOrEmpty())
				foreach (var p in textures)
					propertyBlock.SetTexture( p.name, p.texture );
		}

		void applyPropertyBlock()
		{
			if (propertyBlock == null)
				return;

			// Every renderer receives the same filled block, so they all share identical values.
			fillPropertyBlock();

			//append property block to all the renderers downstream
			for (int i = 0; i < rendererArray.Length; i++)
			{
				var _renderer = rendererArray[i];
				// SetPropertyBlock replaces whatever block the renderer held before.
				_renderer.SetPropertyBlock( propertyBlock.block );
			}
		}
	}
}

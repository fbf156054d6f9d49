/*
 * Applies the same pattern to textures. MetaTexture holds front and back textures and a material,
 * and SeasonMetaTextures holds one per season. SeasonTextureDefinition is an asset with a main
 * entry, seasonal entries, a ribbon type and a ratio whose inverse is cached. getMaterial picks
 * the season's material, or the main one when the season's is missing.
 */
using System;
using Swing;
using Swing.Geometry;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
namespace ZaltaTia.Seasons
{
	[Serializable]
	public struct MetaTexture
	{
		public Texture2D front;
		public Texture2D back;
		public Material material;

		public Texture2D this[bool _back]
		{
			get
			{
				return _back ? back : front;
			}
		}

		public Texture2D getFirstValidTexture()
		{
			// Prefers the front texture; returns back only when front is missing.
			return front ? front : back;
		}

		public string toString(Season _season)
		{
			if (front != null)
				return back != null ? _season + ": Front, Back" : _season + ": Front";
			else
				return back != null ? _season + ": Back" : _season + ": -";
		}
	}

	[Serializable]
	public struct SeasonMetaTextures
	{
		public MetaTexture spring;
		public MetaTexture summer;
		public MetaTexture autumn;
		public MetaTexture winter;

		public SeasonMetaTextures(MetaTexture _value)
		{
			spring = _value;
			summer = _value;
			autumn = _value;
			winter = _value;
		}

		public MetaTexture this[Season _season]
		{
			get
			{
				Season season = _season;
				switch (season)
				{
					case Season.Spring:
						return spring;
					case Season.Summer:
						return summer;
					case Season.Autumn:
						return autumn;
					case Season.Winter:
						return winter;
					default:
						throw new ArgumentOutOfRangeException( "_season" );
				}
			}
		}

		public Texture2D getFirstValidTexture()
		{
			// Returns the first texture found in SeasonExt.values order, or null.
			foreach (Season s in SeasonExt.values)
			{
				var tex = this[s].getFirstValidTexture();
				if (tex)
					return tex;
			}

			return null;
		}

		public string toString(string _separator)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append( spring.toString( Season.Spring ) ).Append( _separator );
			sb.Append( summer.toString( Season.Summer ) ).Append( _separator );
			sb.Append( autumn.toString( Season.Autumn ) ).Append( _separator );
			sb.Append( winter.toString( Season.Winter ) );

			return sb.ToString();
		}
	}

	public abstract class SeasonTextureDefinition : BaseScriptableObject
	{
		[SerializeField]
		float m_ratio = 1f;

		public RibbonTextureType ribbonType;

		public MetaTexture texture;
		/// <summary>
		/// Keeps data saved under the old field name textures loading into this field.
		/// </summary>
		[FormerlySerializedAs( "textures" )]
		public SeasonMetaTextures seasonTextures;

		public float ratio
		{
			get { return m_ratio; }
			set { m_ratio = value; inverseRatio = 1f / ratio; }
		}

		public float inverseRatio { get; private set; }

		public Texture2D getFirstValidTexture()
		{
			var tex = texture.getFirstValidTexture();
			return tex ? tex : seasonTextures.getFirstValidTexture();
		}

		public bool hasSeasonTexture
		{
			// True only when some seasonal entry holds a live texture.
			get { return seasonTextures.getFirstValidTexture(); }
		}

		public Material getMaterial(Season _season)
		{
			var mat = seasonTextures[_season].material;
			// The fallback is decided by the season's material, not by its textures: an entry with
			// textures but no material uses the main material.
			return mat ? mat : texture.material;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			inverseRatio = 1f / ratio;
		}
	}
}

/*
 * Pairs a front sprite with an optional back sprite and a scale/offset that maps the front's
 * texture coordinates onto the back's texture. It groups one such pair per season, and stores a
 * main pair plus seasonal pairs in an asset. The asset falls back to the main pair when a season
 * has no front sprite. On enable, the asset computes the back scale/offset for the main pair and
 * for each seasonal pair.
 */
using System;
using Swing;
using System.Text;
using UnityEngine;
namespace ZaltaTia.Seasons
{
	[Serializable]
	public struct MetaSprite
	{
		public Sprite front;
		public Sprite back;
		public Vector4 backST;

		/// <summary>
		/// Unit scale and zero offset, kept when there is no back sprite or the offset cannot be
		/// computed.
		/// </summary>
		public static readonly Vector4 defaultBackST = new Vector4( 1, 1, 0, 0 );

		/// <summary>
		/// Initialize a MetaSprite, using only the front sprite.
		/// </summary>
		public MetaSprite(Sprite _front)
		{
			front = _front;
			back = null;
			backST = defaultBackST;
		}


		public void reset()
		{
			front = null;
			back = null;
			backST = defaultBackST;
		}

		public Sprite this[bool _back]
		{
			get
			{
				return _back ? back : front;
			}
		}

		/// <summary>
		/// Prefers the front sprite; returns back only when front is missing.
		/// </summary>
		public Sprite getFirstValidSprite()
		{
			return front ? front : back;
		}

		public string toString(Season _season)
		{
			if (front != null)
				return back != null ? _season + ": Front, Back" : _season + ": Front";
			else
				return back != null ? _season + ": Back" : _season + ": -";
		}

		/// <summary>
		/// Skipped unless both sprites exist and the back is packed, leaving backST as it was. The
		/// scale is front texture size over back texture size: a 512-wide front with a 1024-wide
		/// back gives x = 0.5. The offset is the back origin (pivot plus rect position) minus the
		/// front origin, in back texels.
		/// </summary>
		public void computeBackST()
		{
			if (!front || !back || !back.packed)
				return;

			var frontTex = front.texture;
			var backTex = back.texture;
			float width = 1f / backTex.width;
			float height = 1f / backTex.height;

			Vector2 frontOr = front.pivot + front.textureRect.position;
			Vector2 backOr = back.pivot + back.textureRect.position;
			backST.x = frontTex.width * width;
			backST.y = frontTex.height * height;

			backST.z = (backOr.x - frontOr.x) * width;
			backST.w = (backOr.y - frontOr.y) * height;
		}
	}

	[Serializable]
	public struct SeasonMetaSprites
	{
		public MetaSprite spring;
		public MetaSprite summer;
		public MetaSprite autumn;
		public MetaSprite winter;

		public SeasonMetaSprites(MetaSprite _value)
		{
			spring = _value;
			summer = _value;
			autumn = _value;
			winter = _value;
		}

		public void reset()
		{
			spring.reset();
			summer.reset();
			autumn.reset();
			winter.reset();
		}

		/// <summary>
		/// Any value other than the four seasons throws ArgumentOutOfRangeException.
		/// </summary>
		public MetaSprite this[Season _season]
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

		public Sprite getFirstValidSprite()
		{
			// Walks seasons in the order SeasonExt.values yields and returns the first sprite
			// found, or null.
			foreach (Season s in SeasonExt.values)
			{
				var sprite = this[s].getFirstValidSprite();
				if (sprite)
					return sprite;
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

	public abstract class SeasonSpriteDefinition : BaseScriptableObject
	{
		public MetaSprite main;
		public SeasonMetaSprites seasonSprites;

		public Sprite getFirstValidSprite()
		{
			var sprite = main.getFirstValidSprite();
			return sprite ? sprite : seasonSprites.getFirstValidSprite();
		}

		public bool hasSeasonSprite
		{
			// Converts the sprite to bool, so this is true only when some seasonal pair holds a
			// live sprite.
			get { return seasonSprites.getFirstValidSprite(); }
		}

		public MetaSprite getSprite(Season _season)
		{
			var seasonSprite = seasonSprites[_season];
			// A seasonal pair is used only if its front is set; a season with only a back sprite
			// falls back to the whole main pair.
			return seasonSprite.front ? seasonSprite : main;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			main.computeBackST();
			// Calls through the fields directly because the indexer returns copies, and computing
			// on a copy would discard the result.
			seasonSprites.spring.computeBackST();
			seasonSprites.summer.computeBackST();
			seasonSprites.autumn.computeBackST();
			seasonSprites.winter.computeBackST();
		}
	}
}

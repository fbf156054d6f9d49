/*
 * Provides small serializable containers that hold one value per season, for colors, floats,
 * materials, particle systems, strings and vectors. Each struct stores four public fields and
 * reads and writes them through a Season indexer. Each one exposes target, which looks up the
 * current season in Manager.seasons on every access. SeasonColors adds arithmetic and blending
 * helpers that act on all four seasons at once. SeasonVector3 and SeasonVector4 add lerp
 * properties that blend between the manager's from and to seasons during a transition. Because
 * these are structs, they are copied on assignment, and indexer writes only change the copy they
 * are made on.
 */
using System;

using UnityEngine;

namespace ZaltaTia.Seasons
{
	#region SeasonColors

	[Serializable]
	public struct SeasonColors	
	{
		#region Static
		
		/// <summary>
		/// Lets a single Color be assigned where a SeasonColors is expected, filling all four
		/// seasons with it.
		/// </summary>
		public static implicit operator SeasonColors(Color _color)
		{
			return new SeasonColors(_color);
		}
		
		/// <summary>
		/// Adds season by season. Color addition includes alpha and does not clamp, so two alphas
		/// of 0.6 give 1.2.
		/// </summary>
		public static SeasonColors operator +(SeasonColors a, SeasonColors b)
		{
			var seasonColors			= new SeasonColors();
			
			seasonColors.spring		= a.spring	+ b.spring;
			seasonColors.summer		= a.summer	+ b.summer;
			seasonColors.autumn		= a.autumn	+ b.autumn;
			seasonColors.winter		= a.winter	+ b.winter;
			
			return seasonColors;
		}
		
		/// <summary>
		/// Scales every channel including alpha, so multiplying by 0.5 halves alpha as well as rgb.
		/// </summary>
		public static SeasonColors operator *(SeasonColors a, float d)
		{
			var seasonColors			= new SeasonColors();
			
			seasonColors.spring		= a.spring * d;
			seasonColors.summer		= a.summer * d;
			seasonColors.autumn		= a.autumn * d;
			seasonColors.winter		= a.winter * d;
			
			return seasonColors;
		}
		
		/// <summary>
		/// Color.Lerp clamps _t to [0, 1], so _t = 1.5 returns the _to colors.
		/// </summary>
		public static SeasonColors lerp(SeasonColors _from, SeasonColors _to, float _t)
		{
			var res			= new SeasonColors();
			
			res.spring		= Color.Lerp(_from.spring,	_to.spring,	_t);
			res.summer		= Color.Lerp(_from.summer,	_to.summer,	_t);
			res.autumn		= Color.Lerp(_from.autumn,	_to.autumn,	_t);
			res.winter		= Color.Lerp(_from.winter,	_to.winter,	_t);
			
			return res;
		}
		
		/// <summary>
		/// Returns a new value built by passing each season's color and _a to ColorExt.a; this
		/// instance is not modified.
		/// </summary>
		public SeasonColors a(float _a)
		{
			var seasonColors		= new SeasonColors();
			
			seasonColors.spring	= ColorExt.a(spring, _a);
			seasonColors.summer	= ColorExt.a(summer, _a);
			seasonColors.autumn	= ColorExt.a(autumn, _a);
			seasonColors.winter	= ColorExt.a(winter, _a);
			
			return seasonColors;
		}
		
		#endregion
		
		#region Fields
		
		/// <summary>
		/// Unity ColorUsage arguments: alpha shown, HDR picker, brightness range 0 to 15 and
		/// exposure range 0 to 5.
		/// </summary>
		[ColorUsage(true, true, 0.0f, 15.0f, 0.0f, 5.0f)]
		public Color		spring;
		[ColorUsage(true, true, 0.0f, 15.0f, 0.0f, 5.0f)]
		public Color		summer;
		[ColorUsage(true, true, 0.0f, 15.0f, 0.0f, 5.0f)]
		public Color		autumn;
		[ColorUsage(true, true, 0.0f, 15.0f, 0.0f, 5.0f)]
		public Color		winter;
		
		#endregion // Fields
		
		#region Constructors
		
		public SeasonColors(Color _color)
		{
			spring		= _color;
			summer		= _color;
			autumn		= _color;
			winter		= _color;
		}
		
		#endregion // Constructors
		
		#region Properties
		
		/// <summary>
		/// The switch maps each Season to its field. Any value outside the four cases, such as an
		/// integer cast to Season, throws ArgumentOutOfRangeException on both get and set.
		/// </summary>
		public Color this[Season _season]
		{
			get
			{
				switch (_season) {
					case Season.Spring:	return spring;
					case Season.Summer:	return summer;
					case Season.Autumn:	return autumn;
					case Season.Winter:	return winter;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
			set
			{
				switch (_season) {
					case Season.Spring:	spring	= value;	break;
					case Season.Summer:	summer	= value;	break;
					case Season.Autumn:	autumn	= value;	break;
					case Season.Winter:	winter	= value;	break;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
		}
		
		/// <summary>
		/// Reads Manager.seasons on each access, so the result follows season changes with nothing
		/// cached; the season manager must exist.
		/// </summary>
		public Color target
		{
			get
			{
				return this[Manager.seasons.season];
			}
		}
		
		#endregion // Properties
	}
	
	#endregion // SeasonColors
	#region SeasonFloats

	[Serializable]
	public struct SeasonFloats	
	{
		#region Fields
		
		public float			spring;
		public float			summer;
		public float			autumn;
		public float			winter;
		
		#endregion // Fields
		
		#region Constructors
		
		/// <summary>
		/// Fills all four seasons with one value; e.g. new SeasonFloats(1f) gives 1 for every
		/// season.
		/// </summary>
		public SeasonFloats(float _value)
		{
			spring		= _value;
			summer		= _value;
			autumn		= _value;
			winter		= _value;
		}
		
		#endregion // Constructors
		
		#region Properties
		
		public float this[Season _season]
		{
			get
			{
				switch (_season) {
					case Season.Spring:	return spring;
					case Season.Summer:	return summer;
					case Season.Autumn:	return autumn;
					case Season.Winter:	return winter;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
			set
			{
				switch (_season) {
					case Season.Spring:	spring	= value;	break;
					case Season.Summer:	summer	= value;	break;
					case Season.Autumn:	autumn	= value;	break;
					case Season.Winter:	winter	= value;	break;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
		}
		
		public float target
		{
			get
			{
				return this[Manager.seasons.season];
			}
		}
		
		#endregion // Properties
	}
	
	#endregion // SeasonFloats
	#region SeasonMaterial

	[Serializable]
	public struct SeasonMaterial	
	{
		#region Fields
		
		public Material		spring;
		public Material		summer;
		public Material		autumn;
		public Material		winter;
		#endregion // Fields

		#region Properties

		/// <summary>
		/// Uses UnityEngine.Object's bool conversion, which is false for null and destroyed
		/// objects. The result is true if at least one season has a live material.
		/// </summary>
		public bool hasMaterial
		{
			get {
				return (bool)spring || (bool)summer || (bool)autumn || (bool)winter;
			}
		}
		#endregion // Properties

		#region Constructors
		
		/// <summary>
		/// Assigns the same material to every season, so a null argument leaves hasMaterial false.
		/// </summary>
		public SeasonMaterial(Material _material)
		{
			spring		= _material;
			summer		= _material;
			autumn		= _material;
			winter		= _material;
		}
		
		#endregion // Constructors
		
		#region Properties
		
		public Material this[Season _season]
		{
			get
			{
				switch (_season) {
					case Season.Spring:	return spring;
					case Season.Summer:	return summer;
					case Season.Autumn:	return autumn;
					case Season.Winter:	return winter;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
			set
			{
				switch (_season) {
					case Season.Spring:	spring	= value;	break;
					case Season.Summer:	summer	= value;	break;
					case Season.Autumn:	autumn	= value;	break;
					case Season.Winter:	winter	= value;	break;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
		}
		
		public Material target
		{
			get
			{
				return this[Manager.seasons.season];
			}
		}
		
		#endregion // Properties
	}
	
	#endregion // SeasonMaterial
	#region SeasonParticles

	/// <summary>
	/// Has no constructor, so a default value has all four systems null and target then returns
	/// null.
	/// </summary>
	[Serializable]
	public struct SeasonParticles	
	{
		#region Fields
		
		public ParticleSystem	spring;
		public ParticleSystem	summer;
		public ParticleSystem	autumn;
		public ParticleSystem	winter;
		
		#endregion // Fields
		
		#region Properties
		
		public ParticleSystem this[Season _season]
		{
			get
			{
				switch (_season) {
					case Season.Spring:	return spring;
					case Season.Summer:	return summer;
					case Season.Autumn:	return autumn;
					case Season.Winter:	return winter;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
			set
			{
				switch (_season) {
					case Season.Spring:	spring	= value;	break;
					case Season.Summer:	summer	= value;	break;
					case Season.Autumn:	autumn	= value;	break;
					case Season.Winter:	winter	= value;	break;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
		}
		
		public ParticleSystem target
		{
			get
			{
				return this[Manager.seasons.season];
			}
		}
		
		#endregion // Properties
	}
	
	#endregion // SeasonParticles
	#region SeasonStrings

	[Serializable]
	public struct SeasonStrings	
	{
		#region Fields
		
		public string			spring;
		public string			summer;
		public string			autumn;
		public string			winter;
		
		#endregion // Fields
		
		#region Constructors
		
		public SeasonStrings(string _value)
		{
			spring		= _value;
			summer		= _value;
			autumn		= _value;
			winter		= _value;
		}
		
		#endregion // Constructors
		
		#region Properties
		
		public string this[Season _season]
		{
			get
			{
				switch (_season) {
					case Season.Spring:	return spring;
					case Season.Summer:	return summer;
					case Season.Autumn:	return autumn;
					case Season.Winter:	return winter;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
			set
			{
				switch (_season) {
					case Season.Spring:	spring	= value;	break;
					case Season.Summer:	summer	= value;	break;
					case Season.Autumn:	autumn	= value;	break;
					case Season.Winter:	winter	= value;	break;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
		}
		
		public string target
		{
			get
			{
				return this[Manager.seasons.season];
			}
		}
		
		#endregion // Properties
	}
	
	#endregion // SeasonStrings
	#region SeasonVector3

	[Serializable]
	public struct SeasonVector3	
	{
		#region Fields
		
		public Vector3				spring;
		public Vector3				summer;
		public Vector3				autumn;
		public Vector3				winter;
		
		#endregion // Fields
		
		#region Constructors
		
		/// <summary>
		/// Takes a Vector4 and stores it through the implicit Vector4-to-Vector3 conversion, which
		/// drops w.
		/// </summary>
		public SeasonVector3(Vector4 _value)
		{
			spring		= _value;
			summer		= _value;
			autumn		= _value;
			winter		= _value;
		}

		#endregion // Constructors

		#region Properties

		public Vector3 this[Season _season]
		{
			get
			{
				switch (_season) {
					case Season.Spring:	return spring;
					case Season.Summer:	return summer;
					case Season.Autumn:	return autumn;
					case Season.Winter:	return winter;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
			set
			{
				switch (_season) {
					case Season.Spring:	spring	= value;	break;
					case Season.Summer:	summer	= value;	break;
					case Season.Autumn:	autumn	= value;	break;
					case Season.Winter:	winter	= value;	break;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
		}

		public Vector3 target
		{
			get
			{
				return this[Manager.seasons.season];
			}
		}
		
		/// <summary>
		/// Outside a transition this returns target. During one, it blends from and to by the
		/// manager's lerp factor, e.g. from (0,0,0) to (10,0,0) at 0.25 gives (2.5,0,0);
		/// Vector3.Lerp clamps the factor to [0, 1].
		/// </summary>
		public Vector3 lerp
		{
			get
			{
				if (Manager.seasons.isTransitioning) {
					var seasonManager	= Manager.seasons;					
					return Vector3.Lerp(
						this[seasonManager.from],
						this[seasonManager.to],
						seasonManager.lerp);
				}
				return target;
			}
		}
		/// <summary>
		/// Same blend as lerp, except the factor first goes through the smooth() extension, so the
		/// vector follows that reshaped factor instead of the raw one.
		/// </summary>
		public Vector3 smoothLerp
		{
			get
			{
				if (Manager.seasons.isTransitioning) {
					var seasonManager	= Manager.seasons;					
					return Vector3.Lerp(
						this[seasonManager.from],
						this[seasonManager.to],
						seasonManager.lerp.smooth());
				}
				return target;
			}
		}
	
		#endregion // Properties
	}
	
	#endregion // SeasonVector3
	#region SeasonVector4

	[Serializable]
	public struct SeasonVector4	
	{
		#region Fields
		
		[Vector4(allowExpand = false)]	
		public Vector4			spring;
		[Vector4(allowExpand = false)]	
		public Vector4			summer;
		[Vector4(allowExpand = false)]	
		public Vector4			autumn;
		[Vector4(allowExpand = false)]	
		public Vector4			winter;
		
		#endregion // Fields
		
		#region Constructors
		
		public SeasonVector4(Vector4 _value)
		{
			spring			= _value;
			summer			= _value;
			autumn			= _value;
			winter			= _value;
		}
		
		#endregion // Constructors
		#region Properties
		
		public Vector4 this[Season _season]
		{
			get
			{
				switch (_season) {
					case Season.Spring:	return spring;
					case Season.Summer:	return summer;
					case Season.Autumn:	return autumn;
					case Season.Winter:	return winter;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
			set
			{
				switch (_season) {
					case Season.Spring:	spring	= value;	break;
					case Season.Summer:	summer	= value;	break;
					case Season.Autumn:	autumn	= value;	break;
					case Season.Winter:	winter	= value;	break;
					
					default:
						throw new ArgumentOutOfRangeException("_season");
				}
			}
		}
		
		public Vector4 target
		{
			get
			{
				return this[Manager.seasons.season];
			}
		}
		
		/// <summary>
		/// Vector4 counterpart of SeasonVector3.lerp. It reads Manager.seasons once and reuses it
		/// for both the check and the blend.
		/// </summary>
		public Vector4 lerp
		{
			get
			{
				var seasonManager			= Manager.seasons;
				
				if (seasonManager.isTransitioning) {
					
					return Vector4.Lerp(
						this[seasonManager.from],
						this[seasonManager.to],
						seasonManager.lerp);
				}
				return target;
			}
		}
		
		#endregion // Properties
	}
	
	#endregion // SeasonVector4
}

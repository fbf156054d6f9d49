/*
 * Single-value modifiers that pick their value by season, writing to a shader property that the
 * user names as a string. The abstract base resolves that name to a shader id once and caches it;
 * it also reports the modifier as multi-season and allows it to be hidden in the inspector. Its
 * own fillBlock does nothing. Each subclass lists IMaterialModifier again and so re-implements
 * fillBlock: it reads the `target` of its season container and writes that value to the block.
 * Vector2 and Vector3 values are widened to Vector4 with zeros.
 */
#region Using Directives

using System;

using ZaltaTia.Seasons;

using UnityEngine;
using Object = UnityEngine.Object;

#endregion

namespace ZaltaTia.MaterialModifier
{
	public abstract class BaseGenericSeasonMaterialModifier : BaseMonoBehaviour, IMaterialModifier
	{
		/// <summary>
		/// Looks up Shader.PropertyToID on the first read only. If propertyName is changed after
		/// that read, the old id stays cached until the object is recreated.
		/// </summary>
		protected int propertyId
		{
			get
			{
				if (this.m_propertyId == -1)
				{
					this.m_propertyId = Shader.PropertyToID(this.propertyName);
				}

				return this.m_propertyId;
			}
		}

		/// <summary>
		/// This body never runs through the interface for the subclasses below, because each one
		/// re-implements IMaterialModifier.
		/// </summary>
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
		}

		bool IMaterialModifier.isMultiSeason
		{
			get
			{
				return true;
			}
		}

		bool IMaterialModifier.allowHideInInspector
		{
			get
			{
				return true;
			}
		}

		[Label("Name"), SerializeField]
		protected string propertyName;

		/// <summary>
		/// -1 means the id has not been looked up yet. It is not serialized, so a freshly loaded
		/// instance resolves the name again.
		/// </summary>
		int m_propertyId = -1;
	}

	[MaterialModifier("Generic (multi-season)/Color")]
	public abstract class GenericMaterialSeasonColorModifier : BaseGenericSeasonMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetColor(this.propertyId, this.value.target);
		}

		/// <summary>
		/// Defaults to white through a conversion from Color to SeasonColors.
		/// </summary>
		[SerializeField]
		SeasonColors value = Color.white;
	}

	[MaterialModifier("Generic (multi-season)/Float")]
	public abstract class GenericMaterialSeasonFloatModifier : BaseGenericSeasonMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetFloat(this.propertyId, this.value.target);
		}

		[SerializeField]
		SeasonFloats value;
	}

	[MaterialModifier("Generic (multi-season)/Vector2")]
	public abstract class GenericMaterialSeasonVector2Modifier : BaseGenericSeasonMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetVector(this.propertyId, this.value.target);
		}

		[SerializeField]
		SeasonVector2 value;
	}

	[MaterialModifier("Generic (multi-season)/Vector3")]
	public abstract class GenericMaterialSeasonVector3Modifier : BaseGenericSeasonMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetVector(this.propertyId, this.value.target);
		}

		[SerializeField]
		SeasonVector3 value;
	}

	[MaterialModifier("Generic (multi-season)/Vector4")]
	public abstract class GenericMaterialSeasonVector4Modifier : BaseGenericSeasonMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetVector(this.propertyId, this.value.target);
		}

		[SerializeField, Vector4(allowExpand = false)]
		SeasonVector4 value;
	}

	[MaterialModifier("Generic (multi-season)/Texture")]
	public abstract class GenericMaterialSeasonTextureModifier : BaseGenericSeasonMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// Reads `target` once, so the truth test and SetTexture use the same texture. An
			// unassigned texture for the current season leaves the block unchanged.
			Texture value = this.value.target;

			if (value)
			{
				_block.SetTexture(this.propertyId, value);
			}
		}

		[SerializeField]
		SeasonTextures value;
	}
}

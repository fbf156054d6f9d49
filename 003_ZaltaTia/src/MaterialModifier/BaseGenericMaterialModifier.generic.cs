/*
 * Each of these abstract modifiers holds one serialized value (a float, a Vector2/3/4 or a
 * Texture) and, when asked to fill a MaterialPropertyBlock, writes it under the propertyId
 * inherited from BaseGenericMaterialModifier. The MaterialModifier attribute gives each one a name
 * under "Generic (mono)". Each class lists IMaterialModifier again, so calls made through that
 * interface reach its own explicit fillBlock.
 */
#region Using Directives

using System;


using UnityEngine;
using Object = UnityEngine.Object;

#endregion

namespace ZaltaTia.MaterialModifier
{
	[MaterialModifier("Generic (mono)/Float")]
	public abstract class GenericMaterialFloatModifier : BaseGenericMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetFloat(this.propertyId, this.value);
		}

		[SerializeField]
		float value;
	}

	[MaterialModifier("Generic (mono)/Vector2")]
	public abstract class GenericMaterialVector2Modifier : BaseGenericMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// Unity converts the Vector2 to a Vector4 implicitly, so the shader receives z and w
			// as 0.
			_block.SetVector(this.propertyId, this.value);
		}

		[SerializeField]
		Vector2 value;
	}

	[MaterialModifier("Generic (mono)/Vector3")]
	public abstract class GenericMaterialVector3Modifier : BaseGenericMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// Vector3 widens to Vector4 with w set to 0.
			_block.SetVector(this.propertyId, this.value);
		}

		[SerializeField]
		Vector3 value;
	}

	[MaterialModifier("Generic (mono)/Vector4")]
	public abstract class GenericMaterialVector4Modifier : BaseGenericMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetVector(this.propertyId, this.value);
		}

		[SerializeField, Vector4(allowExpand = false)]
		Vector4 value;
	}

	[MaterialModifier("Generic (mono)/Texture")]
	public abstract class GenericMaterialTextureModifier : BaseGenericMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// Unity's object truth test treats an unassigned or destroyed texture as false, so
			// nothing is written and the block keeps any texture already set for this id or falls
			// back to the material's own.
			if (this.value)
			{
				_block.SetTexture(this.propertyId, this.value);
			}
		}

		[SerializeField]
		Texture value;
	}
}

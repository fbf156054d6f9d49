using UnityEngine;

namespace ZaltaTia.MaterialModifier
{
	/// <summary>
	/// Base of the modifiers a MaterialPropertyBlockProvider lists. Each concrete modifier
	/// re-implements IMaterialModifier with its own fillBlock; the defaults here write nothing and
	/// follow no season.
	/// </summary>
	public abstract class BaseMaterialModifier : BaseMonoBehaviour, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
		}

		bool IMaterialModifier.isMultiSeason
		{
			get
			{
				return false;
			}
		}

		bool IMaterialModifier.allowHideInInspector
		{
			get
			{
				return true;
			}
		}
	}

	/// <summary>
	/// A modifier writing known shader properties. Its owner is the provider found on its object
	/// or above it; requestRebuild has the owner refill its block.
	/// </summary>
	public abstract class BaseKnownMaterialModifier : BaseMaterialModifier
	{
		public MaterialPropertyBlockProvider owner
		{
			get
			{
				if (!this.m_owner)
				{
					this.m_owner = GetComponentInParent<MaterialPropertyBlockProvider>();
				}

				return this.m_owner;
			}
		}

		public void requestRebuild()
		{
			if (this.owner)
			{
				this.owner.requestRebuild();
			}
		}

		MaterialPropertyBlockProvider m_owner;
	}

	/// <summary>
	/// A modifier writing one shader property chosen by name.
	/// </summary>
	public abstract class BaseGenericMaterialModifier : BaseMaterialModifier
	{
		protected int propertyId
		{
			get
			{
				// Looked up on first use and then cached.
				if (this.m_propertyId == -1)
				{
					this.m_propertyId = Shader.PropertyToID(this.propertyName);
				}

				return this.m_propertyId;
			}
		}

		[Label("Name"), SerializeField]
		protected string propertyName;

		int m_propertyId = -1;
	}
}

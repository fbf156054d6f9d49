using UnityEngine;
using ZaltaTia;

namespace Swing.PatchAnimation
{
	/// <summary>
	/// The root of an animated character made of sprite parts on bones. Its color tints every
	/// part, and a named skin can replace the parts' sprites.
	/// </summary>
	public abstract class Puppet : BaseMonoBehaviour
	{
		public Color color = Color.white;

		/// <summary>
		/// The skin in use; null for the one the rig was made with.
		/// </summary>
		public string skin { get; private set; }

		public void setSkin(string _skin)
		{
			skin = _skin;
		}

		public void resetSkin()
		{
			skin = null;
		}
	}

	/// <summary>
	/// A bone of a puppet: its transform carries the parts attached to it.
	/// </summary>
	public abstract class PuppetBone : BaseMonoBehaviour
	{
		public float boneLength = 1f;
	}

	/// <summary>
	/// Draws one sprite part of a puppet, with its own material properties.
	/// </summary>
	public abstract class PuppetPartRenderer : BaseMonoBehaviour
	{
		/// <summary>
		/// When true, parts are deformed by the GPU rather than on the CPU.
		/// </summary>
		public static bool gpuSkinning = true;

		private MaterialPropertyBlock m_materialPropertyBlock;

		public MaterialPropertyBlock materialPropertyBlock
		{
			get { return m_materialPropertyBlock ?? (m_materialPropertyBlock = new MaterialPropertyBlock()); }
		}

		/// <summary>
		/// Tells the shaders which skinning path the parts use.
		/// </summary>
		public static void setSkinningModeKeyword()
		{
			if (gpuSkinning)
				Shader.EnableKeyword("PUPPET_GPU_SKINNING");
			else
				Shader.DisableKeyword("PUPPET_GPU_SKINNING");
		}
	}

	/// <summary>
	/// The sprite sheets, bones and parts a puppet was built from.
	/// </summary>
	public abstract class Rig : BaseScriptableObject
	{
	}
}

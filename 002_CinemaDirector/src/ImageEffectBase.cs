using UnityEngine;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("")]
public class ImageEffectBase : MonoBehaviour
{
	public Shader shader;

	private Material m_material;

	/// <summary>
	/// Made from shader on first use and kept until the effect is disabled.
	/// </summary>
	protected Material material
	{
		get
		{
			if (m_material == null)
			{
				m_material = new Material(shader);
				m_material.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_material;
		}
	}

	protected virtual void Start()
	{
		if (!shader || !shader.isSupported)
			enabled = false;
	}

	protected virtual void OnDisable()
	{
		if (m_material)
			DestroyImmediate(m_material);
	}
}

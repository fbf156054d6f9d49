using UnityEngine;

namespace ZaltaTia
{
	/// <summary>
	/// A component whose mesh is made by code. buildMesh() clears the mesh of its MeshFilter and
	/// has the subclass fill it again; this happens once on enable, then whenever the subclass asks.
	/// </summary>
	public abstract class ProceduralMeshComponent : BaseMonoBehaviour
	{
		private Mesh mesh;
		private MeshRenderer m_meshRenderer;

		public MeshRenderer meshRenderer
		{
			get
			{
				if (!m_meshRenderer)
				{
					m_meshRenderer = GetComponent<MeshRenderer>();
				}
				return m_meshRenderer;
			}
		}

		protected abstract void buildMesh(Mesh _mesh);

		public void buildMesh()
		{
			// The mesh is made on first use and owned by this component.
			if (!mesh)
			{
				mesh = new Mesh();
				mesh.name = name;
				GetComponent<MeshFilter>().sharedMesh = mesh;
			}
			mesh.Clear();
			buildMesh(mesh);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			buildMesh();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (mesh)
			{
				Destroy(mesh);
			}
		}
	}
}

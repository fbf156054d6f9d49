using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Relays the engine's will-render message of its renderer to listeners on other objects.
	/// </summary>
	public abstract class RendererCallbackProxy : BaseMonoBehaviour
	{
		public Renderer renderer;

		public event Action onWillRenderObject;

		protected override void Awake()
		{
			base.dummy_Awake();

			if (!renderer)
				renderer = GetComponent<Renderer>();
		}

		void OnWillRenderObject()
		{
			if (onWillRenderObject != null)
				onWillRenderObject();
		}
	}
}

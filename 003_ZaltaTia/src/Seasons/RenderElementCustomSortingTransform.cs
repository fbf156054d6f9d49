/*
 * When enabled, gives a linked render element a sorting transform: the assigned one if set,
 * otherwise this object's own transform. The element is stored as a serialized behaviour and cast
 * to the interface on each access.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ZaltaTia.Seasons
{
	public abstract class RenderElementCustomSortingTransform : BaseMonoBehaviour
	{
		#region Serialized
		#pragma warning disable 0649

		[FormerlySerializedAs("renderObject")]
		[Interface(typeof(IRenderElement))]
		public BaseMonoBehaviour m_renderElement;
		public Transform sortingTransform;

		#pragma warning restore 0649
		#endregion

		#region Parameters
		IRenderElement renderElement {
			get {
				return (IRenderElement)m_renderElement;
			}
		}
		#endregion


		#region Unity
		protected override void OnEnable ()
		{
			base.OnEnable();
			applySortingTransform();
		}
		#endregion


		#region Private & Protected

		void applySortingTransform ()
		{
			if (renderElement == null)
			{
				return;
			}
			// Unity's bool conversion also treats a destroyed transform as unset here.
			renderElement.sortingTransform = sortingTransform ? sortingTransform : this.transform;
		}

		#endregion


	}
}

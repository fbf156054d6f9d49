/*
 * Turns off color handling on a sibling RibbonRenderer when enabled, and holds an additive flag
 * with materials for both modes.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {

	public abstract class Shaft : MaterialModifier.MaterialPropertyBlockProvider 
	{
		public bool additive;

		[Header("internal")]
		public Material additiveMaterial;
		public Material notAdditiveMaterial;
		
		protected override void OnEnable () 
		{
			base.OnEnable();
			var renderer = this.GetComponent<Swing.Geometry.RibbonRenderer>();
			if(renderer)
			{
				renderer.skipColor = true;
			}
		}

	}
}

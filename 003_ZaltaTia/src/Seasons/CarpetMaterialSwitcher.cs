/*
 * Keeps the shared material of every CarpetOutline and CarpetFill under this object in step with
 * the season. On enable it registers for runtime and editor instant season changes, then applies
 * the current season at once. On disable it unregisters. Each change goes through switchMaterial,
 * which indexes the two SeasonMaterial fields by season.
 */
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons {
	public abstract class CarpetMaterialSwitcher
		: BaseMonoBehaviour, ISeasonInstantChangeListener,
		  IEditorSeasonInstantChangeListener {

		public SeasonMaterial fillMaterials;
		public SeasonMaterial outlineMaterials;

		protected override void OnEnable() {
			base.OnEnable();
			registerCallback();
			switchMaterial(Manager.seasons.season);
		}

		protected override void OnDisable() {
			base.OnDisable();
			unregisterCallback();
		}

		private void registerCallback() {
			Manager.seasons.register(this as ISeasonInstantChangeListener);
			Manager.seasons.register(this as IEditorSeasonInstantChangeListener);
		}

		private void unregisterCallback() {
			Manager.seasons.unregister(this as ISeasonInstantChangeListener);
			Manager.seasons.unregister(this as IEditorSeasonInstantChangeListener);
		}

		void ISeasonInstantChangeListener.onSeasonInstantChange(Season _season) {
			switchMaterial(_season);
		}
        
        void IEditorSeasonInstantChangeListener.onEditorSeasonInstantChange(Season _season) {
			switchMaterial(_season);
		}

		private void switchMaterial(Season _season) {
			switchOutline(_season);
			switchFill(_season);
        }

		private void switchOutline(Season _season) {
            // With no outline material set, outlines keep whatever material they already have.
            if (!outlineMaterials.hasMaterial) { return; }
			var outlineMaterial = outlineMaterials[_season];
			// All outlines receive the same shared material instance.
			foreach (var fill in gameObject.getComponentsInChildren<CarpetOutline>(true)) {
				fill.sharedMaterial = outlineMaterial;
			}
		}

		private void switchFill(Season _season) {
            // Fills are skipped independently of outlines, so one set may be configured without
            // the other.
            if (!fillMaterials.hasMaterial) { return; }
			var fillMaterial = fillMaterials[_season];
			foreach (var fill in gameObject.getComponentsInChildren<CarpetFill>(true)) {
				fill.sharedMaterial = fillMaterial;
			}
		}
	}
}

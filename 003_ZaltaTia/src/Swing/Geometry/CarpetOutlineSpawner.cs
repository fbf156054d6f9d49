/*
 * Places prefab instances at fixed spacing along a carpet's edge chain and refreshes them on every
 * spline update, in edit mode too. updateSpawn walks from offset in steps of distance, and spawn
 * maps each position to an edge and then reuses, replaces or creates the instance in that slot.
 * Slots past the last position are deactivated and dropped, and the rest get a uniform scale.
 */
using UnityEngine;
using System.Collections.Generic;
using Swing;

namespace Swing.Geometry {
	[ExecuteInEditMode]
	public abstract class CarpetOutlineSpawner : CarpetComponent {
		public List<GameObject> prefabList;
		
		public List<GameObject> instanceList;
		
		public float distance	= 1;
		
		public float offset;
		
		public float depth;
		
		public float scale		= 1;
		
		public Color debugColor;
		
		public override void onSplineUpdate(SplineUpdateType _updateType)
		{
			base.onSplineUpdate(_updateType);
			updateSpawn(); 
		}
		
		void updateSpawn()
		{
			if (!carpet || carpet.edges == null || carpet.edgeCount == 0) {
				return;
			}
			var len = 0f;
			for (int i = 0, iMax = carpet.edgeCount; i < iMax; ++i) {
				len += carpet.edges[i].length;
			}

			// The first position is offset along the chain; e.g. length 10, offset 1 and distance
			// 3 place instances at 1, 4 and 7.
			var remainingLen	= len - offset;
			
			// Clamped to at least 0.01 and written back to the field, so the loop always ends.
			distance = Mathf.Max(distance, 0.01f);
			var id = 0;
			while (remainingLen > 0) {
				if (spawn(len - remainingLen, id)) {
					id++;
					remainingLen -= distance;
				}
				else {
					remainingLen = 0;
				}
			}
			// Surplus instances are removed from the end of the list and deactivated, not
			// destroyed.
			if (instanceList.Count > id) {
				var numInstances = instanceList.Count - id;				
				for (var i = 0; i < numInstances; ++i) {
					var instance = instanceList[instanceList.Count - 1];
					instanceList.Remove(instance);
					if (instance) {
						instance.SetActive(false);
					}
				}
			}
			foreach (var instance in instanceList) {
				instance.transform.localScale = Vector3Ext.uniform(scale);
			}
		}
		
		bool spawn(float _len, int _slot)
		{
			Carpet.Edge	edge;
			float		t;
			if (tryGetEdge(_len, out t, out edge)) {
				
				var pos = (Vector3)(edge.pos + edge.dir * edge.length * t);
				
				var worldPos = transform.TransformPoint(pos);
								
				Debug.DrawLine(worldPos, worldPos + Vector3.up, debugColor);

				
				if (instanceList == null) {
					instanceList = new List<GameObject>();
				}
				if (instanceList.Count <= _slot) {
					instanceList.Add(instanciate(pos, selectPrefab(_slot)));

				} else {
					var instanceGO = instanceList[_slot];
					if (!instanceGO) {
						instanceGO = instanciate(pos, selectPrefab(_slot));						
						instanceList[_slot] = instanceGO;
					}
					pos.z += depth;
					instanceGO.transform.localPosition = pos;
					
				}
				
				return true;
			}
			
			return false;
		}
		
		GameObject selectPrefab(int _instanceSlot)
		{
			// Cycles prefabs by slot: with two prefabs, slots 0, 1 and 2 use the first, second and
			// first.
			return prefabList[_instanceSlot % prefabList.Count];
		}
		
		GameObject instanciate(Vector3 _pos, GameObject _prefab)
		{
			var instance				= (GameObject)Object.Instantiate(_prefab);
			instance.transform.parent	= transform;
			instance.transform.localPosition	= _pos;
			
			return instance;
		}
		
		/// <summary>
		/// Subtracts edge lengths until the remainder fits, then sets t to the remainder over that
		/// edge's length. For example, edges of 4 and 4 with _len 5 give the second edge at t =
		/// 0.25, and a length exactly on a boundary stays on the earlier edge at t = 1.
		/// </summary>
		bool tryGetEdge(float _len, out float _t, out Carpet.Edge _edge)
		{
			var remainLen = _len;
			for (var i = 0; i < carpet.edges.Length; ++i) {
				var edge = carpet.edges[i];
				var len = remainLen - edge.length;
				
				if (len > 0) {
					remainLen -= edge.length;
				}
				else {
					_edge = edge;
					_t = remainLen / edge.length;
					return true;
				}
			}
			
			_edge = null;
			_t = 0;
			return false;
		}
	}
}

/*
 * Scatters leaf prefab instances along a ribbon and keeps them placed on it. Each leaf gets a
 * seeded random distance, a sideways offset and a scale, and the distance is stored with it. Every
 * spline update reseeds the generator and places all the leaves again, so the layout stays the
 * same. While enabled and linked to a liana, it listens for corruption-distance changes and ends
 * corruption on leaves that lie beyond the new distance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Swing;
using Swing.Geometry;
using UnityEngine.Assertions;
using Random = System.Random;


namespace ZaltaTia.Seasons
{
	[ExecuteInEditMode]
	public abstract class LianaLeafSpawner : RibbonComponent
	{
		public LianaLeaf prefab;
		[Range(0.0f, 2.0f)]
		public float minScale = 1.0f;
		[Range(0.0f, 2.0f)]
		public float maxScale = 1.0f;
		[Range(0.0f, 1.0f)]
		public float minApparition = 0.0f;
		[Range(0.0f, 1.0f)]
		public float maxApparition = 1.0f;
		[Range(0.0f, 1.0f)]
		public float maxOffset = 1.0f;
		[Range(0.01f, 10.0f)]
		public float density = 1.0f;
		public int seed;

		public Liana liana;

		/// <summary>
		/// Pairs each spawned leaf with the distance along the ribbon where it was placed, and is
		/// serialized so the list survives in the scene.
		/// </summary>
		[Serializable]
		private class SpawnData
		{
			public LianaLeaf leaf;
			public float distance;
		}
		[SerializeField]
		private List<SpawnData> spawns = new List<SpawnData>();

		private Random random;
		
		/// <summary>
		/// Truncates density times ribbon length, so density 1.0 on a ribbon 7.8 long gives 7
		/// leaves.
		/// </summary>
		private int instanceCount()
		{
			return (int)(density * ribbon.totalLength);
		}
		
		protected override void OnEnable()
		{
			base.dummy_OnEnable();
			if (liana)
			{
				liana.onCorruptionDistanceChanged += onCorruptionDistanceChanged;
			}
		}

		protected override void OnDisable()
		{
			base.dummy_OnDisable();
			if (liana)
			{
				liana.onCorruptionDistanceChanged -= onCorruptionDistanceChanged;
			}
		}

		protected override void Awake()
		{
			base.dummy_Awake();
		}

		protected override void OnDestroy()
		{
			base.dummy_OnDestroy();
		}

		private void destroyInstances()
		{
			foreach (SpawnData spawn in spawns)
			{
				if (spawn.leaf && spawn.leaf.gameObject)
				{
					// Destroy is not allowed outside play mode, which is why edit-mode cleanup
					// goes through DestroyImmediate.
					if (Application.isPlaying)
					{
						Destroy(spawn.leaf.gameObject);
					}
					else
					{
						DestroyImmediate(spawn.leaf.gameObject);
					}
				}
			}
			spawns.Clear();
		}

		private void createInstances()
		{
			// Reseeding here gives each leaf the same three random draws that attachAllInstance
			// later makes, in the same order.
			random = new Random(seed);
			int          count = instanceCount();
			for (int i = 0; i < count; ++i)
			{
				LianaLeaf leaf     = instantiate(prefab);
				GameObject go     = leaf.gameObject;
				go.transform.parent = transform;
				SpawnData  data   = new SpawnData();
				data.leaf         = leaf;
				attachInstance(data);
				spawns.Add(data);
			}
		}

		private void attachInstance(SpawnData _data)
		{
			// Apparition bounds are fractions of the ribbon length. With bounds 0.2 and 0.8, a
			// draw of 0.5 and length 10, the leaf sits 5 units along the ribbon.
			float d = Mathf.Lerp(minApparition, maxApparition, random.nextFloat()) * ribbon.totalLength;
			float off = Mathf.Lerp(-maxOffset, maxOffset, random.nextFloat());
			float scale = Mathf.Lerp(minScale, maxScale, random.nextFloat());
			
			ribbon.getPosDirAtDistance(d, out Vector3 pos, out Vector3 dir);
			// The offset is applied in the ribbon's local space, along the perpendicular of the
			// tangent, before both values are turned into world space.
			pos   += dir.perpendicular() * off;
			dir    = ribbon.transform.TransformVector(dir);
			pos    = ribbon.transform.TransformPoint(pos);

			LianaLeaf leaf = _data.leaf;
			leaf.transform.position2d(pos);
			leaf.transform.right   = dir;
			leaf.transform.localScale = Vector3Ext.uniform(scale);

			// The stored distance is what onCorruptionDistanceChanged compares against.
			_data.distance = d;
		}

		public override void onSplineUpdate(SplineUpdateType _updateType)
		{
			base.onSplineUpdate(_updateType);
			attachAllInstance();
		}

		private void attachAllInstance()
		{
			// Reseeding before the loop repeats the first placement for the same list. Skipping it
			// would make the leaves jump to new spots on every spline update.
			random = new Random(seed);
			foreach (var spawn in spawns)
			{
				attachInstance(spawn);
			}
		}

		private void onCorruptionDistanceChanged(float _distance)
		{
			foreach (var spawn in spawns)
			{
				// Only leaves strictly beyond the new distance are told to end corruption. Leaves
				// at or before it keep their current animation.
				if (spawn.distance > _distance)
				{
					spawn.leaf.onCorruptEnd();
				}
			}
		}
	}
}

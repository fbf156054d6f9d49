/*
 * Describes one spawnable sprite, its pivot offset and per-axis 0–1 factors applied to the corners
 * of its bounds, plus an abstract asset that holds a list of these with one multiplier for the
 * pivot offsets.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons {
	[Serializable]
	public class SpawnerSprite {
		public Sprite sprite;
		public Vector2 pivotOffset;
    //0-1
    [Range(0,1)]
    public float minX = 1, maxX = 1, minY =1, maxY =1;

		public Bounds bounds {
			get {
        Bounds b = sprite.bounds;
        b.SetMinMax(b.min.mult(minX, minY,1), b.max.mult(maxX, maxY,1));
        return b;
			}
		}

		public override string ToString() {
			if (!sprite) {
				return "";
			}
			return sprite.name;
		}
	}

	public abstract class SpawnerSpriteSet : ZaltaTia.BaseScriptableObject {
		[CustomLabel(false)]
		public SpawnerSprite[] sprites;
		public float pivotOffsetMultiplier = 1;
	}
}

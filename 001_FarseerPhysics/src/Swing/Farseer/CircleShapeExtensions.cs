/*
 * Sizes a Farseer CircleShape to fit inside a UI RectTransform's rectangle after world scale is
 * applied. The radius is half of the rectangle's shorter side.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using UnityEngine;

namespace Swing.Farseer {
//*************************************************************************************
// NAMESPACE
//*************************************************************************************

//*************************************************************************************
// CLASS
//*************************************************************************************
public static class CircleShapeExtensions {
//*************************************************************************************
// FUNCTIONS
//*************************************************************************************
	public static void init(this CircleShape _this, RectTransform _rectTransform) {
		_this.ShapeType = ShapeType.Circle;
		// Using lossyScale gives world size, for example a 100x60 rect at scale 0.5 becomes 50x30.
		var rect = _rectTransform.rect.scale(_rectTransform.lossyScale);
		// Half the shorter side fits the circle inside the rectangle, so 50x30 gives a radius of
		// 15.
		var radius = Mathf.Min(rect.xMax - rect.xMin, rect.yMax - rect.yMin) * 0.5f;
		// A negative scale can make a side negative, and taking the absolute value keeps the
		// radius non-negative.
		radius = Mathf.Abs(radius);
		_this.Radius = radius;
	}
//*************************************************************************************
}
}
//*************************************************************************************
// EOF
//*************************************************************************************

using UnityEngine;

namespace ZaltaTia
{
	public static class AnimationCurveExt
	{
		/// <summary>
		/// From (_time0, _value0) to (_time1, _value1), flat at the start and at twice the mean
		/// slope at the end, like t².
		/// </summary>
		public static AnimationCurve easeIn(float _time0, float _value0, float _time1, float _value1)
		{
			float slope = 2f * (_value1 - _value0) / (_time1 - _time0);
			return new AnimationCurve(new Keyframe(_time0, _value0, 0f, 0f), new Keyframe(_time1, _value1, slope, slope));
		}

		/// <summary>
		/// The reverse of easeIn: twice the mean slope at the start, flat at the end.
		/// </summary>
		public static AnimationCurve easeOut(float _time0, float _value0, float _time1, float _value1)
		{
			float slope = 2f * (_value1 - _value0) / (_time1 - _time0);
			return new AnimationCurve(new Keyframe(_time0, _value0, slope, slope), new Keyframe(_time1, _value1, 0f, 0f));
		}

		public static AnimationCurve linear01()
		{
			return AnimationCurve.Linear(0f, 0f, 1f, 1f);
		}
	}
}

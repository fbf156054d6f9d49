/*
 * A ScriptableObject curve that maps a value to a volume or pan factor according to its type and
 * microphone type. It can also report the distance covered by the curve's last key.
 */
using UnityEngine;
using Swing.Editor;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	public abstract class SpatializationCurve : BaseScriptableObject
	{
		public enum Type {
			Generic,
			Volume,
			Pan,
		}
		
		public Type type;
		public AnimationCurve animCurve;
		public AudioMicrophone.Type microphoneType;
		public float distOffsetPercentageWidth;
		
		/// <summary>
		/// Volume evaluates the curve directly, and other microphone types give 0. Pan evaluates
		/// the absolute value and restores the sign, so -0.5 yields -curve(0.5). Generic evaluates
		/// the curve directly.
		/// </summary>
		public float sample(float _value) {
			switch(this.type) {
			case Type.Volume:
				switch(this.microphoneType) {
				case AudioMicrophone.Type.Camera: return this.animCurve.Evaluate(_value); // We assume in UNITs
				case AudioMicrophone.Type.Player: return this.animCurve.Evaluate(_value);
				default: return 0f;
				}
			case Type.Pan:
				var sign = Mathf.Sign(_value);
				var rate = Mathf.Abs(_value);
				switch(this.microphoneType) {
				case AudioMicrophone.Type.Camera: return sign * this.animCurve.Evaluate(rate);
				case AudioMicrophone.Type.Player: return sign * this.animCurve.Evaluate(rate);
				default: return 0f;
				}
			default: return this.animCurve.Evaluate(_value);
			}
		}
		
		/// <summary>
		/// Takes the time of the last key, so an empty curve gives 0. For the camera it is scaled
		/// by normalizeZoomRatio: a last key at 10 with a ratio of 1.5 gives 15.
		/// </summary>
		public float getMaxDistance() {
			if(this.animCurve.length == 0)
				return 0f;
			
			switch(this.microphoneType) {
			case AudioMicrophone.Type.Camera:
				var key = this.animCurve[this.animCurve.length-1];
				return key.time * Manager.camera.normalizeZoomRatio;
			case AudioMicrophone.Type.Player:
				return this.animCurve[this.animCurve.length-1].time;
			default:
				return 0f;
			}
		}
	}
}

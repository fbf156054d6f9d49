/*
 * Drives the inherited wind power from how fast the object moves. Speed is mapped through
 * speedRange to a 0 to 1 factor, and that factor to a power in powerRange. The current power then
 * eases toward that value, using the x rate when rising and the y rate when falling.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia {
	public abstract class WindMaskDynamicModifier : WindMaskModifier {
		public FloatRange powerRange = new FloatRange(0, 1f);
		public FloatRange speedRange = new FloatRange(0, 5f);
		public Vector2 powerSmoothUpDown;
		
		private Vector2 pos;
		protected override void Update() {
			base.Update();
			float _dt = Time.deltaTime;
			Vector2 _velocity = computeActualVelocity(_dt);
			float _speed = _velocity.magnitude;
			float _speedT = speedRange.inverseLerpClamped(_speed);
			float _newPower = powerRange.lerp(_speedT);
			float _currentPower = power;
			float _smoothTowards = _newPower > _currentPower
                    	                   ? powerSmoothUpDown.x
                    	                   : powerSmoothUpDown.y;
			float _targetPower = _newPower - _currentPower;
			// Example: rising with powerSmoothUpDown.x = 2 and dt 0.1 closes 20% of the gap this
			// frame; a rate times dt of 1 or more jumps straight to the target.
			float _interpolation = Mathf.Clamp01(_smoothTowards * _dt);
			_currentPower += _targetPower * _interpolation;
            power = _currentPower;
		}

		private Vector2 computeActualVelocity(float _dt) {
			// A near-zero frame time returns zero velocity without updating pos, which avoids
			// dividing by zero.
			if(_dt.approx(0)) {
				return Vector2.zero;
			}
			Vector2 _previousPos = pos;
			pos = transform.position;
			Vector2 _diff = pos - _previousPos;
			return (_diff) / _dt;
		}
	}
}

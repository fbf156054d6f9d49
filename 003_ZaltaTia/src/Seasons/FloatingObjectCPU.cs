using UnityEngine;
using ZaltaTia.MaterialModifier;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The floating motion of FloatingObject done on the transform instead of in the shader. The
    /// motion is scaled by power, which eases toward powerTarget.
    /// </summary>
    public abstract class FloatingObjectCPU : BaseMonoBehaviour
    {
        public Transform target;
        public FloatingObject.MoveDesc xAxis = new FloatingObject.MoveDesc();
        public FloatingObject.MoveDesc yAxis = new FloatingObject.MoveDesc();
        public FloatingObject.MoveDesc angle = new FloatingObject.MoveDesc();
        [Tooltip("Power units per second toward powerTarget")]
        public float powerSpeed = 1f;
        public float powerTarget = 1f;

        public float power { get; private set; }

        Vector3 restLocalPosition;
        Quaternion restLocalRotation;
        float phase;

        protected override void Awake()
        {
            base.Awake();
            if (!target)
                target = transform;
            restLocalPosition = target.localPosition;
            restLocalRotation = target.localRotation;
            // As in the shader, the world position offsets the phase so neighbours don't move in sync.
            phase = target.position.x + target.position.y;
            power = powerTarget;
        }

        protected override void Update()
        {
            base.Update();
            float step = powerSpeed * Time.deltaTime;
            power += Mathf.Clamp(powerTarget - power, -step, step);
            float t = Time.time;
            target.localPosition = restLocalPosition + new Vector3(offset(xAxis, t), offset(yAxis, t), 0f) * power;
            target.localRotation = restLocalRotation * Quaternion.Euler(0f, 0f, offset(angle, t) * power);
        }

        float offset(FloatingObject.MoveDesc _desc, float _time)
        {
            return _desc.amplitude * Mathf.Sin(_time * _desc.speed + _desc.phaseOffset + phase * _desc.phaseScale);
        }
    }
}

/*
 * Supplies shader parameters for a floating motion. Three serialized MoveDesc settings, for x, y
 * and rotation, are packed into vectors. fillBlock writes them, with the object's world position,
 * into the property block that a MaterialPropertyBlockProvider passes in.
 */
using UnityEngine;

namespace ZaltaTia.MaterialModifier
{
    [MaterialModifier("Floating Object", 114)]
    [DisallowMultipleComponent]
    public abstract class FloatingObject : BaseKnownMaterialModifier, IMaterialModifier
    {
        [System.Serializable]
        public class MoveDesc
        {
            public float speed;
            public float amplitude;
            public float phaseOffset;
            public float phaseScale = 1;

            /// <summary>
            /// Packs the fields in a fixed order: x = speed, y = amplitude, z = phaseOffset, w =
            /// phaseScale. Reordering them changes which component each value lands in.
            /// </summary>
            public Vector4 param()
            {
                return new Vector4(speed, amplitude, phaseOffset, phaseScale);
            }
        }

        public MoveDesc xAxis;
        public MoveDesc yAxis;
        public MoveDesc angle;

        void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
        {
            _block.SetVector(ShaderID._FloatingMoveDescX, xAxis.param());
            _block.SetVector(ShaderID._FloatingMoveDescY, yAxis.param());
            _block.SetVector(ShaderID._FloatingMoveDescRZ, angle.param());

            // The world position is sent under the phase id; the Vector3 widens to a Vector4 with
            // w set to 0.
            _block.SetVector(ShaderID._FloatingMovePhase, transform.position);
        }
    }
}

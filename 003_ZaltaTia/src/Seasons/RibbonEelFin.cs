/*
 * Animates a straight ribbon as a twisting fin. Each frame, Update advances a phase by
 * torsionSpeed times the frame time. compute then replaces the spline nodes along the x axis,
 * giving each a roll angle from a sine wave over the length, tapered at both ends, and forces the
 * ribbon to update.
 */
using Swing;
using Swing.Geometry;
namespace ZaltaTia.Seasons {
    using Ribbon = Swing.Geometry.Ribbon;

    using UnityEngine;
    using Geometry;

    public abstract class RibbonEelFin : BaseMonoBehaviour {
        public Ribbon ribbon;

        public float length = 10f;
        public float tessellationLength = 0.5f;

        public Angle torsionAmplitude = Angle.fromDegrees(30f);
        public float torsionFrequency = 1f;
        public float torsionSpeed = 1f;
        public float torsionAttenuationLength = 1f;

        public float torsionOffset;

        protected override void Update() {
            base.Update();
            torsionOffset += torsionSpeed * Time.deltaTime;
            compute();
        }

        private void compute() {
            // The node count is the segment count plus one: 20 segments over a length of 10 place
            // a node every 0.5.
            int tessellationCount = (int) Math2d.roundOrOne(length / tessellationLength);
            ribbon.nodes = new SplineNode[tessellationCount+1];
            for (int i = 0; i < tessellationCount + 1; i++) {
                float progress = (float) i / tessellationCount;
                float x = progress * length;
                float torsionVal = Mathf.Sin(torsionOffset + x * torsionFrequency * Mathf.PI);
                // The value tapers to 0 at both ends over torsionAttenuationLength. With length 10
                // and attenuation 1, x of 0.5 or 9.5 keeps half the sine value, and x from 1 to 9
                // keeps all of it.
                torsionVal *= x < torsionAttenuationLength
                    ? x / torsionAttenuationLength
                    : x > length - torsionAttenuationLength
                        ? (length - x) / torsionAttenuationLength
                        : 1f;
                ribbon.nodes[i] = new SplineNode {
                    tangentMode = PointTangentMode.Smooth,
                    pos = new Vector3(x, 0, 0),
                    tan = Vector3.right,
                    angle = torsionVal * torsionAmplitude
                };
            }
            ribbon.forceUpdate();
        }
    }
}

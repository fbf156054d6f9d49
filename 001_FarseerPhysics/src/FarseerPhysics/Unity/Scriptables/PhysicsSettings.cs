/*
 * Copies the asset's continuous-physics, gravity and update-mode values into the global Settings.
 * PhysicsWorld does this before constructing its World, which reads Settings.Gravity.
 */
using ZaltaTia;
using UnityEngine;

namespace FarseerPhysics.Unity.Scriptables
{
    public abstract class PhysicsSettings : BaseScriptableObject
    {
        public bool ContinuousPhysics;
        public Vector2 Gravity;
        public bool FixedUpdate;
        
        
        public void applySettings()
        {
            Settings.ContinuousPhysics = ContinuousPhysics;
            Settings.Gravity = Gravity;
            Settings.FixedUpdate = FixedUpdate;
        }
    }
}

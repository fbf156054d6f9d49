/*
 * Component that owns the single physics World and its query helper, exposed through static
 * properties. It advances the world each frame in either the fixed or the variable update,
 * depending on Settings.FixedUpdate.
 */
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using FarseerPhysics.Unity.Scriptables;
using ZaltaTia;
using UnityEngine;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Swing.Farseer
{
    public abstract class PhysicsWorld : BaseManager
    {
        private static PhysicsWorld instance;
        public static bool isInit => instance;

        public PhysicsSettings settings;

        /// <summary>
        /// The first two ticks in the active mode are skipped before stepping begins. With fixed
        /// updates, ticks one and two return and the third steps.
        /// </summary>
        private int pwait = 2;

        private World m_world;
        private CollisionUtil collisionUtil;

        /// <summary>
        /// world and collision dereference instance, so they throw before initInternal has run.
        /// </summary>
        public static World world => instance.m_world;
        public static CollisionUtil collision => instance.collisionUtil;

        protected override void initInternal()
        {
            instance = this;

            // Settings are applied before the World is built, so it picks up the configured
            // gravity.
            if (settings) settings.applySettings();

            m_world = new World(Settings.Gravity);
            collisionUtil = new CollisionUtil(m_world);
        }

        protected override void resetInternal()
        {
            base.resetInternal();

            if (m_world == null) return;
            if (m_world.BodyList.Count > 0)
            {
                // Pending changes are processed first, and only bodies still listed afterwards are
                // reported and removed.
                m_world.ProcessChanges();
                if (m_world.BodyList.Count > 0)
                {
                    Debug.LogError("Remaining bodies in physic world... clearing.");
                    foreach (var body in m_world.BodyList)
                    {
                        m_world.RemoveBody(body);
                    }

                    m_world.ProcessChanges();
                }
            }
        }

        protected override void FixedUpdate()
        {
            dummy_FixedUpdate();

            if (!Settings.FixedUpdate) return;

            if (pwait > 0)
            {
                pwait--;
                return;
            }

            m_world.Step(Time.fixedDeltaTime);
        }

        protected override void Update()
        {
            dummy_Update();

            if (Settings.FixedUpdate) return;

            if (pwait > 0)
            {
                pwait--;
                return;
            }

            m_world.Step(Time.deltaTime);
            m_world.ClearForces();
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Runs the update of registered objects in one pass at LateUpdate, instead of one Unity
    /// message per object. Objects registered OnTransformChange are updated only when their
    /// transform changed since their last update.
    /// </summary>
    public abstract class UpdateManager : BaseManager
    {
        private class Watched
        {
            public IUpdatable updatable;
            public Transform transform;
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
            public bool dirty = true;
        }

        private readonly List<IUpdatable> everyFrame = new List<IUpdatable>();
        private readonly List<Watched> onTransformChange = new List<Watched>();
        private readonly List<IUpdatable> pass = new List<IUpdatable>();
        private int lastUpdateFrame = -1;

        /// <summary>
        /// True once this frame's pass has run, so an object registered later in the frame can do
        /// its first update itself.
        /// </summary>
        public bool updateAlreadyDoneForThisFrame { get { return lastUpdateFrame == Time.frameCount; } }

        #region BaseManager

        protected override void initInternal()
        {
            Manager.update = this;
        }

        protected override void resetInternal()
        {
            everyFrame.Clear();
            onTransformChange.Clear();
        }

        #endregion

        public void register(IUpdatable _updatable, UpdateMode _mode)
        {
            switch (_mode)
            {
                case UpdateMode.EveryFrame:
                    everyFrame.addOnce(_updatable);
                    break;

                case UpdateMode.OnTransformChange:
                    if (onTransformChange.FindIndex(w => w.updatable == _updatable) < 0)
                    {
                        onTransformChange.Add(new Watched { updatable = _updatable, transform = ((Component)_updatable).transform });
                    }
                    break;
            }
        }

        public void unregister(IUpdatable _updatable, UpdateMode _mode)
        {
            switch (_mode)
            {
                case UpdateMode.EveryFrame:
                    everyFrame.Remove(_updatable);
                    break;

                case UpdateMode.OnTransformChange:
                    onTransformChange.RemoveAll(w => w.updatable == _updatable);
                    break;
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            // The pass works on a copy, so updates may register or unregister objects.
            pass.Clear();
            pass.AddRange(everyFrame);

            for (int i = 0; i < onTransformChange.Count; i++)
            {
                Watched w = onTransformChange[i];
                if (!w.transform)
                {
                    continue;
                }

                Vector3 position = w.transform.position;
                Quaternion rotation = w.transform.rotation;
                Vector3 scale = w.transform.lossyScale;
                if (w.dirty || position != w.position || rotation != w.rotation || scale != w.scale)
                {
                    w.dirty = false;
                    w.position = position;
                    w.rotation = rotation;
                    w.scale = scale;
                    pass.Add(w.updatable);
                }
            }

            lastUpdateFrame = Time.frameCount;

            for (int i = 0; i < pass.Count; i++)
            {
                pass[i].update();
            }
            pass.Clear();
        }
    }
}

//@generated

using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
    public abstract class LocustSlot : ZaltaTia.BaseMonoBehaviour
    {
        [Header("internal")]
        public int index;
        public float distOnPath;
        Locust locustInstance;
        public Locust locust { get { return locustInstance; } }
        public bool empty { get { return !locustInstance; } }

        public void instantiate(Locust _prefab, Transform _parent)
        {
            if (locustInstance)
            {
                return;
            }
            locustInstance = instantiate(_prefab, _parent, (_locust) =>
            {
                _locust.transform.position2d(base.transform.position2d());
                _locust.locustRingSlotIndex = index;
            });
        }

        public void instantiate(Locust _prefab, Transform _parent, Vector2 _pos)
        {
            if (locustInstance)
            {
                return;
            }
            locustInstance = instantiate(_prefab, _parent, (_locust) =>
            {
                _locust.transform.position2d(_pos);
                _locust.locustRingSlotIndex = index;
            });
        }
    }
}

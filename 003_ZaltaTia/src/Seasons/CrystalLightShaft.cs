/*
 * Defines a light shaft along the object's up axis and owns one moving glow item instantiated in
 * Start. turnOn sends the item along the shaft, and turnOff lets it finish its current pass and
 * stop.
 */
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace ZaltaTia.Seasons
{
    public abstract class CrystalLightShaft : BaseMonoBehaviour
    {
        
        enum State {
            On,
            Off
        }
        
        public float distanceBeg= 1f;
        public float distanceEnd = 10f;
        public float widthBeg = .1f;
        public float widthEnd = 1f;
        [Asset]
        [SerializeField, Header("internal")]
        CrystalLightShaftItem itemPrefab;
        CrystalLightShaftItem itemInstance;
        /// <summary>
        /// Starts Off, as Start doesn't launch the item. The glow moves only after a turnOn.
        /// </summary>
        State state = State.Off;
        
        /// <summary>
        /// Both ends lie on the up axis; with the defaults they sit 1 and 10 units above the
        /// object.
        /// </summary>
        public Vector3 startPos => transform.position + transform.up * distanceBeg;
        public Vector3 endPos => transform.position + transform.up * distanceEnd;

        public bool isOff => state == State.Off;
        
        public void turnOff() {
            if(state == State.Off) return;
            state = State.Off;
            if (itemInstance) {
                itemInstance.moveEnd();
            }
        }
        
        /// <summary>
        /// Repeated calls in the same state do nothing, so the item is not restarted.
        /// </summary>
        public void turnOn() {
            if(state == State.On) return;
            state = State.On;
            itemInstance.moveStart(this);
        }
        
        protected override void Start() {
            base.Start();
            itemInstance = instantiate(itemPrefab, transform);
        }
    }
}

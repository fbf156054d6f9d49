/*
 * Lights crystals when their symbol points become active and lights a wire between two lit
 * crystals only when they were switched on one right after the other. points[i] drives
 * cristals[i]. onCristals records the order in which the crystals were switched on. updateWires
 * visits every crystal pair in a fixed order, and each pair's index selects its wire and pattern.
 * The manager registers with LocustManager while it is enabled.
 */
using System;
using System.Linq;
using Swing;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    //--------------------------------------------------------------------------------------------------------------

    //ABSTRACT
    //--------------------------------------------------------------------------------------------------------------

    /** Reaction to puzzle triggers */
    public abstract class LocustSlidingRockLightsPatternManager : BaseMonoBehaviour, IEventListener<LocustSymbolPointStateEvent>
    {
        public LocustSymbolPoint[] points;
        /// <summary>
        /// Indexed in parallel with points, and each pair of crystals maps to one entry of wires
        /// and patterns.
        /// </summary>
        public AnimParams[] cristals; //0 pink, 1 blue, 2 red, 3 green
        int nbCristalsOn;
        /// <summary>
        /// Switch-on order numbers: 0 for a crystal never lit since enable, a rising number for
        /// each switch-on, and -2 once it is switched off.
        /// </summary>
        int[] onCristals;
        [Header("Ex : ([0-1], [0-2], [0-3], [1-2], [1-3], [2-3])")]
        [Header("Put first all the patterns from 0 to  other then all the patterns from 1 to others etc...")]
        public GameObject[] patterns;
        public AnimParams[] wires;
        /// <summary>
        /// Count of lit wires, used to keep at least one wire unlit.
        /// </summary>
        int nbWiresOn;
        //--------------------------------------------------------------------------------------------------------------

        [System.Serializable]
        public class AnimParams
        {
            public Animator animator;

            public static readonly int switchOn = Animator.StringToHash("switchOn");
            public static readonly int switchOff = Animator.StringToHash("switchOff");
            public static readonly int isWire = Animator.StringToHash("isLightWire");

            public Coroutine switchonCoroutine;

            public void setTrigger(int _hash)
            {
                animator.SetTrigger(_hash);
            }

            public void playState(int _hash)
            {
                animator.Play(_hash);
            }

            public void setBool(int _hash, bool _val)
            {
                animator.SetBool(_hash, _val);
            }
            public enum State
            {
                On,
                Off
            }
            public State state = State.Off; 
        }
        //--------------------------------------------------------------------------------------------------------------

        protected override void OnEnable()
        {
            base.dummy_OnEnable();

            LocustManager.register(this);

            // A new array is made on each enable, so the switch-on order restarts at zero.
            onCristals = new int[cristals.Length];

            foreach(GameObject pattern in patterns)
            {
                if (pattern != null)
                    pattern.SetActive(true);
            }

            foreach (AnimParams wire in wires)
            {
                // Every wire animator is flagged as a light wire.
                wire.setBool(AnimParams.isWire, true);
            }
        }

        protected override void OnDisable()
        {
            base.dummy_OnDisable();

            LocustManager.unregister(this);
        }
        //--------------------------------------------------------------------------------------------------------------

        public void onEvent(LocustSymbolPointStateEvent _event)
        {
            for (int i = 0; i < points.Length; i++)
            {
                //Target found
                if (points[i] == _event.sender)
                {
                    // Active switches the crystal on and any other state switches it off; a point
                    // listed twice drives both of its crystals.
                    switchLight(i, _event.state == LocustSymbolPointStateEvent.State.Active);
                }
            }
        }
        void switchLight(int _ind, bool _on) 
        {
            if (_on ) // switch On
            {
                cristals[_ind].state = AnimParams.State.On;
                cristals[_ind].setTrigger(AnimParams.switchOn);
                // The order number follows the highest one given so far.
                onCristals[_ind] = onCristals.Max() + 1;
                nbCristalsOn++;
            }
            else   // switch Off 
            {
                cristals[_ind].state = AnimParams.State.Off;
                cristals[_ind].setTrigger(AnimParams.switchOff);
                // -2 takes a switched-off crystal out of the order; e.g. with numbers 1 and 2 lit,
                // switching the first off leaves -2 and 2, which differ by 4.
                onCristals[_ind] = -2;
                nbCristalsOn--;
            }

            // Wires are recomputed after every crystal change.
            updateWires();
        }

        /// <summary>
        /// For 4 crystals the pairs come in the order [0-1], [0-2], [0-3], [1-2], [1-3], [2-3],
        /// giving wire indices 0 to 5, so wires and patterns need n(n-1)/2 entries.
        /// </summary>
        void updateWires()
        {
            int wireInd = 0;

            for(int i = 0; i < cristals.Length - 1; i++)
            {
                for (int j = i+1; j < cristals.Length; j++)
                {
                    setWiresState(i, j, wireInd);
                    wireInd++;
                }
            }

        }

        void setWiresState(int _indLHS, int _indRHS, int _indWire)
        {
                //Dont show pattern
            if (cristals[_indLHS].state == AnimParams.State.Off || cristals[_indRHS].state == AnimParams.State.Off)
            {
                // A wire that is already off is left alone, so the count is not decremented twice.
                if (wires[_indWire].state == AnimParams.State.Off)
                    return;
                
                wires[_indWire].setTrigger(AnimParams.switchOff);
                wires[_indWire].state = AnimParams.State.Off;
                nbWiresOn--;
                return;
            }

            //Pas activé mais les deux cristaux sont allumés
                //Check if the pattern is activated
            else
            {
                if (wires[_indWire].state == AnimParams.State.On)
                    return;

                // A pair with no pattern assigned never gets a wire.
                if (patterns[_indWire] == null)
                    return;

                //When all is On, or cristals arent adjacent, dont activate wire
                if (nbWiresOn == wires.Length - 1 || Mathf.Abs(onCristals[_indLHS] - onCristals[_indRHS]) != 1)
                    return;

                    wires[_indWire].setTrigger(AnimParams.switchOn);
                    wires[_indWire].state = AnimParams.State.On;
                    nbWiresOn++;
            }
        }
    }
}

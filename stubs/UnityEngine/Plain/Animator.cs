// Stand-in for the Unity engine's animation (Animator, controllers, clips, state infos): nothing is animated. An animator
// without a controller keeps its parameters and the state last played per layer. One given a controller asset runs its
// one layer each frame, after Update and before LateUpdate: it enters the first state when enabled, moves the state's
// time on (unscaled when its update mode says so), sends the clip's animation events passed to the scripts on its
// object, calls the state's StateMachineBehaviours and takes the first transition whose conditions hold; no blending.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    /// <summary>Sent by name to the animator's object when its clip reaches time; an enum or int receiver gets intParameter.</summary>
    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public int intParameter { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public bool isLooping { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    /// <summary>A controller asset of one layer: its states, the first of them the default one.</summary>
    public class RuntimeAnimatorController : Object
    {
        public enum ConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4 }

        /// <summary>If: a bool or trigger parameter is set; IfNot: a bool is not; Greater, Less: a float against threshold.</summary>
        public sealed class Condition
        {
            public ConditionMode mode;
            public int parameter;
            public float threshold;
        }

        /// <summary>Taken once all its conditions hold and, with an exit time, the state's normalized time has reached it.</summary>
        public sealed class Transition
        {
            public State destination;
            public bool hasExitTime;
            public float exitTime = 1f;
            public readonly List<Condition> conditions = new List<Condition>();

            public Transition AddCondition(ConditionMode mode, float threshold, string parameter)
            {
                conditions.Add(new Condition { mode = mode, threshold = threshold, parameter = Animator.StringToHash(parameter) });
                return this;
            }
        }

        public sealed class State
        {
            public readonly string name;
            public readonly int shortNameHash, fullPathHash;
            public AnimationClip motion;
            public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            public readonly List<Transition> transitions = new List<Transition>();

            internal State(string _name)
            {
                name = _name;
                shortNameHash = Animator.StringToHash(_name);
                fullPathHash = Animator.StringToHash("Base Layer." + _name);
            }

            public T AddStateMachineBehaviour<T>() where T : StateMachineBehaviour
            {
                var behaviour = ScriptableObject.CreateInstance<T>();
                behaviours.Add(behaviour);
                return behaviour;
            }

            public Transition AddTransition(State destination, bool hasExitTime = false)
            {
                var transition = new Transition { destination = destination, hasExitTime = hasExitTime };
                transitions.Add(transition);
                return transition;
            }
        }

        public readonly List<State> states = new List<State>();

        public State AddState(string name, AnimationClip motion = null)
        {
            var state = new State(name) { motion = motion };
            states.Add(state);
            return state;
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool loop { get; internal set; }
    }

    public sealed class Animator : Behaviour
    {
        private static readonly uint[] crcTable = makeCrcTable();
        private static readonly List<Animator> animators = new List<Animator>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        // The running controller's state, its time in seconds, the state Play asked for, the triggers set and this
        // animator's own copies of the states' behaviours; a copy made by Instantiate starts again on its own.
        private Animator runner;
        private RuntimeAnimatorController.State current, next;
        private float time, nextTime;
        private HashSet<int> triggers;
        private Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]> behaviours;

        public Animator() { animators.Add(this); }

        public AnimatorUpdateMode updateMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>The CRC-32 of the name, as Unity hashes state and parameter names.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return (int)~crc;
        }

        private static uint[] makeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        public float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public bool GetBool(int id) { bool v; return bools.TryGetValue(id, out v) && v; }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public void SetTrigger(int id) { bools[id] = true; (triggers ?? (triggers = new HashSet<int>())).Add(id); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { bools[id] = false; }

        public void Play(string stateName) { Play(StringToHash(stateName)); }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // With a controller, the layer argument is not used. A hash that no state has leaves
            // next null, so nothing is entered and any Play still waiting for the next update is
            // dropped; Unity instead logs that the state could not be found.
            if (runtimeAnimatorController != null)
            {
                // Entered at the next update, as Unity does.
                next = runtimeAnimatorController.states.Find(s => s.shortNameHash == stateNameHash || s.fullPathHash == stateNameHash);
                nextTime = float.IsNegativeInfinity(normalizedTime) || next == null ? 0f : normalizedTime * length(next);
                return;
            }
            // Without a controller, the hash is stored as both names of the layer's state and the
            // time is kept as given, so GetCurrentAnimatorStateInfo reads back whatever was
            // played; Unity plays nothing here and warns that no AnimatorController is playing.
            var state = GetCurrentAnimatorStateInfo(layer);
            state.fullPathHash = stateNameHash;
            state.shortNameHash = stateNameHash;
            state.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            states[System.Math.Max(layer, 0)] = state;
        }

        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // transitionDuration is ignored, so the state is entered at once as with Play and
            // nothing is blended, whereas Unity fades into it over that duration.
            Play(stateNameHash, layer, normalizedTime);
        }

        public void CrossFadeInFixedTime(int stateNameHash, float transitionDuration, int layer = -1, float fixedTime = 0f)
        {
            // transitionDuration is ignored, as in CrossFade. fixedTime, in seconds, overwrites
            // the start time that Play just set, and it only takes effect when there is a
            // controller.
            Play(stateNameHash, layer, 0f);
            nextTime = fixedTime;
        }

        /// <summary>
        /// Always false, because transitions here are taken in a single step; Unity returns true
        /// while a transition is blending.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo state;
            if (runtimeAnimatorController != null)
                return current == null || layerIndex > 0 ? default(AnimatorStateInfo) : info(current, time);
            states.TryGetValue(System.Math.Max(layerIndex, 0), out state);
            return state;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (runtimeAnimatorController == null || current == null || current.motion == null || layerIndex > 0)
                return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = current.motion } };
        }

        private static float length(RuntimeAnimatorController.State _state)
        {
            return _state.motion != null && _state.motion.length > 0f ? _state.motion.length : 1f;
        }

        private static AnimatorStateInfo info(RuntimeAnimatorController.State _state, float _time)
        {
            return new AnimatorStateInfo
            {
                fullPathHash = _state.fullPathHash,
                shortNameHash = _state.shortNameHash,
                normalizedTime = _time / length(_state),
                loop = _state.motion != null && _state.motion.isLooping,
            };
        }

        /// <summary>Run by the player loop once a frame, after Update.</summary>
        internal static void UpdateAll()
        {
            animators.RemoveAll(a => a.destroyed);
            // AnimatePhysics is stepped here once per frame with Time.deltaTime, just like Normal,
            // whereas Unity moves it with the physics steps.
            foreach (var a in animators.ToArray())
            {
                if (a.runtimeAnimatorController == null || a.destroyed)
                    continue;
                // A disabled animator starts again from the default state once enabled.
                if (!a.isActiveAndEnabled)
                    a.current = a.next = null;
                else
                    a.step(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }

        internal static void Clear() { animators.Clear(); }

        private void step(float _dt)
        {
            if (runner != this)
            {
                runner = this;
                current = null;
                behaviours = null;
            }
            if (current == null && next == null && runtimeAnimatorController.states.Count > 0)
                next = runtimeAnimatorController.states[0];
            if (next != null)
            {
                enter(next, nextTime);
                return;
            }
            if (current == null)
                return;

            float from = time, len = length(current);
            time += _dt;
            if (current.motion != null)
            {
                bool loop = current.motion.isLooping;
                for (float cycle = loop ? Mathf.Floor(from / len) * len : 0f; cycle < time; cycle += len)
                {
                    foreach (var e in current.motion.events)
                        if (from <= cycle + e.time && cycle + e.time < time)
                            sendEvent(e);
                    if (!loop)
                        break;
                }
            }
            if (next != null)
                return;
            var state = current;
            foreach (var b in behavioursOf(state))
                call(() => b.OnStateUpdate(this, info(state, time), 0));
            if (current != state || next != null)
                return;
            foreach (var t in state.transitions)
            {
                if ((t.hasExitTime && time / len < t.exitTime) || !t.conditions.TrueForAll(holds))
                    continue;
                foreach (var c in t.conditions)
                    if (c.mode == RuntimeAnimatorController.ConditionMode.If && triggers != null && triggers.Contains(c.parameter))
                        bools[c.parameter] = false;
                enter(t.destination, 0f);
                return;
            }
        }

        private bool holds(RuntimeAnimatorController.Condition _condition)
        {
            switch (_condition.mode)
            {
                case RuntimeAnimatorController.ConditionMode.If: return GetBool(_condition.parameter);
                case RuntimeAnimatorController.ConditionMode.IfNot: return !GetBool(_condition.parameter);
                case RuntimeAnimatorController.ConditionMode.Greater: return GetFloat(_condition.parameter) > _condition.threshold;
                default: return GetFloat(_condition.parameter) < _condition.threshold;
            }
        }

        private void enter(RuntimeAnimatorController.State _state, float _time)
        {
            var previous = current;
            float previousTime = time;
            next = null;
            current = _state;
            time = _time;
            if (previous != null)
                foreach (var b in behavioursOf(previous))
                    call(() => b.OnStateExit(this, info(previous, previousTime), 0));
            if (current != _state)
                return;
            foreach (var b in behavioursOf(_state))
                call(() => b.OnStateEnter(this, info(_state, _time), 0));
        }

        // Each animator has its own copy of a state's behaviours, as Unity gives it.
        private StateMachineBehaviour[] behavioursOf(RuntimeAnimatorController.State _state)
        {
            StateMachineBehaviour[] copies;
            if (behaviours == null)
                behaviours = new Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]>();
            if (!behaviours.TryGetValue(_state, out copies))
                behaviours[_state] = copies = _state.behaviours.ConvertAll(Instantiate).ToArray();
            return copies;
        }

        private void sendEvent(AnimationEvent _event)
        {
            foreach (var script in GetComponents<MonoBehaviour>())
            {
                var method = PlayerLoop.FindMessage(script.GetType(), _event.functionName, 1);
                if (method == null)
                {
                    PlayerLoop.SendMessage(script, _event.functionName);
                    continue;
                }
                Type type = method.GetParameters()[0].ParameterType;
                PlayerLoop.SendMessage(script, _event.functionName, type.IsEnum ? Enum.ToObject(type, _event.intParameter) : (object)_event.intParameter);
            }
        }

        private static void call(Action _callback)
        {
            try
            {
                _callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

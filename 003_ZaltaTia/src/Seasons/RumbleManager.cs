using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Drives the gamepad motors from the rumbles playing: each frame the left and right motors
    /// get the strongest value any rumble asks for. Nothing vibrates while the game is paused or
    /// when the player turned vibrations off.
    /// </summary>
    public abstract class RumbleManager : BaseManager
    {
        /// <summary>
        /// A playing rumble. The curves are read over the normalized duration (0 to 1); without
        /// curves the constant force drives both motors.
        /// </summary>
        public class Rumble
        {
            public bool loop;
            public float duration;
            public float delay;
            public float force;
            public AnimationCurve left;
            public AnimationCurve right;
            public float time;

            public bool isDone { get { return !loop && time >= delay + duration; } }

            public void evaluate(out float _left, out float _right)
            {
                float t = time - delay;
                if (t < 0f || isDone)
                {
                    _left = _right = 0f;
                    return;
                }

                float t01 = duration > 0f ? Mathf.Repeat(t, duration) / duration : 0f;
                _left = left != null ? left.Evaluate(t01) : force;
                _right = right != null ? right.Evaluate(t01) : force;
            }
        }

        private readonly List<Rumble> rumbles = new List<Rumble>();
        private bool vibrating;

        #region BaseManager

        protected override void initInternal()
        {
            Manager.rumble = this;
        }

        protected override void resetInternal()
        {
            rumbles.Clear();
            applyVibration(0f, 0f);
        }

        #endregion

        public Rumble play(FeedbackRumble _data)
        {
            return add(new Rumble
            {
                loop = _data.isLoopong,
                duration = _data.rumbleDuration,
                delay = _data.rumbleDelay,
                left = _data.leftRumble,
                right = _data.rightRumble,
            });
        }

        /// <summary>
        /// A constant rumble of _force on both motors for _duration seconds, after _delay.
        /// </summary>
        public Rumble rumble(bool _loop, float _duration, float _force, float _delay = 0f)
        {
            return add(new Rumble
            {
                loop = _loop,
                duration = _duration,
                delay = _delay,
                force = _force,
            });
        }

        public void stop(Rumble _rumble)
        {
            rumbles.Remove(_rumble);
        }

        private Rumble add(Rumble _rumble)
        {
            rumbles.Add(_rumble);
            return _rumble;
        }

        protected override void Update()
        {
            base.Update();

            float left = 0f;
            float right = 0f;

            for (int i = rumbles.Count - 1; i >= 0; i--)
            {
                Rumble r = rumbles[i];
                r.time += Time.deltaTime;
                if (r.isDone)
                {
                    rumbles.RemoveAt(i);
                    continue;
                }

                float l, rr;
                r.evaluate(out l, out rr);
                left = Mathf.Max(left, l);
                right = Mathf.Max(right, rr);
            }

            if (!UserOptions.vibrations || (Manager.main && Manager.main.isPaused))
            {
                left = right = 0f;
            }

            applyVibration(left, right);
        }

        private void applyVibration(float _left, float _right)
        {
            // Zero is sent once when the motors stop, not every frame.
            bool on = _left > 0f || _right > 0f;
            if (!on && !vibrating)
            {
                return;
            }

            vibrating = on;
            Manager.gamepad.Vibrate(Mathf.Clamp01(_left), Mathf.Clamp01(_right));
        }
    }
}

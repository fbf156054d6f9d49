/*
 * Holds the player for the event's time, then on exit moves the player to the event's destination
 * and snaps it onto the floor below. The update counts timeLeft down and switches to idle once it
 * goes negative, which runs the exit work. @event must be set before entry.
 */
using System;
using FarseerPhysics.Common;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using Swing.Farseer;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public partial class PlayerController : BaseMonoBehaviour<PlayerController>
    {
        [Serializable]
        protected class StateTeleport : State
        {
            internal TeleportEvent @event;
            private float timeLeft;
            
            public override void onStateEnter()
            {
                base.onStateEnter();
                timeLeft = @event.time;
            }
            
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                timeLeft -= Time.deltaTime;
                if (timeLeft < 0) owner.states.current = owner.states.idle;
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                owner.transform.position = @event.to;
                var p = transform2D.position;
                var v = -Vector2.up;
                // Casts 10 units straight down from the new position. If no floor is found within
                // that range, the player stays where placed, unstuck.
                var result = stick.shapeCastEdge(p, p + v * 10f, Stick.EdgeType.Floor);
                if (result.success)
                {
                    stick.stick(result);
                    stick.updateTransform();
                }
            }

            public override bool canOpenSeasonSelector()
            {
                return false;
            }
            
            public override bool canYap()
            {
                return false;
            }
        }
    }
}

/*
 * Carries the player along a spline ribbon. On entry the player is hidden, the ribbon renderer is
 * reparented onto the spline and given its ribbon, and feedbacks and an optional soundscape start.
 * Each update accelerates up to maxSpeed, advances the travelled distance, sets the renderer
 * cursor and places the player on the spline; once the distance reaches the spline length, it
 * switches to fall. Exit can launch the player along the end tangent, then restores the renderer's
 * parent and visibility and clears the travel data. @event must be set before entry.
 */
using System;
using System.Linq;
using FarseerPhysics.Common;
using Swing;
using ZaltaTia;
using Swing.Farseer;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    using Ribbon = Swing.Geometry.Ribbon;

    public partial class PlayerController : BaseMonoBehaviour<PlayerController>
    {
        [Serializable]
        protected class StateTravelRibbon : State
        {
            public float maxSpeed = 10f;
            public float acceleration = 5f;
            public bool forceExitSpeed;
            [DependsOn("forceExitSpeed")]
            public float exitSpeed = 10f;
            
            public FeedbackController enterFeedback;
            public FeedbackController exitFeedback;
            
            internal TravelRibbonEvent @event;
            private PlayerTravelRibbonRenderer ribbon { get { return owner.ribbon; }  }
            private float dist;
            private float speed;
            /// <summary>
            /// The renderer's parent from before entry, put back on exit.
            /// </summary>
            private Transform ribbonTransformParent;
            
            public override void onStateEnter()
            {
                base.onStateEnter();

                owner.hideDuringTravelRibbonBegin();
                owner.feedbackPlayer.stop(Feedback.bank.fox.eyeFront, false);
                owner.feedbackPlayer.stop(Feedback.bank.fox.eyeBack, false);
                ribbon.gameObject.SetActive(true);
                
                // Plug ribbon renderer to ribbon
                var spline = @event.spline;
                ribbon.ribbon = (Ribbon)spline;
                ribbonTransformParent = ribbon.transform.parent;
                ribbon.transform.parent = spline.transform;
                // Resetting the local transform lines the renderer up with the spline's own space.
                ribbon.transform.setLocalIdentity();
                owner.isFacingRight = @event.enterFacingRight;

                if (enterFeedback)
                {
                    Manager.feedback.play(enterFeedback, transform3D.position, owner);
                }
                owner.feedbackPlayer.play(Feedback.bank.fox.useTravelRibbon);

                // Soundscape
                if (@event.soundscapeController)
                {
                    Manager.audio.triggerSoundscapeWithController(@event.soundscapeController);
                }
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                if (forceExitSpeed)
                {
                    // The tangent is taken where travel ends: distance 0 when reversed, total
                    // length otherwise. The speed is negated when reversed, so exitSpeed 10 on a
                    // reversed ribbon gives -10 times the start tangent.
                    var direction = @event.spline.getDirAtDistance((@event.reverseSpline) ? 0f : @event.spline.totalLength);
                    owner.velocity = (Vector2)(((@event.reverseSpline) ? -exitSpeed : exitSpeed) * direction);
                }
                if (exitFeedback)
                {
                    Manager.feedback.play(exitFeedback, transform3D.position, owner);
                } 
                owner.forceFacingRight(@event.exitFacing);
                owner.hideDuringTravelRibbonEnd();
                owner.eyesSpirit(true);
                ribbon.gameObject.SetActive(false);
                ribbon.ribbon = null;
                ribbon.transform.parent = ribbonTransformParent;
                @event = null;
                dist = 0f;
                speed = 0f;
                
                
                owner.feedbackPlayer.stop(Feedback.bank.fox.useTravelRibbon, false);
            }
            
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                    
                // From rest with acceleration 5 and maxSpeed 10, speed reaches its cap after 2 s.
                speed = Mathf.Min(speed + acceleration * _dt, maxSpeed);
                dist += speed * _dt;
                var spline = @event.spline;
                if (dist < spline.totalLength)
                {
                    float totalSplineLength = spline.totalLength;
                    // A reversed ribbon is travelled from the far end back toward 0.
                    float d = (@event.reverseSpline) ? totalSplineLength - dist : dist;
                    ribbon.cursor = d / totalSplineLength;
                    // The cursor is scaled over the spline plus the ribbon length and capped at
                    // the end, so the player runs ahead of the cursor. With length 20, ribbon
                    // length 4 and cursor 0.5, d2 is 12.
                    float d2 = Mathf.Min((totalSplineLength + ribbon.length) * ribbon.cursor, totalSplineLength);
                    
                    // getPosAtDistance is in spline space, so it is converted to world space
                    // through the spline transform.
                    Vector2 position = spline.transform.TransformPoint(spline.getPosAtDistance(d2));

                    if (transform2D.position != position)
                    {
                        // Whenever the player is moved, velocity is set to a fifth of the actual
                        // velocity.
                        owner.velocity = this.owner.actualVelocity * .2f;
                    }

                    transform2D.position = position;
                }
                else
                {
                    states.current = states.fall;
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

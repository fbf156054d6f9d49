/*
 * A seed object driven by event listeners and a small state machine: a bubble query is always
 * accepted, a bubble grab puts the seed inside the bubble and a release lets it fall. While
 * falling, each frame it shape-casts downward for a floor edge and stops at the hit point, which
 * grounds and hides it. A collector of the seed's type can take its query while it is bubbled, and
 * a collector's End event seeds and destroys it. Grounding and seeding both notify the assigned
 * generator, if any.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class Seed : BaseMonoBehaviour,
        IEventListener<BubbleGrabQuery>,
        IEventListener<BubbleEvent>,
        IEventListener<SeedCollectorQuery>,
        IEventListener<SeedCollectorEvent>
    {
        public float fallSpeed = 20;

        public SeedType type;

        public SeedGenerator seedGenerator { get; set; }

        [UnityEngine.Header( "internal" )]
        public StickOnShape stickOnShape;

        /// <summary>
        /// Starts at Invalid, the zero member of the enum, so Update does nothing until a bubble
        /// release switches it to Fall.
        /// </summary>
        State state;

        #region goToState
        void goToState( State _state )
        {
            // Re-entering the current state is ignored, so a repeated event cannot notify the
            // generator twice or destroy the object again.
            if ( state == _state ) return;
            state = _state;

            switch ( _state )
            {
                case State.OnSpawner:
                    break;
                case State.InsideBubble:
                    break;
                case State.Fall:
                    break;
                case State.Grounded:
                    // Skipped when no generator has been assigned.
                    if ( seedGenerator )
                    {
                        seedGenerator.onSeedConsumed();
                    }
                    // A grounded seed is only deactivated, while a seeded one is destroyed below.
                    gameObject.SetActive( false );
                    break;
                case State.Seeded:
                    if ( seedGenerator )
                    {
                        seedGenerator.onSeedConsumed();
                    }
                    var go = gameObject;
                    destroy( ref go );
                    break;
                case State.Invalid:
                    break;
                default:
                    break;
            }
        }

        enum State
        {
            Invalid,
            OnSpawner,
            InsideBubble,
            Fall,
            Grounded,
            Seeded,
        }
        #endregion

        #region MonoBehaviour

        protected override void Update()
        {
            base.Update();

            switch ( state )
            {
                case State.Fall:
                    {
                        var posFrom = transform.position2d();
                        // Moves straight down by fallSpeed per second; with the default 20 and a
                        // 0.016 s frame that is 0.32 units.
                        var posTo = posFrom - Vector2.up * Time.deltaTime * fallSpeed;
                        // Tests the whole step from posFrom to posTo against floor edges rather
                        // than only its end point.
                        var res = stickOnShape.shapeCastEdge( posFrom, posTo, Swing.Farseer.Stick.EdgeType.Floor, true );
                        if ( res.success )
                        {
                            // Snaps to the contact position before grounding, so the seed rests on
                            // the floor instead of below it.
                            transform.position2d( res.posAtTOI );
                            goToState( State.Grounded );
                        }
                        else
                        {
                            transform.position2d( posTo );
                        }
                    }
                    break;
                case State.Grounded:
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region IEventListener<BubbleGrabQuery> implementation
        void IEventListener<BubbleGrabQuery>.onEvent( BubbleGrabQuery _data )
        {
            // Every seed accepts being grabbed, whatever its state.
            _data.acceptQuery = true;
        }
        #endregion

        #region IEventListener<BubbleEvent> implementation
        void IEventListener<BubbleEvent>.onEvent( BubbleEvent _data )
        {
            // Grab holds the seed inside the bubble and Release drops it; other bubble states
            // leave it unchanged.
            switch ( _data.state )
            {
                case BubbleEvent.State.Grab:
                    goToState( State.InsideBubble );
                    break;
                case BubbleEvent.State.Release:
                    goToState( State.Fall );
                    break;
                default: break;
            }
        }
        #endregion

        #region IEventListener<SeedCollectorQuery> implementation
        void IEventListener<SeedCollectorQuery>.onEvent( SeedCollectorQuery _data )
        {
            // Only a bubbled seed of the collector's type answers, and only while
            // transmitQueryCount is not zero.
            if ( state != State.InsideBubble ) return;
            if ( type != _data.seedType ) return;
            if ( _data.transmitQueryCount == 0 ) return;
            _data.takeQuery();
        }
        #endregion

        #region IEventListener<SeedCollectorEvent> implementation
        void IEventListener<SeedCollectorEvent>.onEvent( SeedCollectorEvent _data )
        {
            // Only the collector's End event counts, and only for a seed still inside the bubble;
            // a falling or grounded seed is not consumed.
            if ( _data.state != SeedCollectorEvent.State.End ) return;
            if ( state != State.InsideBubble ) return;
            goToState( State.Seeded );
        }
        #endregion
    }
}

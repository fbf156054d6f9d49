/*
 * Describes a bumper spawn pattern laid out as child objects: bounds markers give its extent and
 * item markers give spawn positions. init collects them, turns each item's horizontal offset into
 * a fraction of one pattern cycle, and hides the template. A cycle lasts the bounds width divided
 * by speed; getNextSpawnInfo finds the next item due and trySpawn creates bumpers for items whose
 * timing falls in a time window. Spawned bumpers are tracked so destroyAllInstance can remove them
 * together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SpiritBumperPattern : BaseMonoBehaviour
    {
        [Asset]
        public SpiritBumper spiritBumperPrefab;
        public float speed = 10;
        public Vector2 dir = Vector2.right;

        readonly List<SpiritBumperPatternItem> patternItems = new List<SpiritBumperPatternItem>();
        readonly List<SpiritBumperPatternBounds> patternBounds = new List<SpiritBumperPatternBounds>();
        List<SpiritBumper> instances = new List<SpiritBumper>();
        readonly List<SpawnTiming> spawnTimings = new List<SpawnTiming>();
        CinematicPath patternPath;
        Rect bounds;

        public void init()
        {
            // Includes inactive children, so markers are found even on a pattern that is already
            // hidden.
            GetComponentsInChildren( true, this.patternItems );
            this.patternPath = getComponentInChildren<CinematicPath>( true );
            GetComponentsInChildren( true, this.patternBounds );
            this.buildPatternInfo();
            this.gameObject.SetActive( false );
        }

        private void buildPatternInfo()
        {
            // Seeds the rectangle at the first bounds marker, so at least one must exist, and
            // grows it to cover every marker.
            this.bounds = new Rect( this.patternBounds[0].transform.position2d(), Vector2.zero );
            foreach ( var pi in this.patternBounds )
            {
                var p = pi.transform.position2d();
                this.bounds = this.bounds.encapsulate( p );
            }

            {
                var invWidth = 1 / this.bounds.width;
                this.spawnTimings.Clear();
                foreach ( var pi in this.patternItems )
                {
                    var p = pi.transform.position2d();
                    var st = new SpawnTiming();
                    st.item = pi;
                    // Fraction across the width: with xMin 0 and width 20, an item at x 5 gets
                    // 0.25.
                    st.timeFactor = ( p.x - this.bounds.xMin ) * invWidth;
                    this.spawnTimings.Add( st );
                }
            }
        }

        public bool getNextSpawnInfo( float _currentTime, out Vector2 _pos, out float _timeRemaning )
        {
            // Width over speed; width 20 at speed 10 gives a 2 s cycle, so the 0.25 item is due at
            // 0.5 s.
            var patternDuration = this.bounds.width / this.speed;
            if ( _currentTime > patternDuration )
            {
                // Times past one cycle are folded back into it.
                _currentTime %= patternDuration;
            }

            SpiritBumperPatternItem nextSpawnItem = null;
            var nextSpawnTiming = float.MaxValue;
            foreach ( var i in this.spawnTimings )
            {
                var itemSpawnTiming = ( i.timeFactor * patternDuration );
                // Keeps the earliest item strictly after the current time; items earlier in the
                // cycle are not wrapped around, so past the last one it returns false.
                if ( ( itemSpawnTiming > _currentTime ) && nextSpawnTiming > itemSpawnTiming )
                {
                    nextSpawnTiming = itemSpawnTiming;
                    nextSpawnItem = i.item;
                }
            }

            if ( nextSpawnItem != null )
            {
                _timeRemaning = nextSpawnTiming - _currentTime;
                _pos = nextSpawnItem.transform.position2d();
                return true;
            }

            _timeRemaning = 0f;
            _pos = Vector2.zero;
            return false;
        }

        public bool trySpawn( Vector2 _from, float _timeMin, float _timeMax )
        {
            var patternDuration = this.bounds.width / this.speed;
            // Each end is wrapped into the cycle on its own; a window crossing the cycle end then
            // has its minimum above its maximum.
            if ( _timeMin > patternDuration )
            {
                _timeMin %= patternDuration;
            }
            if ( _timeMax > patternDuration )
            {
                _timeMax %= patternDuration;
            }
            // With a 2 s cycle, 1.8 to 2.3 becomes 1.8 to 0.3, selecting items at 1.8 or later and
            // those before 0.3.
            var windowWraps = _timeMax < _timeMin;

            int spawnCount = 0;
            foreach ( var i in this.spawnTimings )
            {
                var itemSpawnTiming = ( i.timeFactor * patternDuration );

                // Both tests include the minimum and exclude the maximum, so back-to-back windows
                // do not spawn an item twice.
                if ( windowWraps
                    ? ( ( itemSpawnTiming >= _timeMin ) || ( itemSpawnTiming < _timeMax ) )
                    : ( ( itemSpawnTiming >= _timeMin ) && ( itemSpawnTiming < _timeMax ) ) )
                {
                    var itemPos = i.item.transform.position2d();
                    // Keeps the item's height but places the bumper at the caller's horizontal
                    // position.
                    itemPos.x = _from.x;
                    // Read once into a local, since the item's scale is drawn at random on each
                    // read.
                    var scale = i.item.localScale;

                    // The callback sets position, scale and idle start state on the new bumper,
                    // which shares this pattern's parent.
                    var bumper = BaseMonoBehaviour.instantiate<SpiritBumper>( this.spiritBumperPrefab, this.transform.parent, ( SpiritBumper _bumper ) =>
                    {
                        _bumper.transform.position2d( itemPos );
                        _bumper.transform.localScale = scale;
                        _bumper.startState = SpiritBumper.StartState.Idle;
                    } );
                    this.instances.Add( bumper );

                    bumper.followPattern( this );
                    spawnCount++;
                }
            }

            return 0 < spawnCount;
        }

        internal void destroyAllInstance()
        {
            foreach ( var i in this.instances )
            {
                // Skips entries that no longer exist, destroys the rest, then empties the list.
                if ( i )
                {
                    i.destroy();
                }
            }

            this.instances.Clear();
        }

        public class SpawnTiming
        {
            public SpiritBumperPatternItem item;
            /// <summary>
            /// Share of the cycle, from 0 at the left bound to 1 at the right, at which the item
            /// becomes due.
            /// </summary>
            public float timeFactor;
        }
    }
}

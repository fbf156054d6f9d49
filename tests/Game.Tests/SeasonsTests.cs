/*
 * Registers the test instance itself as a listener for season transition start and end. Each call
 * is recorded as a string in heard. A season orb is built from components whose fields are set
 * through GameTest.add. The orb is shown with only two seasons open, the stick picks a season, and
 * setSeason starts the transition, whose start and end are checked at separate frame counts.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    [Collection("engine")]
    public class SeasonsTests : ISeasonTransitionStartListener, ISeasonTransitionEndListener
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this list only holds the calls from one
        /// test.
        /// </summary>
        readonly List<string> heard = new List<string>();

        public void onSeasonTransitionStart(Season _from, Season _to) { heard.Add("start " + _from + " " + _to); }
        public void onSeasonTransitionEnd(Season _from, Season _to) { heard.Add("end " + _from + " " + _to); }

        static Animator animator() { return new GameObject("animator").AddComponent<Animator>(); }

        // The season orb prefab: its ring, a spirit and an icon a season.
        static SeasonsOrb orb()
        {
            var fields = new List<(string, object)> { ("onTopSortingTransform", new GameObject("top").transform),
                ("ring", GameTest.add<SeasonsOrbRing>("ring", null, ("feedbackPlayer", GameTest.add<FeedbackPlayer>("feedback")), ("animator", animator()))) };
            foreach (Season s in new[] { Season.Spring, Season.Summer, Season.Autumn, Season.Winter })
            {
                // Each season's item field is named after the lower-case season name, and its icon
                // field adds "Icon" to that name.
                string name = s.ToString().ToLower();
                fields.Add((name, GameTest.add<SeasonsOrbItem>(name, null, ("season", s), ("feedbackPlayer", GameTest.add<FeedbackPlayer>("feedback")), ("animator", animator()))));
                var sprite = new GameObject("sprite").AddComponent<SpriteRenderer>();
                sprite.gameObject.AddComponent<RenderMask>();
                fields.Add((name + "Icon", GameTest.add<SeasonsOrbIcon>(name + "Icon", null, ("season", s), ("sprite", sprite))));
            }
            return GameTest.add<SeasonsOrb>("orb", null, fields.ToArray());
        }

        [Fact]
        public void theSelectedSeasonTransitionsAndALockedOneIsRefused()
        {
            GameTest.start();
            Manager.seasons.register((ISeasonTransitionStartListener)this);
            Manager.seasons.register((ISeasonTransitionEndListener)this);
            // The expected start text is built before the change, from whatever season is current.
            string start = "start " + Manager.seasons.season + " Winter";
            var selector = orb();
            selector.show(SeasonMask.Spring | SeasonMask.Winter);

            // An up stick selects nothing, because the season in that direction is not in the
            // shown mask.
            selector.selectSeasonDependingStickValue(Vector2.up);
            Assert.False(selector.anySeasonSelected);
            // A right stick selects an open season, the one the final assert expects: Winter.
            selector.selectSeasonDependingStickValue(Vector2.right);
            Manager.seasons.setSeason(selector.seasonSelected, Manager.feedback.globalFeedbackPlayer);
            GameTest.frames(30);

            Assert.Equal(new[] { start }, heard);
            GameTest.frames(40);
            // Thirty frames after the change, only the start has been heard. The end arrives
            // within the next 40 frames.
            Assert.Equal(new[] { start, start.Replace("start", "end") }, heard);
            Assert.Equal(Season.Winter, Manager.seasons.season);
        }
    }
}

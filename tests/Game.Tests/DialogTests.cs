/*
 * Tests that play Dialog assets built in code through Manager.audio.dialog and read the subtitle's
 * Text component, fetched with Program.get, frame by frame. Each test calls GameTest.start and
 * then sets its own text and voice databases on Manager.data. The first test records each change
 * of the subtitle string. The second checks the voice AudioSource's clip time. The third plays in
 * step mode and in line mode and fires the matching trigger.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    [Collection("engine")]
    public class DialogTests
    {
        // A text or voice database: each id one line, shown for half a second.
        static TextDatabase database()
        {
            var db = ScriptableObject.CreateInstance<TextDatabase>();
            db.name = "english";
            // Both databases in the first test come from this helper, so ids a and b resolve in
            // each of them and neither holds an id named missing.
            db.entries = new[] { "a", "b" }.Select(id => new ZaltaTia.Seasons.TextDatabase.Entry { id = id, lines = new[] { "line " + id }, appearTimes = new[] { 0f }, duration = 0.5f }).ToArray();
            return db;
        }

        [Fact]
        public void aDialogShowsItsLinesInOrderSkipsAMissingIdAndEnds()
        {
            GameTest.start();
            Manager.data.languagesDatabases = new ZaltaTia.Seasons.TextDatabase[] { database() };
            Manager.data.voicesDatabases = new ZaltaTia.Seasons.TextDatabase[] { database() };
            var dialog = ScriptableObject.CreateInstance<Dialog>();
            dialog.items = new[] { "a", "missing", "b" }.Select(id => new ZaltaTia.Seasons.Dialog.Item { textID = id }).ToArray();
            var text = (UnityEngine.UI.Text)Program.get(Manager.ui.subtitle, "text");

            Manager.audio.dialog.play(dialog);
            // The first entry is read right after play, before any frame passes, so the assertion
            // below needs "line a" to be set by play itself.
            var shown = new List<string> { text.text };
            for (int f = 0; f < 180; f++)
            {
                GameTest.frames(1);
                // A string is recorded only when it differs from the last one recorded, so the
                // list holds transitions rather than frames.
                if (text.text != shown[shown.Count - 1])
                    shown.Add(text.text);
            }

            // The unknown id adds no subtitle of its own, and after the last line the text is
            // cleared to "".
            Assert.Equal(new[] { "line a", "line b", "" }, shown);
            Assert.False(Manager.audio.dialog.isPlaying);
        }

        // An entry of two lines timed within one voice clip: the second line shows at its appear time, and
        // the clip is not started again for it.
        [Fact]
        public void aVoicedEntrysSecondLineShowsAtItsAppearTimeWithinOnePlayOfTheClip()
        {
            GameTest.start();
            var entry = new ZaltaTia.Seasons.TextDatabase.Entry { id = "v", lines = new[] { "one", "two" }, appearTimes = new[] { 0f, 1f }, duration = 2f };
            var voices = database();
            // The voice entry repeats the text entry's lines and appear times and adds a 2 second
            // clip, so both lines of the entry fall within one play of it.
            voices.entries = new[] { new ZaltaTia.Seasons.TextDatabase.Entry { id = "v", lines = entry.lines, appearTimes = entry.appearTimes, duration = 2f, audioClip = new AudioClip { length = 2f } } };
            var texts = database();
            texts.entries = new[] { entry };
            (Manager.data.languagesDatabases, Manager.data.voicesDatabases) = (new[] { texts }, new[] { voices });
            var dialog = ScriptableObject.CreateInstance<Dialog>();
            dialog.items = new[] { new ZaltaTia.Seasons.Dialog.Item { textID = "v" } };
            var text = (UnityEngine.UI.Text)Program.get(Manager.ui.subtitle, "text");
            // The source is read each frame to show whether the clip was started again.
            var source = (AudioSource)Program.get(Manager.audio.dialog, "audioSource");

            Manager.audio.dialog.play(dialog);
            float clipTime = 0f;
            int frame = 0;
            // The loop ends when "two" appears or after 120 frames. Because frame is incremented
            // before the check, it equals the number of frames advanced.
            for (; frame < 120 && text.text != "two"; frame++)
            {
                GameTest.frames(1);
                // If the clip restarted for the second line, its time would drop below the
                // previous frame's value.
                Assert.True(source.time >= clipTime);
                clipTime = source.time;
            }

            // At a deltaTime of 1/60, for example, 60 frames give 1.0 s, which matches the second
            // line's appear time of 1.
            Assert.InRange(frame * Time.deltaTime, 0.95f, 1.1f);
            Assert.True(source.isPlaying);
            Assert.InRange(source.time, 0.95f, 1.1f);
        }

        // Played one step at a time, a dialog waits after an item until the next step is triggered; played one
        // line at a time, it waits after each line for the next line's trigger.
        [Fact]
        public void aDialogPlayedOneStepOrOneLineAtATimeMovesOnAtEachTrigger()
        {
            GameTest.start();
            var texts = database();
            // Entry v has two lines at 0 and 0.5 s within a 1 s entry. The same database serves as
            // both text and voice, with no clip.
            texts.entries = texts.entries.Append(new ZaltaTia.Seasons.TextDatabase.Entry { id = "v", lines = new[] { "one", "two" }, appearTimes = new[] { 0f, 0.5f }, duration = 1f }).ToArray();
            (Manager.data.languagesDatabases, Manager.data.voicesDatabases) = (new[] { texts }, new[] { texts });
            var text = (UnityEngine.UI.Text)Program.get(Manager.ui.subtitle, "text");
            var steps = ScriptableObject.CreateInstance<Dialog>();
            steps.items = new[] { "a", "b" }.Select(id => new ZaltaTia.Seasons.Dialog.Item { textID = id }).ToArray();
            var lines = ScriptableObject.CreateInstance<Dialog>();
            lines.items = new[] { new ZaltaTia.Seasons.Dialog.Item { textID = "v" } };

            // Each tuple holds the dialog, whether it runs in step mode (otherwise line mode), and
            // the subtitle expected after the trigger.
            foreach (var (dialog, step, next) in new[] { (steps, true, "line b"), (lines, false, "two") })
            {
                Manager.audio.dialog.play(dialog, step, !step, false);
                // 120 frames outlast item a and line one, so the dialog should be waiting with the
                // subtitle empty.
                GameTest.frames(120);
                Assert.Equal("", text.text);
                if (step)
                    Manager.audio.dialog.triggerNextStep();
                else
                    Manager.audio.dialog.triggerNextLine();
                GameTest.frames(10);
                Assert.Equal(next, text.text);
            }
        }
    }
}

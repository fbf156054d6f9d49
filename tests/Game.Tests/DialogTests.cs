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
            var shown = new List<string> { text.text };
            for (int f = 0; f < 180; f++)
            {
                GameTest.frames(1);
                if (text.text != shown[shown.Count - 1])
                    shown.Add(text.text);
            }

            Assert.Equal(new[] { "line a", "line b", "" }, shown);
            Assert.False(Manager.audio.dialog.isPlaying);
        }
    }
}

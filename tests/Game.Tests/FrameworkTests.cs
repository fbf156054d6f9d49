/*
 * Checks archives and an enum field. Archives are saved into containers, and reread sends each
 * container through JSON text and parses it back, so every read comes from the save text and not
 * from the objects in memory. The enum field test sets the field's private widgets, wires getter
 * and setter delegates, then moves its slider past both ends.
 */
using System.Reflection;
using Boomlagoon.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZaltaTia;
using ZaltaTia.Seasons;
using ZaltaTia.UI;

namespace Game.Tests
{
    [Collection("engine")]
    public class FrameworkTests
    {
        /// <summary>
        /// The empty subclasses exist only to give the generic archive bases and EnumField types
        /// the test can create.
        /// </summary>
        private class CountArchive : PersistentArchive<int>
        {
        }

        private class OpenArchive : SessionArchive<bool>
        {
        }

        private class ChoiceField : EnumField
        {
        }

        /// <summary>
        /// Serializes the container to text and parses it into a new one; the round trip loses
        /// anything the JSON does not hold.
        /// </summary>
        private static ArchiveContainer reread(ArchiveContainer _container)
        {
            return new JsonValue(JsonObject.Parse(_container.toJson().ToString()));
        }

        [Fact]
        public void archivesReadBackWhatTheyWroteThroughTheSaveText()
        {
            ArchiveContainer persistent = new ArchiveContainer(), session = new ArchiveContainer();
            // Key 3 holds only a persistent value and key 4 only a session value, so each read
            // below should find just one kind.
            new CountArchive { persistent = 7 }.save(3, persistent, session);
            new OpenArchive { session = true }.save(4, persistent, session);
            ArchiveContainer persistentRead = reread(persistent), sessionRead = reread(session);

            CountArchive count = new CountArchive();
            // The last argument, 2, comes back as seasonChangeCount, as the assertion checks.
            count.read(3, persistentRead, sessionRead, 2);
            OpenArchive open = new OpenArchive();
            open.read(4, persistentRead, sessionRead, 2);
            CountArchive missing = new CountArchive();
            // Key 5 was never saved, so the read finds no persistent value.
            missing.read(5, persistentRead, sessionRead, 2);

            Assert.True(count.hasPersistent);
            Assert.False(count.hasSession);
            Assert.Equal(7, count.persistent);
            Assert.Equal(2, count.seasonChangeCount);
            Assert.True(open.hasSession);
            Assert.True(open.session);
            Assert.False(missing.hasPersistent);
        }

        [Fact]
        public void enumFieldWrapsPastItsEndsAndSetsOnlyTheUsersChanges()
        {
            EngineLoop.Reset();
            GameObject go = new GameObject("field");
            // The object is kept inactive so the private widget fields are set before the
            // component wakes.
            go.SetActive(false);
            ChoiceField field = go.AddComponent<ChoiceField>();
            Slider slider = go.AddComponent<Slider>();
            Text label = go.AddComponent<Text>();
            foreach (var (name, value) in new (string, object)[] { ("m_field", slider), ("m_fieldLabel", label), ("prev", new GameObject("prev").AddComponent<Button>()), ("next", new GameObject("next").AddComponent<Button>()) })
            {
                // The fields are declared on the base EnumField, so they are looked up on that
                // type and not on ChoiceField.
                typeof(ZaltaTia.UI.EnumField).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(field, value);
            }
            // Slider index 0, 1 and 2 stand for 10, 20 and 30, with their labels.
            field.setAvailableValues(new[] { 10, 20, 30 }, new[] { "ten", "twenty", "thirty" });
            int written = 0;
            field.getValue = () => 20;
            field.setValue = _v => written = _v;
            go.SetActive(true);

            // sync shows the getter's 20 as "twenty" without calling setValue, so written stays 0.
            field.sync();
            Assert.Equal(0, written);
            Assert.Equal("twenty", label.text);

            // Index 3 is one past the last index (2), so it wraps to 0 and writes 10.
            slider.value = 3f;
            Assert.Equal(10, written);
            Assert.Equal("ten", label.text);

            // Index -1 wraps to the last index, so it writes 30 and moves the slider to 2.
            slider.value = -1f;
            Assert.Equal(30, written);
            Assert.Equal(2f, slider.value);
        }
    }
}

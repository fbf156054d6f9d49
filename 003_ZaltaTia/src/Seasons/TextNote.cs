/*
 * Text labels whose visibility is switched together: each instance joins a static registry in
 * Awake and leaves it in OnDestroy. Setting displayNotes activates or deactivates every registered
 * GameObject. updateTextMesh copies text, size and color into the assigned TextMesh.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
    [SelectionBase]
    public abstract class TextNote : BaseMonoBehaviour
    {

        [Multiline]
        public string text = "note";

        public float size = .13f;

        public Color color = Color.white;

        public TextMesh textMesh;

        static private bool s_displayNotes;
        static public bool displayNotes {
            get { return TextNote.s_displayNotes; }
            set {

                // Assigning the same value does nothing, so notes toggled one by one keep their
                // state until the value actually changes.
                if (TextNote.s_displayNotes == value)
                    return;

                TextNote.s_displayNotes = value;

                foreach (TextNote note in TextNote.allInstances) {
                    note.gameObject.SetActive(TextNote.s_displayNotes);
                }

            }
        }
        static readonly List<TextNote> allInstances = new List<TextNote>();


        protected override void Awake() {

            base.dummy_Awake();

            TextNote.allInstances.Add(this);

            // Display defaults to off, so notes start inactive until displayNotes is set to true;
            // they stay registered and are reactivated at that point.
            if (!TextNote.displayNotes) {
                this.gameObject.SetActive(false);
            }

            this.updateTextMesh();

        }

        protected override void OnDestroy() {
            base.dummy_OnDestroy();
            TextNote.allInstances.Remove(this);
        }

        public void updateTextMesh() {

            if (!this.textMesh)
                return;

            this.textMesh.text = this.text;
            this.textMesh.characterSize = this.size;
            this.textMesh.color = this.color;

        }
    }
}

/*
 * Shows subtitles with a typing effect. display turns the canvas on and stores the text and a
 * shortened duration. Update then, while the game is not paused, raises the mesh modifier's
 * display percentage and marks the vertices dirty so the mesh is rebuilt. hide stops the effect
 * and turns the canvas off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZaltaTia.Seasons
{
	//================================================================================
	//
	public abstract class UISubtitle : BaseMonoBehaviour {
		//--------------------------------------------------------------------------------
		// members
		[SerializeField] protected Canvas canvas;
		[SerializeField] protected Text text;
		[SerializeField] protected SubtitleMeshModifier meshModifier;

		private string textToDisplay;

		private float duration;
		private float time;
		private float displayRate;
		
		// Use this for initialization
		override protected void Awake()
		{
		    base.Awake();
			
			text.text = "";
			textToDisplay = "";
			duration = 0;
			displayRate = 0;
			time = 0;
		}

		// Update is called once per frame
		override protected void Update () {
			base.Update();

			displayTextEffect();
		}
		
		/// <summary>
		/// Nothing happens while no text is stored or while the game is paused, so the reveal
		/// pauses with the game.
		/// </summary>
		private void displayTextEffect() {		
			if(textToDisplay.Length>0) {
				if(Manager.main.isPaused) {
					return;
				}
				// The percentage is time over duration and is not clamped here; after the duration
				// it goes above 1.
				if(duration>0) {
					time +=Time.deltaTime;
					meshModifier.percentToDisplay = time / duration;
					text.SetVerticesDirty();
				}
				else {				
					// With no duration, the full text is assigned each frame and appears at once.
					text.text = textToDisplay;
				}
			}
		}	

		public void display(string _text, float _duration) {
			canvas.gameObject.SetActive(true);
			text.text = "";
			textToDisplay = _text;
			// Only two thirds of the given time is used for the reveal: display("Hello", 3)
			// reveals over 1.998 s, about half after 1 s.
			duration = _duration *0.666f;
			
			// The full text goes into the Text component at once, with the percentage reset to 0
			// first; the mesh modifier then shows only part of it.
			if(duration>0) {
				displayRate = (textToDisplay.Length / duration );
				meshModifier.percentToDisplay = 0;
				text.SetVerticesDirty();
				text.text = _text;
			}	
			else {
				displayRate = -1;
			}
			time = 0;
		}

		/// <summary>
		/// Setting duration to 0 stops the per-frame percentage updates.
		/// </summary>
		public void hide() {
			duration = 0;
			text.text = "";
			canvas.gameObject.SetActive(false);
		}
	}
}

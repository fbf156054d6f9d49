/*
 * Shows a region's name as an animation driven by a state machine. display sets the region and
 * starts the sequence. The line widens, then the text slides up, stays for displayTime, slides
 * back down, and the line shrinks until the canvas is hidden again. goToState runs the one-time
 * work on entering each state, and Update moves the line or text each frame and advances the state
 * once a limit is passed. Awake must run first, because its instant Hidden entry measures the text
 * and works out both speeds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZaltaTia.Seasons
{
	//================================================================================
	//
	public abstract class UIRegionName : BaseMonoBehaviour {
	
		/// <summary>
		/// Invalid comes first so the field's default differs from Hidden; without it, the Hidden
		/// call in Awake would return early and skip setup.
		/// </summary>
		private enum State {
			Invalid	,
			Hidden	,	
			
			HiddingLine	,
			HiddingText	,
				
			DisplayingLine	,
			DisplayingText	,
			Displayed		,
		}

		/// <summary>
		/// Trigger hashes are computed once and shared by every instance.
		/// </summary>
		private static readonly int flowerShow = Animator.StringToHash("show");
		private static readonly int flowerHide = Animator.StringToHash("hide");

		//--------------------------------------------------------------------------------
		// references
		public Canvas canvas;
		public RawImage line;
		public float lineWidth;
		public float lineAppearTime;

		public Text text;
		public float textAppearTime;

		public float displayTime;

		/// <summary>
		/// These speeds are overwritten in Awake from the widths and appear times, so values set in
		/// the Inspector have no effect.
		/// </summary>
		public float lineSpeed;
		public float textSpeed;

		private RegionId regionId;

		public Animator flowerHintAnimator;
		public Image[] flowerHint;
		public QuestProgressEvaluator displayFlowerHint;
		public Color flowerHintOffColor;

		//--------------------------------------------------------------------------------
	
		private State state;
		/// <summary>
		/// This is the text rect's height, read in Awake; the hidden text sits this far below y =
		/// 0.
		/// </summary>
		private float hideTextOffset;

		/// <summary>
		/// Holds the absolute Time.time at which Displayed ends, not a remaining duration.
		/// </summary>
		private float displayTimer;

		//--------------------------------------------------------------------------------
		private void goToState(State _state,bool _instant=false) {
			// Re-entering the current state does nothing, so entry work runs once per change.
			if(state==_state) {return;}
			state = _state;
			switch(_state) {				
				case State.Hidden: {
					// The instant path is the setup from Awake. It leaves the canvas active and
					// hides the line and text by size and position.
					if(_instant) {
						line.rectTransform.sizeDelta = line.rectTransform.sizeDelta.x(x:0);
						hideTextOffset = text.rectTransform.rect.height;
						text.rectTransform.localPosition = text.rectTransform.localPosition.y(y:-hideTextOffset);
						// For example, lineWidth 400 with lineAppearTime 0.5 gives 800 units per
						// second; a 40-high text with textAppearTime 0.25 gives 160.
						lineSpeed = lineWidth/lineAppearTime;
						textSpeed = hideTextOffset / textAppearTime;
						initFlowerHint(true);	

					}
					else {
						// The normal end of a sequence clears the text and turns the whole canvas
						// off.
						text.text = "";
						canvas.gameObject.SetActive(false);
						line.rectTransform.sizeDelta = line.rectTransform.sizeDelta.x(x:0);
						initFlowerHint(true);

					}
				} break;
				// The text is set once on entry from the localized region name, before it starts
				// to rise.
				case State.DisplayingLine: {
					initFlowerHint(false);	
					canvas.gameObject.SetActive(true);
					text.text = regionId.localizedName();
				} break;
				case State.DisplayingText: {
					// Update stops the line only after it passes lineWidth, so the width is
					// snapped back to exactly lineWidth here.
					line.rectTransform.sizeDelta = line.rectTransform.sizeDelta.x(x:lineWidth);					
					flowerHintAnimator.SetTrigger(flowerShow);
				} break;
				case State.Displayed: {
					// The text is snapped to y = 0 because the rising step overshoots by up to one
					// frame.
					displayTimer = Time.time+displayTime;
					text.rectTransform.localPosition = text.rectTransform.localPosition.y(y:0);

				} break;
				case State.HiddingLine: {					
					// The text is snapped fully down for the same reason before the line starts to
					// shrink.
					text.rectTransform.localPosition = text.rectTransform.localPosition.y(y:-hideTextOffset);
					flowerHintAnimator.SetTrigger(flowerHide);
				} break;
			}
		}

		//--------------------------------------------------------------------------------
		private bool avoidDisplayFlowerInRegion {
			// Regions None and E0 to E3 never show flower hints.
			get { 
				switch(regionId) {
					case RegionId.None:
					case RegionId.E0:
					case RegionId.E1:
					case RegionId.E2:
					case RegionId.E3: {
						return true;
					}	
				}
				return false;
			}
		}

		private void initFlowerHint(bool _forceHide=false) {
			// Every hint image is hidden when this is forced, when the evaluator does not match
			// the current save, or in an excluded region.
			if(_forceHide || !displayFlowerHint.matchesCurrentSave || avoidDisplayFlowerInRegion) {				
				foreach(Image hint in flowerHint) {					
					hint.gameObject.SetActive(false);
				}
				return;
			}

			GameSave save = GameSave.current;
			int nFlowers;
			int nTotal;
			LittleFlowerGroupManager.getFlowerCountInfo(regionId,out nFlowers,out nTotal);

			// Hints are shown only for regions with exactly four flowers; otherwise the recursive
			// forced call hides them all.
			if(nTotal!=4) {
				initFlowerHint(true);
				return;
			}
			
			for(int i=0;i<flowerHint.Length;++i){
				Image hint = flowerHint[i];
				hint.gameObject.SetActive(true);
				// With two flowers found, images 0 and 1 are white and 2 and 3 take the off color.
				// Every image starts with alpha 0.
				Color col =  i < nFlowers ?  Color.white : flowerHintOffColor;
				col = col.a(0);
				hint.color = col;
			}		
		}

		//--------------------------------------------------------------------------------
		// Use this for initialization
		override protected void Awake () {
		    base.Awake();
			// This instant entry does the setup; see the Hidden case.
			goToState(State.Hidden,true);			
		}
	
		// Update is called once per frame
		override protected void Update () {
			switch(state) {
				case State.DisplayingLine: {
					// The width grows by speed times frame time, e.g. 800 × 0.016 = 12.8 per
					// frame.
					float w = line.rectTransform.sizeDelta.x + lineSpeed*Time.deltaTime;
					line.rectTransform.sizeDelta = line.rectTransform.sizeDelta.x(x:w);

					// The test is strict, so the change happens on the frame the width overshoots;
					// the entry of DisplayingText corrects it.
					if(w>lineWidth) {
						goToState(State.DisplayingText);
					}
				}break;
				case State.DisplayingText: {
					float y = text.rectTransform.localPosition.y + textSpeed*Time.deltaTime;
					text.rectTransform.localPosition = text.rectTransform.localPosition.y(y:y);

					if(y>0) {
						goToState(State.Displayed);
					}
				}break;
				case State.Displayed: {
					// Time.time is compared with the deadline set on entry to Displayed.
					if(Time.time >=displayTimer) {
						goToState(State.HiddingText);
					}
				} break;
				case State.HiddingText: {
					float y = text.rectTransform.localPosition.y - textSpeed*Time.deltaTime;
					text.rectTransform.localPosition = text.rectTransform.localPosition.y(y:y);

					// The text moves down until it is past the hidden offset, then the line starts
					// to shrink.
					if(y<-hideTextOffset) {
						goToState(State.HiddingLine);
					}
				}break;
				case State.HiddingLine: {
					float x = line.rectTransform.sizeDelta.x - lineSpeed*Time.deltaTime;
					line.rectTransform.sizeDelta = line.rectTransform.sizeDelta.x(x:x);

					// A negative width ends the sequence; the Hidden entry sets it back to 0.
					if(x<0) {
						goToState(State.Hidden);
					}
				}break;
			}
		}
		
		/// <summary>
		/// From any state other than DisplayingLine, this restarts from the current line width and
		/// text position. From Displayed, for example, both limits are already passed, so it
		/// returns to Displayed within two frames.
		/// </summary>
		public void display(RegionId _regionId) {
			regionId = _regionId;
			goToState(State.DisplayingLine);
		}
	}
}

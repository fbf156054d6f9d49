/*
 * Plays the intro cutscene sequence from Start and polls it every frame until it stops playing,
 * then unlocks the UI fade and tells the main manager the intro has finished. loadLevel can end
 * the intro earlier by deferring the finish to the end of the frame. The loadLevelDone flag makes
 * the finish run only once, whichever path comes first.
 */
using System;
using UnityEngine;
using ZaltaTia;
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
public abstract class IntroCutsceneFlux : BaseMonoBehaviour
{
	#region ATTRIBUTES
	[Interface(typeof(ICutscene))]
	public MonoBehaviour m_introFluxSequence;
	
	/// <summary>
	/// This cast throws InvalidCastException if the assigned behaviour does not implement
	/// ICutscene.
	/// </summary>
	ICutscene introFluxSequence { get {return (ICutscene)m_introFluxSequence;} }
	#endregion

	#region MAIN
	protected override void Start()
	{
		dummy_Start();
		StartCoroutine(introCutsceneCoroutine());
	}

	System.Collections.IEnumerator introCutsceneCoroutine()
	{
		introFluxSequence.play();
		while(introFluxSequence.isPlaying)
		{
			yield return Wait.forNextFrame;
		}
		
		loadLevelInternal(false);
	}

	public void fadeOut()
	{
		Manager.ui.fade.fadeOut(1, true, null, true, UIFadeEffect.Type.BlackFade);
	}

	public void loadLevel()
	{
		loadLevelInternal (true);
	}
	bool loadLevelDone;
	/// <summary>
	/// The flag is set before the call or the delay, so a second request made during the
	/// end-of-frame wait is ignored as well.
	/// </summary>
	void loadLevelInternal(bool _delayCallEndOfFrame)
	{
		if (loadLevelDone)
		{
			return;
		}
		loadLevelDone = true;
		if (_delayCallEndOfFrame)
		{
			// wait for the end of all active renders
			delayCall(Wait.forEndOfFrame, onIntroCutsceneFinished);
		}
		else
		{
			onIntroCutsceneFinished();
		}
	}

	void onIntroCutsceneFinished()
	{
		Manager.ui.fade.locked=false;
		Manager.main.onIntroCutsceneFinished();
	}
	#endregion
}
}

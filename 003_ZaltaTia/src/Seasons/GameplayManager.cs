/*
 * Gameplay-level manager that installs itself as Manager.gameplay in initInternal. It holds
 * references to gameplay areas, plus one altar-tease area per branch that areas fill through
 * register and unregister. Each LateUpdate first runs GPE activation, which pairs every emitter
 * and receiver visible in the camera rect. It then advances the hint handlers: each waits for a
 * timer, shows a keyboard or gamepad control hint when the timer runs out, and is dropped once the
 * player performs the hinted action or the hint is stopped. resetInternal clears every pending
 * hint and its shown instance.
 */
using UnityEngine;
using Swing;
using ZaltaTia;
using InControl;
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
/// <summary>
/// Projet/Classes/GameplayManager.cs
/// The Updater at the gameplay level
/// </summary>
public abstract class GameplayManager:BaseManager
{
	#region LEVEL MANAGER
	public GlobalGameplayArea global{get;set;}
	public HubGameplayArea hub{get;set;}
	public GladeGameplayArea glade{get;set;}
	public NightmareHubGameplayArea nightmareHub{get;set;}
	public SpiritOpeningGameplayArea spiritOpening{get;set;}
	public TallgrassAltarGameplayArea tallgrassAltar{get;set;}
	#endregion

	#region BASIC FUNCTIONNALITIES
	
	public BaseAltarTeaseGameplayArea tallgrassAltarTease{get;private set;}
	public BaseAltarTeaseGameplayArea moutainAltarTease{get;private set;}
	public BaseAltarTeaseGameplayArea lakeAltarTease{get;private set;}
	public BaseAltarTeaseGameplayArea caveAltarTease{get;private set;}
	
	/// <summary>
	/// Branch A fills the tallgrass slot, B the lake slot, C the cave slot and D the mountain slot;
	/// any other branch is ignored. A second area on the same branch replaces the first.
	/// </summary>
	public void register(BaseAltarTeaseGameplayArea _altarTeaseArea)
	{
		switch (_altarTeaseArea.branchId)
		{
			case BranchId.A:
				{
					tallgrassAltarTease = _altarTeaseArea;
				}break;
			case BranchId.B:
				{
					lakeAltarTease = _altarTeaseArea;
				}break;
			case BranchId.C:
				{
					caveAltarTease = _altarTeaseArea;
				}break;
			case BranchId.D:
				{
					moutainAltarTease = _altarTeaseArea;
				}break;
		}
	}
	
	/// <summary>
	/// Clears the slot for the area's branch whatever area currently occupies it; the stored
	/// reference is not compared with the argument.
	/// </summary>
	public void unregister(BaseAltarTeaseGameplayArea _altarTeaseArea)
	{
		switch(_altarTeaseArea.branchId)
		{
			case BranchId.A:
				{
					tallgrassAltarTease = null;
				}break;
			case BranchId.B:
				{
					lakeAltarTease = null;
				}break;
			case BranchId.C:
				{
					caveAltarTease = null;
				}break;
			case BranchId.D:
				{
					moutainAltarTease = null;
				}break;
		}
	}
	
	public BaseAltarTeaseGameplayArea getAltarTeaseHandler(BranchId _altarBranch, bool _previousAltar = false)
	{
		BranchId altarBranch = _altarBranch;
		
		// QuestManager returns the same branch when there is no previous altar, and in that case
		// the method returns null.
		if (_previousAltar)
		{
			BranchId previousAltarBranch = QuestManager.getPreviousAltarBranch(altarBranch);
			
			if (previousAltarBranch == altarBranch)
			{
				return null;
			}
			
			altarBranch = previousAltarBranch;
		}
		
		switch(altarBranch)
		{
			case BranchId.A:
			{
				return tallgrassAltarTease;
			}
			
			case BranchId.B:
			{
				return lakeAltarTease;
			}
			
			case BranchId.C:
			{
				return caveAltarTease;
			}
			
			case BranchId.D:
			{
				return moutainAltarTease;	
			}				
					
			default:
			{
				return null;	
			}
		}
	}

	protected override void initInternal()
	{
		Manager.gameplay = this;
	}
	
	public void cheatEnterSpirit()
	{
		// Builds a travel event toward the branch whose nightmare quest is not completed, with the
		// entrance skipped, and sends it to the player's GameObject.
		WindStoneTravelEvent evt = new WindStoneTravelEvent();
		evt.sender = this;
		evt.skipEntrance = true;
		evt.entrance = null;
		evt.branchId = WorldExt.getBranchNightmareQuestUncompleted();
		Manager.main.player.gameObject.sendEvent(evt,false,false);
	}
	#endregion
	
	#region GPE ACTIVATION
	
	public List<GpeActivatorReceiver> debugActivatorReceiversList{get{return gpeActivatorReceivers;}}
	
	/// <summary>
	/// The emitter and receiver lists hold everything registered. The valid lists are scratch
	/// buffers that are cleared and refilled on each pass.
	/// </summary>
	readonly List<GpeActivatorEmitter> gpeActivatorEmitters = new List<GpeActivatorEmitter>();
	readonly List<GpeActivatorReceiver> gpeActivatorReceivers = new List<GpeActivatorReceiver>();
	
	readonly List<GpeActivatorEmitter> validGpeActivatorEmitters = new List<GpeActivatorEmitter>();
	readonly List<GpeActivatorReceiver> validGpeActivatorReceivers = new List<GpeActivatorReceiver>();
	
	public void register(GpeActivatorEmitter _emitter)
	{
		gpeActivatorEmitters.Add(_emitter);
	}
	
	public void unregister(GpeActivatorEmitter _emitter)
	{
		gpeActivatorEmitters.Remove(_emitter);
	}
	
	public void register(GpeActivatorReceiver _emitter)
	{
		gpeActivatorReceivers.Add(_emitter);
	}
	
	public void unregister(GpeActivatorReceiver _emitter)
	{
		gpeActivatorReceivers.Remove(_emitter);
	}
	
	/// <summary>
	/// Returns early when there are no receivers or no visible emitters. Otherwise every visible
	/// emitter is checked against every visible receiver: for example, 3 emitters and 4 receivers
	/// make 12 checkActivationRequest calls.
	/// </summary>
	void updateGpeActivation()
	{
		if (gpeActivatorReceivers.isNullOrEmpty())
		{
			return;
		}
		
		var cameraRect = Manager.camera.currentRect;
		
		validGpeActivatorEmitters.Clear();
		
		foreach (var emitter in gpeActivatorEmitters)
		{
			if(emitter.isVisibleOnCamera(cameraRect))
			{
				validGpeActivatorEmitters.Add(emitter);
			}
		}
		
		if (validGpeActivatorEmitters.Count ==0)
		{
			return;
		}
		
		validGpeActivatorReceivers.Clear();
		
		foreach (var receiver in gpeActivatorReceivers)
		{
			if(receiver.isVisibleOnCamera(cameraRect))
			{
				validGpeActivatorReceivers.Add (receiver);
			}
		}
		
		foreach (var emitter in validGpeActivatorEmitters)
		{
			foreach (var receiver in validGpeActivatorReceivers)
			{
				receiver.checkActivationRequest(emitter);
			}
		}
	}
	#endregion
	
	#region HINT BEHAVIOURS
	
	/// <summary>
	/// Tracks one hint type through Waiting, then Triggered, then Done, or to Cancel. A new handler
	/// starts in Waiting because that is the enum's first value.
	/// </summary>
	class HintInfoHandler
	{
		enum State
		{
			Waiting,
			Cancel,
			
			Triggered,
			Done,
		}
		
		State state;
		public HintType type;
		public float timeLeft;

		InGameControlHint hintInstance;

		void goToState(State _state)
		{
			// The state is set before the switch, so it still changes when Triggered returns early
			// because a hint instance already exists.
			state = _state;
			switch(_state)
			{
				case State.Waiting:
				{
				}break;
				
				case State.Triggered:
				{
					if (hintInstance)
					{
						return;
					}
					
					// A keyboard hint is used when the last input came from the keyboard or the
					// mouse; any other source gets the gamepad hint.
					if(PlayerAction.LastCommonInputType == BindingSourceType.KeyBindingSource || PlayerAction.LastCommonInputType == BindingSourceType.MouseBindingSource)
					{
						hintInstance = Manager.data.formControlDatabaseGame.newInGameKeyboardControlHint(Manager.ui.hintCanvas);
					}
					else
					{
						hintInstance = Manager.data.formControlDatabaseGame.newInGameGamepadControlHint(Manager.ui.hintCanvas);
					}
					
					if (Manager.main.playerRegionId == RegionId.E0)
					{
						var off = hintInstance.root.offsetMin;
						off.y -=660f;
						hintInstance.root.offsetMin = off;
					}
					
					hintInstance.doHint(type);

				}break;

				// Cancel and Done both validate the shown hint. If the handler is canceled while
				// still waiting, no instance exists and nothing is shown.
				case State.Cancel:
				case State.Done:
				{
					if (hintInstance)
					{
						hintInstance.validateHint();
					}
				}break;
			}
		}

		internal void updateState(float _dt)
		{
			// Expiry is checked before the action, so on the frame the timer runs out the hint is
			// shown even if the action was pressed. Done and Cancel are not updated further.
			switch (state)
			{
				case State.Waiting:
				{
					timeLeft -= _dt;
					
					if (timeLeft < 0f)
					{
						goToState(State.Triggered);
					}
					else if(actionDone())
					{
						goToState(State.Cancel);
					}
 				}break;
				
				case State.Triggered:
				{
					if (actionDone())
					{
						goToState(State.Done);
					}
				}
				break;
			}
		}

		bool actionDone()
		{
			// The player counts as being in spirit mode when inactive or when the spirit is
			// visible; Yap and Move then read the spirit action set. Jump always reads the in-game
			// set. ChangeSeason counts any season transition in progress, and any other hint type
			// returns false.
			if(!InputManager.ActiveDevice.IsSupportedOnThisPlatform)
			{
				return false;
			}
			
			bool isInSpiritMode = Manager.main.player.isInactive() || (Manager.main.playerSpirit && Manager.main.playerSpirit.isVisible());
			
			switch (type)
			{
				case HintType.Yap:
				{
					if(!isInSpiritMode)
					{
						return InputManager.inGameActions.yap.WasPressed;
					}
					else
					{
						return InputManager.inGameSpiritActions.yap.WasPressed;
					}
				}
				
				case HintType.Jump:
				{
					return InputManager.inGameActions.jump.WasPressed;
				}
				
				case HintType.Move:
				{
					if(!isInSpiritMode)
					{
						return InputManager.inGameActions.moveLeft.WasPressed || InputManager.inGameActions.moveRight.WasPressed;
					}
					else
					{
						return InputManager.inGameSpiritActions.move.WasPressed;
					}
				}
					
				case HintType.ChangeSeason:
				{
					return Manager.seasons.isTransitioning;
				}
			}
			
			return false;
		}

		public bool isDone { get { return state == State.Done; } }

		public bool isCanceled { get { return state == State.Cancel; } }

		internal void clear()
		{
			// Lets the shown hint clean itself up through its clear call and drops the reference,
			// so a later Triggered would create a new instance.
			if (hintInstance)
			{
				hintInstance.clear();
				hintInstance = null;
			}
		}

		internal void cancel()
		{
			goToState(State.Cancel);
		}
	}

	/// <summary>
	/// Finished handlers are collected in the second list and removed after the loop, because
	/// removing from a List while iterating it with foreach throws.
	/// </summary>
	readonly List<HintInfoHandler> hintInfos = new List<HintInfoHandler>(10);
	readonly List<HintInfoHandler> hintInfosToRemove = new List<HintInfoHandler>(10);

	protected override void LateUpdate()
	{
		base.dummy_LateUpdate();
		// Activation runs before the hint update on each LateUpdate.
		updateGpeActivation();
		updateHint (Time.deltaTime);
	}

	protected override void resetInternal()
	{
		base.resetInternal();
		
		if (hintInfos.Count > 0)
		{
			foreach (var hintInfo in hintInfos)
			{
				hintInfo.clear();
			}

			hintInfos.Clear();
		}

		if (hintInfosToRemove.Count > 0)
		{
			foreach (var hintInfo in hintInfosToRemove)
			{
				hintInfo.clear();
			}
			
			hintInfosToRemove.Clear();
		}
	}

	/// <summary>
	/// Only one handler exists per type. A second start for a type that is already pending is
	/// ignored and does not restart its timer.
	/// </summary>
	public void startLookForHint(HintType _hintType, float _duration)
	{
		var hintInfo = hintInfos.Find(_info=>_info.type == _hintType);
		if (hintInfo != null)
		{
			return;
		}

		hintInfos.Add(new HintInfoHandler
		{
			type = _hintType,
			timeLeft = _duration
		});
	}

	/// <summary>
	/// The handler is removed before it is canceled, and cancelling validates any hint already on
	/// screen. A type that is not pending is ignored.
	/// </summary>
	public void stopLookForHint(HintType _hintType)
	{
		var hintInfo = hintInfos.Find(_info=>_info.type == _hintType);
		if (hintInfo == null)
		{
			return;
		}

		hintInfos.Remove(hintInfo);
		hintInfo.cancel();
	}

	/// <summary>
	/// A handler that reaches Done or Cancel during its update is removed on the same frame, after
	/// the loop has finished.
	/// </summary>
	void updateHint(float _dt)
	{
		if (hintInfos.Count > 0)
		{
			foreach (var info in hintInfos)
			{
				info.updateState(_dt);

				if (info.isDone || info.isCanceled)
				{
					hintInfosToRemove.Add(info);
				}
			}
		}

		if (hintInfosToRemove.Count > 0)
		{
			foreach (var hintInfo in hintInfosToRemove)
			{
				hintInfos.Remove(hintInfo);
			}

			hintInfosToRemove.Clear();
		}
	}
	#endregion
}
}

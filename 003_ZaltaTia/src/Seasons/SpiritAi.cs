/*
 * Lets a season spirit be driven by a scripted input device while under control. The component is
 * enabled only while controlled, so Update, which advances the device each frame, runs only then.
 * A fullscreen yap received in Waiting mode by a spirit with the Winter power switches the season
 * to Winter for three seconds and then restores the earlier season. endControl restores it early
 * if the switch is still pending.
 */
using System.Collections;
using UnityEngine;

using InControl;
using InControl.Engine.Swing;
using Swing;

namespace ZaltaTia.Seasons
{
	public abstract class SpiritAi : BaseMonoBehaviour, IEventListener<FullscreenYapStim>
	{
		public SpiritController owner;

		public FeedbackTag reactRepulseTag;
		public FeedbackTag reactChangeSeasonTag;

		private readonly ScriptableDevice device = new ScriptableDevice();

		public ScriptableDevice raw { get { return device; } }

		public enum Mode
		{
			Waiting,
		}

		private Mode mode;

		/// <summary>
		/// Starts disabled, so the device is not updated until beginControl.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			this.isInControl = false;
		}

		/// <summary>
		/// Because isInControl mirrors enabled, a second beginControl is ignored and the count
		/// cannot rise above one by this path.
		/// </summary>
		public void beginControl(Mode _mode)
		{
			if (isInControl)
				return;

			mode = _mode;
			increaseControlCount();
		}

		public void endControl()
		{
			if (!isInControl)
				return;

			// Stopping coroutines can cut changeSeason short after Winter was applied. The pending
			// flag tells whether the earlier season still needs restoring.
			this.StopAllCoroutines();
			if (changeSeasonPending)
			{
				changeSeasonPending = false;
				Manager.seasons.setSeason(changeSeasonRestore, owner.feedbackPlayer);
			}
			changeSeasonCoroutine = null;

			decreaseControlCount();
		}

		private int controlCount;

		private void increaseControlCount()
		{
			this.controlCount++;
			this.isInControl = this.controlCount > 0;
		}

		private void decreaseControlCount()
		{
			this.controlCount--;
			this.isInControl = this.controlCount > 0;
		}

		public bool isInControl
		{
			get { return this.enabled; }
			private set { this.enabled = value; }
		}

		protected override void Update()
		{
			base.Update();
			device.Update(InputManager.CurrentTick, Time.deltaTime);
		}

		Coroutine changeSeasonCoroutine;
		Season changeSeasonRestore;
		bool changeSeasonPending;

		void IEventListener<FullscreenYapStim>.onEvent(FullscreenYapStim _stim)
		{
			if (_stim.state != StimEventState.Enter)
				return;

			if (!isInControl || mode != Mode.Waiting)
				return;

			if (!owner.hasAnySeasonPower())
				return;
			if (changeSeasonCoroutine != null)
				return;

			// Only the Winter power bit triggers the switch. A running switch blocks a new one.
			if (BitMaskUtility.hasFlag((int)owner.powers, (int)SpiritController.PowerMask.Winter))
			{
				changeSeasonCoroutine = StartCoroutine(changeSeason());
			}
		}

		/// <summary>
		/// The season to restore is captured before the 0.1 s delay. The pending flag is set only
		/// after Winter is applied, so a stop during that delay has nothing to undo.
		/// </summary>
		IEnumerator changeSeason()
		{
			Season seasonRestore = Manager.seasons.season;
			yield return Wait.forSeconds(.1f);
			Manager.seasons.setSeason(Season.Winter, owner.feedbackPlayer);
			changeSeasonRestore = seasonRestore;
			changeSeasonPending = true;
			yield return Wait.forSeconds(3f);
			changeSeasonPending = false;
			Manager.seasons.setSeason(seasonRestore, owner.feedbackPlayer);
			changeSeasonCoroutine = null;
		}

		public void allowRelayYap(bool _allow)
		{
			if (_allow)
			{
				device.startRelayActionButtons(ScriptableDevice.ActionButtonMask.A);
			}
			else
			{
				device.stopRelayActionButtons();
			}
		}
	}
}

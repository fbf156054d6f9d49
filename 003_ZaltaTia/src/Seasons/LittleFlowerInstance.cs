/*
 * Represents one flower of a group, with a closed state and several open states. It switches the
 * animator and hides its own trigger once it opens. The group opens flowers by distance through
 * checkOpen, while a direct trigger contact opens a single flower and asks the group whether every
 * flower is now open.
 */
using System;
using UnityEngine;
using Swing;
using ZaltaTia;
using Swing.Geometry;
using Swing.PatchAnimation;

namespace ZaltaTia.Seasons
{
	public abstract class LittleFlowerInstance : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public Transform transform;
		public Animator animator;
		public Trigger trigger;
		public Puppet puppet;
		public SpriteRenderer mainColorBud;
		public SpriteRenderer mainColorFlower;

		private static readonly int hash_idleClose = Animator.StringToHash("idle close");
		private static readonly int hash_idleOpen = Animator.StringToHash("idle open");
		private static readonly int hash_open = Animator.StringToHash("open");

		/// <summary>
		/// A puppet, when present, takes the color on its own, and the two sprite renderers are
		/// left untouched.
		/// </summary>
		public void setColor(Color _color)
		{
			if(puppet)
			{
				puppet.color = _color;
				return;
			}

			if(mainColorBud)
			{
				mainColorBud.color = _color;
			}
			if(mainColorFlower)
			{
				mainColorFlower.color = _color;
			}
		}

		private enum State
		{
			Close,
			Opening,
			Open,
			AllOpen,
		}
		private State state;

		public bool isOpen
		{
			// Opening, Open and AllOpen all count as open, so a flower whose opening animation is
			// still playing already counts as open for the group's checks.
			get { return state != State.Close; }
		}

		private LittleFlowerGroup group;
		
		[NonSerialized]
		private float splineDist;

		public void init(LittleFlowerGroup _group, bool _open, float _splineDist)
		{
			group = _group;
			// Flowers restored as open go straight to the idle-open pose rather than replaying the
			// opening animation.
			changeState(_open ? State.AllOpen : State.Close);
			this.splineDist = _splineDist;
		}
		
		public void forceState(bool _open)
		{
			changeState(_open ? State.AllOpen : State.Close);
		}

		public bool checkOpen(float _minDist, float _maxDist)
		{
			if(isOpen)
			{
				return true;
			}
			// The range is inclusive on both ends. For example, with fronts at 3 and 7, a flower
			// at distance 7 opens while one at 7.1 does not.
			if(_minDist <= splineDist && splineDist <= _maxDist)
			{
				changeState(State.Opening);
				return true;
			}
			return false;
		}
		
		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			if(state == State.Close)
			{
				changeState(State.Opening);
				group.checkAllOpen();
			}
		}

		private void changeState(State _newState)
		{
			state = _newState;
			switch(state)
			{
				case State.Close:
					animator.Play(hash_idleClose);
					break;
				case State.Opening:
					// The trigger object is deactivated at the end of the frame rather than
					// immediately, and this happens only when a trigger is assigned.
					animator.SetTrigger(hash_open);
					if(trigger)
					{
						delayEndOfFrame(ld);
					}
					break;
				// AllOpen and Open share the same handling: the idle-open pose is played and the
				// trigger is hidden at once.
				case State.AllOpen:
					// deliberate fall-through
				case State.Open:
					animator.Play(hash_idleOpen);
					if(trigger)
					{
						trigger.gameObject.SetActive(false);
					}
					break;
			}
		}

		private void ld()
		{
			trigger.gameObject.SetActive(false);
		}
	}
}

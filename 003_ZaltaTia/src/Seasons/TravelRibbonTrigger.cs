/*
 * Turns player contacts with a sensor into a TravelRibbonEvent carrying a spline, its direction
 * and facing settings. When a collision begins, the other fixture's sensor gives the message root,
 * and the activator filter checks it. Only activators that pass receive the event. EventSender
 * then routes it to this object or a chosen target, to the activator, and to linked objects, each
 * part switchable. EventSender also offers the filter check on its own and a pooled TriggerData
 * send.
 */
using System;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Swing.Geometry;
using UnityEngine;


namespace ZaltaTia.Seasons
{
	public class TravelRibbonEvent : EventData
	{
		public Spline spline;
		public bool   reverseSpline;
		public bool   enterFacingRight;
		public bool   exitFacing;
		public FeedbackController soundscapeController;
	}

	public abstract class TravelRibbonTrigger : BaseSensor
	{
		public Spline spline;
		public bool   reverseSpline;
		[Label("Enter Facing")]
		[RadioButton("Left", "Right")]
		[Tooltip("What side the player should be facing upon ENTERING this trigger.")]
		public bool   enterFacingRight;

		public bool   exitFacingInverted;

		public EventSender eventSender;

		public FeedbackController soundscapeController { get; set; }

		/// <summary>
		/// Restricts the contacts this sensor reacts to to the player collision group.
		/// </summary>
		protected override CollisionGroup collisionGroup { get { return CollisionGroup.Player; } }

		protected override bool onCollisionBegin(Fixture _fixtureA, Fixture _fixtureB, Contact _contact)
		{
			GameObject activator = eventSender.getValidActivator(_fixtureB);
			if (activator)
			{
				sendEvent(activator);
			}

			// The base handler runs whether or not an event was sent, and its result is returned.
			return base.onCollisionBegin(_fixtureA, _fixtureB, _contact);
		}

		private void sendEvent(GameObject _activator)
		{
			// exitFacing is enterFacingRight flipped only when exitFacingInverted is set. Entering
			// facing right with inversion gives false.
			TravelRibbonEvent _event = new TravelRibbonEvent()
			{
				sender              = this,
				spline              = spline,
				reverseSpline       = reverseSpline,
				enterFacingRight    = enterFacingRight,
				exitFacing          = exitFacingInverted ? !enterFacingRight : enterFacingRight,
				soundscapeController= soundscapeController
			};
			eventSender.sendEvent(_event, gameObject, _activator);
		}
	}

	[Serializable]
	public class EventSender
	{
		[DependsOn("notifySelf")]
		public GameObject eventTarget;
		public bool notifySelf = true;
		public bool notifyActivator = true;
		public bool notifyLinkedObjects = true;
		public ActivatorFilter filter = ActivatorFilter.Player;

		public LinkComponent links;

		public GameObject getValidActivator(Fixture _activatorFixture)
		{
			return getValidActivator(_activatorFixture, filter);
		}

		public bool isValidActivator(GameObject _activator)
		{
			return isValidActivator(_activator, filter);
		}

		public static GameObject getValidActivator(Fixture _activatorFixture, ActivatorFilter _filter)
		{
			// The fixture's UserData must be an ISensor, because the cast throws for any other
			// type.
			ISensor sensor = (ISensor) _activatorFixture.UserData;
			GameObject activator = sensor.messageRoot;
			if (!isValidActivator(activator, _filter))
			{
				return null;
			}
			return activator;
		}

		public static bool isValidActivator(GameObject _activator, ActivatorFilter _filter)
		{
			// A filter of 0 accepts any activator. Otherwise each set bit accepts an activator
			// that has the matching controller somewhere in its children. For example, bits 1 and
			// 4 together (value 5) accept a player or a spirit.
			int filter = (int) _filter;
			if (filter == 0)
			{
				return true;
			}

			if (filter.hasFlag(1) && _activator.getComponentInChildren<PlayerController>(true))
			{
				return true;
			}

			if (filter.hasFlag(2) && _activator.getComponentInChildren<JellyfishController>(true))
			{
				return true;
			}
			
			if (filter.hasFlag(4) && _activator.getComponentInChildren<SpiritController>(true))
			{
				return true;
			}
			if (filter.hasFlag(8) && _activator.getComponentInChildren<CrawlerController>(true))
			{
				return true;
			}
			
			if (filter.hasFlag(16) && _activator.getComponentInChildren<Locust>(true))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Order is self or target first, then the activator, then the links. eventTarget takes the
		/// place of the own object and is used only when notifySelf is set.
		/// </summary>
		public void sendEvent(EventData _event, GameObject _self, GameObject _activator)
		{
			if (notifySelf)
			{
				if (eventTarget)
				{
					eventTarget.sendEvent(_event);
				}
				else
				{
					_self.sendEvent(_event);
				}
			}

			if (notifyActivator)
			{
				_activator.sendEvent(_event);
			}

			if (notifyLinkedObjects && links)
			{
				links.sendEvent(_event);
			}
		}

		public void sendTriggerEvent(TriggerData.State _state, BaseMonoBehaviour _sender, GameObject _self, GameObject _activator)
		{
			// The pooled TriggerData goes back to the pool as soon as sendEvent returns, so
			// listeners must not keep the reference past their handler.
			TriggerData data = EventPool<TriggerData>.shared.acquire();
			data.sender   = _sender;
			data.state    = _state;
			data.activator= _activator;
			sendEvent(data, _self, _activator);
			EventPool<TriggerData>.shared.release(data);
		}
	}
}

/*
 * Fades the ribbon in or out by moving visibility toward 0 or 1 each frame. Each value is written
 * to the ribbon's length cursor, and the ribbon is deactivated at 0. changeType stores the type
 * and fires the animator trigger named after it.
 */
using UnityEngine;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	using Ribbon = Swing.Geometry.Ribbon;

	/// <summary>
	/// A ribbon drawn between two symbol points. It fades in and out by growing its length
	/// cursor, and its animator shows one symbol state per link type.
	/// </summary>
	public abstract class LocustLinkSymbol : BaseMonoBehaviour
	{
		public Ribbon ribbon;
		public Animator animator;
		public float fadeDuration = 0.5f;
		[SerializeField] LocustSymbolLinkType m_type;

		/// <summary>
		/// Starts fully visible. Update only works while visibility differs from the target.
		/// </summary>
		float visibility = 1f;
		bool visible = true;

		public LocustSymbolLinkType type { get { return m_type; } }

		public void setVisible(bool _visible, bool _instant = false)
		{
			visible = _visible;
			if (_instant)
				applyVisibility(_visible ? 1f : 0f);
		}

		protected override void Update()
		{
			base.Update();
			float target = visible ? 1f : 0f;
			if (visibility != target)
			{
				// With fadeDuration 0.5, each frame moves at most deltaTime / 0.5, so a full fade
				// takes half a second. A fadeDuration of zero or less jumps straight to the
				// target.
				float step = fadeDuration > 0 ? Time.deltaTime / fadeDuration : 1f;
				applyVisibility(visibility + Mathf.Clamp(target - visibility, -step, step));
			}
		}

		void applyVisibility(float _visibility)
		{
			visibility = _visibility;
			if (!ribbon)
				return;
			ribbon.lengthCursor = _visibility;
			ribbon.gameObject.SetActive(_visibility > 0f);
		}

		public void changeType(LocustSymbolLinkType _type, bool _instant)
		{
			m_type = _type;
			if (!animator)
				return;
			// Static maps to "static", ChangeDependingSeason to "season" and any other type to
			// "neutral". An instant change appends " instant" to the trigger name.
			string state = _type == LocustSymbolLinkType.Static ? "static" : _type == LocustSymbolLinkType.ChangeDependingSeason ? "season" : "neutral";
			animator.SetTrigger(_instant ? state + " instant" : state);
		}

		public void goToSymbolStateNeutral(bool _instant)
		{
			changeType(LocustSymbolLinkType.Neutral, _instant);
		}

		public void goToSymbolStateStatic(bool _instant)
		{
			changeType(LocustSymbolLinkType.Static, _instant);
		}

		public void goToSymbolStateChangeDependingSeason(bool _instant)
		{
			changeType(LocustSymbolLinkType.ChangeDependingSeason, _instant);
		}
	}
}

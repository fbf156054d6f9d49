using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// The link a follower locust owns toward the locust ahead of it: its ribbon is stretched
	/// between both while attached and hidden once detached.
	/// </summary>
	public abstract class LocustLink : LocustLinkSymbol
	{
		Locust from;
		Locust to;

		public bool attached { get { return from && to; } }

		public void attach(Locust _from, Locust _to)
		{
			from = _from;
			to = _to;
			updateRibbon();
			setVisible(true);
		}

		public void detach()
		{
			from = null;
			to = null;
			setVisible(false);
		}

		public bool isLinking(Locust _locust1, Locust _locust2)
		{
			return attached && ((from == _locust1 && to == _locust2) || (from == _locust2 && to == _locust1));
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();
			if (attached)
				updateRibbon();
		}

		void updateRibbon()
		{
			if (!ribbon || ribbon.nodes == null || ribbon.nodes.Length < 2)
				return;
			var t = ribbon.transform;
			ribbon.nodes[0].pos = t.InverseTransformPoint(from.transform.position);
			ribbon.nodes[ribbon.nodes.Length - 1].pos = t.InverseTransformPoint(to.transform.position);
			ribbon.forceUpdate();
		}
	}
}

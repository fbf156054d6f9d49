using UnityEngine;
using Swing;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	using Ribbon = Swing.Geometry.Ribbon;

	/// <summary>
	/// One end of a meteor travel: the hero rides travelSpline into an entrance, the pages of
	/// its dependency are loaded, then the hero rides out of the exit holding the same link id.
	/// </summary>
	public abstract class MeteorTravel : BaseMonoBehaviour
	{
		public enum Mode
		{
			Entrance,
			Exit,
		}

		public enum CutsceneCameraMode
		{
			None,
			Static,
			Move,
		}

		public Mode mode;
		[Tooltip("The entrance and the exit of one travel share this id; None uses linkedTravel")]
		public MeteorTravelLinkId linkedTravelId;
		public MeteorTravel linkedTravel;
		[Tooltip("Pages or region loaded before leaving by the exit")]
		public GameplayPageDependencyId dependency;

		public Ribbon ribbon;
		[Tooltip("The spline the hero follows; the ribbon when unset")]
		[SerializeField] Ribbon m_travelSpline;
		public GameObject visual;

		public CutsceneCamera cutsceneCamera;
		public CutsceneCameraMode cutsceneCameraMode;
		public float moveCameraOffset;

		public Ribbon travelSpline { get { return m_travelSpline ? m_travelSpline : ribbon; } }

		public bool moveCamera { get { return cutsceneCameraMode == CutsceneCameraMode.Move; } }

		/// <summary>
		/// Where the hero leaves the exit: the last point of its travel spline.
		/// </summary>
		public Vector2 exitPos
		{
			get
			{
				var spline = travelSpline;
				return spline.transform.TransformPoint(spline.getPosAtDistance(spline.totalLength));
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			MeteorTravelManager.register(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			MeteorTravelManager.unregister(this);
		}

		public void show(bool show)
		{
			if (visual)
				visual.SetActive(show);
		}

		public void hideForced(bool _show)
		{
			show(_show);
		}
	}
}

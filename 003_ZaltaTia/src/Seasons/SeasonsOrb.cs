/*
 * Drives a radial season picker made of four orbiting spirit items, a ring and four icons placed
 * left, right, down and up. show opens it for a mask of available seasons, and hide closes it and
 * clears the selection. While it is open, a season is chosen from the stick direction or from the
 * player's powers. Update moves every spirit along a circle around its own diagonal axis, driven
 * by one shared clock plus a per-season offset. Only seasons in the mask can be selected, and
 * choosing the season that is already selected does nothing.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
    public abstract class SeasonsOrb : BaseMonoBehaviour{
		[Header("sorting")] 
		public Transform onTopSortingTransform;
		public SeasonsOrbItem autumn, winter, spring, summer;
		public SeasonsOrbRing ring;
		public SeasonsOrbIcon autumnIcon, winterIcon, springIcon, summerIcon;
		/// <summary>
		/// These directions match the stick mapping in selectSeasonDependingStickValue: left is
		/// autumn, right is winter, down is spring and up is summer.
		/// </summary>
		readonly Vector3 autumnIconDir= Vector3.left, winterIconDir = Vector3.right, springIconDir = Vector3.down, summerIconDir = Vector3.up;
		public float iconOffset = 3.5f;
		Vector3 axisAutumn, axisWinter, axisSpring, axisSummer;
		public float spiritOrbitRadius = 1;
		public float spiritOrbitSpeed = 1;
		public float spiritOrbitDepthFactor = 0.01f;
		public SeasonFloats timeOffsets = new SeasonFloats();
		/// <summary>
		/// Angle in degrees, because Quaternion.AngleAxis takes degrees; at spiritOrbitSpeed 1 each
		/// spirit moves one degree per second.
		/// </summary>
		float time;
		public bool anySeasonSelected { get; private set; }
		public Season seasonSelected { get; private set; }
		public bool opened { get; private set; }

		SeasonMask availableSeason;

		protected override void Awake() {
			base.Awake();
			axisAutumn = new Vector3(1, 1, 0);
			axisWinter = new Vector3(-1, -1, 0);
			axisSpring = new Vector3(1, -1, 0);
			axisSummer = new Vector3(-1, 1, 0);
			// Each icon is placed once at its direction times iconOffset, so with the default of
			// 3.5 the autumn icon sits at (-3.5, 0, 0).
			ring.init(onTopSortingTransform);
			initIcons();
		}

		protected override void Update() {
			base.Update();
			time += Time.deltaTime * spiritOrbitSpeed;
			rotate(autumn.transform, axisAutumn, timeOffsets.autumn);
			rotate(winter.transform, axisWinter, timeOffsets.winter);
			rotate(spring.transform, axisSpring, timeOffsets.spring);
			rotate(summer.transform, axisSummer, timeOffsets.summer);
		}

		void rotate(Transform _tr, Vector3 _axis, float _timeOffset) {
			// Spirits share the clock, and the per-season offset in timeOffsets spreads them apart
			// along their orbits.
			var rotation = Quaternion.AngleAxis(time + _timeOffset, _axis);
			// Rotating a vector perpendicular to the axis around that axis traces a circle in the
			// plane normal to it.
			var pos = rotation * _axis.perpendicular();
			// The depth of the circle is scaled by spiritOrbitDepthFactor, 0.01 by default, which
			// flattens the orbit toward the XY plane.
			pos.z = pos.z * spiritOrbitDepthFactor;
			_tr.localPosition = pos;
		}

		public void show(SeasonMask _availableSeason) {
			// While the picker is open, further show calls are ignored, along with any new mask
			// they pass, until hide runs.
			if (opened) return;
			opened = true;
			transform.rotation = Quaternion.identity;
			// Icons stay hidden until the first selection, when trySelectSeasonSpirit shows them.
			hideIcons();
			availableSeason = _availableSeason;
			ring.show();
			autumn.tryShow(_availableSeason);
			winter.tryShow(_availableSeason);
			spring.tryShow(_availableSeason);
			summer.tryShow(_availableSeason);
		}

		public void hide() {
			if (!opened) return;
			opened = false;
			hideIcons();
			// Clearing the flag lets the next opening select any season again, including the one
			// chosen last time.
			anySeasonSelected = false;
			autumn.hide();
			winter.hide();
			spring.hide();
			summer.hide();
			ring.hide();
		}

		public void selectFirstSeasonDependingPlayerPower(PlayerController _player) {
			trySelectSeasonSpirit(getFirstSelectedSeasonSpirit(_player));
		}

		public void selectSeasonDependingStickValue(Vector2 _stickValue) {
			// For a unit-length stick, a dot product above 0.7 means it lies within about 45
			// degrees of the axis, so (0.8, 0.6) picks Winter. The axes are tried in the order
			// right, left, up, down, and a smaller tilt selects nothing.
			if (_stickValue.dot(Vector2.right) > 0.7f) trySelectSeasonSpirit(Season.Winter);
			else if (_stickValue.dot(-Vector2.right) > 0.7f) trySelectSeasonSpirit(Season.Autumn);
			else if (_stickValue.dot(Vector2.up) > 0.7f) trySelectSeasonSpirit(Season.Summer);
			else if (_stickValue.dot(-Vector2.up) > 0.7f) trySelectSeasonSpirit(Season.Spring);
		}

		/// <summary>
		/// Keeps the current world season if the player holds its power. Otherwise it returns the
		/// first power owned, in the order autumn, spring, summer, winter, and if the player has
		/// none it still returns the world season, which the mask may then reject.
		/// </summary>
		Season getFirstSelectedSeasonSpirit(PlayerController _player) {
			var windSeason = Manager.seasons.season;
			if (!_player.hasSeasonPower(windSeason)) {
				if (_player.hasPower(PlayerController.Power.Autumn)) return Season.Autumn;
				if (_player.hasPower(PlayerController.Power.Spring)) return Season.Spring;
				if (_player.hasPower(PlayerController.Power.Summer)) return Season.Summer;
				if (_player.hasPower(PlayerController.Power.Winter)) return Season.Winter;
			}
			return windSeason;
		}

		void trySelectSeasonSpirit(Season _season) {
			// A season outside the mask is ignored, and the previous selection stays as it was.
			if (!availableSeason.hasFlag(_season)) return;
			if (anySeasonSelected && seasonSelected == _season) return;
			anySeasonSelected = true;
			seasonSelected = _season;
			// Every item is cleared before the switch marks one, so only the new season's item
			// stays selected.
			winter.selected(false);
			autumn.selected(false);
			summer.selected(false);
			spring.selected(false);
			showIcons(availableSeason);
			switch (_season) {
				case Season.Winter: winter.selected(true); break;
				case Season.Autumn: autumn.selected(true); break;
				case Season.Summer: summer.selected(true); break;
				case Season.Spring: spring.selected(true); break;
			}
			selectIcon(_season);
		}

		void showIcons(SeasonMask _mask) {
			autumnIcon.tryShow(_mask);
			winterIcon.tryShow(_mask);
			springIcon.tryShow(_mask);
			summerIcon.tryShow(_mask);
		}

		void selectIcon(Season _season) {
			autumnIcon.updateSelect(_season);
			winterIcon.updateSelect(_season);
			springIcon.updateSelect(_season);
			summerIcon.updateSelect(_season);
		}

		void initIcons() {
			autumnIcon.init(autumnIconDir*iconOffset, onTopSortingTransform);
			winterIcon.init(winterIconDir * iconOffset, onTopSortingTransform);
			springIcon.init(springIconDir * iconOffset, onTopSortingTransform);
			summerIcon.init(summerIconDir * iconOffset, onTopSortingTransform);
		}

		void hideIcons() {
			autumnIcon.hide(false);
			winterIcon.hide(false);
			springIcon.hide(false);
			summerIcon.hide(false);
		}
	}

}

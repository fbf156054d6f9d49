/*
 * Scriptable asset that describes a target quest progress as a set of optional conditions, and
 * matches checks them against a GameSave. A BoolCondition tests whether one quest is completed for
 * a branch. An IntCondition compares how many instances of a quest are completed. Conditions set
 * to Ignore always pass. Quest and branch targets are not serialized, so OnAfterDeserialize
 * rebuilds them and the arrays that matches walks after every load. Branch groups eight per-branch
 * conditions and receives its branch through the id setter.
 */
using System;
using ZaltaTia;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class QuestProgressSheet : BaseScriptableObject, ISerializationCallbackReceiver
	{
		[Serializable]
		public abstract class Condition
		{
			/// <summary>
			/// Debug display color: the current GUI color when the condition is unused or there is
			/// no current save, otherwise green for a match and red for a mismatch.
			/// </summary>
			public Color debugColor
			{
				get
				{
					if (!use || GameSave.current == null)
						return GUI.color;
					return matches(GameSave.current) ? Color.green : Color.red;
				}
			}

			public string debugValue
			{
				// Shows the live value from the current save, or "N/A" when none is loaded.
				get { return GameSave.current == null ? "N/A" : getValue(GameSave.current); }
			}

			public abstract bool use { get; }

			public abstract bool matches(GameSave _save);

			protected abstract string getValue(GameSave _save);
		}

		[Serializable]
		public class BoolCondition : Condition
		{
			public enum Comparison
			{
				Ignore,
				Yes,
				No
			}

			[NonSerialized]
			public BranchId branch;

			[NonSerialized]
			public Quest quest;

			public Comparison comparison;

			public override bool use
			{
				get { return comparison != Comparison.Ignore; }
			}

			public override bool matches(GameSave _save)
			{
				// With Ignore the condition passes. Otherwise, Yes requires the quest to be
				// completed for this branch and No requires it not to be.
				return !use || _save.isCompleted(quest, branch) == (comparison == Comparison.Yes);
			}

			protected override string getValue(GameSave _save)
			{
				return _save.isCompleted(quest, branch) ? "Yes" : "No";
			}
		}

		[Serializable]
		public class IntCondition : Condition
		{
			public enum Comparison
			{
				Ignore,

				[Label("==")]
				Equal,

				[Label("!=")]
				NotEqual,

				[Label(">")]
				GreaterThan,

				[Label(">=")]
				GreaterThanEqual,

				[Label("<")]
				LessThan,

				[Label("<=")]
				LessThanEqual
			}

			[NonSerialized]
			public Quest quest;

			public Comparison comparison;

			/// <summary>
			/// Range limits the inspector value to 0 through 4.
			/// </summary>
			[Range(0, 4)]
			public int value;

			public override bool use
			{
				get { return comparison != Comparison.Ignore; }
			}

			public override bool matches(GameSave _save)
			{
				// Compares countCompleted(quest) against value. For example, GreaterThanEqual with
				// value 2 passes when 2 or more instances are completed and fails at 1.
				return !use || matches(_save.countCompleted(quest));
			}

			private bool matches(int _save)
			{
				switch (comparison)
				{
					case Comparison.Equal:
						return _save == value;
					case Comparison.NotEqual:
						return _save != value;
					case Comparison.GreaterThan:
						return _save > value;
					case Comparison.GreaterThanEqual:
						return _save >= value;
					case Comparison.LessThan:
						return _save < value;
					case Comparison.LessThanEqual:
						return _save <= value;
					// Only Ignore lands here, and the public matches already returns true for it
					// before calling this overload.
					default:
						return true;
				}
			}

			protected override string getValue(GameSave _save)
			{
				return _save.countCompleted(quest).ToString();
			}
		}

		[Serializable]
		public class Branch : ISerializationCallbackReceiver
		{
			[Header("Part 1")]
			[Tooltip("Have we met the guardian of this branch?")]
			public BoolCondition guardian;

			[Tooltip("Did we receive the season power of this branch?")]
			public BoolCondition season;

			[Header("Part 2")]
			[Tooltip("Did we unlock the wind stone of this branch?")]
			public BoolCondition wind;

			[Tooltip("Have we completed the nightmare of this branch?")]
			public BoolCondition nightmare;

			[Tooltip("Have we completed the cutscene that happens after the return in hub?")]
			public BoolCondition nightmareReturnDone;

			[Tooltip("Have we completed triggerd the bear windstone dialog of this branch?")]
			public BoolCondition bearWindstoneDialog;

			[Space(4f)]
			[Tooltip("Has the altar of this branch been revealed?")]
			public BoolCondition altarRevealed;

			[Tooltip("Did we activate the altar of this branch?")]
			public BoolCondition altarActivated;

			/// <summary>
			/// Not serialized; OnAfterDeserialize rebuilds it.
			/// </summary>
			[NonSerialized]
			public BoolCondition[] conditions;

			public BranchId id
			{
				// Reads the branch from guardian, which the setter assigns along with every other
				// condition.
				get { return guardian.branch; }
				set
				{
					// Runs OnAfterDeserialize first so that conditions exists and quests are set
					// before the loop assigns branches.
					OnAfterDeserialize();

					foreach (var _c in conditions)
						_c.branch = value;

					// Overrides the value the loop just set: altarRevealed tests the branch
					// returned by QuestManager.altarToNightmare, not this branch.
					altarRevealed.branch = QuestManager.altarToNightmare(value);
				}
			}

			public void OnBeforeSerialize()
			{
			}

			/// <summary>
			/// Must run before matches or the id setter, since the conditions array and every quest
			/// target are set only here.
			/// </summary>
			public void OnAfterDeserialize()
			{
				conditions = new[]
				             {
					             guardian, season,
					             wind, nightmare,
					             nightmareReturnDone, bearWindstoneDialog,
					             altarRevealed, altarActivated
				             };

				guardian.quest = Quest.BranchGuardian;
				season.quest = Quest.BranchSeason;
				wind.quest = Quest.BranchWind;
				nightmare.quest = Quest.BranchNightmare;
				nightmareReturnDone.quest = Quest.BranchNightmareReturnDone;
				altarRevealed.quest = Quest.BranchAltarRevealed;
				altarActivated.quest = Quest.BranchAltarActivated;
				bearWindstoneDialog.quest = Quest.BranchBearWindstoneDialog;
			}

			/// <summary>
			/// All eight conditions must pass, and the first failing one stops the check.
			/// </summary>
			public bool matches(GameSave _save)
			{
				foreach (var _condition in conditions)
					if (!_condition.matches(_save))
						return false;
				return true;
			}
		}

		[Tooltip("Have we played the spirit intro?")]
		public BoolCondition spiritIntro;

		[Tooltip("The fox received the spirit? (green eyes, real world intro done)")]
		public BoolCondition foxIsSpiritReceptacle;

		[Tooltip("Did we receive the last season and play the fake ritual cinematic?")]
		public BoolCondition part1Ritual;

		[Tooltip("Did we activate the last altar and play the final ritual cinematic?")]
		public BoolCondition part2Ritual;

		[Tooltip("Have we merged with the Fox guardian?")]
		public BoolCondition foxGuardian;

		[Tooltip("Have we watched the end credits?")]
		public BoolCondition credits;

		public Branch a;
		public Branch b;
		public Branch c;
		public Branch d;

		[Tooltip("How many guardians did we meet?")]
		public IntCondition guardianCount;

		[Tooltip("How many season powers did we receive?")]
		public IntCondition seasonCount;

		[Tooltip("How many wind stone did we unlock?")]
		public IntCondition windCount;

		[Tooltip("How many nightmare levels did we play?")]
		public IntCondition nightmareCount;

		[Tooltip("How many altars did we activate?")]
		public IntCondition altarCount;

		[Tooltip("Did we succeed or fail the bridge jump?")]
		public BoolCondition bridgeJumpSuccessful;

		[Tooltip("Have we played a given dialog in the nightmare?")]
		public BoolCondition nightmareDialogStrengthToFight;

		[Tooltip("Have we revealed the travel that leads to foliage altar?")]
		public BoolCondition foliageAltarTravelRevealed;

		[Tooltip("How many bear dialogs have been played?")]
		public IntCondition bearDialogCount;

		[Tooltip("How many dream have been done?")]
		public IntCondition dreamCount;

		[Tooltip("How many wind are pushing the underground windstone in swamp underground")]
		public IntCondition swampUndergroundWindstoneWindCount;

		[Tooltip("First seasons spirit made its first season change?")]
		public BoolCondition firstSeasonChangeDone;

		[Tooltip("How many vertical symbol have been activated in foliage?")]
		public IntCondition verticalFoliageSymbolCount;

		[Tooltip("How many horizontal symbol have been activated in foliage?")]
		public IntCondition horizontalFoliageSymbolCount;

		[Tooltip("How many bear dialogs return to hub we have done have been played?")]
		public IntCondition bearDialogPortalToHubCount;


		Branch[] branches;
		Condition[] conditions;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			branches = new[] { a, b, c, d };

			// matches tests only the conditions listed here, so a new condition field must also be
			// added to this list.
			conditions = new Condition[] {spiritIntro, foxIsSpiritReceptacle, part1Ritual, part2Ritual, foxGuardian, credits, guardianCount, seasonCount, windCount, nightmareCount, altarCount, bridgeJumpSuccessful, nightmareDialogStrengthToFight, bearDialogCount, dreamCount, firstSeasonChangeDone, swampUndergroundWindstoneWindCount, verticalFoliageSymbolCount, horizontalFoliageSymbolCount, foliageAltarTravelRevealed, bearDialogPortalToHubCount, };

			spiritIntro.quest = Quest.SpiritIntro;
			foxIsSpiritReceptacle.quest = Quest.FoxSpiritReceptacle;
			part1Ritual.quest = Quest.Part1Ritual;
			part2Ritual.quest = Quest.Part2Ritual;
			foxGuardian.quest = Quest.FoxGuardian;
			credits.quest = Quest.Credits;
			// Each id setter rebuilds that branch's conditions and assigns its branch, including
			// the altarRevealed remap.
			a.id = BranchId.A;
			b.id = BranchId.B;
			c.id = BranchId.C;
			d.id = BranchId.D;
			guardianCount.quest = Quest.BranchGuardian;
			seasonCount.quest = Quest.BranchSeason;
			windCount.quest = Quest.BranchWind;
			nightmareCount.quest = Quest.BranchNightmare;
			altarCount.quest = Quest.BranchAltarActivated;
			bridgeJumpSuccessful.quest = Quest.BridgeJumpSuccessful;
			nightmareDialogStrengthToFight.quest = Quest.NightmareDialogStrengthToFight;
			foliageAltarTravelRevealed.quest = Quest.FoliageAltarTravelRevealed;
			bearDialogCount.quest = Quest.BearDialog;
			dreamCount.quest = Quest.BranchCollectableDream;
			firstSeasonChangeDone.quest = Quest.FirstSeasonChange;
			swampUndergroundWindstoneWindCount.quest = Quest.SwampUndergroundWindstoneWind;
			verticalFoliageSymbolCount.quest = Quest.VerticalFoliageSymbolCount;
			horizontalFoliageSymbolCount.quest = Quest.HorizontalFoliageSymbolCount;
			bearDialogPortalToHubCount.quest = Quest.BearDialogPortalToHub;
		}

		public bool matchesCurrentSave
		{
			get { return matches(GameSave.current); }
		}

		public bool matches(GameSave _save)
		{
			// Branch conditions are checked first, then the sheet-wide ones. The result is true
			// only when every single one passes.
			for (int _i_branch = 0, _i_branch_n = branches.Length; _i_branch < _i_branch_n; _i_branch++)
				if (!branches[_i_branch].matches(_save))
					return false;

			for (int _i_c = 0, _i_c_n = conditions.Length; _i_c < _i_c_n; _i_c++)
				if (!conditions[_i_c].matches(_save))
					return false;

			return true;
		}
	}
}

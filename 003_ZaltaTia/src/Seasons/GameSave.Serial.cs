/*
 * Defines the tree of quest progress that a GameSave holds, and its JSON form. QuestSave owns four
 * Branch objects, each Branch owns part regions and two loose steps, and each region owns leaf
 * steps whose only stored state is a completed flag. Each level writes itself as a JsonObject of
 * its children and reads back by building fresh children from the keys it finds, keeping defaults
 * for keys that are absent. The conversions create new objects, so the back-references (save,
 * branch, part) are rebuilt afterwards by QuestSave.init, which calls Branch.init, which calls
 * each region's init, which links its steps; this chain must run after fromJson. The availability
 * rules then read across the linked tree, including across branches.
 */
using System;
using UnityEngine;
using Boomlagoon.Json;



namespace ZaltaTia.Seasons
{
	public partial class GameSave
	{
		/// <summary>
		/// Root of the per-branch progress: the four fields are the stored data, and branches is an
		/// array view over them, filled by init, that both indexers read.
		/// </summary>
		[Serializable]
		private class QuestSave
		{
			/// <summary>
			/// Back-reference to the owning save, kept out of serialized data and restored by init.
			/// </summary>
			[NonSerialized]
			public GameSave save;
			
			public Branch a = new Branch();
			public Branch b = new Branch();
			public Branch c = new Branch();
			public Branch d = new Branch();
			
			/// <summary>
			/// Null until init runs, so indexing a freshly deserialized QuestSave throws
			/// NullReferenceException.
			/// </summary>
			internal Branch[] branches;
			
			public JsonObject toJson()
			{
				return new JsonObject
				{
					{"a", a},
					{"b", b},
					{"c", c},
					{"d", d}
				};
			}
			
			/// <summary>
			/// A key missing from _json keeps the empty Branch from the field initializer, so that
			/// branch loads with every flag false.
			/// </summary>
			public void fromJson(JsonObject _json)
			{
				JsonValue value;
				
				if (_json.TryGetValue("a", out value))
				{
					a = (Branch)value;
				}
				
				if (_json.TryGetValue("b", out value))
				{
					b = (Branch)value;
				}
				
				if (_json.TryGetValue("c", out value))
				{
					c = (Branch)value;
				}
				
				if (_json.TryGetValue("d", out value))
				{
					d = (Branch)value;
				}
			}
			
			public static implicit operator JsonValue(QuestSave value) { return new JsonValue(value.toJson()); }
			/// <summary>
			/// The result has neither save nor branches until init is called on it.
			/// </summary>
			public static implicit operator QuestSave(JsonValue value) { QuestSave v = new QuestSave(); v.fromJson(value.Object); return v; }
			
			
			/// <summary>
			/// The array order fixes each BranchId: a gets (BranchId)0, b gets (BranchId)1, and so
			/// on, and both indexers rely on this. The whole array is filled before any branch is
			/// initialised because Part2Region1.init looks up another branch through the indexer.
			/// </summary>
			public void init(GameSave _save)
			{
				save = _save;
				
				branches = new[]{a, b, c, d};
				for (int i = 0; i < branches.Length; i++)
				{
					Branch branch = branches[i];
					branch.init(_save, (BranchId)i);
				}
			}
			
			public Branch this[int _i] { get { return branches[_i]; } }
			
			public Branch this[BranchId _id] { get { return branches[(int)_id]; } }
		}
		
		/// <summary>
		/// Progress for one branch: part 1 is part1Region1 and part1Region2, part 2 is part2Region2
		/// and part2Region1, and fresco and dream are standalone steps that are always available.
		/// </summary>
		[Serializable]
		private class Branch
		{
			[NonSerialized]
			public GameSave save;
			
			public Part1Region1 part1Region1 = new Part1Region1();
			public Part1Region2 part1Region2 = new Part1Region2();
			public Part2Region2 part2Region2 = new Part2Region2();
			public Part2Region1 part2Region1 = new Part2Region1();
			public LeafStepSimple fresco = new LeafStepSimple();
			public LeafStepSimple dream = new LeafStepSimple();
			
			/// <summary>
			/// part1Region1 is not written because it stores nothing: its completion is computed
			/// from the previous branch.
			/// </summary>
			public JsonObject toJson()
			{
				return new JsonObject
				{
					{"part1Region2", part1Region2},
					{"part2Region2", part2Region2},
					{"part2Region1", part2Region1},
					{"fresco", fresco},
					{"dream", dream}
				};
			}
			
			/// <summary>
			/// Missing keys keep the defaults from the field initializers. part1Region1 is never
			/// read because toJson never writes it.
			/// </summary>
			public void fromJson(JsonObject _json)
			{
				JsonValue value;
				
				if (_json.TryGetValue("part1Region2", out value))
				{
					part1Region2 = (Part1Region2)value;
				}
				
				if (_json.TryGetValue("part2Region2", out value))
				{
					part2Region2 = (Part2Region2)value;
				}
				
				if (_json.TryGetValue("part2Region1", out value))
				{
					part2Region1 = (Part2Region1)value;
				}
				
				if (_json.TryGetValue("fresco", out value))
				{
					fresco = (LeafStepSimple)value;
				}
				
				if (_json.TryGetValue("dream", out value))
				{
					dream = (LeafStepSimple)value;
				}
			}
			
			public static implicit operator JsonValue(Branch value) { return new JsonValue(value.toJson()); }
			public static implicit operator Branch(JsonValue value) { Branch v = new Branch(); v.fromJson(value.Object); return v; }
			
			
			public BranchId id { get; private set; }
			
			/// <summary>
			/// Works only after init, since it needs both save (for save.definition) and id.
			/// </summary>
			public QuestDefinition.Branch definition { get { return save.definition.world[id]; } }
			
			/// <summary>
			/// Part 1 of a branch is done once its season step is done, because
			/// Part1Region2.completed returns season.completed.
			/// </summary>
			public bool part1Complete { get { return part1Region2.completed; } }
			
			/// <summary>
			/// Part 2 of a branch is done once its altar is activated, because
			/// Part2Region1.completed returns altarActivated.completed.
			/// </summary>
			public bool part2Complete { get { return part2Region1.completed; } }
			
			/// <summary>
			/// save must be set before the regions' init calls, because PartRegion.init copies
			/// branch.save. fresco and dream are not linked here, since LeafStepSimple.available
			/// returns true without reading save.
			/// </summary>
			public void init(GameSave _save, BranchId _id)
			{
				save = _save;
				id = _id;
				
				part1Region1.init(this);
				part1Region2.init(this);
				part2Region2.init(this);
				part2Region1.init(this);
			}
			
			public override string ToString()
			{
				return id.ToString();
			}
		}
		
		
		/// <summary>
		/// Single global step that opens once the branch stored in quest.d has finished part 2. It
		/// gets save from GameSave.init, which lists it in miscSteps.
		/// </summary>
		[Serializable]
		private class Part2Ritual : LeafStepSingle
		{
			public override bool available { get { return save.quest.d.part2Complete; } }
			
			
			/// <summary>
			/// Written as the bare completed flag. A loaded step has no save until GameSave.init
			/// links it.
			/// </summary>
			public static implicit operator JsonValue(Part2Ritual value) { return new JsonValue(value.m_completed); }
			public static implicit operator Part2Ritual(JsonValue value) { return new Part2Ritual{ m_completed = value }; }
		}
		
		/// <summary>
		/// Single global step that opens once the branch stored in quest.d has finished part 1.
		/// Like Part2Ritual, it depends on the miscSteps link for save.
		/// </summary>
		[Serializable]
		private class Part1Ritual : LeafStepSingle
		{
			public override bool available { get { return save.quest.d.part1Complete; } }
			
			
			public static implicit operator JsonValue(Part1Ritual value) { return new JsonValue(value.m_completed); }
			public static implicit operator Part1Ritual(JsonValue value) { return new Part1Ritual{ m_completed = value }; }
		}
		
		/// <summary>
		/// Step with no prerequisite, used for the branch collectables and for most global flags in
		/// GameSave; it serializes as a bare boolean.
		/// </summary>
		[Serializable]
		private class LeafStepSimple : LeafStepSingle
		{
			public override bool available { get { return true; } }
			
			
			public static implicit operator JsonValue(LeafStepSimple value) { return new JsonValue(value.m_completed); }
			public static implicit operator LeafStepSimple(JsonValue value) { return new LeafStepSimple{ m_completed = value }; }
		}
		
		/// <summary>
		/// Stores no state and counts as completed as soon as it is available. The || stops before
		/// prevBranch for BranchId.A, so id - 1 is not indexed for it. For example, the branch at
		/// index 2 opens once the branch at index 1 has finished its season step.
		/// </summary>
		[Serializable]
		private class Part1Region1 : PartRegion
		{
			public override bool available
			{
				get { return branch.id == BranchId.A || prevBranch.part1Complete; }
			}
			
			public override bool completed { get { return available; } }
		}
		
		/// <summary>
		/// A chain of steps: guardian opens with the region, season opens once guardian is
		/// completed, and the region, and with it the branch's part 1, completes with season.
		/// </summary>
		[Serializable]
		private class Part1Region2 : PartRegion
		{
			public Guardian guardian = new Guardian();
			public Season season = new Season();
			
			public override bool available { get { return branch.part1Region1.completed; } }
			
			public override bool completed { get { return season.completed; } }
			
			/// <summary>
			/// base.init runs first so that save and branch are set before the steps are tied to
			/// this region.
			/// </summary>
			public override void init(Branch _branch)
			{
				base.init(_branch);
				
				guardian.init(this);
				season.init(this);
			}
			

			public JsonObject toJson()
			{
				return new JsonObject
				{
					{"guardian", guardian},
					{"season", season}
				};
			}
			
			public void fromJson(JsonObject _json)
			{
				JsonValue value;
				
				if (_json.TryGetValue("guardian", out value))
				{
					guardian = (Guardian)value;
				}
				
				if (_json.TryGetValue("season", out value))
				{
					season = (Season)value;
				}
			}
			
			public static implicit operator JsonValue(Part1Region2 value) { return new JsonValue(value.toJson()); }
			public static implicit operator Part1Region2(JsonValue value) { Part1Region2 v = new Part1Region2(); v.fromJson(value.Object); return v; }
			
			
			[Serializable]
			public class Guardian : LeafStepSingle<Part1Region2>
			{
				public override bool available { get { return part.available; } }
				
				
				public static implicit operator JsonValue(Guardian value) { return new JsonValue(value.m_completed); }
				public static implicit operator Guardian(JsonValue value) { return new Guardian{ m_completed = value }; }
			}
			
			[Serializable]
			public class Season : LeafStepSingle<Part1Region2>
			{
				public override bool available { get { return part.guardian.completed; } }
				
				
				public static implicit operator JsonValue(Season value) { return new JsonValue(value.m_completed); }
				public static implicit operator Season(JsonValue value) { return new Season{ m_completed = value }; }
			}
		}
		
		/// <summary>
		/// Opens for every branch alike once the global Part1Ritual is completed. Steps run wind,
		/// then nightmare, then nightmareReturnDone, then bearWindstoneDialog, each opening when
		/// the previous one completes. The region counts as completed at nightmare, so the two
		/// later steps do not affect part progress.
		/// </summary>
		[Serializable]
		private class Part2Region2 : PartRegion
		{
			public Wind wind = new Wind();
			public Nightmare nightmare = new Nightmare();
			public NightmareReturnDone nightmareReturnDone = new NightmareReturnDone();
			public BearWindstoneDialog bearWindstoneDialog = new BearWindstoneDialog();

			public override bool available { get { return save.part1Complete; } }
			
			public override bool completed { get { return nightmare.completed; } }
			
			public override void init(Branch _branch)
			{
				base.init(_branch);
				
				wind.init(this);
				nightmare.init(this);
				nightmareReturnDone.init(this);
				bearWindstoneDialog.init(this);
			}


			public JsonObject toJson()
			{
				return new JsonObject
				{
					{"wind", wind},
					{"nightmare", nightmare},
					{"nightmareReturnDone", nightmareReturnDone},
					{"bearWindstoneDialog", bearWindstoneDialog},
				};
			}
			
			public void fromJson(JsonObject _json)
			{
				JsonValue value;
				
				if (_json.TryGetValue("wind", out value))
				{
					wind = (Wind)value;
				}
				
				if (_json.TryGetValue("nightmare", out value))
				{
					nightmare = (Nightmare)value;
				}

				if (_json.TryGetValue("nightmareReturnDone", out value))
				{
					nightmareReturnDone = (NightmareReturnDone)value;
				}
				

				if (_json.TryGetValue("bearWindstoneDialog", out value))
				{
					bearWindstoneDialog = (BearWindstoneDialog)value;
				}
			}
			
			public static implicit operator JsonValue(Part2Region2 value) { return new JsonValue(value.toJson()); }
			public static implicit operator Part2Region2(JsonValue value) { Part2Region2 v = new Part2Region2(); v.fromJson(value.Object); return v; }
			
			
			[Serializable]
			public class Wind : LeafStepSingle<Part2Region2>
			{
				public override bool available { get { return part.available; } }
				
				
				public static implicit operator JsonValue(Wind value) { return new JsonValue(value.m_completed); }
				public static implicit operator Wind(JsonValue value) { return new Wind{ m_completed = value }; }
			}
			
			[Serializable]
			public class Nightmare : LeafStepSingle<Part2Region2>
			{
				public override bool available { get { return part.wind.completed; } }
				
				
				public static implicit operator JsonValue(Nightmare value) { return new JsonValue(value.m_completed); }
				public static implicit operator Nightmare(JsonValue value) { return new Nightmare{ m_completed = value }; }
			}
			
			[Serializable]
			public class NightmareReturnDone : LeafStepSingle<Part2Region2>
			{
				public override bool available { get { return part.nightmare.completed; } }
				
				
				public static implicit operator JsonValue(NightmareReturnDone value) { return new JsonValue(value.m_completed); }
				public static implicit operator NightmareReturnDone(JsonValue value) { return new NightmareReturnDone{ m_completed = value }; }
			}
			
			[Serializable]
			public class BearWindstoneDialog : LeafStepSingle<Part2Region2>
			{
				public override bool available { get { return part.nightmareReturnDone.completed; } }
				
				
				public static implicit operator JsonValue(BearWindstoneDialog value) { return new JsonValue(value.m_completed); }
				public static implicit operator BearWindstoneDialog(JsonValue value) { return new BearWindstoneDialog{ m_completed = value }; }
			}
		}
		
		/// <summary>
		/// Its altar is opened by another branch: it becomes available when the nightmare of the
		/// branch chosen by QuestManager.altarToNightmare is completed.
		/// </summary>
		[Serializable]
		private class Part2Region1 : PartRegion
		{
			/// <summary>
			/// Not serialized, so it is recomputed in init after every load.
			/// </summary>
			[NonSerialized]
			private Branch branchThatRevealsMe;
			
			public AltarRevealed altarRevealed = new AltarRevealed();
			public AltarActivated altarActivated = new AltarActivated();
			
			public override bool available { get { return branchThatRevealsMe.part2Region2.nightmare.completed; } }
			
			public override bool completed { get { return altarActivated.completed; } }
			
			public override void init(Branch _branch)
			{
				base.init(_branch);

				// Indexes quest.branches, so QuestSave.init must have filled the array first. The
				// target may not be initialised yet, which is harmless because only its nightmare
				// flag is read later.
				branchThatRevealsMe = quest[QuestManager.altarToNightmare(branch.id)];
				
				altarRevealed.init(this);
				altarActivated.init(this);
			}
			
			
			public JsonObject toJson()
			{
				return new JsonObject
				{
					{"altarRevealed", altarRevealed},
					{"altarActivated", altarActivated}
				};
			}
			
			public void fromJson(JsonObject _json)
			{
				JsonValue value;
				
				if (_json.TryGetValue("altarRevealed", out value))
				{
					altarRevealed = (AltarRevealed)value;
				}
				
				if (_json.TryGetValue("altarActivated", out value))
				{
					altarActivated = (AltarActivated)value;
				}
			}
			
			public static implicit operator JsonValue(Part2Region1 value) { return new JsonValue(value.toJson()); }
			public static implicit operator Part2Region1(JsonValue value) { Part2Region1 v = new Part2Region1(); v.fromJson(value.Object); return v; }
			
			
			[Serializable]
			public class AltarRevealed : LeafStepSingle<Part2Region1>
			{
				public override bool available { get { return part.available; } }
				
				
				public static implicit operator JsonValue(AltarRevealed value) { return new JsonValue(value.m_completed); }
				public static implicit operator AltarRevealed(JsonValue value) { return new AltarRevealed{ m_completed = value }; }
			}
			
			[Serializable]
			public class AltarActivated : LeafStepSingle<Part2Region1>
			{
				/// <summary>
				/// Opens under the same condition as the reveal step, its availability rather than
				/// its completion, which means once the revealing branch's nightmare is done.
				/// </summary>
				public override bool available { get { return part.altarRevealed.available; } }
				
				
				public static implicit operator JsonValue(AltarActivated value) { return new JsonValue(value.m_completed); }
				public static implicit operator AltarActivated(JsonValue value) { return new AltarActivated{ m_completed = value }; }
			}
		}
	}
}

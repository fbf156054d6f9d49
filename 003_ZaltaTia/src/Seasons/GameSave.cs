/*
 * Holds one playthrough's progress and converts it to and from JSON. The progress is the quest
 * tree, global one-off steps, counters, the world archive and the place to resume. A save comes
 * from createNew, parseFromJson or createCopy; each ends in init, which links every step to this
 * save and to the quest definition and must follow fromJson. Callers read and change progress by
 * Quest and BranchId through getStep, which maps each pair to one leaf step. Before writing,
 * preSave copies the live checkpoint, season and world state into the fields. Completion and
 * achievements are derived from the stored flags. The abstract Step family defines how
 * availability and completion combine into a state.
 */
using UnityEngine;
using System;
using System.Globalization;
using Boomlagoon.Json;


namespace ZaltaTia.Seasons
{
	[Serializable]
	public partial class GameSave
	{
		/// <summary>
		/// Version set by createNew and by convertVersion; older stored versions are converted on
		/// load.
		/// </summary>
		private const int currentVersion = 1;
		public const Season startSeason = Season.Summer;
		/// <summary>
		/// Stays 0 when the JSON has no version key, because the constructor leaves it unset;
		/// convertVersion treats 0 as the oldest format.
		/// </summary>
		[SerializeField] private int version;
		
		
		/// <summary>
		/// Per-branch quest tree; it is linked in init through quest.init.
		/// </summary>
		[SerializeField] private QuestSave quest = new QuestSave();
		
		[SerializeField] private LeafStepSimple cutsceneIntro = new LeafStepSimple();
		[SerializeField] private LeafStepSimple spiritIntro = new LeafStepSimple();
		[SerializeField] private LeafStepSimple spiritRealWorldIntro = new LeafStepSimple();
		
		[SerializeField] private Part1Ritual part1Ritual = new Part1Ritual();
		[SerializeField] private Part2Ritual part2Ritual = new Part2Ritual();
		[SerializeField] private LeafStepSimple foxGuardian = new LeafStepSimple();
		[SerializeField] private LeafStepSimple credits = new LeafStepSimple();
		
		[SerializeField] private LeafStepSimple bridgeJumpSuccessful = new LeafStepSimple();
		[SerializeField] private LeafStepSimple nightmareDialogStrengthToFight = new LeafStepSimple();

		[SerializeField] private LeafStepSimple foliageAltarTravelRevealed = new LeafStepSimple();

		/// <summary>
		/// Plain counters. getStep refuses their Quest values, and countCompleted returns these
		/// fields directly.
		/// </summary>
		public int bearDialogCount;
		public int swampUndergroundWindstoneWindCount;
		public int verticalFoliageSymbolCount;
		public int horizontalFoliageSymbolCount;

		public int bearDialogPortalToHubCount;

		[SerializeField] private LeafStepSimple foxIsSpiritReceptacle = new LeafStepSimple();
		
		[SerializeField] private LeafStepSimple firstSeasonChangeCutsceneDone = new LeafStepSimple();

		public WorldArchive worldArchive = new WorldArchive();

		/// <summary>
		/// This field and the three after it are the resume point, refreshed by preSave. A value of
		/// -1 for lastPage or checkpointId means no page or checkpoint.
		/// </summary>
		public RegionId lastRegion = RegionId.E3;
		
		public int lastPage = -1;
		
		public int checkpointId = -1;
		
		public bool checkpointFacingRight;

		public Season lastSeason = startSeason;
		
		public string date;

		
		/// <summary>
		/// Returned by getStep for counter quests. It is not written to JSON, so any change to it
		/// is lost on save.
		/// </summary>
		private readonly LeafStepSimple defaultLeafStep = new LeafStepSimple();

		/// <summary>
		/// Global steps whose availability needs a link to this save; filled in init.
		/// </summary>
		private LeafStep[] miscSteps;
		
		
		/// <summary>
		/// Set by init from Manager.data.quest; Branch.definition and checkAchievementProgress
		/// depend on it.
		/// </summary>
		[NonSerialized] public QuestDefinition definition;


		/// <summary>
		/// Ints are written as doubles, and nested steps and the archive use their own implicit
		/// JsonValue conversions. Nothing here refreshes the resume fields; saveToJson runs preSave
		/// before calling this.
		/// </summary>
		public JsonObject toJson()
		{
			return new JsonObject
			{
				{"version", (double)version},
				{"quest", quest},

				{"cutsceneIntro", cutsceneIntro},
				{"spiritIntro", spiritIntro},
				{"spiritRealWorldIntro", spiritRealWorldIntro},

				{"part1Ritual", part1Ritual},
				{"part2Ritual", part2Ritual},
				{"foxGuardian", foxGuardian},
				{"credits", credits},

				{"bridgeJumpSuccessful", bridgeJumpSuccessful},
				{"nightmareDialogStrengthToFight", nightmareDialogStrengthToFight},

				{"foliageAltarTravelRevealed", foliageAltarTravelRevealed},

				{"bearDialogCount", (double)bearDialogCount},
				{"swampUndergroundWindstoneWindCount", (double)swampUndergroundWindstoneWindCount},
				{"verticalFoliageSymbolCount", (double)verticalFoliageSymbolCount},
				{"horizontalFoliageSymbolCount", (double)horizontalFoliageSymbolCount},
				{"bearDialogPortalToHubCount", (double)bearDialogPortalToHubCount},

				{"foxIsSpiritReceptacle", foxIsSpiritReceptacle},
				
				{"firstSeasonChangeCutsceneDone", firstSeasonChangeCutsceneDone},

				{"worldArchive", worldArchive},
				{"lastRegion", (Enum)lastRegion},
				{"lastPage", (double)lastPage},
				{"checkpointId", (double)checkpointId},
				{"checkpointFacingRight", checkpointFacingRight},
				{"lastSeason", (Enum)lastSeason},
				{"date", date},
			};
		}
		
		/// <summary>
		/// Every key is optional, and a missing key leaves the field as it was. Step objects are
		/// replaced with new instances, so init must run afterwards to relink them.
		/// </summary>
		public void fromJson(JsonObject _json)
		{
			JsonValue value;
			
			if (_json.TryGetValue("version", out value))
			{
				version = (int)value;
			}
			
			if (_json.TryGetValue("quest", out value))
			{
				quest = (QuestSave)value;
			}
			
			if (_json.TryGetValue("cutsceneIntro", out value))
			{
				cutsceneIntro = (LeafStepSimple)value;
			}
			
			if (_json.TryGetValue("spiritIntro", out value))
			{
				spiritIntro = (LeafStepSimple)value;
			}
			
			if (_json.TryGetValue("spiritRealWorldIntro", out value))
			{
				spiritRealWorldIntro = (LeafStepSimple)value;
			}
			
			if (_json.TryGetValue("part1Ritual", out value))
			{
				part1Ritual = (Part1Ritual)value;
			}
			
			if (_json.TryGetValue("part2Ritual", out value))
			{
				part2Ritual = (Part2Ritual)value;
			}
			
			if (_json.TryGetValue("foxGuardian", out value))
			{
				foxGuardian = (LeafStepSimple)value;
			}
			
			if (_json.TryGetValue("credits", out value))
			{
				credits = (LeafStepSimple)value;
			}

			
			if (_json.TryGetValue("bridgeJumpSuccessful", out value))
			{
				bridgeJumpSuccessful = (LeafStepSimple)value;
			}
			
			if (_json.TryGetValue("nightmareDialogStrengthToFight", out value))
			{
				nightmareDialogStrengthToFight = (LeafStepSimple)value;
			}


			if (_json.TryGetValue("foliageAltarTravelRevealed", out value))
			{
				foliageAltarTravelRevealed = (LeafStepSimple)value;
			}


			if (_json.TryGetValue("bearDialogCount", out value))
			{
				bearDialogCount = (int)value;
			}
			
			if (_json.TryGetValue("swampUndergroundWindstoneWindCount", out value))
			{
				swampUndergroundWindstoneWindCount = (int)value;
			}
			
			if (_json.TryGetValue("verticalFoliageSymbolCount", out value))
			{
				verticalFoliageSymbolCount = (int)value;
			}			
			if (_json.TryGetValue("horizontalFoliageSymbolCount", out value))
			{
				horizontalFoliageSymbolCount = (int)value;
			}
			
			if (_json.TryGetValue("bearDialogPortalToHubCount", out value))
			{
				bearDialogPortalToHubCount = (int)value;
			}

			
			if (_json.TryGetValue("foxIsSpiritReceptacle", out value))
			{
				foxIsSpiritReceptacle = (LeafStepSimple)value;
			}
			
			if (_json.TryGetValue("firstSeasonChangeCutsceneDone", out value))
			{
				firstSeasonChangeCutsceneDone = (LeafStepSimple)value;
			}


			if (_json.TryGetValue("worldArchive", out value))
			{
				worldArchive = (WorldArchive)value;
			}
			
			if (_json.TryGetValue("lastRegion", out value))
			{
				// Enums are read back as numbers and cast. A region number from version 0 is
				// remapped afterwards by convertVersion.
				lastRegion = (RegionId)(int)value;
			}
			
			if (_json.TryGetValue("lastPage", out value))
			{
				lastPage = (int)value;
			}
			

			if (_json.TryGetValue("checkpointId", out value))
			{
				checkpointId = (int)value;
			}

			if (_json.TryGetValue("checkpointFacingRight", out value))
			{
				checkpointFacingRight = (bool)value;
			}
			

			if (_json.TryGetValue("lastSeason", out value))
			{
				lastSeason = (Season)(int)value;
			}
			
			
			if (_json.TryGetValue("date", out value))
			{
				date = (string)value;
			}
		}
		
		public static implicit operator JsonValue(GameSave value) { return new JsonValue(value.toJson()); }
		public static implicit operator GameSave(JsonValue value) { GameSave v = new GameSave(); v.fromJson(value.Object); return v; }
	}
	
	
	
	
	// PUBLIC
		public partial class GameSave
		{
			/// <summary>
			/// The active save; preSave reads its dream count.
			/// </summary>
			public static GameSave current{ get; set; } = null;
			
			/// <summary>
			/// preSave runs unless both flags are false, so saveToJson(false) serializes the fields
			/// as they stand. With _saveCheckPointOnly, the resume fields are still refreshed, but
			/// preSave skips saveAllSubScenes.
			/// </summary>
			public string saveToJson(bool _saveWorld = true, bool _saveCheckPointOnly = false)
			{
				if (_saveWorld || _saveCheckPointOnly)
				{
					preSave(_saveCheckPointOnly);
				}
				
				return toJson().ToString(true);
			}
			
			public void saveToStorage(bool _forceSave = false)
			{
				saveToStorage(0, false, _forceSave);
			}

			public void saveToStorage(float _notificationDelay, bool _checkpointOnly = false, bool _forceSave = false)
			{
				Manager.save.saveToStorage(this, true, _notificationDelay, _checkpointOnly, _forceSave);
			}
			
			
			/// <summary>
			/// Order matters: fromJson fills the fields, convertVersion upgrades old data, and init
			/// links the step objects that fromJson created.
			/// </summary>
			public static GameSave parseFromJson(string _jsonString)
			{
				GameSave save = new GameSave();
				
				save.fromJson(JsonObject.Parse(_jsonString));
				
				save.convertVersion();
				save.init();
				
				return save;
			}
		}
	
	
	
	
	// PROTECTED
		public partial class GameSave
		{
			protected GameSave()
			{}
			
			/// <summary>
			/// Fresh save with every flag false. version is set to current, so convertVersion never
			/// applies to it.
			/// </summary>
			public static GameSave createNew()
			{
				GameSave s = new GameSave();
				
				s.version = currentVersion;
				s.init();
				
				return s;
			}
			
			/// <summary>
			/// Deep copy made by a round trip through JSON text. preSave is not run, so the copy
			/// mirrors the source's fields as they are.
			/// </summary>
			public static GameSave createCopy(GameSave _source)
			{
				return parseFromJson(_source.toJson().ToString());
			}
			
			/// <summary>
			/// Example: a save with no version key has version 0, so lastRegion is mapped once
			/// through WorldExt.convertRegionId and version becomes 1. When that save is written
			/// and loaded again, the mapping is skipped.
			/// </summary>
			private void convertVersion()
			{
				if (version == 0)
				{
					lastRegion = WorldExt.convertRegionId(lastRegion);
				}
				
				version = currentVersion;
			}
			
			public bool isPart1Complete(BranchId _branch){ return quest[_branch].part1Complete; }
			public bool isPart2Complete(BranchId _branch){ return quest[_branch].part2Complete; }
			
			public bool part1Complete { get { return part1Ritual.completed; } }
			
			public bool part2Complete { get { return part2Ritual.completed; } }
				

			/// <summary>
			/// Scans branches in order from 0 to D and reports the first one whose guardian is done
			/// but whose season is not, giving that branch's season. If no branch matches, it
			/// returns false and _season is not meaningful.
			/// </summary>
			public bool spiritTutorialShouldBeInProgress(out Season _season)
			{
				for (BranchId branch = 0; branch <= BranchId.D; ++branch)
				{
					if (isCompleted(Quest.BranchGuardian, branch) && !isCompleted(Quest.BranchSeason, branch))
					{
						_season = branch.associatedSeason();
						return true;
					}
				}

				_season = Season.Winter; // dummy
				return false;
			}

			public bool gameplayAreaShouldPlayRealWorldIntro()
			{
				return isCompleted(Quest.SpiritIntro) && !isCompleted(Quest.SpiritRealWorldIntro);
			}
			
			/// <summary>
			/// Must run after fromJson, since it links the objects present at call time.
			/// Part1Ritual and Part2Ritual read save.quest in available, so they need the link. The
			/// flags left out, such as cutsceneIntro, are LeafStepSimple, whose availability does
			/// not read save.
			/// </summary>
			private void init()
			{
				definition = Manager.data.quest;
				
				quest.init(this);
				
				miscSteps =
					new LeafStep[]
					{
						spiritIntro,
						part1Ritual,
						part2Ritual,
						bridgeJumpSuccessful,
						nightmareDialogStrengthToFight,
						foliageAltarTravelRevealed
					};
				

				
				
				foreach (LeafStep step in miscSteps)
				{
					step.init(this);
				}
			}
			
			/// <summary>
			/// Global quests ignore _branch. Counter quests have no step and get defaultLeafStep
			/// after a log line. Any other quest is looked up in quest[_branch], so _branch must
			/// name one of the four branches, and a quest that matches no case throws
			/// ArgumentOutOfRangeException.
			/// </summary>
			private LeafStep getStep(Quest _quest, BranchId _branch)
			{
				Branch branch;
				switch (_quest)
				{
					case Quest.CutsceneIntro:
						return cutsceneIntro;

					case Quest.SpiritIntro:
						return spiritIntro;

					case Quest.SpiritRealWorldIntro:
						return spiritRealWorldIntro;


					case Quest.Part1Ritual:
						return part1Ritual;
						
					case Quest.Part2Ritual:
						return part2Ritual;
						
					case Quest.FoxGuardian:
						return foxGuardian;
					
					case Quest.Credits:
						return credits;
						
						
					case Quest.BridgeJumpSuccessful:
						return bridgeJumpSuccessful;
						
					case Quest.NightmareDialogStrengthToFight:
						return nightmareDialogStrengthToFight;


					case Quest.FoliageAltarTravelRevealed:
						return foliageAltarTravelRevealed;


					case Quest.FoxSpiritReceptacle:
						return foxIsSpiritReceptacle;
						
					case Quest.FirstSeasonChange:
						return firstSeasonChangeCutsceneDone;


					
					case Quest.BearDialog:
					case Quest.SwampUndergroundWindstoneWind:
					case Quest.VerticalFoliageSymbolCount:
					case Quest.HorizontalFoliageSymbolCount:
					case Quest.BearDialogPortalToHub:
						Debug.Log("accessing incompatible quest step " + _quest);
						return defaultLeafStep;

						
					default: // these quests are tied to a specific branch
						branch = quest[_branch];
						switch (_quest)
						{
							case Quest.BranchGuardian:
								return branch.part1Region2.guardian;
								
							case Quest.BranchSeason:
								return branch.part1Region2.season;
								
							case Quest.BranchWind:
								return branch.part2Region2.wind;
								
							case Quest.BranchNightmare:
								return branch.part2Region2.nightmare;

							case Quest.BranchNightmareReturnDone:
								return branch.part2Region2.nightmareReturnDone;

							case Quest.BranchAltarRevealed:
								return branch.part2Region1.altarRevealed;
								
							case Quest.BranchAltarActivated:
								return branch.part2Region1.altarActivated;
								
							case Quest.BranchCollectableFresco:
								return branch.fresco;
								
							case Quest.BranchCollectableDream:
								return branch.dream;

							case Quest.BranchBearWindstoneDialog:
								return branch.part2Region2.bearWindstoneDialog;
								
							default:
								throw new ArgumentOutOfRangeException("_quest " + _quest);
						}
				}
			}
			
			public bool isCompleted(QuestId _questId) { return isCompleted(_questId.quest, _questId.branch, _questId.stepIndex); }
			/// <summary>
			/// _stepIndex -1 asks about the whole step; LeafStepSingle ignores the index.
			/// </summary>
			public bool isCompleted(Quest _quest, BranchId _branch = BranchId.Invalid, int _stepIndex = -1) { return getStep(_quest, _branch).isCompleted(_stepIndex); }
			
			public QuestState getState(Quest _quest, BranchId _branch, int _stepIndex = -1) { return getStep(_quest, _branch).getState(_stepIndex); }
			/// <summary>
			/// For single steps, _completedStepCount is -1. The returned state is always the whole
			/// step's state, not that of one index.
			/// </summary>
			public QuestState getState(Quest _quest, BranchId _branch, out int _completedStepCount)
			{
				LeafStep step = getStep(_quest, _branch);
				_completedStepCount = step.completedCount;
				return step.state;
			}
			
			public void setCompleted(Quest _quest, int _stepIndex = -1, bool _complete = true) { setCompleted(_quest, BranchId.Invalid, _stepIndex, _complete); }
			/// <summary>
			/// Passing false for _complete clears the flag; _stepIndex -1 applies the change to
			/// every index of a multi step.
			/// </summary>
			public void setCompleted(Quest _quest, BranchId _branch, int _stepIndex = -1, bool _complete = true)
			{
				LeafStep step = getStep(_quest, _branch);
				
				if (_complete)
				{
					bool available = step.available;
				}
				
				step.setCompleted(_stepIndex, _complete);
			}

			/// <summary>
			/// Counter quests return their stored value. Any other quest counts the branches 0 to D
			/// where the step at _stepIndex is completed; for example, guardians beaten on two
			/// branches give 2.
			/// </summary>
			public int countCompleted(Quest _quest, int _stepIndex = 0)
			{
				switch (_quest)
				{
					case Quest.BearDialog: return bearDialogCount;
					case Quest.SwampUndergroundWindstoneWind: return swampUndergroundWindstoneWindCount;
					case Quest.HorizontalFoliageSymbolCount: return horizontalFoliageSymbolCount;
					case Quest.VerticalFoliageSymbolCount: return verticalFoliageSymbolCount;
					case Quest.BearDialogPortalToHub: return bearDialogPortalToHubCount;
				}

				int count = 0;
				
				for (BranchId branch = 0; branch <= BranchId.D; ++branch)
				{
					if (isCompleted(_quest, branch, _stepIndex))
					{
						++count;
					}
				}
				
				return count;
			}
			
			// returns completion in [0,1]
			public float completion
			{
				get
				{
					// Example: all four guardians and all four seasons plus part1Ritual give 9, so
					// the result is 9 / 26 ≈ 0.35; finishing everything gives 26 / 26 = 1.
					int done = 0;
					
					
					// Each step exists in 4 copies, one for each branch, though some have more than one step
					done += countCompleted(Quest.BranchGuardian);
					done += countCompleted(Quest.BranchSeason);
					done += countCompleted(Quest.BranchWind);
					done += countCompleted(Quest.BranchNightmare);
					done += countCompleted(Quest.BranchAltarActivated);
					done += countCompleted(Quest.BranchCollectableDream);
					
					// There is only one of these steps
					if (part1Ritual.completed) { ++done; }
					if (part2Ritual.completed) { ++done; }


					return done / 26f; // (6*4 + 2)
				}
			}
			
			// If the save has progressed further taking new steps into account, all upper levels are set too
			public void checkAchievementProgress()
			{
				// Earlier results are not tracked, so each call validates again every achievement
				// whose condition holds.
				Manager.platform.setGameProgress(completion);
				
				if (spiritIntro.completed) { Manager.platform.validateAchievement(AchievementId.Story1); }
				if (part1Ritual.completed) { Manager.platform.validateAchievement(AchievementId.Story2); }
				
				// Example: three completed nightmares validate Story3 and Story4; Story5 needs all
				// four.
				int nightmareCount = countCompleted(Quest.BranchNightmare);
				if (nightmareCount >= 1) { Manager.platform.validateAchievement(AchievementId.Story3); }
				if (nightmareCount >= 3) { Manager.platform.validateAchievement(AchievementId.Story4); }
				if (nightmareCount == 4) { Manager.platform.validateAchievement(AchievementId.Story5); }

				if (credits.completed) { Manager.platform.validateAchievement(AchievementId.Story6); }
				if (foxGuardian.completed) { Manager.platform.validateAchievement(AchievementId.Story7); }
				
				
				
				checkQuestAchievements(Quest.BranchAltarActivated, AchievementId.Altar1);

				// Reads definition, so init must have run first.
				if (worldArchive.unlockedFlowerCount >= definition.totalFlowerCount)
				{
					Manager.platform.validateAchievement(AchievementId.Extra2);
				}
				
				checkQuestAchievements(Quest.BranchCollectableFresco, AchievementId.Fresco1);
				checkQuestAchievements(Quest.BranchCollectableDream, AchievementId.Dream1);
			}
			
			/// <summary>
			/// Each family's achievement ids must be consecutive, because branch index i maps to
			/// base + i. For example, a fresco on branch 2 validates Fresco1 + 2.
			/// </summary>
			private void checkQuestAchievements(Quest _quest, AchievementId _baseAchievementId)
			{
				for (int branch = 0; branch < 4; ++branch)
				{
					if (isCompleted(_quest, (BranchId)branch))
					{
						Manager.platform.validateAchievement((AchievementId)((int)_baseAchievementId + branch));
					}
				}
			}
			
			/// <summary>
			/// Sets bit n for each Season of value n whose branch, from
			/// QuestManager.seasonToBranch, has finished its season step; a season of value 2 sets
			/// bit 4. Seasons from 0 through Winter are checked.
			/// </summary>
			public SeasonMask getAvailableSeasons()
			{
				SeasonMask availableSeasons = 0;
				
				for (Season season = 0; season <= Season.Winter; ++season)
				{
					if (isCompleted(Quest.BranchSeason, QuestManager.seasonToBranch(season)))
					{
						availableSeasons |= (SeasonMask)(1 << (int)season);
					}
				}
				
				return availableSeasons;
			}


			public void writeDate()
			{
				// Local time, formatted with the invariant culture so the stored text does not
				// vary with the device locale.
				date = DateTime.Now.ToString(CultureInfo.InvariantCulture);
			}


			private void preSave(bool _saveCheckpointOnly = false)
			{
				CheckpointInfo lastCheckpoint = CheckpointManager.lastCheckpoint;

				// If the player or the last checkpoint is in E3 and all four dreams are collected,
				// the resume point becomes checkpoint 0 in E1 with no page and facingRight false.
				// The dreams are counted on GameSave.current, not on this instance.
				if (Manager.main.playerRegionId == RegionId.E3 || lastCheckpoint.region == RegionId.E3)
				{
					if (current.countCompleted(Quest.BranchCollectableDream) >= 4)
					{
						lastCheckpoint.id = 0;
						lastCheckpoint.page = -1;
						lastCheckpoint.facingRight = false;
						lastCheckpoint.region = RegionId.E1;
					}
				}


				// An id of -1 means there is no checkpoint: the save then resumes in the player's
				// current region with no page. checkpointFacingRight keeps its old value in that
				// case.
				if (lastCheckpoint.id != -1)
				{
					lastRegion = lastCheckpoint.region;
					lastPage = lastCheckpoint.page;
					checkpointId = lastCheckpoint.id;
					checkpointFacingRight = lastCheckpoint.facingRight;
				}
				else
				{
					lastRegion = Manager.main.playerRegionId;
					lastPage = -1;
					checkpointId = -1;
				}
				
				lastSeason = Manager.seasons.season;

				// save the changes only if it's a proper save
				if (!_saveCheckpointOnly)
				{
					// Skipped for checkpoint-only saves, so the world archive then keeps its
					// previous sub-scene data.
					worldArchive.saveAllSubScenes();
				}
			}
		}
	
	
	
	
	// ABSTRACT
		public partial class GameSave
		{
			/// <summary>
			/// Common base for regions and leaf steps. state combines the two flags: unavailable
			/// and not completed gives Unavailable, completed while unavailable gives Error,
			/// available and not completed gives Uncompleted, and both true gives Completed.
			/// </summary>
			[Serializable]
			public abstract class Step
			{
				[NonSerialized]
				protected GameSave save;
				
				public abstract bool available { get; }
				
				public abstract bool completed { get; }
				
				/// <summary>
				/// Sets only save; regions and generic leaf steps keep their parent link in a
				/// separate field.
				/// </summary>
				public void init(GameSave _save) { save = _save; }
				
				public QuestState state
				{
					get
					{
						if (!available)
						{
							if (!completed){ return QuestState.Unavailable; }
							else{ return QuestState.Error; }
						}
						else
						{
							if (!completed){ return QuestState.Uncompleted; }
							else{ return QuestState.Completed; }
						}
					}
				}
			}
			
			/// <summary>
			/// A step whose completion is stored and can be set. The int overloads address one
			/// index, and getState applies the same table as Step.state to that index.
			/// </summary>
			[Serializable]
			public abstract class LeafStep : Step
			{
				public abstract void setCompleted(bool _complete = true);
				
				public abstract int completedCount { get; }
				
				public abstract bool isCompleted(int _i);
				
				public abstract void setCompleted(int _i, bool _complete = true);
				
				public QuestState getState(int _i)
				{
					if (!available)
					{
						if (!isCompleted(_i)){ return QuestState.Unavailable; }
						else{ return QuestState.Error; }
					}
					else
					{
						if (!isCompleted(_i)){ return QuestState.Uncompleted; }
						else{ return QuestState.Completed; }
					}
				}
			}

				/// <summary>
				/// One stored flag. Indexes are ignored, and m_completed is the value that the
				/// subclasses' JSON conversions read and write.
				/// </summary>
				[Serializable]
				private abstract class LeafStepSingle: LeafStep
				{
					[SerializeField] protected bool m_completed;
					
					
					public override bool completed { get { return m_completed; } }
					
					
					public override void setCompleted(bool _complete = true)
					{
						m_completed = _complete;
					}
					
					
					public override bool isCompleted(int _i)
					{
						return completed;
					}
					
					public override void setCompleted(int _i, bool _complete = true)
					{
						setCompleted(_complete);
					}
					
					/// <summary>
					/// -1 marks that a single step has no per-index count.
					/// </summary>
					public override int completedCount { get { return -1; } }
				}
								
				/// <summary>
				/// Adds a link to the owning region, set by init(TPartRegion), for availability
				/// rules that read that region.
				/// </summary>
				[Serializable]
				private abstract class LeafStepSingle<TPartRegion>: LeafStepSingle where TPartRegion: PartRegion
				{
					[NonSerialized]
					protected TPartRegion part;
					
					public void init(TPartRegion _part) { part = _part; }
				}
				
				/// <summary>
				/// One flag per index, with no JSON conversion of its own.
				/// </summary>
				[Serializable]
				private abstract class LeafStepMulti: LeafStep
				{
					[SerializeField] private bool[] m_completedList;

					
					/// <summary>
					/// Array.Resize creates the array when it is null and otherwise keeps the
					/// existing entries up to _stepCount.
					/// </summary>
					public void init(int _stepCount) { Array.Resize(ref m_completedList, _stepCount); }
					

										
					public override bool completed { get { return m_completedList.all(b => b); } }
					
					public override int completedCount { get { return m_completedList.count(b => b); } }
					
					
					public override void setCompleted(bool _complete = true)
					{
						for (int i = 0; i < m_completedList.Length; ++i)
						{
							m_completedList[i] = _complete;
						}
					}

					
					/// <summary>
					/// An index at or past the step count throws IndexOutOfRangeException.
					/// </summary>
					public override bool isCompleted(int _i)
					{
						if (_i < 0)
							return completed; // if _i is negative, it returns if all indices are completed
						else
							return m_completedList[_i]; // returns if the index _i is completed
					}

					public override void setCompleted(int _i, bool _complete = true)
					{
						if (_i < 0)
							setCompleted(_complete); // if _i is negative, it sets all indices to complete
						else
							m_completedList[_i] = _complete; // sets the index _i to complete
					}
				}
				
				[Serializable]
				private abstract class LeafStepMulti<TPartRegion>: LeafStepMulti where TPartRegion: PartRegion
				{
					[NonSerialized]
					protected TPartRegion part;

					public void init(TPartRegion _part, int _stepCount)
					{
						init(_stepCount);
						
						part = _part;
					}
				}
			
			/// <summary>
			/// A region of one branch. It takes save from that branch, so Branch.save must be set
			/// before init. prevBranch and nextBranch index quest by id minus or plus one, which
			/// falls outside the four-entry array at either end; Part1Region1 avoids this for
			/// BranchId.A.
			/// </summary>
			[Serializable]
			private abstract class PartRegion: Step
			{
				[NonSerialized]
				protected Branch branch;
				
				public virtual void init(Branch _branch)
				{
					branch = _branch;

					base.init(branch.save);
				}
				

				
				protected QuestSave quest { get { return save.quest; } }
				
				protected Branch prevBranch { get { return quest[branch.id - 1]; } }
				
				protected Branch nextBranch { get { return quest[branch.id + 1]; } }
			}
		}
}

/*
 * Checks the game's plain data helpers without the engine loop. Season masks behave as bit flags,
 * regions and seasons map to their branches, a quest definition finds a branch by its id, and
 * quest states map to debug colours.
 */
using System;
using Swing;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    public class GameDataTests
    {
        [Fact]
        public void seasonMasksHoldOneBitPerSeason()
        {
            // The mask starts from zero and gains one bit for each season set.
            SeasonMask springWinter = ((SeasonMask)0).setFlag(Season.Spring).setFlag(Season.Winter);

            Assert.Equal(SeasonMask.Spring | SeasonMask.Winter, springWinter);
            Assert.True(Season.Winter.hasFlag(springWinter));
            Assert.False(springWinter.hasFlag(Season.Summer));
            Assert.False(springWinter.hasAll());
            Assert.True(SeasonMask.All.hasAll());
            Assert.Equal(SeasonMask.All, SeasonMaskExt.all.toPositiveMask());
            // Bit 16 lies outside the season bits, and toPositiveMask drops it while keeping
            // Autumn.
            Assert.Equal(SeasonMask.Autumn, (SeasonMask.Autumn | (SeasonMask)16).toPositiveMask());
        }

        [Fact]
        public void regionsAndSeasonsBelongToTheirBranch()
        {
            Assert.Equal(BranchId.A, RegionId.A3.branchId());
            // The region right after A3 already belongs to branch B.
            Assert.Equal(BranchId.B, (RegionId.A3 + 1).branchId());
            Assert.Equal(BranchId.E, RegionIdExt.defaultRegionId.branchId());
            // RegionId.None has no branch, so the lookup throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => RegionId.None.branchId());
            Assert.Equal(BranchId.A, Season.Winter.associatedBranchId());
            Assert.Equal(BranchId.E, SeasonExt.Unknown.associatedBranchId());
        }

        [Fact]
        public void questDefinitionFindsABranchByItsIdAndStatesHaveTheirColours()
        {
            global::QuestDefinition quests = ScriptableObject.CreateInstance<global::QuestDefinition>();
            quests.world.c = new ZaltaTia.Seasons.QuestDefinition.Branch { name = "eel" };
            // init runs after the branch is assigned; the indexer by BranchId.C must then return
            // that same instance.
            quests.world.init();

            Assert.Same(quests.world.c, quests.world[BranchId.C]);
            Assert.Equal(ColorExt.orange, QuestState.Unavailable.debugColor());
            Assert.Equal(Color.magenta, QuestState.Error.debugColor());
        }
    }
}

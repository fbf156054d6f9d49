/*
 * Unloads streaming content when a cutscene reaches this item, once per instance and only in play
 * mode. A chosen gameplay page dependency is handled by mapping four known ids to a pair of
 * regions passed to transitionToRegion, while any other valid id has its dependency pages looked
 * up and unloaded. Separately, an assigned LoadPages object can be told to unload its pages, and
 * both actions may run in the same trigger.
 */
using Swing;
using ZaltaTia;
using UnityEngine;
using CinemaDirector;
using ZaltaTia.Seasons;
using Manager = ZaltaTia.Seasons.Manager;

namespace CinemaDirector.Swing
{
    using StreamingPage = ZaltaTia.Seasons.StreamingPage;

    [CutsceneItem("Swing", "Unload Pages", CutsceneItemGenre.GlobalItem)]
    public class UnloadPages : CinemaGlobalAction
    {
        public bool unloadGameplayPageDependency;

        [DependsOn("unloadGameplayPageDependency")]
        public GameplayPageDependencyId gameplayPageDependencyId;

        public bool unloadPagesFromLoadPage;

        [DependsOn("unloadPagesFromLoadPage")]
        public LoadPages loadPages;

        /// <summary>
        /// Set on the first play-mode Trigger and never cleared here, so later triggers do nothing.
        /// </summary>
        bool triggered;

        public override void Trigger()
        {
            if (!Application.isPlaying)
                return;

            if (triggered)
                return;
            
            triggered = true;
            //
            // Unload related region
            //
            if (unloadGameplayPageDependency && gameplayPageDependencyId != GameplayPageDependencyId.Invalid)
            {
                RegionId regionIdToEnsureUnloaded = RegionId.Invalid;
                RegionId regionIdToEnsureLoaded = RegionId.Invalid;

                // Each listed id pairs a region to unload with Homestead to load; any other id
                // leaves both at Invalid and falls to the page-dependency branch below.
                switch (gameplayPageDependencyId)
                {
                    case GameplayPageDependencyId.IndoorPage:
                        regionIdToEnsureUnloaded = RegionId.OutdoorCombat;
                        regionIdToEnsureLoaded = RegionId.Homestead;
                        break;
                    case GameplayPageDependencyId.WorldOutdoor:
                        regionIdToEnsureUnloaded = RegionId.IndoorCombat;
                        regionIdToEnsureLoaded = RegionId.Homestead;
                        break;
                    case GameplayPageDependencyId.IndoorHangoutPage:
                        regionIdToEnsureUnloaded = RegionId.HangoutService;
                        regionIdToEnsureLoaded = RegionId.Homestead;
                        break;
                    case GameplayPageDependencyId.CharacterCreationPage:
                        regionIdToEnsureUnloaded = RegionId.Boot;
                        regionIdToEnsureLoaded = RegionId.Homestead;
                        break;
                }

                if (regionIdToEnsureUnloaded != RegionId.Invalid)
                {
                    if (regionIdToEnsureLoaded != RegionId.Invalid)
                    {
                        Manager.streaming.transitionToRegion(regionIdToEnsureUnloaded, regionIdToEnsureLoaded);
                    }
                    else
                    {
                        Manager.streaming.ensureUnloaded(regionIdToEnsureUnloaded);
                    }
                }
                else
                {
                    // Unload gameplayPage dependency
                    StreamingPage[] streamingPages = Manager.gameplay.@global.getGameplayPageDependency(gameplayPageDependencyId);
                    // A null or empty dependency list is skipped.
                    if (!streamingPages.isNullOrEmpty())
                    {
                        streamingPages.ensureUnloaded();
                    }
                }
            }

            // Independent of the block above; it runs even when that block also unloaded
            // something.
            if (unloadPagesFromLoadPage && loadPages)
            {
                loadPages.ensureUnloaded();
            }
        }

        /// <summary>
        /// Nothing to undo: unloading is not reversed when the item ends.
        /// </summary>
        public override void End()
        {
            
        }
    }
}

/*
 * This action starts streaming the content a cutscene depends on and lets callers poll until it is
 * ready. Trigger first collects the tease-altar entrance pages for the branch in the owning
 * cutscene's nightmare-return context. For the epilogue and intro dependency ids it then starts a
 * region transition coroutine. For any other dependency id it adds the listed gameplay pages
 * instead. Finally it asks every collected page to load. allResourceLoaded reports on the region
 * transition when one was started, and otherwise on the pages; ensureUnloaded releases the
 * collected pages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Swing;
using ZaltaTia.Seasons;

namespace CinemaDirector.Swing {
  using StreamingPage = ZaltaTia.Seasons.StreamingPage;

  [CutsceneItem("Swing", "Load Pages", CutsceneItemGenre.GlobalItem)]
  public class LoadPages : CinemaGlobalAction {
    public enum Context {
      None,
      TeaseAltar1,
      TeaseAltar2,
      TeaseAltar3,
      TeaseAltar4
    }

    public Context context = Context.None;

    public global::ZaltaTia.Seasons.GameplayPageDependencyId gameplayPageDependencyId =
      global::ZaltaTia.Seasons.GameplayPageDependencyId.None;

    /// <summary>
    /// These are the pages collected by Trigger and read by ensureUnloaded and allResourceLoaded.
    /// </summary>
    readonly List<StreamingPage> pages = new List<StreamingPage>();
    /// <summary>
    /// Trigger sets this when it starts a region transition. While it is not None,
    /// allResourceLoaded looks only at loadingRegionInProgress and ignores the page list.
    /// </summary>
    global::ZaltaTia.Seasons.RegionId loadingRegion = global::ZaltaTia.Seasons.RegionId.None;
    /// <summary>
    /// This is true from the start of loadingRegionCoroutine until the operation yielded from
    /// transitionToRegion completes.
    /// </summary>
    bool loadingRegionInProgress = false;

    public void ensureUnloaded() {
      if(pages.isNullOrEmpty()) {
        return;
      }
      foreach(StreamingPage page in pages) {
        page.ensureUnloaded();
      }
    }

    IEnumerator loadingRegionCoroutine(global::ZaltaTia.Seasons.RegionId _toLoad, global::ZaltaTia.Seasons.RegionId _toKeep) {
      loadingRegionInProgress = true;
      // The second argument is the region passed as _toKeep, which Trigger always sets to
      // RegionId.Region.
      yield return global::ZaltaTia.Seasons.Manager.streaming.transitionToRegion(_toLoad, _toKeep);
      loadingRegionInProgress = false;
    }

    public bool allResourceLoaded() {
      // Nothing here resets loadingRegion, so once a transition has started, later calls keep
      // reporting only its state.
      if(loadingRegion != global::ZaltaTia.Seasons.RegionId.None) {
        return !loadingRegionInProgress;
      }

      // An empty page list counts as loaded, so a None context with a None dependency id reports
      // true at once.
      if(pages.isNullOrEmpty()) {
        return true;
      }
      foreach(StreamingPage page in pages) {
        if(!page.isLoaded) {
          return false;
        }
      }
      return true;
    }

    public override void Trigger() {
      if(!Application.isPlaying) {
        return;
      }

      switch(context) {
        case Context.TeaseAltar1:
        case Context.TeaseAltar2:
        case Context.TeaseAltar3:
        case Context.TeaseAltar4: {
          // A missing nightmare-return context returns from Trigger entirely, skipping the
          // dependency handling and the page loading below.
          var nightmareContext = ((global::ZaltaTia.Seasons.ICutscene)Cutscene).context as global::ZaltaTia.Seasons.NightmareReturnCutsceneContext;
          if(nightmareContext == null) {
            return;
          }

          var teasePages = global::ZaltaTia.Seasons.Manager.gameplay.global
            .getTeaseAltarEntrancePage(nightmareContext.branchId, context == Context.TeaseAltar1);

          // An empty result only leaves the switch, so the dependency id below is still processed.
          if(teasePages.isNullOrEmpty()) {
            break;
          }
          foreach(var page in teasePages) {
            pages.Add(page);
          }
          break;
        }
      }

      // NOTE: irregular. we assumed that intro pages are region based but, for outro and other
      // dependency, they are listed as pages.
      if(gameplayPageDependencyId != global::ZaltaTia.Seasons.GameplayPageDependencyId.None) {
        var regionOverride = global::ZaltaTia.Seasons.RegionId.None;
        // For example, EpilogueREX maps to AutumnOutroREX and starts the coroutine, and no
        // dependency pages are added. Ids not listed leave regionOverride at None and take the
        // page branch.
        switch(gameplayPageDependencyId) {
          case global::ZaltaTia.Seasons.GameplayPageDependencyId.EpilogueTOWR:
            regionOverride = global::ZaltaTia.Seasons.RegionId.WinterOutroTOWR;
            break;
          case global::ZaltaTia.Seasons.GameplayPageDependencyId.EpilogueREX:
            regionOverride = global::ZaltaTia.Seasons.RegionId.AutumnOutroREX;
            break;
          case global::ZaltaTia.Seasons.GameplayPageDependencyId.EpilogueFLWR:
            regionOverride = global::ZaltaTia.Seasons.RegionId.SummerOutroFLWR;
            break;
          case global::ZaltaTia.Seasons.GameplayPageDependencyId.Intro:
            regionOverride = global::ZaltaTia.Seasons.RegionId.Dream;
            break;
        }

        if (regionOverride != global::ZaltaTia.Seasons.RegionId.None) {
          loadingRegion = regionOverride;
          StartCoroutine(loadingRegionCoroutine(regionOverride, global::ZaltaTia.Seasons.RegionId.Region));
        }
        else {
          var gameplayPages = global::ZaltaTia.Seasons.Manager.gameplay.global
            .getGameplayPageDependency(gameplayPageDependencyId);

          if(!gameplayPages.isNullOrEmpty()) {
            foreach(var page in gameplayPages) {
              pages.Add(page);
            }
          }
        }
      }

      // If only a region transition was started and there are no tease pages, Trigger ends here
      // and readiness depends on the coroutine alone.
      if(pages.Count == 0) {
        return;
      }
      foreach(var page in pages) {
        page.ensureLoaded(true);
      }
    }

    public override void End() {
    }
  }
}

/*
 * When triggered at runtime, this action first marks a quest step complete for the tease-altar
 * contexts. It then resolves a target cutscene and plays it, unless the skip condition matches the
 * current save. For tease-altar contexts the target is the cutscene of the altar handler for the
 * branch stored in the owning cutscene's nightmare-return context. Otherwise it is looked up by
 * cutsceneId or taken from the assigned cutscene. isCutscenePlaying resolves the target the same
 * way each time it is read.
 */
using UnityEngine;

using ZaltaTia.Seasons;

namespace CinemaDirector {
  [CutsceneItem("Swing", "Play Seasons Cutscene", CutsceneItemGenre.GlobalItem)]
  public class PlaySeasonsCutscene : CinemaGlobalAction {
    public enum Context {
      None,
      TeaseAltar1,
      TeaseAltar2,
      TeaseAltar3,
      TeaseAltar4
    }

    [Tooltip("specific context that cannot be known before having a save game")]
    public Context context = Context.None;

    public bool useCutsceneId = false;

    [global::ZaltaTia.DependsOnNot("useCutsceneId")]
    public Cutscene cutscene;

    [global::ZaltaTia.DependsOn("useCutsceneId")]
    public CutsceneId cutsceneId;

    public QuestProgressEvaluator skipPlay;

    public override void Trigger() {
      if (!Application.isPlaying) {
        return;
      }

      // Progress is set before the skip check, so the quest step is marked even when playback is
      // skipped or no cutscene resolves.
      setQuestProgress();

      var cinemacutscene = getCutscene();
      if (cinemacutscene) {
        // This skip condition is only evaluated once a cutscene has been found.
        if (skipPlay.matchesCurrentSaveStrict) {
          return;
        }

        cinemacutscene.Play();
      }
    }

    public override void End() {
    }

    public bool isCutscenePlaying {
      get {
        ICutscene swingcutscene = getCutscene();
        if(swingcutscene == null) {
          return false;
        }
        return swingcutscene.isPlaying;
      }
    }

    void setQuestProgress() {
      switch(context) {
        case Context.TeaseAltar1:
        case Context.TeaseAltar2:
        case Context.TeaseAltar3:
        case Context.TeaseAltar4: {
          setTeaseAltarProgress();
          break;
        }
      }
    }

    Cutscene getCutscene() {
      switch(context) {
        case Context.TeaseAltar1:
        case Context.TeaseAltar2:
        case Context.TeaseAltar3:
        case Context.TeaseAltar4: {
          // The four tease-altar values return here without consulting useCutsceneId or cutscene.
          // Only TeaseAltar1 differs, by asking the handler lookup for the previous altar.
          return (Cutscene)getTeaseAltarCutscene();
        }
      }

      if(useCutsceneId) {
        return (Cutscene)CutsceneManager.getCutscene(cutsceneId);
      }
      return cutscene;
    }

    ICutscene getTeaseAltarCutscene() {
      // If the owning cutscene carries no NightmareReturnCutsceneContext, this yields null and
      // Trigger plays nothing.
      var nightmareContext = ((ICutscene)Cutscene).context as NightmareReturnCutsceneContext;
      if(nightmareContext == null) {
        return null;
      }

      var altarHandler = Manager.gameplay.getAltarTeaseHandler(
        nightmareContext.branchId, _previousAltar: context == Context.TeaseAltar1);

      if (!altarHandler) {
        return null;
      }

      return altarHandler.cutscene;
    }

    void setTeaseAltarProgress() {
      // This repeats the handler lookup from getTeaseAltarCutscene, so the quest completion lands
      // on the same handler whose cutscene is played.
      var nightmareContext = ((ICutscene)Cutscene).context as NightmareReturnCutsceneContext;
      if(nightmareContext == null) {
        return;
      }

      var altarHandler = Manager.gameplay.getAltarTeaseHandler(
        nightmareContext.branchId, _previousAltar: context == Context.TeaseAltar1);

      if (!altarHandler) {
        return;
      }

      altarHandler.setQuestCompleted();
    }
  }
}

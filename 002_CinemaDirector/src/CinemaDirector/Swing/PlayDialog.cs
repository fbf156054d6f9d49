/*
 * When triggered at runtime, this action plays the assigned dialog through the audio manager,
 * unless the skip condition matches the current save.
 */
using ZaltaTia.Seasons;
using UnityEngine;

namespace CinemaDirector.Swing {
  [CutsceneItem("Swing", "Play Dialog", CutsceneItemGenre.GlobalItem)]
  public class PlayDialog : CinemaGlobalAction {
    [UnityEngine.Tooltip("the dialog to play")]
    [global::ZaltaTia.Asset]
    [Dialog]
    public Dialog dialog;

    [UnityEngine.Tooltip("skip the dialog if the sheet exists and the condition match")]
    public QuestProgressEvaluator skipDialog;

    [Tooltip("Cutscene should really keep this to false. If true, the dialog will not be played right away but right after the current one.")]
    public bool stack;

    public override void Trigger() {
      if(!Application.isPlaying) {
        return;
      }

      if(skipDialog.matchesCurrentSaveStrict) {
        return;
      }

      ICutscene cutscene = Cutscene;
      // stack is passed through unchanged. The last argument is true only when the owning cutscene
      // exists and reports itself as skipable.
      Manager.audio.dialog.play(dialog, false,
        false, stack, cutscene != null && cutscene.isSkipable());
    }

    public override void End() {
    }
  }
}

/*
 * Holds a cutscene at a sync point until chosen conditions hold, then resumes it at a chosen time.
 * Trigger moves the point from Invalid to Started, which calls beginSync on the cutscene, caches
 * the dialog and cutscene items to watch, and starts a coroutine that checks every enabled
 * condition once per frame. When all of them pass and the frame delay has run out,
 * consumeSyncPoint moves to Ended, which calls endSync, and then sets the cutscene's running time
 * according to afterSync. End forces Ended directly without touching the running time, and every
 * state change is ignored outside play mode.
 */
using System;
using System.Collections;
using Swing;
using UnityEngine;
using ZaltaTia;
using ZaltaTia.Seasons;
using CinemaDirector;

using Manager = ZaltaTia.Seasons.Manager;

namespace CinemaDirector.Swing
{
    [CutsceneItem("Swing", "Sync Point", CutsceneItemGenre.GlobalItem)]
    public class SynchronizationPoint : CinemaGlobalAction
    {
        /// <summary>
        /// Floor on the release delay whenever a loading page is waited for; a smaller
        /// releaseFrameDelay is raised to this value on start.
        /// </summary>
        const int minFrameDelayWhenLoading = 5; 

        [Serializable]
        public struct WaitFor
        {
            public bool cutscenes;
            public bool dialogs;
            public bool dialogIndex;
            public DialogIndex dialogIndexInfo;
            public LoadPages loadingPage;
            public bool seasonChange;
            public bool gamepadInput;
            public bool forever;
            [Interface(typeof(ICutscomSyncPoint), ObjectRefType.SceneObject)]
            public MonoBehaviour m_customSyncPoint;
            /// <summary>
            /// Direct cast: an unassigned field gives null, which the coroutine treats as no custom
            /// condition, while a behaviour that doesn't implement the interface throws
            /// InvalidCastException.
            /// </summary>
            public ICutscomSyncPoint customSyncPoint { get { return (ICutscomSyncPoint) m_customSyncPoint; } }
        }

        [Serializable]
        public struct AfterSync
        {
            public enum ResumeMode
            {
                FromSyncStart,
                FromSyncEnd,
                FromSpecificTime
            }
            public ResumeMode resumeMode;
            /// <summary>
            /// Running time to jump to on release; read only in FromSpecificTime mode.
            /// </summary>
            public float time;
        }

        [Serializable]
        public struct DialogIndex
        {
            public PlayDialog item;
            /// <summary>
            /// The dialog keeps the point waiting while it plays and the dialog manager's current
            /// item id is below this value; once the dialog stops playing it no longer blocks.
            /// </summary>
            public int index;
        }

        [Tooltip("the number of frame the syncpoint should wait before releasing when condition are met")]
        public int releaseFrameDelay;

        /// <summary>
        /// Counts down once per frame on which every condition passes and is not reset when a
        /// condition fails, so passing frames need not be consecutive; with releaseFrameDelay 2 it
        /// goes 2, 1, 0 and the third passing frame releases.
        /// </summary>
        int releaseFrameDelayRemaning;

        public WaitFor waitFor;

        public AfterSync afterSync;

        enum SyncState
        {
            Invalid,
            Started,
            Ended,
        };

        /// <summary>
        /// Starts at Invalid, and Trigger only acts from Invalid, so once Ended this instance
        /// cannot start waiting again.
        /// </summary>
        SyncState syncState;

        private PlaySeasonsCutscene[] cutscenesCache;
        private PlayDialog[] dialogsCache;

        /// <summary>
        /// Gathers every PlayDialog and PlaySeasonsCutscene under the cutscene, only for the kinds
        /// being waited for; the coroutine reads each cache only under the same flag.
        /// </summary>
        private void buildCache()
        {
            if (!Application.isPlaying)
                return;

            if (waitFor.dialogs)
            {
                dialogsCache = Cutscene.GetComponentsInChildren<PlayDialog>();
            }

            if (waitFor.cutscenes)
            {
                cutscenesCache = Cutscene.GetComponentsInChildren<PlaySeasonsCutscene>();
            }
        }

        private void goToState(SyncState _syncState)
        {
            if (!Application.isPlaying)
                return;

            // Repeat requests for the current state are dropped, so beginSync and endSync each run
            // at most once per transition.
            if (_syncState == syncState)
                return;

            Cutscene cutscene = Cutscene;
            if (cutscene == null)
                return;

            syncState = _syncState;

            switch (syncState)
            {
                case SyncState.Started:

                    releaseFrameDelayRemaning = releaseFrameDelay;
                    if (waitFor.loadingPage && releaseFrameDelayRemaning < minFrameDelayWhenLoading)
                        releaseFrameDelayRemaning = minFrameDelayWhenLoading;

                    buildCache();
                    cutscene.beginSync();

                    // Snaps the running time to this item's Firetime on start; consumeSyncPoint
                    // may set it again on release.
                    if (afterSync.resumeMode == AfterSync.ResumeMode.FromSyncStart)
                        Cutscene.RunningTime = Firetime;

                    // Started last, after the caches are built, because its checks read them.
                    StartCoroutine(waitForEndSyncPointCoroutine());
                    break;
                case SyncState.Ended:
                    cutscene.endSync();

                    break;
            }
        }

        public override void Trigger() 
        {
            if (syncState != SyncState.Invalid)
                return;

            goToState(SyncState.Started);
        }

        /// <summary>
        /// Ends the wait without the running-time change that consumeSyncPoint applies; the
        /// coroutine exits at its next loop check.
        /// </summary>
        public override void End() 
        {
            goToState(SyncState.Ended);
        }

        IEnumerator waitForEndSyncPointCoroutine()
        {
            while (syncState != SyncState.Ended)
            {
                bool dialogDone = true;

                bool cutsceneDone = true;
                bool loadingDone = true;
                bool seasonChangeDone = true;
                bool gamepadInputDone = true;
                bool customDone = true;

                if (waitFor.dialogs)
                {
                    for (int i=0 ; i < dialogsCache.Length ; i++)
                    {
                        PlayDialog di = dialogsCache[i];

                        // Only dialogs firing strictly before this sync point block; one with the
                        // same Firetime or later is ignored.
                        if (di.Firetime < Firetime && Manager.audio.dialog.isDialogPlaying(di.dialog))
                        {
                            dialogDone = false; break;
                        }
                    }
                }

                if (waitFor.dialogIndex)
                {
                    PlayDialog di = waitFor.dialogIndexInfo.item;
                    if (di != null && di.dialog != null)
                    {
                        if (Manager.audio.dialog.isDialogPlaying(di.dialog))
                        {
                            if (Manager.audio.dialog.dialogItemId < waitFor.dialogIndexInfo.index)
                                dialogDone = false;
                        }
                    }
                }

                if (waitFor.cutscenes)
                {
                    for (int i=0 ; i < cutscenesCache.Length ; i++)
                    {
                        PlaySeasonsCutscene playCutscene = cutscenesCache[i];

                        if (playCutscene.Firetime < Firetime && playCutscene.isCutscenePlaying)
                        {
                            cutsceneDone = false; break;
                        }
                    }
                }

                if (waitFor.loadingPage && !waitFor.loadingPage.allResourceLoaded())
                {
                    loadingDone = false;
                }

                if (waitFor.seasonChange && Manager.seasons.isTransitioning)
                {
                    seasonChangeDone = false;
                }

                // Sampled only when the coroutine runs each frame, so release needs a press
                // registered on one of those checked frames.
                if (waitFor.gamepadInput && !Manager.gamepad.buttonA.WasPressed)
                {
                    gamepadInputDone = false;
                }

                if (waitFor.customSyncPoint != null)
                {
                    customDone = waitFor.customSyncPoint.complete();
                }

                // forever keeps the point waiting until End is called from outside.
                if (!waitFor.forever && dialogDone && cutsceneDone && loadingDone && seasonChangeDone && gamepadInputDone && customDone)
                {
                    if (releaseFrameDelayRemaning <= 0)
                        consumeSyncPoint();

                    // Also runs on the releasing frame; the state is already Ended there, so the
                    // loop exits after the yield.
                    releaseFrameDelayRemaning--;
                }

                yield return Wait.forNextFrame;
            }
        }

        void consumeSyncPoint()
        {
            // endSync is called before the running time is changed.
            goToState(SyncState.Ended);

            //
            // Modify the running time
            //
            Cutscene cutscene = Cutscene;
            switch (afterSync.resumeMode)
            {
                case AfterSync.ResumeMode.FromSyncStart:
                    cutscene.RunningTime = Firetime;
                    break;
                case AfterSync.ResumeMode.FromSyncEnd:
                    cutscene.RunningTime = EndTime;
                    break;
                case AfterSync.ResumeMode.FromSpecificTime:
                    cutscene.RunningTime = afterSync.time;
                    break;
            }
        }
    }
}

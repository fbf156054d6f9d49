#undef ENABLE_ASSERT
#undef ENABLE_TEST_EXCEPTION

//@generated

using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using Swing;
using ZaltaTia;
using Boomlagoon.Json;


namespace ZaltaTia.Seasons
{
    public abstract class LocustRing : ZaltaTia.BaseMonoBehaviour,
                                       IEventListener<TriggerData>,
                                       IEventListener<LocustRingMoveEvent>,
                                       IArchiveClient
    {
        //// PersistentData_Type begin ////
        internal struct PersistentData
        {
            public int slotActivatedBitField;
            public bool cicadaRevealed;
            public bool spiritRevealed;
            public bool locustFollowingPlayer;
            public bool tutorialPathDone;
            public JsonObject toJson()
            {
                return new JsonObject()
                {
                    { "__type", "LocustRing_PersistentData" },
                    { "slotActivatedBitField", slotActivatedBitField },
                    { "cicadaRevealed", cicadaRevealed },
                    { "spiritRevealed", spiritRevealed },
                    { "locustFollowingPlayer", locustFollowingPlayer },
                    { "tutorialPathDone", tutorialPathDone },
                };
            }
            public void fromJson(JsonObject _json)
            {
                JsonValue value;
                if (_json.TryGetValue("slotActivatedBitField", out value))
                {
                    slotActivatedBitField = value;
                }
                if (_json.TryGetValue("cicadaRevealed", out value))
                {
                    cicadaRevealed = value;
                }
                if (_json.TryGetValue("spiritRevealed", out value))
                {
                    spiritRevealed = value;
                }
                if (_json.TryGetValue("locustFollowingPlayer", out value))
                {
                    locustFollowingPlayer = value;
                }
                if (_json.TryGetValue("tutorialPathDone", out value))
                {
                    tutorialPathDone = value;
                }
            }
            public static implicit operator JsonValue(PersistentData value)
            {
                return new JsonValue(value.toJson());
            }
            public static implicit operator PersistentData(JsonValue value)
            {
                var p = new PersistentData();
                p.fromJson(value.Object);
                return p;
            }
        }
        //// PersistentData_Type end ////

        //// Archive_Type begin ////
        private class Archive : PersistentArchive<PersistentData>
        {
            public Archive() : base()
            {
            }
        }
        //// Archive_Type end ////

        private readonly Archive archive = new Archive();
        BaseArchive IArchiveClient.archive { get { return archive; } }
        void readArchive()
        {
            if (!archive.hasPersistent)
            {
                return;
            }
            slotActivatedBitField = archive.persistent.slotActivatedBitField;
            cicadaRevealed = archive.persistent.cicadaRevealed;
            spiritRevealed = archive.persistent.spiritRevealed;
            tutorialPathDone = archive.persistent.tutorialPathDone;
            locustFollowingPlayer = archive.persistent.locustFollowingPlayer;
        }

        void writeArchive()
        {
            archive.persistent = new PersistentData()
            {
                slotActivatedBitField = slotActivatedBitField,
                cicadaRevealed = cicadaRevealed,
                spiritRevealed = spiritRevealed,
                tutorialPathDone = tutorialPathDone,
                locustFollowingPlayer = locustFollowingPlayer,
            };
        }

        public float rotationTime = 3.0f;

        [Header("Progression")]
        public QuestProgressEvaluator revealOrbitingLinkedLocust;
        public QuestProgressEvaluator hideOrbitingLinkedLocust;
        [Header("LD")]
        public float slotDistanceOffset;
        public int[] slotAlreadyActivated;
        [DependsOn("isTriggerringSoundscape")]
        public SoundscapeFadeTrigger.TriggerSoundscapeId[] soundScapeTriggerId = new SoundscapeFadeTrigger.TriggerSoundscapeId[6];
        [Tooltip("The note played when a locust pass in a given position on the ring")]
               public FeedbackController[] slotMelodyNotes;
        public bool isTriggerringSoundscape;
        int nbLocustOnRing = 0;
        [Asset][SerializeField][Header("internal")] Locust locustPrefab;
        [SerializeField]FeedbackPlayer feedbackPlayer;
        [SerializeField] private BoxCameraSubject subject;

        public CinematicPath path => m_path;

        [SerializeField]
        [FormerlySerializedAs("path")]
        protected CinematicPath m_path;

        [SerializeField]LocustSlot[] slots;
        int slotActivatedBitField;
        bool cicadaRevealed;
        bool spiritRevealed;
        bool tutorialPathDone;
        bool locustFollowingPlayer;
        public CinematicPath pathToFirstPuzzle;

        public WindStoneCicada windstone;

        bool framed = false;
       
        IEnumerator frameLocustenteringInRing()
        {
            PlayerController player = Manager.main.player;
            Manager.ui.fade.fadeOut(1.0f, true, null, false, UIFadeEffect.Type.BlackFade);
            while (Manager.ui.fade.fading)
            {
                yield return Wait.forNextFrame;
            }
            subject.inDuration = 1f;
            Manager.camera.register(subject);
            yield return Wait.forSeconds((subject.inDuration*0.7f));

            Manager.ui.fade.fadeIn(1.0f, true, null, false, UIFadeEffect.Type.BlackFade);
            while (Manager.ui.fade.fading)
            {
                yield return Wait.forNextFrame;
            }

            yield return Wait.forSeconds(0.5f);
            framed = true;
            makeWaitingLocustReachSlot();

            while (isAnyLocustWaitingToReachSlot)
            {
                yield return Wait.forNextFrame;
            }

            yield return Wait.forSeconds(0.5f);

            if (allSlotsFull)
            {
                while (!LocustManager.cicada.isVisible)
                {
                    yield return Wait.forNextFrame;
                }

                yield return Wait.forSeconds(4f);
            }

            framed = false;
       

            Manager.ui.fade.fadeOut(1.0f, true, null, false, UIFadeEffect.Type.BlackFade);
            while (Manager.ui.fade.fading)
            {
                yield return Wait.forNextFrame;
            }
            subject.outDuration = 1f;
            Manager.camera.unregister(subject);
            yield return Wait.forSeconds((subject.outDuration * 0.7f));

            player.ai.giveControlBack();

            Manager.ui.fade.fadeIn(1.0f, true, null, false, UIFadeEffect.Type.BlackFade);
            while (Manager.ui.fade.fading)
            {
                yield return Wait.forNextFrame;
            }
        }

        public bool slotExists(int _index)
        {
            if (_index >= slots.Length || _index < 0)
            {
                return false;
            }
            return true;
        }

        public bool isSlotActive(int _index)
        {
            if (_index >= slots.Length)
            {
                return false;
            }
            return !slots[_index].empty;
        }

        public LocustSlot getSlot(int _index)
        {
            return slots[_index];
        }

        bool allBitFieldSlotsFull
        {
            get
            {
                for (int i = 0; i < slots.Length; ++i)
                {
                    if (!slotActivatedBitField.hasFlag(1 << i))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        bool allSlotsFull
        {
            get
            {
                foreach (var s in slots)
                {
                    if (s.empty)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        bool allLocustLinked()
        {
            int count = 0;
            foreach (var s in slots)
            {
                if (!s.empty && s.locust.linked)
                {
                    ++count;
                }
            }
            return count >= slots.Length - 1; // the one at ends doesn'T have to be linked
        }

        protected override void OnEnable()
        {
            dummy_OnEnable();
            LocustManager.register(this);
        }

        protected override void OnDisable()
        {
            dummy_OnDisable();
            LocustManager.unregister(this);
        }

        protected override void Start()
        {
            dummy_Start();

            readArchive();

            bool hideVisual = hideOrbitingLinkedLocust.targetProgress
                              && hideOrbitingLinkedLocust.matchesCurrentSave;

            bool revealVisualLocust = !hideVisual && revealOrbitingLinkedLocust.targetProgress
                                      && revealOrbitingLinkedLocust.matchesCurrentSave;

            bool needRestore = false;
            if (!cicadaRevealed)
            {
                if (hideVisual || revealVisualLocust)
                {
                    cicadaRevealed = true;
                    spiritRevealed = true;

                    needRestore = true;
                }
            }

            if (revealVisualLocust)
            {
                if (!allBitFieldSlotsFull)
                {
                    for (int i = 0; i < slots.Length; ++i)
                    {
                        slotActivatedBitField = slotActivatedBitField.setFlag(1 << i);
                    }
                    spiritRevealed = true;

                    needRestore = true;
                }
            }

            if (needRestore)
            {
                writeArchive();
            }

            if (cicadaRevealed)
            {
                revealCicada(true);
            }

            if (!hideVisual)
            {
                for (int i = 0; i < slotAlreadyActivated.Length; i++)
                {
                    var slotInd = slotAlreadyActivated[i];
                    slotActivatedBitField = slotActivatedBitField.setFlag(1 << slotInd);
                }

                for (int i = 0; i < slots.Length; ++i)
                {
                    if (((1 << i) & slotActivatedBitField) > 0)
                    {
                        var s = slots[i];
                        s.instantiate(locustPrefab, this.transform.parent);
                        ++nbLocustOnRing;

                       
                    }
                }
                checkLocustLink();

                if (isTriggerringSoundscape && nbLocustOnRing >0)
                {
                        SoundscapeFadeTrigger.onTriggerEvent(soundScapeTriggerId[nbLocustOnRing-1]);
                }
            }

            computeSlotPosOnPath();
            delayCall(Wait.forEndOfFrame, startMovingCheckRestore);
        }

        void computeSlotPosOnPath()
        {
            foreach(var s in slots)
            {
                s.distOnPath = path.getClosestDistance(s.transform.position2d());
            }
        }

        private void checkLocustLink()
        {
            if (!allBitFieldSlotsFull)
            {
                return;
            }

            if (revealOrbitingLinkedLocust.targetProgress
                && !revealOrbitingLinkedLocust.matchesCurrentSave)
            {
                return;
            }

            if (hideOrbitingLinkedLocust.targetProgress
                && hideOrbitingLinkedLocust.matchesCurrentSave)
            {
                return;
            }

            for (int i = 0; i < (slots.Length - 1); ++i)
            {
                Locust l = slots[i].locust;
                Locust nextL = slots[i + 1].locust;
                if (!nextL.linked)
                {
                    nextL.attachTo(l);
                }
            }
        }

        void startMovingCheckRestore()
        {
            startMoving(true);
        }

        void startMoving()
        {
            startMoving(false);
        }

        void startMoving(bool _checkRestore)
        {
            Checkpoint cp = CheckpointManager.getLastCheckpoint();

            if (_checkRestore && locustFollowingPlayer
                && cp != null
                && cp.regionId == RegionId.D2)
            {
                onEvent(EventContext.TeleportNearLastCheckpoint);
            }
            else
            {
                LocustRingMoveEvent evt = new LocustRingMoveEvent();
                evt.sender = this;
                evt.ring = this;
                evt.state = LocustRingMoveEvent.State.StartMoving;
                sendSlotEvent(evt);
            }
        }

        void stopMoving()
        {
            LocustRingMoveEvent evt = new LocustRingMoveEvent();
            evt.sender = this;
            evt.ring = this;
            evt.state = LocustRingMoveEvent.State.StopMoving;
            sendSlotEvent(evt);
        }

        readonly List<Locust> locustWaitingToReachSlot = new List<Locust>();

        void makeWaitingLocustReachSlot()
        {
            if (!framed)
            {
                return;
            }
            foreach (var l in locustWaitingToReachSlot)
            {
                l.gameObject.sendEvent(new ReachSlotEvent()
                {
                    sender = this
                });
            }
        }

        void checkWaitingLocust()
        {
            if (isAnyLocustWaitingToReachSlot)
            {
                makeWaitingLocustReachSlot();
            }
        }

        bool isAnyLocustWaitingToReachSlot
        {
            get
            {
                return locustWaitingToReachSlot.Count > 0;
            }
        }

        bool isAnyLocustMovingAroundCicada
        {
            get
            {
                foreach (var s in slots)
                {
                    if (s.locust && s.locust.isMovingAroundCicada())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        void sendSlotEvent(EventData _event)
        {
            foreach (var s in slots)
            {
                if (s.locust)
                {
                    s.locust.gameObject.sendEvent(_event);
                }
            }
        }

        internal void onLocustReachSlot(Locust _locust)
        {
            float dist = path.getClosestDistance(slots[_locust.locustRingSlotIndex].transform.position2d());
            dist += Time.time * _locust.getAroundCircadaSpeed();
            dist %= path.ribbon.totalClosedLength;
            var pos = path.getWorldPos2dAtDistance(dist);
            slots[_locust.locustRingSlotIndex].instantiate(locustPrefab, transform.parent, pos);
            slotActivatedBitField = slotActivatedBitField.setFlag(1 << _locust.locustRingSlotIndex);
            locustWaitingToReachSlot.Remove(_locust);

            ++nbLocustOnRing;
            if (isTriggerringSoundscape)
            {
                SoundscapeFadeTrigger.onTriggerEvent(soundScapeTriggerId[nbLocustOnRing - 1]);
               
            }

            if (!isAnyLocustWaitingToReachSlot)
            {
                delayCall(Wait.forEndOfFrame, startMoving);
            }
            writeArchive();
            if (allSlotsFull)
            {
                revealCicada(false);
            }
        }

        void revealCicada(bool _instant = false)
        {
            cicadaRevealed = true;
            LocustManager.cicada.onReveal(_instant);
            writeArchive();
        }

        void revealSpirit()
        {
            spiritRevealed = true;
            LocustManager.cicada.onGrantSeasonSpirit();
            QuestManager.setCompleted(Quest.BranchGuardian, BranchId.D);
            writeArchive();
        }

        internal void playNote(int _index)
        {
            feedbackPlayer.play(slotMelodyNotes[_index]);
        }

        internal void requestStop(Locust _locust)
        {
            locustWaitingToReachSlot.Add(_locust);
            StartCoroutine(frameLocustenteringInRing());
            makeWaitingLocustReachSlot();
        }
    

    void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            if (_data.state != TriggerData.State.Enter)
            {
                return;
            }
            onEvent(EventContext.TriggerData);
        }

        enum EventContext
        {
            TriggerData,
            TeleportNearLastCheckpoint,
            LocustRingMoveEvent
        }

        void onEvent(EventContext _context)
        {
            if (!allSlotsFull)
            {
                return;
            }

            if (cicadaRevealed && !spiritRevealed)
            {
                revealSpirit();
                return;
            }

            checkLocustLink();
            if (!allLocustLinked())
            {
                return;
            }

            if (windstone.repaired)
            {
                return;
            }

            if(slots[0].locust.isInFlockSymbolState())
            {
                return;
            }

            switch (_context)
            {
                case EventContext.LocustRingMoveEvent:
                    {
                        if (slots[0].locust.isMovingAlongPathInfrontOfPlayer())
                        {
                            tutorialPathDone = true;
                            writeArchive();
                            //start sequence here for locust that arrives in front of player
                            Locust firstL = slots[0].locust;
                            firstL.enterFlockSymbolState(slots[1].locust, null);
                        }
                    }
                    break;
                case EventContext.TeleportNearLastCheckpoint:
                case EventContext.TriggerData:
                    {
                        bool doTeleport = _context == EventContext.TeleportNearLastCheckpoint;

                        Checkpoint cp = CheckpointManager.getLastCheckpoint();
                        Vector2 pos = cp.transform.position2d() + new Vector2(0, 2f);
                        Vector2 dir = cp.facingRight ? Vector2.left : Vector2.right;

                        for (int i = 0; i < slots.Length; ++i)
                        {
                            var l = slots[i].locust;
                            l.setAllowCancelAttachOnDistance(false);

                            if (doTeleport)
                            {
                                l.transform.position2d(pos);
                                pos += dir * 2.5f;
                            }
                            if (i == 0)
                            {
                                l.enterIdleState();
                                l.setMovingInFrontOfPlayerParam(15, 20);
                                if (!tutorialPathDone)
                                {
                                    FollowPathEvent fb = new FollowPathEvent();
                                    fb.mode = FollowPathEvent.Mode.MoveInFrontOfPlayer;
                                    fb.path = pathToFirstPuzzle;

                                    l.gameObject.sendEvent(fb);
                                }
                                else
                                {
                                    l.enterFlockSymbolState(slots[1].locust, null);
                                }
                            }
                            else
                            {
                                Locust prev = i > 0 ? slots[i - 1].locust : null;
                                Locust next = i < (slots.Length - 1) ? slots[i + 1].locust : null;
                                l.enterFlockSymbolState(next, prev);
                            }
                        }
                    }
                    break;
            }
        }

        void IEventListener<LocustRingMoveEvent>.onEvent(LocustRingMoveEvent _event)
        {
            if (_event.state != LocustRingMoveEvent.State.FollowPlayer)
            {
                return;
            }
            onEvent(EventContext.LocustRingMoveEvent);
        }

        internal void onLocustFollowPlayer(Locust _owner)
        {
            locustFollowingPlayer = true;
            writeArchive();
        }

        internal void onLocustUnfollowPlayer(Locust _owner)
        {
            locustFollowingPlayer = false;
            writeArchive();
        }
    }
}

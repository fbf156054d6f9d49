/*
 * Serves as the base for scripted eel sequences. It receives EelSituationStepEvent, runs steps
 * only in strict order through the subclass hooks, and stores the next expected step and a
 * triggerable flag in a persistent archive. On Start it hides every child eel part and vortex
 * instantly, then replays the saved steps with instant set to true. Once the player has the Spirit
 * power, it permanently deactivates all its parts and vortices. Every enabled situation can also
 * be deactivated together through the static registry.
 */
using Boomlagoon.Json;
using Swing;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{

public abstract class EelVortexSituationBase : BaseMonoBehaviour
    , IEventListener<EelSituationStepEvent>
    , IArchiveClient
{
    //=================================================================================
    internal struct ArchiveState
    {
        public int stepToTrigger;
        public bool isTriggerable;

        /// <summary>
        /// The "__type" entry tags the stored object, alongside the two fields.
        /// </summary>
        public JsonObject toJson()
        {
            return new JsonObject
            {
                { "__type", "EelVortexSituationBase_ArchiveState" },
                { "stepToTrigger", stepToTrigger },
                { "isTriggerable", isTriggerable }
            };
        }

        public void fromJson(JsonObject _json)
        {
            JsonValue temp;
            if (_json.TryGetValue("stepToTrigger", out temp))
            {
                stepToTrigger = (int)temp;
            }
            if (_json.TryGetValue("isTriggerable", out temp))
            {
                isTriggerable = (bool)temp;
            }
        }

        public static implicit operator JsonValue(ArchiveState value)
        {
            return new JsonValue(value.toJson());
        }

        public static implicit operator ArchiveState(JsonValue value)
        {
            // Keys missing from the JSON keep their default values: stepToTrigger 0 and
            // isTriggerable false.
            ArchiveState v = default(ArchiveState);
            v.fromJson(value.Object);
            return v;
        }
    }

    //=================================================================================
    private class Archive : PersistentArchive<ArchiveState>
    { }

    /// <summary>
    /// Index of the only step the next normal event may run.
    /// </summary>
    private int stepToTrigger = 0;
    private readonly Archive archive = new Archive();

    /// <summary>
    /// Set to false by deactivateAll. This blocks later events and the replay of saved steps.
    /// </summary>
    private bool isTriggerable = true;

    private readonly List<EelPart> eelParts = new List<EelPart>();
    private readonly List<EelVortex> eelVortex = new List<EelVortex>();

    //=================================================================================
    private static readonly List<EelVortexSituationBase> situations = new List<EelVortexSituationBase>();
    public static void deactivateAllSituations()
    {
        foreach(var situation in situations)
        {
            situation.deactivateAll();
        }
    }

    BaseArchive IArchiveClient.archive
    {
        get { return archive; }
    }

    //========================================================
    private void writeArchive()
    {
        // Captures both fields together, so a saved state always pairs a step with its triggerable
        // flag.
        archive.persistent = new ArchiveState { stepToTrigger = stepToTrigger, isTriggerable = isTriggerable };
    }

    protected override void Start()
    {
        base.Start();
        initState();
    }

    private void initState()
    {
        // Hiding first gives the replay a known starting point.
        hideAll();

        if (archive.hasPersistent)
        {
            ArchiveState persist = archive.persistent;
            stepToTrigger = persist.stepToTrigger;
            isTriggerable = persist.isTriggerable;

            if (isTriggerable)
            {
                // Replays each completed step instantly. For example, a saved step of 2 replays
                // steps 0 and 1.
                for (int i = 0; i < persist.stepToTrigger; ++i)
                {
                    onTriggerStep(i, true);
                }
            }
        }
    }

    //========================================================
    void IEventListener<EelSituationStepEvent>.onEvent(EelSituationStepEvent _data)
    {
        if (!isTriggerable)
        {
            return;
        }

        // Reset requests skip the order check. When the subclass accepts one, the next step
        // becomes the requested one.
        if (_data.isReset)
        {
            if (onTriggerResetToStep(_data.step))
            {
                stepToTrigger = _data.step;
                writeArchive();
            }
            return;
        }

        // Only the exact next step runs. For example, with stepToTrigger 1, an event for step 0 or
        // 2 is ignored.
        if (_data.step != stepToTrigger)
        {
            return;
        }

        // Advances and saves only when the subclass accepts the step.
        if (onTriggerStep(_data.step, false))
        {
            stepToTrigger++;
            writeArchive();
        }
    }
    
    //========================================================
    protected override void Awake()
    {
        base.Awake();
        // Parts and vortices are collected in Awake, so the lists are filled before Start calls
        // hideAll.
        GetComponentsInChildren(eelParts);
        GetComponentsInChildren(eelVortex);
    }

    //========================================================
    protected override void OnEnable()
    {
        base.OnEnable();
        situations.addOnce(this);
    }

    //========================================================
    protected override void OnDisable()
    {
        base.OnDisable();
        situations.Remove(this);
    }

    //========================================================
    private bool checkDeactivateAllSituations = true;

    protected override void Update()
    {
        base.Update();

        if (checkDeactivateAllSituations && Manager.main.player.hasPower(PlayerController.Power.Spirit))
        {
            checkDeactivateAllSituations = false;
            deactivateAll();
        }
    }

    //========================================================
    protected void hideAll()
    {
        // Instant hides and closes skip the coroutines, animations and feedback sounds.
        foreach (var eel in eelParts)
        {
            eel.hide(true);
        }

        foreach (var vortex in eelVortex)
        {
            vortex.close(true);
        }
    }

    protected void deactivateAll()
    {
        // The triggerable flag is saved before objects are disabled, so a reload stays inert.
        isTriggerable = false;
        writeArchive();

        foreach (var eel in eelParts)
        {
            eel.gameObject.SetActive(false);
        }

        foreach (var vortex in eelVortex)
        {
            // Closes each vortex instantly before disabling it, so it turns off in its closed
            // state.
            vortex.close(true);
            vortex.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Return true to accept the step. Accepting lets a normal step advance stepToTrigger and lets
    /// a reset set it.
    /// </summary>
    protected abstract bool onTriggerStep(int _triggerStep, bool _instant);
    protected abstract bool onTriggerResetToStep(int _triggerStep);
}

}

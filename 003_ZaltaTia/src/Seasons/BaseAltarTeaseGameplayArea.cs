/*
 * Registers an altar tease area with the gameplay manager while enabled and records the
 * altar-revealed quest for its branch. On Start, when that quest is already done, it plays the
 * skip cutscene instead of leaving the tease to play.
 */
namespace ZaltaTia.Seasons
{
    using UnityEngine;

    abstract public class BaseAltarTeaseGameplayArea : BaseMonoBehaviour
    {
        public BranchId branchId;

        [Interface(typeof(ICutscene))]
        public MonoBehaviour m_cutscene;
        [Interface(typeof(ICutscene))]
        public MonoBehaviour m_skipCutscene;

        protected override void OnEnable()
        {
            base.dummy_OnEnable();
            Manager.gameplay.register(this);
        }

        protected override void OnDisable()
        {
            base.dummy_OnDisable();
            Manager.gameplay.unregister(this);
        }

        protected override void Start()
        {
            base.dummy_Start();
            // The quest branch is derived from branchId through altarToNightmare, the same mapping
            // setQuestCompleted uses, so both read and write the same entry.
            if (skipCutscene != null && GameSave.current.isCompleted(Quest.BranchAltarRevealed, QuestManager.altarToNightmare(branchId)))
                skipCutscene.play();
        }

        public ICutscene cutscene { get { return (ICutscene)m_cutscene; } }
        public ICutscene skipCutscene { get { return (ICutscene)m_skipCutscene; } }

        public void setQuestCompleted()
        {
            QuestManager.setCompleted(Quest.BranchAltarRevealed, QuestManager.altarToNightmare(branchId));
        }
    }
}

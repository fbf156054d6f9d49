/*
 * Eel variant of the wind stone, which reveals the stone through mask objects. While not repaired,
 * it listens to a multi-level water body and counts a repair step each time the water reaches its
 * top level. Each repair step with index 0 to 2 shows the matching stone mask. Skip contexts show
 * all masks and the final mask. Scratch and archive start with only the idle mask, and it
 * unregisters from the water body when destroyed.
 */
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class WindStoneEel : BaseWindStone, IEventListener<WaterbodyLevelChangedEvent>
    {
        /// <summary>
        /// Returns BranchId.C, which doWindReleaseSequence records as completed.
        /// </summary>
        protected override BranchId branchId
        {
            get
            {
                return BranchId.C;
            }
        }

        [HeaderAttribute("LD Specific")]
        public Transform revealMaskRoot;
        public WaterbodyMultiLevel waterLevelRevealStone;
        public GameObject[] stoneRevealMasks;
        public GameObject idleRevealMask;
        public GameObject finalRevealMask;
        public bool debugRevealAllStoneAtOnce = false;

        #region init
        protected override void onInitFromContext(InitContext _context)
        {
            base.onInitFromContext(_context);
            switch (_context)
            {
                case InitContext.Scratch:
                case InitContext.Archive:
                {
                    foreach (GameObject maskObj in this.stoneRevealMasks)
                    {
                        maskObj.SetActive(false);
                    }

                    this.idleRevealMask.SetActive(true);
                    this.finalRevealMask.SetActive(false);
                }
                break;
                case InitContext.SkipToComplete:
                case InitContext.SkipToNightmareDone:
                {
                    foreach (GameObject maskObj in this.stoneRevealMasks)
                    {
                        maskObj.SetActive(true);
                    }

                    this.idleRevealMask.SetActive(false);
                    this.finalRevealMask.SetActive(true);
                }
                break;
            }

            // Checked after the base init, so skip contexts, which set repaired, never register
            // for water level events.
            if (!repaired)
            {
                waterLevelRevealStone.registerLevelChangedEvent(this.gameObject);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (waterLevelRevealStone)
            {
                waterLevelRevealStone.unregisterLevelChangedEvent(this.gameObject);
            }
        }
        #endregion
        
        #region repair
        protected override void repairStep(int _index)
        {
            base.repairStep(_index);

            switch (_index)
            {
                case 0:
                case 1:
                case 2:
                    {
                        // Runs even when the base returned early because the stone was repaired.
                        // stoneRevealMasks needs at least _index + 1 entries.
                        this.stoneRevealMasks[_index].SetActive(true);
                    }
                    break;
            }
        }
        #endregion

        #region waterlevel
        void IEventListener<WaterbodyLevelChangedEvent>.onEvent(WaterbodyLevelChangedEvent _data)
        {
            if (this.repaired)
                return;

            // Only reaching levelMax counts. Each such event repeats step 0, so with
            // repairStepCount 3 three separate top-level events are needed.
            if (_data.levelMax == _data.levelNew)
            {
                repairStep(0);
            }
        }
        #endregion

        #region debug
        /// <summary>
        /// Repairs the given index first, then the other two in order, two seconds apart. For
        /// example, index 1 runs steps 1, 0 and then 2.
        /// </summary>
        private IEnumerator debugRevealAllStoneAtOnceCoroutine(int _index)
        {
            this.repairStep(_index);
            yield return Wait.forSeconds(2.0f);

            for (int i = 0; i < 3; ++i)
            {
                if (i == _index)
                {
                    continue;
                }

                this.repairStep(i);
                yield return Wait.forSeconds(2.0f);
            }
        }



        #endregion
    }
}

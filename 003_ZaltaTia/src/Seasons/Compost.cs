using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Ground a crawler of the matching power seeds. A crawler entering the compost's trigger gets
    /// a CompostEvent; the compost accepts its SeedQueryEvent while something in its children is
    /// still unseeded, and seeds it all on the SeedEvent.
    /// </summary>
    public abstract class Compost : BaseMonoBehaviour, IEventListener<TriggerData>, IEventListener<SeedQueryEvent>, IEventListener<SeedEvent>
    {
        public enum Type
        {
            Pine,
            Mushroom
        }

        public Type type;
        public FeedbackPlayer feedbackPlayer;

        private ICompostSeedable[] seedables;

        protected override void Awake()
        {
            base.Awake();
            seedables = GetComponentsInChildren<ICompostSeedable>(true);
        }

        private bool isSeeded
        {
            get
            {
                foreach (var seedable in seedables)
                {
                    if (!seedable.isSeeded)
                        return false;
                }
                return true;
            }
        }

        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            if (_data.state != TriggerData.State.Enter || !_data.activator || isSeeded)
                return;

            _data.activator.sendEvent(new CompostEvent { sender = this, type = type });
        }

        void IEventListener<SeedQueryEvent>.onEvent(SeedQueryEvent _data)
        {
            if (!isSeeded)
                _data.takeQuery();
        }

        void IEventListener<SeedEvent>.onEvent(SeedEvent _data)
        {
            foreach (var seedable in seedables)
            {
                if (!seedable.isSeeded)
                    seedable.seed(this);
            }
        }
    }
}

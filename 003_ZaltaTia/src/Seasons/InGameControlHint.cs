using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// On-screen hint showing the control of one action; one child object per hint type.
    /// Validating plays the outro and destroys the hint once it is done.
    /// </summary>
    public abstract class InGameControlHint : BaseMonoBehaviour
    {
        [System.Serializable]
        public struct HintObject
        {
            public HintType type;
            public GameObject gameObject;
        }

        public RectTransform root;
        public HintObject[] hints = new HintObject[0];
        public Animator animator;
        public float validateDuration = 1f;

        public HintType currentType { get; private set; }

        public void doHint(HintType _type)
        {
            currentType = _type;
            foreach (var hint in hints)
            {
                if (hint.gameObject)
                    hint.gameObject.SetActive(hint.type == _type);
            }
            if (animator)
                animator.SetTrigger("show");
        }

        public void validateHint()
        {
            if (animator)
                animator.SetTrigger("validate");
            Destroy(root ? root.gameObject : gameObject, validateDuration);
        }

        public void clear()
        {
            Destroy(root ? root.gameObject : gameObject);
        }
    }
}

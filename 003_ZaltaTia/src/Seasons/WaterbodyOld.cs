/*
 * Switches a body of water between liquid and frozen forms as seasons change. The component
 * registers with the season manager while enabled and sets its form from the current season in
 * Start. On a transition into or out of winter, it runs a coroutine that moves solidLiquidFactor
 * between 0 and 1 over the manager's transition time. Every assignment of that factor updates
 * which renderers are shown and the solid renderers' _AppearFactor, and once no transition is
 * running, it also sets the collider's game material.
 */
using System.Collections;
using UnityEngine;
using Swing;
using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	using Ribbon = Swing.Geometry.Ribbon;

	public abstract class WaterbodyOld : BaseMonoBehaviour,
        ISeasonTransitionStartListener
    {
		#region params

		public bool reflection = true;

        public RibbonCollider collider;
        public Renderer[] liquidRenderers;
        public Renderer[] solidRenderers;
        public Ribbon ribbon;
        public Angle angle;

        public GameMaterial iceGameMaterial;
        public GameMaterial waterGameMaterial;

        #endregion

        #region internal value

        private float solidLiquidLerpValue;
        /// <summary>
        /// The private setter applies the value immediately, so every assignment, including each
        /// coroutine step, refreshes the renderers and material.
        /// </summary>
        public float solidLiquidFactor
        {
            get
            {
                return solidLiquidLerpValue;
            }

            private set
            {
                solidLiquidLerpValue = value;

                applySolidLiquidFactor();
            }
        }

        private Coroutine transitionCoroutine;
        private bool transitioning;

        #endregion

        #region MonoBehaviour

        protected override void Start()
        {
			base.Start();

			initSolidLiquidFactor();
            applyReflection();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            registerCallback();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            unregisterCallback();
        }

        #endregion
        
		#region callback

		private void registerCallback()
        {
            Manager.seasons.register(this);
        }

        private void unregisterCallback()
        {
            Manager.seasons.unregister(this);
        }

        /// <summary>
        /// Entering winter freezes the water (factor toward 0) and leaving winter thaws it (factor
        /// toward 1); changes between two other seasons do nothing.
        /// </summary>
        void ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to)
        {
            if(_to.isWinter())
            {
                toSolidState(Manager.seasons.transitionTime);
            }
            else if(_from.isWinter())
            {
                toLiquidState(Manager.seasons.transitionTime);
            }
        }

		#endregion

		#region stop
        
        /// <summary>
        /// Stops a running transition so that two coroutines never write the factor at once; each
        /// caller then stores the new handle.
        /// </summary>
        private void stopCoroutine()
        {
            if(transitionCoroutine == null)
            {
                return;
            }

            StopCoroutine(transitionCoroutine);
        }

        #endregion

        #region solidLiquidFactor

		private void initSolidLiquidFactor()
        {
            // Starts at 0 in winter and 1 otherwise, with no animation.
            solidLiquidFactor = Manager.seasons.season.isWinter() ? 0 : 1;
        }

		private void applySolidLiquidFactor()
        {
            // Factor 0, the winter value, hides the liquid renderers and shows the solid ones with
            // _AppearFactor 1; factor 1 does the reverse. Between the two ends both sets stay
            // active, and _AppearFactor is 1 minus the factor, for example 0.75 at 0.25.
            bool fullLiquid = solidLiquidFactor.approx(0);
            bool fullSolid = solidLiquidFactor.approx(1);
            
            foreach(Renderer r in liquidRenderers)
            {
                r.gameObject.SetActive(!fullLiquid);
            }

			foreach(Renderer r in solidRenderers)
            {
				r.gameObject.SetActive(!fullSolid);
                RendererUtility.setFloat(ShaderID._AppearFactor, r, 1f - solidLiquidFactor);
            }

            // The material changes only at an end value and outside a transition: ice at 0, water
            // at 1.
            if(!transitioning)
            {
                if(fullLiquid || fullSolid)
                {
                    collider.gameMaterial = fullLiquid ? iceGameMaterial : waterGameMaterial;
                }
            }
        }

        private void applyReflection()
        {
            foreach(Renderer r in liquidRenderers)
            {
                RendererUtility.setInt(ShaderID._Reflection, r, reflection ? 1 : 0);
            }
            foreach(Renderer r in solidRenderers)
            {
                RendererUtility.setInt(ShaderID._Reflection, r, reflection ? 1 : 0);
            }
        }

        #endregion
        
		#region transition

		private void toLiquidState(float _time)
        {
            stopCoroutine();

            transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(0f, 1f, _time));
        }

		private void toSolidState(float _time)
        {
            stopCoroutine();

            transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(1f, 0f, _time));
        }

        private IEnumerator solidLiquidFactorTransition(
			float _from,
			float _to,
            float _time)
        {
            float timeLeft = _time;
            bool done = false;
            transitioning = true;
                
            while(!done)
            {
                timeLeft -= Time.deltaTime;

                if(timeLeft < 0f)
                {
                    timeLeft = 0f;
                    done = true;
                    transitioning = false;
                }

                // With _time 2, after 0.5 s timeLeft is 1.5 and the factor becomes Lerp(_from,
                // _to, 0.25). On the last pass timeLeft is clamped to 0, so the factor lands
                // exactly on _to, and transitioning is already false, which lets the setter swap
                // the collider material.
                solidLiquidFactor = Mathf.Lerp(_from, _to, 1f - (timeLeft / _time));

                if(!done)
                {
                    yield return null;
                }
            }

            transitionCoroutine = null;
        }

		#endregion
	}
}

#undef ENABLE_ASSERT
#undef ENABLE_TEST_EXCEPTION

//@generated

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Swing;
using ZaltaTia;
using Boomlagoon.Json;


namespace ZaltaTia.Seasons
{
    public abstract class LocustSymbol : ZaltaTia.BaseMonoBehaviour
    {
        public enum State
        {
            Invalid = 0,
            WaitingLocust,
            SymbolComplete,
            Resetting
        }

        public FeedbackPlayer feedbackPlayer;
        public LocustSymbolFeedbackBank bank;
        public FeedbackShapeEmitter emitter;

        public Symbol[] symbols;

        public LocustSymbolEffectManager effectManager;

        State state;

        [Serializable]
        public class Link
        {
            public LocustSymbolPoint pt1;
            public LocustSymbolPoint pt2;
            public LocustSymbolLinkType type;
        }
        [Serializable]
        public class Symbol
        {
            public LocustSymbolType symbolType;

            [FlattenAttribute(false)]
            public Link[] linkSequence;

            public bool allPointsHaveLocust()
            {
                foreach (var link in linkSequence)
                {
                    if (!link.pt1.locust || !link.pt2.locust)
                    {
                        return false;
                    }
                }
                return true;
            }

            public bool activatedPointMatchValidPath()
            {
                foreach (var link in linkSequence)
                {
                    var pt1 = link.pt1;
                    var pt2 = link.pt2;
                    if (!pt1.locust || !pt2.locust)
                    {
                        return false;
                    }
                    if (!Locust.linkBetweenLocustMatch(pt1.locust, pt2.locust, link.type))
                    {
                        return false;
                    }
                }
                return true;
            }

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
            foreach (var s in symbols)
            {
                foreach (var link in s.linkSequence)
                {
                    link.pt1.symbol = this;
                    link.pt2.symbol = this;
                }
            }
            goToState(State.WaitingLocust);
        }

        void goToState(State _state)
        {
            state = _state;
        }

        internal void checkValidSymbol(Locust _lastLocustInFlock)
        {
            int symbolInd = 0;
            bool found = false;
            for (symbolInd = 0; symbolInd < symbols.Length; ++symbolInd)
            {
                if (symbols[symbolInd].allPointsHaveLocust()
                    && symbols[symbolInd].activatedPointMatchValidPath())
                {
                    found = true;
                    StartCoroutine(validateFlock(_lastLocustInFlock, symbolInd));
                    break;
                }
            }

            if (!found)
            {
                StartCoroutine(resetFlock(_lastLocustInFlock));
            }
        }

        IEnumerator resetFlock(Locust _lastLocustInFlock)
        {
            yield return Wait.forSeconds(0.8f); //wait for all locust to terminate their move at their point attach
            Locust l = _lastLocustInFlock;
            while (l != null)
            {
                l.resetFlockSymbolState();
                l = l.flockStateNextToHead;
            }
        }

        IEnumerator validateFlock(Locust _lastLocustInFlock, int _symbolInd)
        {
            LocustSymbol symbol = this;
            LocustManager.symbolValidationInProgressBegin();

            var homeSymbol = _symbolInd < symbols.Length ? symbols[_symbolInd] : symbols[0];

            yield return Wait.forSeconds(0.8f); //wait for all locust to terminate their move at their point attach

            yield return StartCoroutine(symbol.validationFeedbackSequence(homeSymbol));

            yield return Wait.forSeconds(0.8f);

            Link[] linkSequence = homeSymbol.linkSequence;
            Rect r = new Rect(linkSequence[0].pt1.transform.position2d(), Vector2.zero);
            for (int i = 0; i < linkSequence.Length; ++i)
            {
                r = r.encapsulate(linkSequence[i].pt1.transform.position2d());
                r = r.encapsulate(linkSequence[i].pt2.transform.position2d());
            }

            var worldMeasureScreenSize = new Vector2(1, 1);
            var scale = Mathf.Max(worldMeasureScreenSize.x / r.size.x, worldMeasureScreenSize.y / r.size.y);

            Vector2 pos = r.center - new Vector2(0, r.size.y * 0.5f); // put under locust
            symbol.goToState(State.SymbolComplete);

            symbol.effectManager.effects[_symbolInd].setOnEventDoneValue(_lastLocustInFlock, pos, scale, homeSymbol.symbolType);
            symbol.effectManager.effects[_symbolInd].trigger();

            yield return Wait.forSeconds(0.8f);
            LocustManager.symbolValidationInProgressEnd();
        }

        public IEnumerator validationFeedbackSequence(Symbol _symbol)
        {
            yield return null;
            var seq = _symbol.linkSequence;

            if (!seq.isNullOrEmpty())
            {
                for (int i = 0; i < seq.Length; ++i)
                {
                    var link = seq[i];
                    if (i == 0)
                    {
                        emitter.transform.position2d(link.pt1.attractPosition);
                        feedbackPlayer.play(bank.startValidateSymbol);
                        feedbackPlayer.play(bank.validateSymbol);
                        link.pt1.feedbackPlayer.play(link.pt1.bank.yapReaction);
                    }

                    float duration = 1;
                    float elapsedTime = 0;
                    while (elapsedTime < duration)
                    {
                        elapsedTime += Time.deltaTime;
                        float t = Mathf.Clamp01(elapsedTime / duration);
                        var p1 = link.pt1.attractPosition;
                        var p2 = link.pt2.attractPosition;
                        emitter.transform.position2d(Vector2.Lerp(p1, p2, t));
                        yield return Wait.forNextFrame;
                    }
                    feedbackPlayer.play(bank.startValidateSymbol);
                    link.pt2.feedbackPlayer.play(link.pt2.bank.yapReaction);
                    if (i == (seq.Length - 1))
                    {
                        feedbackPlayer.stop(bank.validateSymbol, false);
                    }
                }
            }
        }
    }

}

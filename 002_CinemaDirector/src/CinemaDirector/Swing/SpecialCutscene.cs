/*
 * Two trigger listeners drive an assigned cutscene: on each TriggerData event, one plays it and
 * the other skips it, ignoring the event's data.
 */
using CinemaDirector;
using ZaltaTia.Seasons;
using ZaltaTia;
using UnityEngine;

namespace CinemaDirector.Swing
{
    public class PlayCutsceneOnTrigger : MonoBehaviour, IEventListener<TriggerData>
    {
        public Cutscene cutscene;

        public void onEvent(TriggerData _data)
        {
            cutscene.Play();
        }
    }


    public class SkipCutsceneOnTrigger : MonoBehaviour, IEventListener<TriggerData>
    {
        public Cutscene cutscene;

        public void onEvent(TriggerData _data)
        {
            cutscene.Skip();
        }
    }
}

/*
 * Logs each enable and disable, in edit mode too, as the object's name then the event, for example
 * ['Camera'] OnEnable.
 */
using System;
using UnityEngine;

namespace Flux.Swing
{
    [ExecuteInEditMode]
    public class DebugLogEnableDisable : MonoBehaviour
    {
        protected void OnEnable()
        {
            log("OnEnable");
        }
    
        protected void OnDisable()
        {
            log("OnDisable");
        }
    
        private void log(string _msg)
        {
            Debug.Log(String.Format("['{1}'] {0}", _msg, name));
        }
    }
}

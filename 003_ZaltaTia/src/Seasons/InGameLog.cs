/*
 * Keeps the last maxLines log lines in a queue and shows them in the UI text, while every message
 * also goes to the console. The static log methods reach the live instance set by initInternal.
 * OnDestroy clears it only while it still points to this object, so a newer log is not unset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Log shown on screen: the last lines written through log, each also sent to the console.
    /// Lines logged before init only go to the console.
    /// </summary>
    public abstract class InGameLog : BaseManager
    {
        public Text text;
        public int maxLines = 16;

        private static InGameLog instance;
        private readonly Queue<string> lines = new Queue<string>();

        protected override void initInternal()
        {
            instance = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (instance == this)
            {
                instance = null;
            }
        }

        public static void log(string _message)
        {
            Debug.Log(_message);
            if (instance)
            {
                // Prefixes the frame number: a message "jump" logged at frame 120 shows as "[120]
                // jump".
                instance.add(string.Format("[{0}] {1}", Time.frameCount, _message));
            }
        }

        public static void log(string _format, params object[] _args)
        {
            log(string.Format(_format, _args));
        }

        private void add(string _line)
        {
            lines.Enqueue(_line);
            // Drops the oldest lines first. With maxLines 16, adding a 17th line removes the first
            // one.
            while (lines.Count > maxLines)
            {
                lines.Dequeue();
            }

            if (text)
            {
                text.text = string.Join("\n", lines);
            }
        }
    }
}

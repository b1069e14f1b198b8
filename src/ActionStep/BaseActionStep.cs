/*
 * Defines script action steps that are built from an options dictionary and run as Unity
 * coroutines. Interrupt only raises a shared cancelled flag, which a step's own Run loop may poll.
 * BaseActionStep holds the id and the flag, WaitActionStep sleeps in cancellable chunks and
 * StopActionStep stops the ScriptRunner singleton. The highlight steps finish at once, and
 * OpenVideoActionStep yields until playback calls back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    public class BaseActionStep : ActionStep
    {
        private string id;

        /// <summary>
        /// Set by Interrupt and read by subclasses between yields; Interrupt resumes nothing
        /// itself, so a step that never checks this flag runs to its end.
        /// </summary>
        protected bool cancelled = false;

        public BaseActionStep(Dictionary<string, object> opts) : base(opts)
        {
            id = ConversionHelper.Get<string>(opts, "id", true);
        }

        public override IEnumerator Run(object context)
        {
            // Resetting here lets a step run again after an earlier Interrupt.
            cancelled = false;
            yield break;
        }

        public override void Interrupt()
        {
            cancelled = true;
        }

        public string GetId()
        {
            return id;
        }
    }

    public class WaitActionStep : BaseActionStep
    {
        private float waitSeconds;

        public WaitActionStep(Dictionary<string, object> opts) : base(opts)
        {
            // A missing "seconds" option falls back to 0, so the loop below does not run and Run
            // ends on its first step.
            waitSeconds = ConversionHelper.Get<float>(opts, "seconds", false, 0.0f);
        }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Waiting " + waitSeconds + " seconds.");
            // Run is overridden without calling the base, so the reset is repeated here to let an
            // interrupted wait run again.
            cancelled = false;
            float timeElapsed = 0.0f;

            // Wait in small increments so that we can break if user closes our window
            while (timeElapsed < waitSeconds)
            {
                // Each wait lasts at most one second, so 2.5 seconds runs as 1, 1 and 0.5, and an
                // Interrupt is noticed within about a second.
                float waitLeft = waitSeconds - timeElapsed;
                if (waitLeft > 1.0f) waitLeft = 1.0f;

                yield return new WaitForSeconds(waitLeft);
                // Checked after the wait and before it is counted, so a cancelled step returns
                // without waiting again.
                if (cancelled) yield break;

                timeElapsed += waitLeft;
            }
        }
    }

    public class StopActionStep : BaseActionStep
    {
        public StopActionStep(Dictionary<string, object> opts) : base(opts)
        {
        }

        public override IEnumerator Run(object context)
        {
            SingletonBehaviour<ScriptRunner>.Instance.Stop();
            yield break;
        }
    }

    public class HighlightActionStep : BaseActionStep
    {
        public HighlightActionStep(Dictionary<string, object> opts) : base(opts)
        {
            // Deprecated...
            Debug.LogWarning("Highlight action step no longer supported.");
        }

        public override IEnumerator Run(object context)
        {
            yield break;
        }
    }

    public class UnhighlightActionStep : BaseActionStep
    {
        public UnhighlightActionStep(Dictionary<string, object> opts) : base(opts)
        {
            // Deprecated...
            Debug.LogWarning("Unhighlight action step no longer supported.");
        }

        public override IEnumerator Run(object context)
        {
            yield break;
        }
    }

    public class OpenVideoActionStep : BaseActionStep
    {
        private string url;
        private bool videoFinished = false;

        public OpenVideoActionStep(Dictionary<string, object> opts) : base(opts)
        {
            url = ConversionHelper.Get<string>(opts, "url");
        }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Opening video: " + url);

            // Cleared before playback so that a step run a second time does not end at once on the
            // flag its previous video left true.
            videoFinished = false;

            Task currentTask = MissionManager.CurrentTask;
            if (currentTask != null)
                HighlightsSystem.PauseTask(currentTask);

            PrivarenMoviePlayer.PlayFullScreenVideo(url, OnVideoFinished);

            // Interrupt is not checked here, so Run ends only when OnVideoFinished is called.
            while (!videoFinished)
            {
                yield return null;
            }
        }

        private void OnVideoFinished()
        {
            videoFinished = true;
        }
    }
}

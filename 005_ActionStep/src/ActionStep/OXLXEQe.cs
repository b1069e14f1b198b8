using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    /// <summary>
    /// The script's "openVideo" step: plays the video at "url" full screen and ends when it has finished
    /// (or was skipped).
    /// Obfuscated name with no plain declaration of this step generation, written from ActionSequence's
    /// step table and the older generation's OpenVideoActionStep (ActionStep/ActionStep.cs).
    /// </summary>
    public class OXLXEQe : ActionStep
    {
        readonly string url;
        bool videoFinished;

        public OXLXEQe(Dictionary<string, object> data) : base(data)
        {
            url = Get<string>(data, "url");
        }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Opening video: " + url);
            videoFinished = false;
            PrivarenMoviePlayer.PlayFullScreenVideo(url, () => videoFinished = true);
            while (!videoFinished)
            {
                yield return null;
            }
        }
    }
}

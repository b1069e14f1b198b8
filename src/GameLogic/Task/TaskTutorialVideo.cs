using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace GameLogic.Task {
	/// <summary>
	/// A task based on watching a tutorial video.
	/// </summary>
	public class TaskTutorialVideo : BaseTask {
		/// <summary>
		/// Constructor.
		/// </summary>
		public TaskTutorialVideo(Mission ParentMission, string type, System.Collections.Generic.Dictionary<string, object> dict) : base(ParentMission, type, dict) {
			// "source" is optional and defaults to an empty string; "url" is read with no default
			// given.
			Source = ConversionHelper.Get<string>(dict, "source", true, string.Empty);
			Url = ConversionHelper.Get<string>(dict, "url");
		}

		/// <summary>
		/// The source of a the video: "website", "youtube" (or will be extended: "facebook", "vimeo", ...)
		/// </summary>
		public string Source { get; private set; }

		/// <summary>
		/// The URL to the website or YouTube video
		/// </summary>
		public string Url { get; private set; }
	}
}

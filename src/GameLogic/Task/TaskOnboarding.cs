using System.Collections.Generic;

namespace GameLogic.Task {
	/// <summary>
	/// A task which triggers the onboarding process for a new user.
	/// </summary>
	public class TaskOnboarding : BaseTask {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskOnboarding(Mission ParentMission, string type, System.Collections.Generic.Dictionary<string, object> dict) : base(ParentMission, type, dict)
		{}
	}
}

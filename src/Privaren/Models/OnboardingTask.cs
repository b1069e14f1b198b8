/*
 * Task with no fields of its own; everything comes from the shared task constructor.
 */
using System.Collections.Generic;

namespace Privaren.Models
{
    public class OnboardingTask : BaseTask
    {
        public OnboardingTask(
            MissionObject parentMission,
            string type,
            Dictionary<string, object> data)
            : base(parentMission, type, data)
        {
        }
    }
}

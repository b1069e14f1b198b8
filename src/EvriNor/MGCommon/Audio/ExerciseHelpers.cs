using System.Collections.Generic;
using DataModels;
using UniRx;
using UnityEngine;
using ActionStep.Mission;

namespace EvriNor.MGCommon.Audio
{
    /// <summary>
    /// Helper methods for building and initializing MG exercises.
    /// (For now, just The Dojo)
    /// </summary>
    public static class ExerciseHelpers
    {
        /// <summary>
        /// Build the config for a lesson for dojo-derived exec
        /// </summary>
        public static Dictionary<string, object> BuildLessonConfig(MusicExercise exercise)
        {
            List<MissionActionStep> missionActions = MissionActionStepGenerator.CreateMissionActionStepFromExercise(exercise);
            // A null or empty step list gives a null config, so callers must handle null.
            bool missionHasSteps = missionActions != null && missionActions.Count > 0;
            return missionHasSteps ? MissionActionStepGenerator.GenerateConfig(missionActions) : null;
        }

        /// <summary>
        /// Load a mission config for a dojo exec
        /// </summary>
        public static void LoadMission(Dictionary<string, object> missionConfig, System.Action onMissionComplete, ResourceCategory resourceCategory)
        {
            // If something that is already pulled in cached doesn't load, at the moment we just freeze. A loading screen is
            // still better than that.
            LegacySingleton<DojoManager>.Instance.ShowLoadingScreenAsync(false).Subscribe(_ =>
            {
                // The mission starts only once the loading screen observable emits. Each emission
                // starts it again, and none means it never starts.
                StartMission(missionConfig, onMissionComplete, resourceCategory);
            });
        }

        /// <summary>
        /// Show the loading screen and start the mission after a short delay.
        /// </summary>
        private static void StartMission(Dictionary<string, object> missionConfig, System.Action onMissionComplete, ResourceCategory resourceCategory)
        {
            GenericLoadingScreen.Show(string.Empty, string.Empty, false, null);
            // The generic loading screen covers the 0.3 s delay before the mission is built and
            // navigation happens.
            CoroutineHelpers.DelayedCall(SingletonBehaviour<CoroutineRunner>.Instance, 0.3f, () =>
            {
                YmActionStepsConductor yAction = new YmActionStepsConductor(missionConfig);
                PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToMiniGame");
                // StartCoroutine runs the coroutine up to its first yield before returning, so the
                // loading screen hides only after the mission has begun.
                SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(yAction.Run(null, onMissionComplete, resourceCategory));
                GenericLoadingScreen.Hide();
            });
        }
    }
}

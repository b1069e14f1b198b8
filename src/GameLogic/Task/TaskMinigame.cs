/*
 * Builds a minigame task from the gameData entry of the task dictionary and opens the matching
 * menu page. The constructor converts gameData through JSON once to read the game type, then
 * converts it again into the GameData subclass for that type. An unsupported type leaves GameData
 * null, and StartGame then does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace GameLogic.Task {
	/// <summary>
	/// A task based on minigames.
	/// </summary>
	public class TaskMinigame : BaseTask {
		/// <summary>
		/// Title minigame
		/// </summary>
		public GameData GameData { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public TaskMinigame(Mission ParentMission, string type, System.Collections.Generic.Dictionary<string, object> dict) : base(ParentMission, type, dict) {
            // The serialize and deserialize round trip turns the loosely typed dictionary value
            // into a GameData object. This first pass only supplies GameType.
            GameData baseGameData = Newtonsoft.Json.JsonConvert.DeserializeObject<GameData>(Newtonsoft.Json.JsonConvert.SerializeObject(ConversionHelper.Get<object>(dict, "gameData")));
            ExerciseType gameType = baseGameData.GameType;

            switch (gameType) {
                case ExerciseType.Puzzle:
                    GameData = Newtonsoft.Json.JsonConvert.DeserializeObject<EarPuzzleGameData>(Newtonsoft.Json.JsonConvert.SerializeObject(ConversionHelper.Get<object>(dict, "gameData")));
                    break;

                case ExerciseType.FindNote:
                    GameData = Newtonsoft.Json.JsonConvert.DeserializeObject<FindNoteGameData>(Newtonsoft.Json.JsonConvert.SerializeObject(ConversionHelper.Get<object>(dict, "gameData")));
                    break;

                default:
                    return;
            }

            // The typed object is given the game type found by the first pass.
            GameData.GameType = gameType;
		}

		/// <summary>
		/// Only the puzzle page receives difficulty, while the find-note page is always passed
		/// false.
		/// </summary>
		public void StartGame(int? difficulty = null) {
            // The null-conditional operator sends a null GameData to the default case.
            switch (GameData?.GameType) {
                case ExerciseType.Puzzle:
                    EarPuzzleMenuPage.Show(this, difficulty);
                    break;

                case ExerciseType.FindNote:
                    FindNoteMenuPage.Show(this, false);
                    break;

                default:
                    break;
            }
		}
	}
}

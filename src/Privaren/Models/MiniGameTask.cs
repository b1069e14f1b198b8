/*
 * Builds a mini-game task from server data. The constructor resolves a MiniGameType from the
 * task's "gameType" value or, if that leaves it Unknown, from "GameType" inside "gameData", and
 * then converts "gameData" into the typed settings class for that game. SetCompletion raises the
 * static OnCompleted event before handing off to the base progress logic. Play opens the menu page
 * for the two game types that have one.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Privaren.Models
{
    public class MiniGameTask : BaseTask
    {
        public MiniGameTask(
            MissionObject parentMission,
            string type,
            Dictionary<string, object> data)
            : base(parentMission, type, data)
        {
            // Enum.Parse ignores case here. A missing or null value surfaces as
            // ArgumentNullException, which the ArgumentException handler below also catches, and
            // on failure GameType keeps its default value.
            if (data.ContainsKey("gameType"))
            {
                try
                {
                    this.GameType = (MiniGameType)System.Enum.Parse(typeof(MiniGameType),
                        DataAccess.Get<string>(data, "gameType", false, null), true);
                }
                catch (System.ArgumentException ex)
                {
                    YLog.UnityLogger(
                        YLog.Level.ERROR,
                        "MiniGame type parsing failed! Possibly unknown GameType "
                        + DataAccess.Get<string>(data, "gameType", false, null));
                    YLog.UnityLogger(YLog.Level.DEBUG, ex.StackTrace);
                }
            }

            // Puzzle type games do not have a single game type defined,
            // so match it from gameData under containing the actual type.
            if (GameType == MiniGameType.Unknown)
            {
                // The real type can sit inside gameData, so gameData {"GameType": "findnote"}
                // turns an Unknown task into FindNote. A parse failure here is swallowed, and
                // GameType stays Unknown.
                Dictionary<string, object> gameData =
                    DataAccess.Get<Dictionary<string, object>>(data, "gameData", true);

                if (gameData.ContainsKey("GameType"))
                {
                    try
                    {
                        MiniGameType gameTypeGameData = (MiniGameType)System.Enum.Parse(typeof(MiniGameType),
                            DataAccess.Get<string>(gameData, "GameType", false, null), true);

                        if (GameType != gameTypeGameData)
                        {
                            YLog.UnityLogger(YLog.Level.DEBUG,
                                string.Format("Puzzle MiniGame found with an actual gameType of {0}. Title: {1}", gameTypeGameData, this.Title));

                            GameType = gameTypeGameData;
                        }
                    }
                    catch (System.ArgumentException) { }
                }
            }

            // The gameData object is serialized back to JSON and read into the class that matches
            // GameType. VibratoVisualizer gets an empty MiniGameData, and any other type leaves
            // GameData null.
            switch (this.GameType)
            {
                case MiniGameType.Puzzle:
                    this.GameData = JsonConvert.DeserializeObject<PuzzleData>(JsonConvert.SerializeObject(DataAccess.Get<object>(data, "gameData")));
                    break;

                case MiniGameType.FindNote:
                    this.GameData = JsonConvert.DeserializeObject<FindNoteData>(JsonConvert.SerializeObject(DataAccess.Get<object>(data, "gameData")));
                    break;

                case MiniGameType.ChaseVoiceNote:
                    this.GameData = JsonConvert.DeserializeObject<ChaseVoiceNoteData>(JsonConvert.SerializeObject(DataAccess.Get<object>(data, "gameData")));
                    break;

                case MiniGameType.ShieldVoiceTrainer:
                    this.GameData = JsonConvert.DeserializeObject<ShieldVoiceTrainerData>(JsonConvert.SerializeObject(DataAccess.Get<object>(data, "gameData")));
                    break;

                case MiniGameType.VibratoVisualizer:
                    this.GameData = new MiniGameData();
                    break;

                case MiniGameType.DeliveryVoiceTrainer:
                    this.GameData = JsonConvert.DeserializeObject<DeliveryVoiceTrainerData>(JsonConvert.SerializeObject(DataAccess.Get<object>(data, "gameData")));
                    break;

                case MiniGameType.VoiceBreakOut:
                    this.GameData = JsonConvert.DeserializeObject<VoiceBreakOutData>(JsonConvert.SerializeObject(DataAccess.Get<object>(data, "gameData")));
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Called when minigames are completed.
        /// </summary>
        public static event System.Action OnCompleted;

        public MiniGameType GameType { get; private set; }

        public MiniGameData GameData { get; private set; }

        public override void SetCompletion(float completion, bool saveProfile = true, bool updateMissionBecauseProgressChanged = true)
        {
            // The event fires on every call with completion at or above 1, before the base method
            // checks whether the value changed. Reporting an already completed result again
            // therefore raises the event again.
            if (completion >= 1f && OnCompleted != null)
            {
                OnCompleted();
            }

            base.SetCompletion(completion, saveProfile, updateMissionBecauseProgressChanged);
        }

        public void Play(int? captureSensitivityMillis = null)
        {
            // Only Puzzle, which also receives the capture sensitivity, and FindNote open a page;
            // every other type just logs a warning.
            switch (this.GameType)
            {
                case MiniGameType.Puzzle:
                    EarPuzzleMenuPage.Show(this, captureSensitivityMillis);
                    break;

                case MiniGameType.FindNote:
                    FindNoteMenuPage.Show(this, false);
                    break;

                default:
                    YLog.UnityLogger(YLog.Level.WARNING, "Game type " + this.GameType + " not implemented");
                    break;
            }
        }
    }
}

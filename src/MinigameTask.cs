using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A lesson step that starts a minigame. Besides the common task data it reads the game type
/// ("gameType"; puzzle tasks may name it only inside "gameData" as "GameType") and the game's own
/// settings from "gameData", as the data class of that game. A type it does not know stays
/// Unknown and its game data carries only the type.
/// </summary>
public class MinigameTask : Task
{
    public MinigameTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
        GameType = ParseGameType(ConversionHelper.Get<string>(data, "gameType", true, null));
        object gameData;
        data.TryGetValue("gameData", out gameData);
        Dictionary<string, object> gameDataFields = gameData as Dictionary<string, object>;
        if (GameType == MinigameType.Unknown && gameDataFields != null)
        {
            GameType = ParseGameType(ConversionHelper.Get<string>(gameDataFields, "GameType", true, null));
        }
        GameData = ReadGameData(GameType, gameData);
        GameData.GameType = GameType;
    }

    public MinigameType GameType { get; private set; }

    public MinigameTaskBase GameData { get; private set; }

    /// <summary>
    /// Opens the game again from its end screen. Only the puzzle (at the given level) and the note
    /// finder open from the task alone; other types are logged and nothing opens.
    /// </summary>
    public void Replay(int? level = null)
    {
        switch (GameType)
        {
            case MinigameType.Puzzle:
                EarPuzzleMenuPage.Show(this, level);
                break;
            case MinigameType.FindNote:
                FindNoteMenuPage.Show(this, false);
                break;
            default:
                Debug.LogWarning("Game type " + GameType + " can't be replayed");
                break;
        }
    }

    private static MinigameType ParseGameType(string name)
    {
        if (string.IsNullOrEmpty(name))
            return MinigameType.Unknown;
        try
        {
            return (MinigameType)Enum.Parse(typeof(MinigameType), name, true);
        }
        catch (ArgumentException)
        {
            Debug.LogError("Unknown minigame type " + name);
            return MinigameType.Unknown;
        }
    }

    private static MinigameTaskBase ReadGameData(MinigameType gameType, object gameData)
    {
        switch (gameType)
        {
            case MinigameType.Puzzle:
                return Convert<EarPuzzleTaskData>(gameData);
            case MinigameType.FindNote:
                return Convert<FindNoteLevelData>(gameData);
            case MinigameType.ShieldVoiceTrainer:
                return Convert<ShieldVoiceTrainerGameData>(gameData);
            case MinigameType.DeliveryVoiceTrainer:
                return Convert<DeliveryVoiceTrainerLevelData>(gameData);
            case MinigameType.VoiceBreakOut:
                return Convert<BreakOutGameData>(gameData);
            case MinigameType.ChaseVoiceNote:
                return Convert<TrainingPianoRollRangeComputer>(gameData);
            default:
                return new MinigameTaskBase();
        }
    }

    private static T Convert<T>(object gameData) where T : MinigameTaskBase, new()
    {
        if (gameData == null)
            return new T();
        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(gameData)) ?? new T();
    }
}

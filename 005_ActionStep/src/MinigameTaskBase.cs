using Analysis;
using UnityEngine;
using Utilities;

/// <summary>
/// Base for minigame task definitions. It carries only the game type.
/// </summary>
public class MinigameTaskBase
{
    public Minigames.GameType GameType { get; set; }
}

/*
 * Base for minigame task data, holding only the minigame type.
 */
using Analysis;
using UnityEngine;

public class MinigameTaskBase
{
    public MinigameType GameType { get; set; }
}

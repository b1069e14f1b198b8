/*
 * Friend profile parsed from JSON; UserID is read from "_id", and Levels maps keys to float level
 * values.
 */
using System.Collections.Generic;
using BestHTTP;
using JsonFx.Json;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class FriendProfile
{
    [JsonPropertyAttribute("_id")]
    public string UserID { get; set; }
    public string Username { get; set; }
    public bool Following { get; set; }
    public Dictionary<string, float> Levels { get; set; }
    public bool NotPublic { get; set; }
}

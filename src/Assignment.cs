/*
 * Holds one assignment record read by Json.NET, with JsonProperty mapping the snake_case JSON
 * names, and reads its Link pair to decide whether the assignment can be opened and where.
 */
using System;
using Newtonsoft.Json;

public class Assignment
{
    [JsonProperty("_id")] public string Id { get; set; }
    [JsonProperty("assignor_name")] public string AssignedBy { get; set; }
    public string Title { get; set; }
    public float Completion { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Completed { get; set; }
    public DateTime? Due { get; set; }
    public Instrument Instrument { get; set; }
    public string Notes { get; set; }
    [JsonProperty("needs_attention")] public bool NeedsAttention { get; set; }
    // Link type followed by link id, e.g. ["Mission", "52"] or ["Song", "<song id>"],
    // or null when there is no assignment to play online or offline
    public string[] Link { get; set; }

    public string GetLinkType()
    {
        if (Link == null)
        {
            return null;
        }
        // Link[0] holds the type and Link[1] the id; a non-null Link with fewer elements throws
        // IndexOutOfRangeException.
        return Link[0];
    }

    public string GetLinkId()
    {
        if (Link == null)
        {
            return null;
        }
        return Link[1];
    }

    public bool CanLink
    {
        get
        {
            string linkType = GetLinkType();
            // Only "Mission" and "Song" links can be opened; a null Link gives a null type and so
            // false.
            return linkType == "Mission" || linkType == "Song";
        }
    }

    public string GetLinkMissionId()
    {
        return GetLinkType() == "Mission" ? GetLinkId() : null;
    }
}

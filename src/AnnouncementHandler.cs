/*
 * Handles an announcement notification through its news payload, either opening the
 * terms-of-service page or only logging.
 */
using System.Linq;
using UnityEngine;


public static class AnnouncementHandler
{
    public static void HandleAnnouncement(Notification notification)
    {
        // The as cast gives null for any other payload type, including NewsData subclasses such as
        // AssignmentData.
        var announcement = notification as DataNotification<NewsData>;

        if (announcement == null)
        {
            Debug.Log("Odd, an announcement which is not a news");
            return;
        }

        // Only "tos"-tagged announcements are shown; other tags, or none, are just logged.
        if (announcement.Data.Tags != null && announcement.Data.Tags.Contains("tos"))
        { TermsOfServiceMenuPage.Show(announcement); }
        
        else
        { Debug.Log("Unsupported announcement type: " + (announcement.Data.Tags == null ? string.Empty : string.Join(",", announcement.Data.Tags.ToArray()))); }
    }
}

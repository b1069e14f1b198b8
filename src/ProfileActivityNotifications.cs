/// <summary>
/// The notice about the player's activity (the one-shot red dot of the activity and daily goal,
/// PrivarenSettings.ShowRedDotForDailyGoal, raised by the menu bar). MarkAsSeen: the activity page
/// has been opened, so the dot is not raised again.
/// </summary>
public static class ProfileActivityNotifications
{
    public static void MarkAsSeen()
    {
        PrivarenSettings.ShowRedDotForDailyGoal = false;
    }
}

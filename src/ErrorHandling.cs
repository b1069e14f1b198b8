/// <summary>Error messages of the editors that several pages show alike.</summary>
public static class ErrorHandling
{
    /// <summary>An edit of a generic event's action buttons that has nowhere to go.</summary>
    public static void ShowEditGenericButtonsError()
    {
        GenericErrorPopup.Show("The action buttons of this event could not be edited.");
    }
}

/// <summary>
/// One message of a chase-the-note step that shows messages: the text shown to the singer, who taps
/// to go on to the next one.
/// </summary>
public class MessageInformation
{
    public string Text { get; set; }
}

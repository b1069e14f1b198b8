/// <summary>
/// JSON shape used to read the Message field of error bodies.
/// </summary>
public class ErrorInfo {
    public string Message { get; set; }
}

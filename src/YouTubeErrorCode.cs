/// <summary>
/// YouTube player error codes with explicit integer values; unknown is −1.
/// </summary>
public enum YouTubeErrorCode : int {
    UnknownError = -1,
    InvalidParameter = 2,
    Html5Error = 5,
    RequestedVideoNotFound = 100,
    NotAllowedInEmbeddedPlayer = 101,
    NotAllowedInEmbeddedPlayerDisguise = 150
}

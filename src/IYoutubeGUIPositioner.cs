/// <summary>
/// Disposable handle that takes a size and position and can be shown or hidden.
/// </summary>
public interface IYoutubeGUIPositioner : System.IDisposable {
    void Position(UnityEngine.Vector2 size, UnityEngine.Vector2 position);

    void Show(bool visible);
}

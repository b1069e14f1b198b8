/// <summary>
/// A <see cref="GameplayRecordingFinishMenuPage"/> subclass to use instead of the <see cref="GameplayRecordingFinishMenuPage"/>.
/// </summary>
public class GameplayRecordingFinishOldMenuPage : GameplayRecordingFinishMenuPage
{
    #region MonoBehaviour Methods

    protected override void Start()
    {
        base.Start();
		
        // Assigned after base.Start, so this value replaces whatever the base page set there.
        analyticsMenuSource = "Recording Finished Popup";
    }

    #endregion
}

using UniRx;

/// <summary>
/// The page a piano player without MIDI input sees before playing: the computer keyboard can be
/// played as the piano. ShowAsync's stream reports once when the player continues, then completes;
/// closing the page another way completes it without a report. With allowBack false the back
/// button does nothing, so the player goes on through Continue.
/// </summary>
public class ComputerKeyboardMenuPage : AnimatedMenuPage<ComputerKeyboardMenuPage>
{
    private Subject<Unit> continued;

    public static UniRx.IObservable<Unit> ShowAsync(bool allowBack)
    {
        CreateInstance();
        // Made before Open, so a close during opening completes this stream and not an older one.
        Instance.continued = new Subject<Unit>();
        Instance.SupportsBackButton = allowBack;
        Instance.Open();
        return Instance.continued;
    }

    /// <summary>The Continue button.</summary>
    public void OnContinuePressed()
    {
        Subject<Unit> subject = continued;
        continued = null;
        Close();
        if (subject != null)
        {
            subject.OnNext(Unit.Default);
            subject.OnCompleted();
        }
    }

    protected override void Close()
    {
        Subject<Unit> subject = continued;
        continued = null;
        base.Close();
        if (subject != null)
        {
            subject.OnCompleted();
        }
    }
}

// Stand-in for the common base of the TouchKit gesture library's recognizers (what TouchKit.addGestureRecognizer
// takes). Written from the callers: a recognizer is registered and removed; on a desktop without touches it never fires.
public abstract class TouchKitGestureRecognizer
{
    // Whether the recognizer is registered with TouchKit.
    public bool IsRegistered { get; internal set; }
}

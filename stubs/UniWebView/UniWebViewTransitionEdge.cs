// Stands in for the UniWebView plugin's UniWebViewTransitionEdge; plain stand-in.
public enum UniWebViewTransitionEdge
{
    None = 0,
    Top,
    Left,
    Bottom,
    Right
}

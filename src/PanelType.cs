/// <summary>
/// Two panel types: the default panel and a discard panel.
/// </summary>
public enum PanelType
{
	DefaultPanel,
	DiscardPanel,
}

namespace ExtensionMethods
{
	/// <summary>
	/// Sides of a popup in canvas coordinates, the side its pointer sits on.
	/// </summary>
	public static class CanvasCoordinateExtensions
	{
		public enum Direction
		{
			LEFT,
			DOWN,
			UP,
		}
	}
}

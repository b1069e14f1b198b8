/*
 * Fixed notation settings for the test: tab view with fret notation, while tab labeling, the
 * top-half flag and the fretboard flag keep their defaults.
 */
using UniRx;

namespace ContentTest
{
	public class MockNotationSettingsAdapter : INotationSettingsAdapter
	{
		/// <summary>
		/// Nothing calls OnNext on this subject, so NotationChanged never fires, and
		/// SetGuitarNotation ignores its argument, leaving Fret in place.
		/// </summary>
		private readonly Subject<Unit> notationChange = new Subject<Unit>();

		public NotationSettings.GuiType CurrentVisibleNotations => NotationSettings.GuiType.Tab;
		public NotationSettings.GuitarNotationForm CurrentGuitarNotation => NotationSettings.GuitarNotationForm.Fret;
		public NotationSettings.GuiTabInXmlInfo CurrentTabLabeling { get; private set; }
		public bool IsTopHalfBusyWithGuitarLikeInstrument { get; private set; }
		public bool ShowingFretboard { get; private set; }

		public IObservable<Unit> NotationChanged => notationChange;

		public void SetGuitarNotation(NotationSettings.GuitarNotationForm guitarNotation) {}
	}
}

/*
 * Offers the lesson lengths from the extent catalogue. The picked option goes to the lesson
 * manager, and then the menu closes.
 */
using System.Collections.Generic;
using BririZa.Data;

public class DailyLessonExtentSelectionMenu : DailyLessonChoiceMenu<ExtentOption, DLExtentToggleButton>
{
	public override void Initialize()
	{
		if (Preferences.DevelopmentMode)
		{
			// In development mode, an option with value 1 labelled Tester is listed first, ahead
			// of every catalogue entry.
			var options = new List<ExtentOption>();
			options.Add(new ExtentOption(1, "Tester", false));
			options.AddRange(ExtentCatalogueEx.ExtentCatalogue);

			Initialize(options, "How much time do you have today?");
		}
		else
		{
			Initialize(ExtentCatalogueEx.ExtentCatalogue, "How much time do you have today?");
		}
	}

	protected override void OnOptionClicked(ExtentOption option)
	{
		DailyLessonManager.SetLessonExtent(option);
		Hide();
	}
}

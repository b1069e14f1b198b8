/*
 * Builds the learning-goal choices from the repository's path plus Knowledge and Start, sorted for
 * display, and preselects the path chosen last time. The chosen goal goes to the lesson manager,
 * and the menu closes.
 */
using System.Linq;
using BririZa.Data.Growth;

public class DailyLessonPathSelectionMenu : DailyLessonChoiceMenu<Option, DLChoiceButton>
{
	public override void Initialize()
	{
		var path = DailyLessonManager.TaskRepository.GetPath();
		// Union also removes duplicates, so a goal already on the path appears once.
		var goal = path.Union(new[] { LearningGoal.Knowledge, LearningGoal.Start });

		var options = LearningGoalExtensions.SortForDisplay(goal.ToArray()).Select(x => new Option((int)x, x.ToString().SeparateWords())).ToList();

		// With a single option, that option is applied at once and no choice is shown.
		if (options.Count < 2)
		{
			OnOptionClicked(options[0]);
			return;
		}

		Option selectedOption = null;

		var lastPath = LearningGoalExtensions.GetLastSelectedPath();

		if (lastPath != null)
		{
			// Matched by integer value; it stays null when the last path is not among the options.
			selectedOption = options.FirstOrDefault(o => (int)o.Value == (int)lastPath.Value);
		}

		Initialize(options, "What skills would you like to practice today?", string.Empty, selectedOption);
	}

	protected override void OnOptionClicked(Option option)
	{
		DailyLessonManager.SetLearningGoal(option);
		Hide();
	}
}

/*
 * A menu page for a minigame task. Show creates the singleton page, opens it, stores the task,
 * shows its title in upper case, and adds an Overview button that brings back the overview tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinigameOverviewMenuPage : TabbedMenuPage<MinigameOverviewMenuPage>
{
	public Text Title;
	public MiniGameTaskUI MinigameUIPrefab;

	MiniGameTaskUI minigameUIInstance;

	public Task Task { get; private set; }

	public static void Show(Task task)
	{
		CreateInstance();
		Instance.ShowInstance(task);
	}

	protected virtual void ShowInstance(Task task)
	{
		Open();
		Populate(task);
		ButtonManager.ReplaceButtons(new OnClickMenuButtonAction("Overview", delegate { ShowTab(ShowOverview); }));
	}

	void Populate(Task task)
	{
		Task = task;
		Title.text = Task.Title.ToUpper();

		ShowOverview();
	}

	public static void Hide()
	{
		if (Instance == null)
		{
			return;
		}
		Instance.Close();
	}

	void ShowOverview()
	{
		// The task UI is created once and reused, and is reinitialised with the current Task on
		// each show.
		if (minigameUIInstance == null)
		{
			minigameUIInstance = Content.InstantiateAndPrepare<MiniGameTaskUI>(MinigameUIPrefab, false);
		}
		minigameUIInstance.Initialize(Task);

		CurrentTab = minigameUIInstance.gameObject;
	}
}

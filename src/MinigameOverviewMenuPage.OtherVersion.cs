/*
 * Menu page that opens for a minigame task, shows its uppercased title and a single Overview
 * button, and hosts one task UI instance that is created on first use and reinitialized with the
 * current task each time the overview is shown.
 */
using UnityEngine;
using UnityEngine.UI;


public class MinigameOverviewMenuPage : AnimatedMenuPage< MinigameOverviewMenuPage >
{
	public Text					Title;
	public MenuButtonManager	ButtonManager;
	public MiniGameTaskUI		MinigameUIPrefab;
	private MiniGameTaskUI		minigameUIInstance;

	public MinigameTask			Task { get; private set; }

	public static void Show( MinigameTask task )
	{
		CreateInstance();

		Instance.ShowInstance( task );
	}

	protected virtual void ShowInstance( MinigameTask task )
	{
		Open();

		Populate( task );

		ButtonManager.ReplaceButtons( new MenuButtonData[] { new ActionButtonData( "Overview", ShowOverview ) } );
	}

	private void Populate( MinigameTask task )
	{
		Task = task;
		Title.text = Task.Title.ToUpper();

		ShowOverview();
	}

	public static void Hide()
	{
		if( Instance == null )
			return;
		
		Instance.Close();
	}

	protected void ShowOverview()
	{
		if( minigameUIInstance == null )
		{
			// Created once and reused; later calls only re-run Initialize with the current task.
			minigameUIInstance = Content.InstantiateAndPrepare< MiniGameTaskUI >( MinigameUIPrefab );
			PrepareContent( minigameUIInstance );
		}

		minigameUIInstance.Initialize( Task );
	}

	protected void PrepareContent( MonoBehaviour behaviour )
	{
		var rectTransform = behaviour.transform as RectTransform;

		// Zero offsets make the content fill the area between its anchors.
		rectTransform.anchoredPosition = Vector2.zero;
		rectTransform.sizeDelta = Vector2.zero;
	}
}

/*
 * Shows a daily-lesson stage's tasks through a playlist view. Start animates the items in.
 * Skipping hides them, refills the task list through Feed and shows them again. EvalProgress
 * refills the list only once every stage task reports completion. The skip button is visible only
 * while the stage allows skipping and the skip command can execute.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(DailyLessonPlaylistView))]
public class DailyLessonStagePlaylistMenuPage : DailyLessonStageMenuPage<DailyLessonStagePlaylistMenuPage> {
	public DailyLessonPlaylistView PlaylistView;

	public override void OnSkipClicked() {
		StartCoroutine(SkippingRoutine());
	}

	protected override void Awake() {
		base.Awake();

		// PlayStartedEvent is static, so it outlives this page; OnDestroy removes the handler to
		// stop a destroyed page from receiving calls.
		DailyLessonPlaylistRow.PlayStartedEvent += OnTaskStarted;

		stage.CanUserSkip.CombineLatest(skipCommand.CanExecute, (canSkip, canExecute) => canSkip && canExecute).Subscribe(SkipButton.gameObject.SetActive).AddTo(this);
	}

	protected override IEnumerator Start() {
		yield return base.Start();

		yield return PlaylistView.ShowItems(true, 0.25f, 0.1f);
	}

	IEnumerator SkippingRoutine() {
		// The list is refilled only after the hide finishes, and the new items show with no
		// initial delay.
		yield return PlaylistView.HideItems(0f, 0.1f);

		Feed();

		yield return PlaylistView.ShowItems(true, 0f, 0.1f);
	}

	protected override void OnDestroy() {
		base.OnDestroy();

		DailyLessonPlaylistRow.PlayStartedEvent -= OnTaskStarted;
	}

	protected override void Feed() {
		stage.ClearTasks();
		stage.UpdateTasks();
		Populate();
	}

	protected override void Populate() {
		PlaylistView.Populate(stage.Tasks.ToList());
	}

	protected override void Refresh(bool animate) {}

	protected override void EvalProgress(Task task, DailyLessonTaskCompletion completion) {
		// Any incomplete task ends the check, so the stage refills only after its whole current
		// task set is done.
		if (stage.Tasks.Any(stageTask => !DailyLesson.TaskRepository.GetCompletion(stageTask).IsCompleted)) {
			return;
		}

		Feed();
	}
}

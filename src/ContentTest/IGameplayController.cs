namespace ContentTest
{
	/// <summary>
	/// What the tool's keys do to the content playing: reload it, change its tempo, move a bar, go
	/// back to the file page (GameplayController).
	/// </summary>
	public interface IGameplayController
	{
		void Reload();

		void ModifyTempo(bool increase);

		void MoveOneBar(bool forward);

		void GoBackToFileSelection();
	}
}

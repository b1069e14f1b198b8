/*
 * Runs one session of the block game. Show creates the page with the evaluator bound, opens it and
 * calls Initialize, which wires ball events, sizes the children from the play area rect, collects
 * collision names and builds a level. With zero NumRows in the task data the preset level comes
 * first and each lost ball rebuilds a random level; otherwise the data defines the grid and the
 * player has three lives. Each level sets the note range on the paddle, magnet and labels, pauses
 * the ball and plays the range's two end notes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Drasaren.WelEvaluator;
using System;
using System.Collections.Generic;

public class BreakOutMenuPage : VoiceMinigame<BreakOutMenuPage> {
  private const float NoteDuration = 1f;
  public BreakOutVoiceMagnet VoiceMagnet;
  public BreakOutBall Ball;
  public GameObject PlayArea;
  public BreakOutBlocks Blocks;
  public BreakOutPaddle Paddle;
  public BreakOutScore Score;
  public BreakOutWalls Walls;
  public BreakOutNoteRange NoteRange;

  public Image MagnetButton;

  private float playAreaHeight;
  private int destroyedBlocks;
  /// <summary>
  /// Set to 3 only on data-defined levels; the zero-row mode never reads it.
  /// </summary>
  private int lifes;

  /// <summary>
  /// Filled by the paddle, walls and blocks, then passed to the ball.
  /// </summary>
  Dictionary<GameObjectType, string> objectNames = new Dictionary<GameObjectType, string>();

  // This is only called when the MenuPage is created
  protected override void Initialize(MinigameTask minigameTask) {
    base.Initialize(minigameTask);

    // Both handlers are removed again in DeInitialize.
    this.Ball.OnBallOutOfScreen += this.OnPlayerFail;
    this.Ball.OnBlockHit += this.OnBlockHit;
    this.MagnetButton.color = this.Paddle.MagneticMovement ? Colors.Green : Colors.Grey6;

    var playArea = new Rect(new Vector2(0,0),
              new Vector2(this.PlayArea.GetComponent<RectTransform>().rect.width, this.PlayArea.GetComponent<RectTransform>().rect.height));

    this.playAreaHeight = this.PlayArea.GetComponent<RectTransform>().rect.height;

    // The synth must exist before CreateLevel runs, since PlayMidiNotes only logs an error without
    // one.
    this.InitializeSynth();
    this.VoiceMagnet.Initialize(this.playAreaHeight, this.wel);
    this.Paddle.Initialize(this.playAreaHeight);
    this.NoteRange.Initialize(this.playAreaHeight);
    this.Blocks.Initialize(playArea);

    this.Paddle.AddObjectNameToDictionary(ref this.objectNames);
    this.Walls.AddObjectNameToDictionary(ref this.objectNames);
    this.Blocks.AddObjectNameToDictionary(ref this.objectNames);
    this.Ball.Initialize(this.objectNames);

    this.CreateLevel();
  }

  private void DeInitialize() {
    this.DisposeSynth();
    Disposable.SafeDispose(ref this.recordingHandle);
    this.VoiceMagnet.DeInitialize();
    this.Blocks.ClearBlocks();
    this.Ball.OnBlockHit -= this.OnBlockHit;
    this.Ball.OnBallOutOfScreen -= this.OnPlayerFail;
  }

  public void ToggleMagneticMovement() {
    this.Paddle.MagneticMovement = !this.Paddle.MagneticMovement;
    this.MagnetButton.color = this.Paddle.MagneticMovement ? Colors.Green : Colors.Grey6;
  }

  /// <summary>
  /// With zero NumRows a lost ball resets the score and count and builds a new random level;
  /// otherwise it costs a life, and at zero lives the game ends, else the ball resets and waits 1.5
  /// seconds.
  /// </summary>
  private void OnPlayerFail() {
    var gameData = (BreakOutGameData) this.task.GameData;
    if (gameData.NumRows == 0) {
      this.Score.Reset();
      this.destroyedBlocks = 0;
      this.NewLevel();
    } else {
      this.lifes--;
      if (this.lifes <= 0) {
        this.FinishGame();
      } else {
        this.Ball.Reset();
        this.Ball.PauseForSeconds(1.5f);
      }
    }
  }

  private void OnBlockHit(BreakOutBlock block) {
    Score.AddPoint();
    this.Blocks.ReturnBlockToPool(block);
    this.destroyedBlocks++;
    // The count drops as each hit block is returned, so zero means every block of the level is
    // gone.
    if (this.Blocks.GetBlockCount() == 0) {
      this.FinishGame();
    }
  }

  private void FinishGame() {
    var result = new BreakOutResult();
    result.TotalBlocks = this.Blocks.BlocksTotal;
    result.DestroyedBlocks = this.destroyedBlocks;
    // Completion is reported as full whether the game ended by clearing the blocks or by losing
    // all lives.
    this.task.SetCompletion(1f, true, true);
    MinigameEndMenuPage.Show(this.task);
    var endContent = MinigameEndMenuPage.Instance.GetComponentInChildren<BreakOutEndContent>();
    if (endContent != null) {
      endContent.Initialize(this.task, result);
    }
    // Close also runs DeInitialize, releasing the synth and the blocks.
    this.Close();
  }

  // This is called upon restart
  private void NewLevel() {
    if (this.Ball == null || this.Paddle == null) {
      return;
    }

    this.destroyedBlocks = 0;

    this.Blocks.ClearBlocks();
    this.Ball.Reset();
    this.CreateNewRandomLevel();
  }

  private void CreateNewRandomLevel() {
    // Integer Random.Range excludes its maximum: numRows is 1 to 4, the range cast uses 1 to 3 and
    // numOfNotes is 2 to 6. numRows goes in as the column count; CreateBlocks derives the rows
    // itself.
    var sizeOfBlockHeight = UnityEngine.Random.Range(0.05f, 0.3f);
    var sizeOfBlockWidth = UnityEngine.Random.Range(0.05f, 0.1f);
    var numRows = UnityEngine.Random.Range(1, 5);
    var distToWall = UnityEngine.Random.Range(10f, 100f);
    var distBetweenBlocks = UnityEngine.Random.Range(10f, 50f);
    var noteRange = (VocalRange) UnityEngine.Random.Range(1, 4);
    int lowestNote = 0;
    int highestNote = 0;
    var numOfNotes = UnityEngine.Random.Range(2, 7);
    var steps = new int[numOfNotes];
    // at least one in range. Randomly set below or above range.
    steps[0] = noteRange == VocalRange.Low ? UnityEngine.Random.Range(0, 3) : UnityEngine.Random.Range(-3, 0);
    for (var i = 1; i < steps.Length; i++) {
      steps[i] = noteRange == VocalRange.High ? UnityEngine.Random.Range(-3, 0) : UnityEngine.Random.Range(0, 3);
    }
    // E.g. Low with steps [1, 2, 0] gives bottom 1 and top 2, so the range runs from the user's
    // lowest note + 1 to + 2.
    this.NoteRange.GetNoteRange(noteRange, steps, out lowestNote, out highestNote);
    this.Paddle.SetNoteRange(lowestNote, highestNote);
    VoiceMagnet.SetNoteRange(lowestNote, highestNote);
    this.NoteRange.UpdateNoteRangeLabels();
    this.Ball.PauseForSeconds(2f);
    this.PlayMidiNotes(lowestNote, highestNote, NoteDuration);
    this.Blocks.CreateBlocks(new Vector2(sizeOfBlockWidth, sizeOfBlockHeight), numRows, distBetweenBlocks, distToWall);
  }

  // The number of blocks will always be the same for the non random levels and start at the lowest possible note
  private void CreateFirstLevel() {
    this.Ball.Reset();
    this.Score.Reset();

    var sizeOfBlockHeight = 0.1f;
    var sizeOfBlockWidth = 0.06f;
    var numRows = 3;
    var distToWall = 50f;
    var distBetweenBlocks = 30f;
    var noteRange = VocalRange.Low;
    int lowestNote = 0;
    int highestNote = 0;
    // Steps [0, 2, 2] give a five-note range from the user's lowest note to four semitones above
    // it.
    var steps = new int[3]; steps[0] = 0; steps[1] = 2; steps[2] = 2;

    this.NoteRange.GetNoteRange(noteRange, steps, out lowestNote, out highestNote);
    this.Paddle.SetNoteRange(lowestNote, highestNote);
    this.VoiceMagnet.SetNoteRange(lowestNote, highestNote);
    this.NoteRange.UpdateNoteRangeLabels();
    this.Ball.PauseForSeconds(2f);
    this.PlayMidiNotes(lowestNote, highestNote, NoteDuration);
    this.Blocks.CreateBlocks(new Vector2(sizeOfBlockWidth, sizeOfBlockHeight), numRows, distBetweenBlocks, distToWall);
  }

  /// <summary>
  /// Zero NumRows hands off to the preset level; lives are set only past that check.
  /// </summary>
  private void CreateLevel() {
    this.Ball.Reset();
    this.Score.Reset();
    var gameData = (BreakOutGameData) this.task.GameData;
    if (gameData.NumRows == 0) {
      this.CreateFirstLevel();
      return;
    }
    var numRows = gameData.NumRows;
    var numCols = gameData.NumCols;
    this.lifes = 3;

    var lowestNote = 0;
    var highestNote = 0;
    this.NoteRange.GetNoteRange(gameData.VoiceRangeFrom, gameData.Steps.ToArray(), out lowestNote, out highestNote);
    this.Paddle.SetNoteRange(lowestNote, highestNote);
    VoiceMagnet.SetNoteRange(lowestNote, highestNote);
    this.NoteRange.UpdateNoteRangeLabels();
    this.Ball.PauseForSeconds(2f);

    this.PlayMidiNotes(lowestNote, highestNote, NoteDuration);

    // Unlike the other levels, rows and columns come straight from the task data here.
    this.Blocks.CreateBlocks(numRows, numCols);
  }

  private void InitializeSynth() {
    // Created only once; later calls keep the existing synth.
    if (this.synth != null) {
      return;
    }
    this.synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Organ, 1);
  }

  private void DisposeSynth() {
    if (this.synth == null) {
      return;
    }
    Disposable.SafeDispose(ref this.synth);
  }

  private void PlayMidiNotes(int lowestNote, int highestNote, float duration) {
    if (this.synth == null) {
      Debug.LogError("Could not play midi note. Synthethizer is not initialized.");
      return;
    }
    // The lowest note plays from 0 to 1 second and the highest from 1 to 2 seconds, covering the 2
    // second ball pause.
    this.synth.PlayMidiNote(lowestNote, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(duration), 1f);
    this.synth.PlayMidiNote(highestNote, TimeSpan.FromSeconds(duration), TimeSpan.FromSeconds(duration), 1f);
  }

  public static void Show(WelEvaluator evaluation, MinigameTask minigameTask) {
    // The evaluator is bound as a single instance before the page is shown.
    MenuPage<BreakOutMenuPage>.CreateInstance(x =>
                                            x.BindInstance(evaluation).AsSingle());
    MenuPage<BreakOutMenuPage>.Instance.ShowInstance(minigameTask);
  }


  private void ShowInstance(MinigameTask minigameTask) {
    this.Open();
    this.Initialize(minigameTask);
  }

  protected override void Close() {
    base.Close();
    this.DeInitialize();
  }

  public static void Hide() {
    // Does nothing when no instance exists.
    if (MenuPage<BreakOutMenuPage>.Instance == null) {
      return;
    }
    MenuPage<BreakOutMenuPage>.Instance.Close();
  }
}

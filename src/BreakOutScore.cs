/*
 * Shows an integer score in a UI text, rewriting the text on every change; Awake starts it at
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class BreakOutScore : MonoBehaviour {
  public Text Score;

  private int score;

  private void Awake () {
    this.Reset();
  }

  public void AddPoint() {
    this.score++;
    this.UpdateScore();
  }

  public void Reset() {
    this.score = 0;
    this.UpdateScore();
  }

  private void UpdateScore() {
    this.Score.text = this.score.ToString();
  }

}

/*
 * Rates a game as destroyed*3/total stars, truncated: 5 of 8 gives 1; no blocks give 0.
 */
using UnityEngine;

public class BreakOutResult {
  public int TotalBlocks;
  public int DestroyedBlocks;

  public int Stars {
    get {
      if (this.TotalBlocks == 0) {
        return 0;
      }
      var stars = (this.DestroyedBlocks * 3) / this.TotalBlocks;
      return stars;
    }
  }
}

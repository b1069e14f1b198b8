/*
 * Lays out breakout blocks in a grid inside the play area, taking them from a pool and keeping the
 * live ones in a list. Initialize must run first, since it stores the area size that both layout
 * methods read and creates the pool and the list. Positions are offsets from the area's centre;
 * column 0 gets the largest x and later columns step to smaller x. Hit blocks return to the pool
 * one by one, and ClearBlocks returns the rest.
 */
using UnityEngine;
using System.Collections.Generic;

public class BreakOutBlocks : MonoBehaviour {
  private const string BlockName = "BreakOutBlock";

  public RectTransform BlockPool;
  public BreakOutBlock Block;

  private Pool<BreakOutBlock> blockPool;
  private List<BreakOutBlock> blocks;

  private float playAreaHeight;
  private float playAreaWidth;
  private int blocksTotal;

  public int BlocksTotal {
    get {
      return this.blocksTotal;
    }
  }

  public void Initialize(Rect playArea) {
    this.playAreaHeight = playArea.height;
    this.playAreaWidth = playArea.width;
    this.blockPool = new Pool<BreakOutBlock>(this.GetBreakOutBlock);
    this.blocks = new List<BreakOutBlock>();
  }

  public void AddObjectNameToDictionary(ref Dictionary<GameObjectType, string> dictionary) {
    dictionary.Add(GameObjectType.Block, BreakOutBlocks.BlockName);
  }

  public int GetBlockCount() {
    return this.blocks.Count;
  }

  /// <summary>
  /// Size components are fractions: x scales the area width and y the height, and as many rows are
  /// made as the height allows, centred on zero. E.g. a 1000x600 area, size (0.06, 0.1), distToWall
  /// 30 and distBetweenBlocksY 50 give 60x60 blocks, numRows = floor(500/110) = 4, row y = -165,
  /// -55, 55, 165 and column x = 440, 350, 260.
  /// </summary>
  public void CreateBlocks(Vector2 blockSize, int numCols, float distToWall, float distBetweenBlocksY) {
    var blockheight = blockSize.x * this.playAreaWidth;
    var blockwidth = blockSize.y * this.playAreaHeight;
    var resizedBlockSize = new Vector2(blockheight, blockwidth);
    var numRows = (int) Mathf.Floor((this.playAreaHeight - 2 * distBetweenBlocksY) / (blockwidth + distBetweenBlocksY));
    var lengthOfBlocks = numRows * blockwidth + (numRows + 1) * distBetweenBlocksY;
    var distToCenter = this.playAreaHeight - lengthOfBlocks;

    for (var col = 0; col < numCols; col++) {
      for (var row = 0; row < numRows; row++) {
        var block = this.SpawnBlockFromPool(this.blockPool);
        block.SetSize(resizedBlockSize);
        var blockPos = new Vector3(this.playAreaWidth / 2 - distToWall - blockheight / 2 - (distToWall + blockheight) * col,
                                   distBetweenBlocksY + (blockwidth - this.playAreaHeight + distToCenter) / 2 + (distBetweenBlocksY + blockwidth) * row);
        block.SetPosition(blockPos);
      }
    }

    this.blocksTotal = numCols * numRows;
  }

  /// <summary>
  /// E.g. a 1000x600 area with 3 rows and 2 columns gives blocks 220 wide and about 133 high, at x
  /// = 250 and 0 and at y = -183, 0, 183.
  /// </summary>
  public void CreateBlocks(int numRows, int numCols) {
    var distToWall = 50f;
    var distBetweenCols = 30f;
    var blockwidth = this.playAreaWidth / 2 / numCols - distBetweenCols; // half of space is used for blocks
    var blockheight = this.playAreaHeight / numRows - distToWall - distToWall / numRows;
    var blockSize = new Vector2(blockwidth, blockheight);

    var distToCenter = this.playAreaWidth / 2 - distBetweenCols - blockwidth;
    var distToScreen = distToWall + (blockheight - this.playAreaHeight) / 2;

    for (var col = 0; col < numCols; col++) {
      for (var row = 0; row < numRows; row++) {
        var block = this.SpawnBlockFromPool(this.blockPool);
        block.SetSize(blockSize);
        var blockPos = new Vector3(distToCenter - (distBetweenCols + blockwidth) * col,
                                   distToScreen + (distToWall + blockheight) * row);
        block.SetPosition(blockPos);
      }
    }

    this.blocksTotal = numCols * numRows;
  }

  private BreakOutBlock GetBreakOutBlock() {
    var block = this.BlockPool.InstantiateUGUI(this.Block);
    block.gameObject.SetActive(false);
    return block;
  }

  /// <summary>
  /// The name set here matches the one registered under GameObjectType.Block.
  /// </summary>
  private BreakOutBlock SpawnBlockFromPool(Pool<BreakOutBlock> pool) {
    var block = pool.Get();
    this.blocks.Add(block);
    block.name = BreakOutBlocks.BlockName;
    block.gameObject.SetActive(true);
    return block;
  }

  /// <summary>
  /// Removal lowers GetBlockCount, which the menu page checks to end the game.
  /// </summary>
  public void ReturnBlockToPool(BreakOutBlock block) {
    this.blocks.Remove(block);
    block.gameObject.SetActive(false);
    this.blockPool.Return(block);
  }

  public void ClearBlocks() {
    for (var i = 0; i < this.blocks.Count; i++) {
      this.blocks[i].gameObject.SetActive(false);
      this.blockPool.Return(this.blocks[i]);
    }
    this.blocks.Clear();
  }
}

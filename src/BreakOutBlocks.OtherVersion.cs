/*
 * Lays out pooled blocks in a grid on the right half of the play area, spawning them one at a time
 * in a coroutine and recycling them when hit or cleared. Initialize must run before anything else:
 * it stores the play-area size and creates the pool and the list of active blocks, or on later
 * calls returns the existing blocks to the pool. The row and column spawn indices are shared by
 * every spawn coroutine, so FastCreateBlocks picks up at the cell where the last run stopped,
 * while CreateBlocks starts again at the first cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// This is the pool of blocks, that can eliminated, is a part of BreakOutGame
/// </summary>
public class BreakOutBlocks : MonoBehaviour
{
    private const string BlockName = "BreakOutBlock";
    private const float BlockMarginY = 50f;
    private const float BlockMarginX = 30f;
    
    [SerializeField]
    private RectTransform blockPool;
    [SerializeField]
    private BreakOutBlock[] blocks;
    [SerializeField]
    private ConfettiParticlesEffect[] hitParticles;

    private ObjectPool<BreakOutBlock> blockObjectsPool;
    private List<BreakOutBlock> blocksList;
    private int blocksTotal;
    private float playAreaHeight;
    private float playAreaWidth;
    
    private int blockParticlesIndex;
    
    /// <summary>
    /// Holds the coroutine started by CreateBlocks so CancelCreateBlocks can stop it; the coroutine
    /// sets it back to null when it finishes.
    /// </summary>
    private IEnumerator blockCreationRoutine;
    private int rowSpawnIndex;
    private int colSpawnIndex;

    public int BlocksTotal => blocksTotal;

    public void Initialize(Rect playArea)
    {
        playAreaHeight = playArea.height;
        playAreaWidth = playArea.width;

        rowSpawnIndex = 0;
        colSpawnIndex = 0;
        
        // A second Initialize keeps the pool and returns the active blocks to it rather than
        // building a new pool.
        if (blockObjectsPool != null && blocksList != null)
        {
            ClearBlocks();
            return;
        }
        
        blockObjectsPool = new ObjectPool<BreakOutBlock>(GetBreakOutBlock, 2, 0);
        blocksList = new List<BreakOutBlock>();
    }

    public void AddObjectNameToDictionary(ref Dictionary<GameObjectType,string> objectNames)
    {
        // SpawnBlockFromPool gives every block this name, and the ball compares collision names
        // against this entry; Dictionary.Add throws if a Block entry already exists.
        objectNames.Add(GameObjectType.Block, BlockName);
    }
    
    public int GetBlockCount() => blocksList.Count;

    /// <summary>
    /// Cancel creating blocks in sequence
    /// </summary>
    public void CancelCreateBlocks()
    {
        if (blockCreationRoutine != null)
        {
            StopCoroutine(blockCreationRoutine);
        }
    }
    
    /// <summary>
    /// Create blocks in sequence from the first position, based on argument column and row counts, and animation delay
    /// </summary>
    public void CreateBlocks(int rowCount, int colCount, float animationDelay)
    {
        rowSpawnIndex = 0;
        colSpawnIndex = 0;
        blockCreationRoutine = BlockSequentialSpawn(rowCount, colCount, animationDelay);
        StartCoroutine(blockCreationRoutine);
    }

    /// <summary>
    /// Continue creating blocks in sequence from the current spawn position
    /// </summary>
    public void FastCreateBlocks(int rowCount, int colCount, float animationDelay)
    {
        StartCoroutine(BlockSequentialSpawn(rowCount, colCount, animationDelay));
    }
    
    /// <summary>
    /// Coroutine slowly adding blocks, until arguments are done.
    /// </summary>
    private IEnumerator BlockSequentialSpawn(int rowCount, int colCount, float animationDelay)
    {
        // Cell width is half the play width split over the columns minus the X margin, and cell
        // height is the play height split over the rows minus margins; blocks are square at the
        // smaller of the two. Example: a 1600 by 900 area with 3 rows and 4 columns gives width
        // 170, height about 233.3 and size 170, with the first cell at x 600 and y about -283.3,
        // columns stepping 200 left and rows stepping about 283.3 up.
        float blockRow = playAreaWidth / 2 / colCount - BlockMarginX;
        float blockCol = playAreaHeight / rowCount - BlockMarginY - BlockMarginY / rowCount;
        float blockSize = Mathf.Min(blockRow, blockCol);
        float blockX = playAreaWidth / 2 - BlockMarginX - blockRow;
        float blockY = BlockMarginY + (blockCol - playAreaHeight) / 2;

        while (colSpawnIndex < colCount)
        {
            while (rowSpawnIndex < rowCount)
            {
                BreakOutBlock block = SpawnBlockFromPool(blockObjectsPool);
                block.SetSize(blockSize);
                block.SetPosition(new Vector3(blockX - (BlockMarginX + blockRow) * colSpawnIndex,
                    blockY + (BlockMarginY + blockCol) * rowSpawnIndex));

                yield return new WaitForSeconds(animationDelay);
                rowSpawnIndex++;
            }

            rowSpawnIndex = 0;
            colSpawnIndex++;
        }

        // Set only when the whole grid is done, so a cancelled run leaves the previous total in
        // place.
        blocksTotal = colCount * rowCount;
        blockCreationRoutine = null;
    }

    /// <summary>
    /// Return new object from pool
    /// </summary>
    private BreakOutBlock GetBreakOutBlock()
    {
        // Block prefab is randomized
        int index = UnityEngine.Random.Range(0, blocks.Length);
        var block = InstantiationHelper.InstantiateAndPrepare<BreakOutBlock>(blockPool, blocks[index], false, (DiContainer)null);
        block.gameObject.SetActive(false);
        return block;
    }

    /// <summary>
    /// Logic when using initialized pool
    /// </summary>
    private BreakOutBlock SpawnBlockFromPool(ObjectPool<BreakOutBlock> pool)
    {
        BreakOutBlock block = pool.Get();
        blocksList.Add(block);
        block.name = BlockName;
        block.gameObject.SetActive(true);
        return block;
    }

    /// <summary>
    /// Shows hit particles, animates the block and returns it to the pool
    /// </summary>
    public void ReturnBlockToPool(BreakOutBlock activeBlock)
    {
        // Two confetti effects play at opposite diagonal offsets of 0.3 world units around the
        // block; the index walks round the effects array, wrapping to 0, so the oldest effect is
        // reused.
        blocksList.Remove(activeBlock);
        Vector3 pBlockPos = activeBlock.RectTransform.position;
        pBlockPos.x -= .3f;
        pBlockPos.y -= .3f;
        hitParticles[blockParticlesIndex].ShowParticles(pBlockPos, activeBlock.BlockColor);
        blockParticlesIndex++;
        if (blockParticlesIndex >= hitParticles.Length) blockParticlesIndex = 0;
        pBlockPos.x += .6f;
        pBlockPos.y += .6f;
        hitParticles[blockParticlesIndex].ShowParticles(pBlockPos, activeBlock.BlockColor);
        blockParticlesIndex++;
        if (blockParticlesIndex >= hitParticles.Length) blockParticlesIndex = 0;

        activeBlock.HitAnimation();
        blockObjectsPool.Return(activeBlock);
    }

    public void ClearBlocks()
    {
        for (int i = 0; i < blocksList.Count; i++)
        {
            // Deactivating a block fires its OnDisable, which stores its scale for the next
            // OnEnable, before it is returned to the pool.
            blocksList[i].gameObject.SetActive(false);
            blockObjectsPool.Return(blocksList[i]);
        }
        blocksList.Clear();
    }
}

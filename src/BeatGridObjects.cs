/*
 * Draws one pooled block per beat of a tempo track, but only for beats within a fixed window of 30
 * position units on each side of the current time. Setup scales the parent to the string span,
 * records the blocks' top height and removes every drawn block. UpdateGridObjects is then called
 * repeatedly. It computes the visible beat range and compares it with the previous one, rendering
 * only beats that enter and clearing only beats that leave. shownBeats maps each drawn beat index
 * to its active block, so ClearBeat can return that block to the pool. The rod colour follows the
 * multiplier colour changer through the prefab's FretboardBlock.
 */
using System;
using UnityEngine;

public class BeatGridObjects : MonoBehaviour {
    [SerializeField]
    private Transform gridObjectsParent;

    [SerializeField]
    private GameObject gridObjectPrefab;

    private FretboardBlock singleFretboardBlockRef;

    [SerializeField]
    private ScoreMultiplierColorChanger rodColorChanger;

    private readonly GameObjectPoolGeneric<FretboardBlock> blocksPool = new GameObjectPoolGeneric<FretboardBlock>(null);
    /// <summary>
    /// Holds the beat indices that currently have an active block taken from the pool.
    /// </summary>
    private readonly KeyedList<int, FretboardBlock> shownBeats = new KeyedList<int, FretboardBlock>(0);

    private TempoTrack tempoTrack;
    private IPlaybackTimeMapper<float> timeToPositionMapper;

    /// <summary>
    /// Half-open beat index ranges; the previous range is kept between calls so only the difference
    /// is redrawn.
    /// </summary>
    private IntRange previouslyRenderedBeats;
    private IntRange currentlyRenderedBeats;

    private Action<int> clearBeatAction;
    private Action<int> renderBeatAction;

    /// <summary>
    /// Top of the blocks of the grid set up last; the ball bounces on it before the first event.
    /// </summary>
    public static float BlocksTopYPosition { get; private set; }

    public void Setup(float stringSpan) {
        SetBlockStringSpan(stringSpan);
        BlocksTopYPosition = GetBlocksTopYPosition();

        ClearDrawnBeats();
    }

    public void UpdateGridObjects(TempoTrack track, IPlaybackTimeMapper<float> mapper, TimeSpan currentTime) {
        tempoTrack = track;
        timeToPositionMapper = mapper;

        if (tempoTrack == null || timeToPositionMapper == null) {
            return;
        }

        currentlyRenderedBeats = DetermineVisibleBeatsRange(tempoTrack.BeatPositions.ToArray(), currentTime, timeToPositionMapper);

        ShowBeatsOnRange(previouslyRenderedBeats, currentlyRenderedBeats);

        previouslyRenderedBeats = currentlyRenderedBeats;
    }

    public float GetBlocksTopYPosition() {
        // Takes the top as the grid's local y plus the prefab's height scale; a y of 2 and a scale
        // of 0.5 give 2.5.
        return transform.localPosition.y + gridObjectPrefab.transform.localScale.y;
    }

    private static IntRange DetermineVisibleBeatsRange(TimeSpan[] beatPositions, TimeSpan currentTime, IPlaybackTimeMapper<float> mapper) {
        if (beatPositions == null || beatPositions.Length == 0) {
            return default(IntRange);
        }

        // BinarySearch needs ascending beat times. With no exact match, the complement is the
        // first later beat: beats at 0, 1 and 2 s with time 1.5 s give 2.
        int currentBeat = Array.BinarySearch(beatPositions, currentTime);

        if (currentBeat < 0) {
            currentBeat = ~currentBeat;
        }

        int lastBeat = beatPositions.Length - 1;
        // A time after the last beat yields Length, so the result is clamped to a valid index.
        currentBeat = Mathf.Clamp(currentBeat, 0, lastBeat);

        int firstVisible = currentBeat;
        float firstPosition = mapper.GetPosition(beatPositions[firstVisible]);
        float minPosition = firstPosition - 30f;

        // Steps back while the position stays more than 30 units above the limit, and includes the
        // beat that reaches it. With positions 0, 10, 20, 30 and 40 and a current position of 40,
        // the limit is 10 and the range starts at index 1.
        for (; firstPosition > minPosition && firstVisible > 0; --firstVisible, firstPosition = mapper.GetPosition(beatPositions[firstVisible])) {
        }

        int lastVisible = currentBeat;
        float lastPosition = mapper.GetPosition(beatPositions[lastVisible]);
        float maxPosition = lastPosition + 30f;

        for (; lastPosition < maxPosition && lastVisible < lastBeat; ++lastVisible, lastPosition = mapper.GetPosition(beatPositions[lastVisible])) {
        }

        // The end is exclusive, hence the +1.
        return new IntRange(firstVisible, lastVisible + 1);
    }

    private void Start() {
        clearBeatAction = ClearBeat;
        renderBeatAction = RenderBeat;

        blocksPool.prototype = gridObjectPrefab;
        blocksPool.storageRoot = gridObjectsParent;
        singleFretboardBlockRef = gridObjectPrefab.GetComponent<FretboardBlock>();

        rodColorChanger.CurrentColorChanged += UpdateColor;
    }

    private void OnDestroy() {
        rodColorChanger.CurrentColorChanged -= UpdateColor;
        // The colour is set on the prefab's component rather than on each instance, so it is set
        // back to white here.
        SetRodColoring(Color.white);
    }

    private void UpdateColor(object sender, EventArgs e) {
        SetRodColoring(rodColorChanger.CurrentColor);
    }

    private void SetRodColoring(Color color) {
        if (singleFretboardBlockRef != null) {
            singleFretboardBlockRef.SetSharedRodColor(color);
        }
    }

    private void ClearDrawnBeats() {
        // Shown blocks go back to the pool first, so the destroy pass below also removes them.
        currentlyRenderedBeats.ForEachInRange(clearBeatAction);

        blocksPool.ForEachInPool(
            block => Destroy(block.gameObject)
        );

        blocksPool.ClearPool();

        currentlyRenderedBeats = default(IntRange);
        previouslyRenderedBeats = default(IntRange);
    }

    private void ShowBeatsOnRange(IntRange previousRange, IntRange newRange) {
        // With a previous range of [3,8) and a new range of [5,10), beats 3 and 4 are cleared and
        // beats 8 and 9 are rendered.
        previousRange.ForEachInRangeExcept(newRange, clearBeatAction);
        newRange.ForEachInRangeExcept(previousRange, renderBeatAction);
    }

    private void RenderBeat(int beatIndex) {
        FretboardBlock block = blocksPool.GetFromPool();
        TimeSpan[] beatPositions = tempoTrack.BeatPositions.ToArray();

        TimeSpan beatStart = beatPositions[beatIndex];
        // The last beat has no next beat, so it gets a width of 0.1 s.
        TimeSpan beatEnd = beatStart + TimeSpan.FromSeconds(0.1);

        if (beatIndex + 1 < beatPositions.Length) {
            beatEnd = beatPositions[beatIndex + 1];
        }

        float startPosition = timeToPositionMapper.GetPosition(beatStart);
        float endPosition = timeToPositionMapper.GetPosition(beatEnd);
        // The width exceeds the beat spacing by 0.05, so neighbouring blocks overlap. Positions 2
        // and 3 give a width of 1.05 centred at 2.525.
        float width = endPosition - startPosition + 0.05f;

        block.gameObject.SetActive(true);

        Transform blockTransform = block.transform;
        float centerPosition = startPosition + 0.5f * width;

        blockTransform.localPosition = new Vector3(centerPosition, 0f, 0f);
        blockTransform.localScale = new Vector3(width, 1f, 1f);
        blockTransform.localRotation = Quaternion.identity;

        int measureIndex = tempoTrack.GetMeasureIndexForBeatId(beatIndex), measureParity = measureIndex % 2;

        // Measures alternate colouring by even or odd measure index.
        block.SetBasicColoring(measureParity == 0, false);

        // The rod shows only on the first beat of a measure.
        bool isBarStart = tempoTrack.BarStartIndices[measureIndex] == beatIndex;

        block.SetRodEnabled(isBarStart);

        shownBeats.Update(beatIndex, block);
    }

    private void ClearBeat(int beatIndex) {
        FretboardBlock block;

        // Beats that are not shown are skipped, so clearing a range that holds undrawn beats has
        // no effect.
        if (shownBeats.TryGetValue(beatIndex, out block)) {
            block.gameObject.SetActive(false);

            blocksPool.ReturnToPool(block);
            shownBeats.Remove(beatIndex);
        }
    }

    private void SetBlockStringSpan(float span) {
        gridObjectsParent.localScale = new Vector3(1f, 1f, span);
    }
}

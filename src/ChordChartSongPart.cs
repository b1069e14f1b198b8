/*
 * Shows one song part of a chord chart. Populate keeps the part's measures and the shared chord
 * item table, sets the title, and rebuilds one ChordChartPattern child for each pattern that
 * PatternFinder finds in those measures. Each pattern child gets the same item table and this
 * part. SeekToPart asks the menu page to jump to the part's first measure.
 */
using static ChordChart;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using Analysis;
using System.Linq;
using System.Collections.Generic;

public class ChordChartSongPart : MonoBehaviour
{
    public const float MinLeftOffset = 200;

    [SerializeField] private Text title;
    [SerializeField] private ChordChartPattern patternPrefab;
    [SerializeField] private Transform patternsRoot;

    private SongPartData songPart;
    private ChordChartItem[][] chordItems;

    public ChordChartMenuPage MenuPage
    {
        get;
        set;
    }

    public void Populate(SongPartData songPartData, ChordChartItem[][] items, ChordChartMenuPage menuPage)
    {
        songPart = songPartData;
        chordItems = items;
        MenuPage = menuPage;

        title.text = songPartData.Title;

        List<PatternData> patterns = PatternFinder.FindPatterns(songPartData.Measures);        
        CreatePatterns(patterns);
    }

    public float GetPatternsWidth()
    {
        // The cast throws if patternsRoot is not a RectTransform, and sizeDelta matches the
        // rendered width only when the root's anchors don't stretch.
        return ((RectTransform)patternsRoot).sizeDelta.x;
    }

    public void SetLeftOffset(float leftOffset)
    {
        LayoutElement titleLayoutElement = title.GetComponent<LayoutElement>();

        if (titleLayoutElement == null)
        {
            ChordChartMenuPage.Log.Error("No layout element on a song part title in the chord chart");
            return;
        }

        titleLayoutElement.preferredWidth = leftOffset;
    }

    public void SeekToPart()
    {
        // chordItems is indexed by measure Id, not by position in Measures, and the seek targets
        // beat 0 with that measure's first item. First throws if the part has no measures.
        int firstMeasureId = songPart.Measures.First().Id;
        ChordChartItem firstItem = chordItems[firstMeasureId][0];

        MenuPage.SeekToPosition(firstMeasureId, 0, firstItem);
    }
    
    private void CreatePatterns(List<PatternData> patterns)
    {
        // Remove old
        foreach (Transform child in patternsRoot)
        {
            // Destroy takes effect at the end of the frame, so the old children are still under
            // patternsRoot while the new ones are added.
            Destroy(child.gameObject);
        }

        // Create new
        foreach (PatternData pattern in patterns)
        {
            CreatePattern(pattern);
        }
    }

    private void CreatePattern(PatternData pattern)
    {
        ChordChartPattern chordChartPattern = InstantiateExtensions.InstantiateAndPrepare<ChordChartPattern>(patternsRoot, patternPrefab, false, null);
        chordChartPattern.Populate(pattern, chordItems, this);
    }
}

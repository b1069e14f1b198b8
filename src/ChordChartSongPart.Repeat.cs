/*
 * Shows one song part in the chord chart as its title followed by pattern views. Populate stores
 * the part data, the chord item grid and the menu page, then runs the pattern finder on the part's
 * measures. It rebuilds the child pattern objects under patternsRoot, and each child receives the
 * same chord items and this part. GetPatternsWidth and SetLeftOffset let the caller line up titles
 * across parts. SeekToPart jumps the menu page to the part's first measure.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static ChordChart;
using Zenject;

public class ChordChartSongPart : MonoBehaviour
{
    public const float MinLeftOffset = 200f;

    [SerializeField]
    private Text title;
    [SerializeField]
    private ChordChartPattern patternPrefab;
    [SerializeField]
    private Transform patternsRoot;

    private SongPartData songPart;
    /// <summary>
    /// Indexed by measure Id and then by item within that measure, as SeekToPart reads it.
    /// </summary>
    private ChordChartItem[][] chordItems;

    public ChordChartMenuPage MenuPage { get; set; }

    public void Populate(SongPartData songPartData, ChordChartItem[][] items, ChordChartMenuPage menuPage)
    {
        songPart = songPartData;
        chordItems = items;
        this.MenuPage = menuPage;
        title.text = songPartData.Title;
        List<PatternData> patterns = ChordChartPatternFinder.FindPatterns(songPartData.Measures);
        CreatePatterns(patterns);
    }

    public float GetPatternsWidth()
    {
        return ((RectTransform)patternsRoot).sizeDelta.x;
    }

    public void SetLeftOffset(float offset)
    {
        LayoutElement component = title.GetComponent<LayoutElement>();
        if (component == null)
        {
            ChordChartMenuPage.Log.Error("No layout element on a song part title in the chord chart");
            return;
        }
        // The title's preferred width acts as the left offset, so the patterns start after it.
        component.preferredWidth = offset;
    }

    public void SeekToPart()
    {
        // First throws when the part has no measures, so SeekToPart needs at least one.
        int id = songPart.Measures.First<MeasureData>().Id;
        ChordChartItem chordChartButton = chordItems[id][0];
        this.MenuPage.SeekToPosition(id, 0, chordChartButton);
    }

    private void CreatePatterns(List<PatternData> patterns)
    {
        // Old pattern views are removed before new ones are built, so repopulating doesn't stack
        // them. Unity destroys these objects at the end of the frame.
        foreach (Transform rect in patternsRoot)
        {
            UnityEngine.Object.Destroy(rect.gameObject);
        }
        foreach (PatternData patternData in patterns)
        {
            CreatePattern(patternData);
        }
    }

    private void CreatePattern(PatternData pattern)
    {
        ChordChartPattern chordChartPattern = PrefabInstantiation.InstantiateAndPrepare<ChordChartPattern>(patternsRoot, patternPrefab, false, null);
        chordChartPattern.Populate(pattern, chordItems, this);
    }
}

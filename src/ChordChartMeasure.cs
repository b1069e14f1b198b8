/*
 * Rebuilds a measure's cells. It clears the old children, then creates one ChordChartItem per beat
 * slot and returns them in beat order.
 */
using Zenject;
using UnityEngine;

public class ChordChartMeasure : MonoBehaviour
{
    [SerializeField] private ChordChartItem itemPrefab;
    [SerializeField] private Transform itemsRoot;

    public ChordChartItem[] Populate(ChordChart.MeasureData data, ChordChartPattern parent)
    {
        foreach(Transform child in itemsRoot)
        {
            // Destroy takes effect at the end of the frame, so the old children still exist while
            // the new ones are added.
            Destroy(child.gameObject);
        }

        var chords = data.GetChordArray();

        var items = new ChordChartItem[chords.Length];
        for (int i = 0; i < chords.Length; i++)
        {
            var chordItem = chords[i];
            var lastItem = i > 0 ? chords[i - 1] : null;

            var chordName = string.Empty;
            // An empty slot becomes a grey, unnamed, unlabelled cell.
            var color = Colors.Grey5;
            var showText = false;

            if (chordItem != null)
            {
                chordName = chordItem.Name;
                color = ColorHandler.GetChordPitchColor(chordItem.Name);
                // A label appears only where the chord changes, so C, C, G labels the first and
                // third slots. A chord right after an empty slot is labelled too.
                showText = lastItem == null || chordItem.Name != lastItem.Name;
            }

            var item = itemsRoot.InstantiateAndPrepare(itemPrefab);
            item.Populate(chordName, color, parent, data.Id, i, showText);
            items[i] = item;
        }
        return items;
    }
}

/*
 * Provides a concrete bar graph type and a generic base that keeps one pooled bar per data entry.
 * Initialize creates the pool and the list. Populate draws bars from the pool and fills each one
 * from its matching data entry. Clear returns the bars to the pool and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

public class BarGraph : SimpleBarGraph<BarGraphBar, BarGraphScaleMark> {}

public abstract class SimpleBarGraph<T, U> : BarGraph<T, U> where T : BarGraphBar where U : BarGraphScaleMark
{
    private Pool<T> barPool;
    private List<T> barList;

    protected override void Initialize(bool useBackground)
    {
        base.Initialize(useBackground);

        barPool = new Pool<T>(CreateBar);
        barList = new List<T>();
    }

    protected override void Populate(bool animated, bool useBackground, string overrideBackgroundAssetPrefabName)
    {
        base.Populate(animated, useBackground, overrideBackgroundAssetPrefabName);

        // The loop below indexes data by the position in barList, so this call is expected to
        // leave one bar per data entry in the list.
        PickFromPool(ref barPool, ref barList, data.Length);

        for (int i = 0; i < barList.Count; ++i)
        {
            PopulateBar(barList[i], data[i], animated);
        }
    }

    protected override void Clear()
    {
        base.Clear();

        PutAllBackIntoPool(ref barPool, ref barList);

        barList.Clear();
    }
}

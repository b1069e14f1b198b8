/*
 * Keeps the graph's bars in a pool: Initialize creates it, Populate takes data.Length bars from it
 * and fills them, and Clear returns them.
 */
using System.Collections.Generic;

public abstract class SimpleBarGraph<T, U> : BarGraph<T, U> where T : BarGraphBar where U : BarGraphScaleMark
{
	private Pool<T> barPool;

	private List<T> barList;

	protected override void Initialize(bool resetLayout)
	{
		base.Initialize(resetLayout);
		barPool = new Pool<T>(CreateBar, 0, 0);
		barList = new List<T>();
	}

	protected override void Populate(bool animate, bool resetLayout, string label)
	{
		base.Populate(animate, resetLayout, label);
		PickFromPool(ref barPool, ref barList, data.Length);
		// Bar i shows data[i], so bars keep the order of the data.
		for (int i = 0; i < barList.Count; i++)
		{
			PopulateBar(barList[i], data[i], animate);
		}
	}

	protected override void Clear()
	{
		base.Clear();
		PutAllBackIntoPool(ref barPool, ref barList);
		barList.Clear();
	}
}

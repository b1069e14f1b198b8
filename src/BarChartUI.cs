/*
 * Manages chart bars pooled from copies of barBgPrototype. SetBarCount passes the pool through
 * DeactivatePool and then resizes it to count, RepositionBars lays it out from firstBarPosition by
 * barSpacing, and the setters change one bar's height or color.
 */
using UnityEngine;

public class BarChartUI : MonoBehaviour {
	public GameObject barBgPrototype;
	private GameObject[] barPool;
	public Vector3 barSpacing;
	public Vector3 firstBarPosition;

    public void RepositionBars() {
        PoolUtility.ArrangeBarsAlongHorizontalAxis(barPool, barSpacing, firstBarPosition);
    }

    public void SetBarCount(int count) {
        PoolUtility.DeactivatePool(barPool);
		PoolUtility.AdjustPoolCount(ref barPool, barBgPrototype, count, true, false);
    }

    public void SetBarHeight(int index, int height) {
        // index must lie within the current pool, and a bar without a UIWidget keeps its old
        // height.
        UIWidget bar = barPool[index].GetComponent<UIWidget>();
        if (bar != null) {
            bar.height = height;
        }
    }

    public void SetBarColor(int index, Color color) {
        UIWidget bar = barPool[index].GetComponent<UIWidget>();
        TweenColor(bar, color);
    }

    private void TweenColor(UIWidget bar, Color color) {
        TweenColor tween = UITweener.Begin<TweenColor>(bar.gameObject, 0.3f);
        tween.from = bar.color;
        tween.to = color;
    }
}

/*
 * Holds a set of clones of a hidden prototype and lays them out along X from a table of positions.
 */
using UnityEngine;

public class GameObjectTimeGrid : MonoBehaviour
{
	public GameObject prototype;
	public GameObject[] pool;

	public int PoolSize
	{
		get
		{
			if (pool == null) return 0;
			return pool.Length;
		}
	}

	void Start()
	{
		prototype.SetActive(false);
	}

	public void SetPoolSize(int newSize)
	{
		DevelopmentUtils.DestroyGameObjects(pool);
		DevelopmentUtils.CloneGameObjects(ref pool, prototype, newSize);
	}

	public void SetGameObjectXPositions(float[] xPositionTable, Vector3 positionOffset, Vector3 eulerOffset, Vector3 scaleOffset)
	{
		// Each clone is first reset to the shared offsets, then only X is replaced; pool must hold
		// at least as many clones as the table has entries.
		for (int i = 0; i < xPositionTable.Length; ++i)
		{
			Transform transform = pool[i].transform;
			transform.localPosition = positionOffset;
			transform.localEulerAngles = eulerOffset;
			transform.localScale = scaleOffset;
			UIRectTransformUtility.SetLocalPositionX(transform, xPositionTable[i]);
		}
	}
}

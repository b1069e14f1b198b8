/*
 * Shows a title and one skill item under this transform for each value, in the given order.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLSummarySkillBlock : MonoBehaviour
{
    public DLSummarySkillItem SkillItemPrefab;

    public Text Title;

    public void Initialize(string title, params string[] values)
    {
        Title.text = title;
        for (int i = 0; i < values.Length; i++)
        {
            DLSummarySkillItem item = transform.InstantiateAndPrepare(SkillItemPrefab);
            item.Initialize(values[i]);
            // Only the first item gets a top padding of 10; later items keep the prefab's padding.
            if (i == 0)
            {
                item.Padding.top = 10; 
            }
        }
    }
}

/*
 * Lists playlist tasks as pooled rows and fades them in or out one interval apart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class DailyLessonPlaylistView : PooledListView<DailyLessonPlaylistRow, Task>
{
    public void Populate(List<Task> tasks)
    {
        Clear();
        AddItems(tasks, false);
        for (int i = 0; i < Items.Count; i++)
        {
            // With 3 rows, rows 0 and 1 show their line and row 2 does not.
            Items[i].Line.SetActive(i < Items.Count - 1);
        }
    }

    /// <summary>
    /// Fades the rows in (or out) one after another, starting after the delay, one interval apart.
    /// </summary>
    public IEnumerator ShowItems(bool show, float delay = 0f, float interval = 0.1f)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        foreach (var row in Items)
        {
            if (show)
            {
                row.Show();
            }
            else
            {
                row.Hide();
            }
            yield return new WaitForSeconds(interval);
        }
    }

    public IEnumerator HideItems(float delay = 0f, float interval = 0.1f)
    {
        yield return ShowItems(false, delay, interval);
        // Waits out the last row's fade. With the 0.1 s default interval already spent after that
        // row, 0.5 − 0.1 = 0.4 s more, so the coroutine ends when that fade does. The Max keeps
        // the wait at zero for intervals over 0.5 s.
        yield return new WaitForSeconds(Mathf.Max(0f, DailyLessonPlaylistRow.FadeDuration - interval));
    }

    protected override void ShowNoResults()
    {
    }

    protected override void HideNoResults()
    {
    }
}

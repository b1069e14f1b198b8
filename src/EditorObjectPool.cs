/*
 * Keeps three pools of inactive UI objects (tab events, measure lines and grid lines) cloned from
 * serialized prefabs under parent transforms given to InjectDependencies. InjectDependencies
 * builds the lists, so it must run before any Get or Insert call. A Get call reuses the first
 * inactive entry after restoring prefab colors, scale and other visual state. If no entry is free,
 * it grows the pool by five and hands out the last new one. At the cap, it logs a warning and
 * returns the first entry as it stands. Insert only deactivates an object, and that is what marks
 * it free again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Handle instantiation of editor tab events and background lines. Takes care of newly instantiated objects and initial pools.
public class EditorObjectPool : MonoBehaviour
{
    [SerializeField] private EditorTabEvent editorTabEventPrefab; // Will be instantiated from this blueprint
    [SerializeField] private TabBackgroundLine measureLinePrefab; // Will be instantiated from this blueprint
    [SerializeField] private TabBackgroundLine gridLinePrefab;    // Will be instantiated from this blueprint

    private Transform tabEventRoot;
    private Transform measureLineRoot;
    private Transform gridLineRoot;

    private List<EditorTabEvent> editorTabEventPool;
    private List<TabBackgroundLine> measureLinePool;
    private List<TabBackgroundLine> gridLinePool;

    #region Pooling

    /// <summary>
    /// These counts are cloned once each, when InjectDependencies runs, so the first Get calls need
    /// no Instantiate.
    /// </summary>
    private int editorTabEventPoolInitSize = 15;
    private int measureLinePoolInitSize = 10;
    private int gridLinePoolInitSize = 25;

    // Maximum pool size: once reached, no more game objects are instantiated
    private int editorTabEventPoolMaxSize = 500;
    private int measureLinePoolMaxSize = 40;
    private int gridLinePoolMaxSize = 120;

    /// <summary>
    /// Shared by all three pools. A miss adds this many objects at once, so that the next few
    /// misses find free ones.
    /// </summary>
    private int growStepSize = 5;

    #endregion

    public void InjectDependencies
    (
        Transform tab_event_root,
        Transform measure_line_root,
        Transform grid_line_root
    )
    {
        // The roots must be stored before the pools are built, because each new object is parented
        // to its root as it is cloned.
        tabEventRoot = tab_event_root;
        measureLineRoot = measure_line_root;
        gridLineRoot = grid_line_root;

        // Initialize pools
        InitializeEditorTabEventPool();
        InitializeMeasureLinePool();
        InitializeGridLinePool();
    }

    // Return an editor tab event
    public EditorTabEvent GetEditorTabEventFromPool()
    {
        EditorTabEvent tab_event = GetInActiveEditorTabEventFromPool();

        if (tab_event != null)
        {
            return tab_event;
        }
        else
        {
            // For example, a miss at Count 495 passes, since 495 plus 5 is 500, and the pool grows
            // to 500. The next miss at 500 falls to the warning branch.
            if ((editorTabEventPool.Count + growStepSize) <= editorTabEventPoolMaxSize)
            {
                for (int i = 0; i < growStepSize; i++)
                {
                    tab_event = InstantiateAndSetupEditorTabEvent();
                    editorTabEventPool.Add(tab_event);
                }

                // Only the last of the five new objects is activated and returned. The other four
                // stay inactive for later calls. New clones skip the reset step because they
                // already carry the prefab state.
                tab_event.gameObject.SetActive(true); // Use one immediately

                return tab_event;
            }
            else
            {
                Debug.LogWarning(string.Format("EditorTabEvent pool size reached: currently {0} vs. {1} initial maximum!",
                    editorTabEventPool.Count, editorTabEventPoolMaxSize));

                // Element 0 is returned whether it is active or not, and without the reset that
                // reuse applies, so the caller may get an object that is already in use.
                return editorTabEventPool.First(); // Get first and leave alone
            }
        }
    }

    // Return an editor tab event to the pool
    public void InsertEditorTabEventToPool(EditorTabEvent tab_event)
    {
        // Deactivating is the only way an object is marked free. The scan tests activeInHierarchy,
        // so an object stays taken until this runs.
        tab_event.gameObject.SetActive(false);
    }

    // Return a measure line
    public TabBackgroundLine GetMeasureLineFromPool()
    {
        TabBackgroundLine measure_line = GetInActiveMeasureLineFromPool();

        if (measure_line != null)
        {
            return measure_line;
        }
        else
        {
            // For example, the measure pool goes 10, 15 and so on up to 40. At 40, the check 40
            // plus 5 against 40 fails.
            if ((measureLinePool.Count + growStepSize) <= measureLinePoolMaxSize)
            {
                for (int i = 0; i < growStepSize; i++)
                {
                    measure_line = InstantiateAndSetupMeasureLine();
                    measureLinePool.Add(measure_line);
                }

                measure_line.gameObject.SetActive(true); // Use one immediately

                return measure_line;
            }
            else
            {
                Debug.LogWarning(string.Format("MeasureLine pool size reached: currently {0} vs. {1} initial maximum!",
                    measureLinePool.Count, measureLinePoolMaxSize));

                // As for tab events, the first line comes back unreset and possibly still shown.
                return measureLinePool.First(); // Get first and leave alone
            }
        }
    }

    // Return a measure line to the pool
    public void InsertMeasureLineToPool(TabBackgroundLine measure_line)
    {
        measure_line.gameObject.SetActive(false);
    }

    // Return a grid line
    public TabBackgroundLine GetGridLineFromPool()
    {
        TabBackgroundLine grid_line = GetInActiveGridLineFromPool();

        if (grid_line != null)
        {
            return grid_line;
        }
        else
        {
            // For example, the grid pool grows 25, 30 and so on to 120. A miss at 120 reaches the
            // warning branch.
            if ((gridLinePool.Count + growStepSize) <= gridLinePoolMaxSize)
            {
                for (int i = 0; i < growStepSize; i++)
                {
                    grid_line = InstantiateAndSetupGridLine();
                    gridLinePool.Add(grid_line);
                }

                grid_line.gameObject.SetActive(true); // Use one immediately

                return grid_line;
            }
            else
            {
                Debug.LogWarning(string.Format("GridLine pool size reached: currently {0} vs. {1} initial maximum!",
                    gridLinePool.Count, gridLinePoolMaxSize));

                return gridLinePool.First(); // Get first and leave alone
            }
        }
    }

    // Return a grid line to the pool
    public void InsertGridLineToPool(TabBackgroundLine grid_line)
    {
        // The line keeps its changed colors and scale until the next Get resets them.
        grid_line.gameObject.SetActive(false);
    }

    // Instantiate initial editor tab event pool
    void InitializeEditorTabEventPool()
    {
        editorTabEventPool = new List<EditorTabEvent>();

        for (int i = 0; i < editorTabEventPoolInitSize; i++)
        {
            var tab_event = InstantiateAndSetupEditorTabEvent();

            editorTabEventPool.Add(tab_event);
        }
    }

    // Instantiate initial measure line pool
    void InitializeMeasureLinePool()
    {
        measureLinePool = new List<TabBackgroundLine>();

        for (int i = 0; i < measureLinePoolInitSize; i++)
        {
            TabBackgroundLine line = InstantiateAndSetupMeasureLine();

            measureLinePool.Add(line);
        }
    }

    // Instantiate initial grid line pool
    void InitializeGridLinePool()
    {
        gridLinePool = new List<TabBackgroundLine>();

        for (int i = 0; i < gridLinePoolInitSize; i++)
        {
            TabBackgroundLine line = InstantiateAndSetupGridLine();

            gridLinePool.Add(line);
        }
    }

    #region Instantiate & Setup

    // Instantiate an editor tab event to add to the pool
    public EditorTabEvent InstantiateAndSetupEditorTabEvent()
    {
        // Public, unlike the line versions, so a clone can be made outside the pool. Such a clone
        // is not added to any list.
        EditorTabEvent tab_event = Instantiate(editorTabEventPrefab);
        
        // Copying the prefab name drops the "(Clone)" suffix that Instantiate adds.
        tab_event.name = editorTabEventPrefab.name;
        // SetParent keeps world position by default, which can change local scale, so the scale is
        // set back to one right after.
        tab_event.transform.SetParent(tabEventRoot);
        tab_event.transform.localScale = Vector3.one;
        // Clones start inactive, so the scan counts them as free until handed out.
        tab_event.gameObject.SetActive(false);

        return tab_event;
    }

    // Instantiate a measure line to add to the pool
    TabBackgroundLine InstantiateAndSetupMeasureLine()
    {
        TabBackgroundLine measure_line = Instantiate(measureLinePrefab);

        measure_line.name = measureLinePrefab.name;
        measure_line.transform.SetParent(measureLineRoot);
        measure_line.transform.localScale = Vector3.one;
        measure_line.gameObject.SetActive(false);
        // Both line kinds share one type, and this flag tells them apart; grid lines set it to
        // false.
        measure_line.IsMeasure = true;

        return measure_line;
    }

    // Instantiate a grid line to add to the pool
    TabBackgroundLine InstantiateAndSetupGridLine()
    {
        TabBackgroundLine grid_line = Instantiate(gridLinePrefab);

        grid_line.name = gridLinePrefab.name;
        grid_line.transform.SetParent(gridLineRoot);
        grid_line.transform.localScale = Vector3.one;
        grid_line.gameObject.SetActive(false);
        grid_line.IsMeasure = false;

        return grid_line;
    }

    #endregion

    #region Get InActive Object from Pool

    // Get editor tab event from pool
    EditorTabEvent GetInActiveEditorTabEventFromPool()
    {
        for (int i = 0; i < editorTabEventPool.Count; i++)
        {
            // activeInHierarchy is also false when a parent root is inactive, so while a root is
            // hidden every object under it reads as free.
            if (!editorTabEventPool[i].gameObject.activeInHierarchy)
            {
                EditorTabEvent result = editorTabEventPool[i];

                // Values a caller may have changed are copied back from the prefab fields before
                // reuse: image color, scale and the three color fields.
                result.GetComponent<UnityEngine.UI.Image>().color = editorTabEventPrefab.GetComponent<UnityEngine.UI.Image>().color; // Revert color
                result.transform.localScale = Vector3.one; // Revert scale
                result.normalColor = editorTabEventPrefab.normalColor; // Revert colors
                result.selectedNormalColor = editorTabEventPrefab.selectedNormalColor;
                result.outOfBoundsColor = editorTabEventPrefab.outOfBoundsColor;

                // Activated here, so every Get path that finds a free entry returns an active
                // object.
                result.gameObject.SetActive(true);

                return result;
            }
        }

        return null;
    }

    // Get grid line from pool
    TabBackgroundLine GetInActiveGridLineFromPool()
    {
        for (int i = 0; i < gridLinePool.Count; i++)
        {
            if (!gridLinePool[i].gameObject.activeInHierarchy)
            {
                TabBackgroundLine result = gridLinePool[i];

                // Grid lines reset only image color and scale. They carry no stripe or markers.
                result.GetComponent<UnityEngine.UI.Image>().color = gridLinePrefab.GetComponent<UnityEngine.UI.Image>().color; // Revert color
                result.transform.localScale = Vector3.one; // Revert scale

                result.gameObject.SetActive(true);

                return result;
            }
        }

        return null;
    }

    // Get measure line from pool
    TabBackgroundLine GetInActiveMeasureLineFromPool()
    {
        for (int i = 0; i < measureLinePool.Count; i++)
        {
            if (!measureLinePool[i].gameObject.activeInHierarchy)
            {
                TabBackgroundLine result = measureLinePool[i];
                
                result.transform.localScale = Vector3.one; // Revert scale
                result.GetComponent<UnityEngine.UI.Image>().color = measureLinePrefab.GetComponent<UnityEngine.UI.Image>().color; // Revert color
                // Measure lines also reset the stripe's color and size to the prefab's values.
                result.backgroundStripe.color = measureLinePrefab.backgroundStripe.color; // Revert color
                result.backgroundStripe.GetComponent<RectTransform>().sizeDelta = measureLinePrefab.backgroundStripe.GetComponent<RectTransform>().sizeDelta; // Revert size

                // Marker visibility, color and anchored position come from the prefab, so markers
                // set on an earlier use do not carry over to the reused line.
                result.exerciseRangeMarker1.gameObject.SetActive(measureLinePrefab.exerciseRangeMarker1.gameObject.activeInHierarchy);
                result.exerciseRangeMarker2.gameObject.SetActive(measureLinePrefab.exerciseRangeMarker2.gameObject.activeInHierarchy);
                result.exerciseRangeMarker1.GetComponent<UnityEngine.UI.Image>().color = measureLinePrefab.exerciseRangeMarker1.GetComponent<UnityEngine.UI.Image>().color; // Revert color
                result.exerciseRangeMarker2.GetComponent<UnityEngine.UI.Image>().color = measureLinePrefab.exerciseRangeMarker2.GetComponent<UnityEngine.UI.Image>().color; // Revert color
                result.exerciseRangeMarker1.rectTransform.anchoredPosition = measureLinePrefab.exerciseRangeMarker1.rectTransform.anchoredPosition; // Revert position
                result.exerciseRangeMarker2.rectTransform.anchoredPosition = measureLinePrefab.exerciseRangeMarker2.rectTransform.anchoredPosition;
                
                // Activated last, after all resets, and then returned.
                result.gameObject.SetActive(true);

                return result;
            }
        }

        return null;
    }

    #endregion
}

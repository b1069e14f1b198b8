/*
 * Keeps three pools of editor visuals, each a list of instances under its own root: tab events,
 * measure lines and grid lines. An object counts as free when its GameObject is inactive in the
 * hierarchy. InjectDependencies must run first, because it stores the roots and fills every pool
 * to its initial size; until then the lists are null. A Get call scans for an inactive instance,
 * resets it to the prefab's look and activates it. Failing that, it grows the pool by a fixed step
 * up to a cap, and past the cap it hands back the first pooled object. Returning an object only
 * deactivates it, and it never leaves the list.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used to reduce and reuse the amount of instantiated objects in the scene.
/// </summary>
public class EditorObjectPool : MonoBehaviour
{
    #region [Public & Serialized Members]

    #region [Prefabs]

    [SerializeField]
    private EditorTabEvent editorTabEventPrefab;
    [SerializeField]
    private TabMeasureLine measureLinePrefab;
    [SerializeField]
    private TabGridLine gridLinePrefab;

    #endregion

    #endregion

    #region [Private & Serialized Members]

    #region [Parents]

    private Transform tabEventRoot;
    private Transform measureLineRoot;
    private Transform gridLineRoot;

    #endregion

    #region [Init pool sizes]

    /// <summary>
    /// Counts created by InjectDependencies before any request.
    /// </summary>
    private int editorTabEventPoolInitSize = 15;
    private int measureLinePoolInitSize = 10;

    private int gridLinePoolInitSize = 25;

    #endregion

    #region [Initial max pool sizes]

    /// <summary>
    /// Growth stops when another step would pass these caps; with steps of 5 the tab event pool
    /// goes 15, 20 and so on up to exactly 500.
    /// </summary>
    private int editorTabEventPoolMaxSize = 500;
    private int measureLinePoolMaxSize = 40;
    private int gridLinePoolMaxSize = 120;

    #endregion

    #region [Pool step size]

    /// <summary>
    /// Number of instances added each time a Get call finds none free.
    /// </summary>
    private int growStepSize = 5;

    #endregion

    #region [Pools]

    private System.Collections.Generic.List<EditorTabEvent> editorTabEventPool;
    private System.Collections.Generic.List<TabMeasureLine> measureLinePool;
    private System.Collections.Generic.List<TabGridLine> gridLinePool;

    #endregion

    #endregion

    #region [Public Methods]

    /// <summary>
    /// The roots are set before the pools are filled because the init methods parent each new
    /// instance under them.
    /// </summary>
    public void InjectDependencies(Transform tabEventParent, Transform measureLineParent, Transform gridLineParent)
    {
        tabEventRoot = tabEventParent;
        measureLineRoot = measureLineParent;
        gridLineRoot = gridLineParent;

        InitializeEditorTabEventPool();
        InitializeMeasureLinePool();
        InitializeGridLinePool();
    }

    public EditorTabEvent GetEditorTabEventFromPool()
    {
        EditorTabEvent editorTabEvent = GetInActiveEditorTabEventFromPool();

        // Try getting an existing object, if exists - return it
        if (editorTabEvent != null)
        {
            return editorTabEvent;
        }

        //// if not, grow pool but only up to maximum size
        if (editorTabEventPool.Count + growStepSize <= editorTabEventPoolMaxSize)
        {
            // All new instances start inactive; only the last one is activated and returned, and
            // the others stay free for later calls.
            for (int i = 0; i < growStepSize; i++)
            {
                editorTabEvent = InstantiateAndSetupEditorTabEvent();
                editorTabEventPool.Add(editorTabEvent);
            }

            // return last instantiated
            editorTabEvent.gameObject.SetActive(true);
            return editorTabEvent;
        }

        Debug.LogWarning(string.Format("EditorTabEvent pool size reached: currently {0} vs. {1} initial maximum!",
            editorTabEventPool.Count,
            editorTabEventPoolMaxSize));
        // Reached maximum pool size, return first in the pool to reuse it
        return editorTabEventPool.First();
    }

    public void InsertEditorTabEventToPool(EditorTabEvent editorTabEvent)
    {
        // The object stays in the list; being inactive is what lets the GetInActive scan pick it
        // again.
        editorTabEvent.gameObject.SetActive(false);
    }

    public TabMeasureLine GetMeasureLineFromPool()
    {
        TabMeasureLine measureLine = GetInActiveMeasureLineFromPool();

        // Try getting an existing object, if exists - return it
        if (measureLine != null)
        {
            return measureLine;
        }

        //// if not, grow pool but only up to maximum size
        if (measureLinePool.Count + growStepSize <= measureLinePoolMaxSize)
        {
            for (int i = 0; i < growStepSize; i++)
            {
                measureLine = InstantiateAndSetupMeasureLine();
                measureLinePool.Add(measureLine);
            }

            // return last instantiated
            measureLine.gameObject.SetActive(true);
            return measureLine;
        }

        Debug.LogWarning(string.Format("MeasureLine pool size reached: currently {0} vs. {1} initial maximum!",
            measureLinePool.Count,
            measureLinePoolMaxSize));
        // Reached maximum pool size, return first in the pool to reuse it
        return measureLinePool.First();
    }

    /// <summary>
    /// Only deactivates the line; its reset happens later, when GetInActiveMeasureLineFromPool
    /// hands it out again.
    /// </summary>
    public void InsertMeasureLineToPool(TabBackgroundLine measureLine)
    {
        measureLine.gameObject.SetActive(false);
    }

    public TabGridLine GetGridLineFromPool()
    {
        TabGridLine gridLine = GetInActiveGridLineFromPool();

        // Try getting an existing object, if exists - return it
        if (gridLine != null)
        {
            return gridLine;
        }

        //// if not, grow pool but only up to maximum size
        if (gridLinePool.Count + growStepSize <= gridLinePoolMaxSize)
        {
            for (int i = 0; i < growStepSize; i++)
            {
                gridLine = InstantiateAndSetupGridLine();
                gridLinePool.Add(gridLine);
            }

            // return last instantiated
            gridLine.gameObject.SetActive(true);
            return gridLine;
        }

        Debug.LogWarning(string.Format("GridLine pool size reached: currently {0} vs. {1} initial maximum!",
            gridLinePool.Count,
            gridLinePoolMaxSize));
        // Reached maximum pool size, return first in the pool to reuse it
        return gridLinePool.First();
    }

    public void InsertGridLineToPool(TabBackgroundLine gridLine)
    {
        gridLine.gameObject.SetActive(false);
    }

    #endregion

    #region [Private Methods]

    /// <summary>
    /// Runs only from InjectDependencies and replaces any earlier list with a fresh one.
    /// </summary>
    private void InitializeEditorTabEventPool()
    {
        editorTabEventPool = new System.Collections.Generic.List<EditorTabEvent>();
        for (int i = 0; i < editorTabEventPoolInitSize; i++)
        {
            var editorTabEvent = InstantiateAndSetupEditorTabEvent();
            editorTabEventPool.Add(editorTabEvent);
        }
    }

    private void InitializeMeasureLinePool()
    {
        measureLinePool = new System.Collections.Generic.List<TabMeasureLine>();
        for (int i = 0; i < measureLinePoolInitSize; i++)
        {
            var measureLine = InstantiateAndSetupMeasureLine();
            measureLinePool.Add(measureLine);
        }
    }

    private void InitializeGridLinePool()
    {
        gridLinePool = new System.Collections.Generic.List<TabGridLine>();
        for (int i = 0; i < gridLinePoolInitSize; i++)
        {
            var gridLine = InstantiateAndSetupGridLine();
            gridLinePool.Add(gridLine);
        }
    }

    public EditorTabEvent InstantiateAndSetupEditorTabEvent()
    {
        // SetParent keeps the world transform, so the local scale is reset to one afterwards, and
        // the instance is left inactive so it counts as free.
        EditorTabEvent editorTabEvent = Instantiate(editorTabEventPrefab) as EditorTabEvent;
        editorTabEvent.name = editorTabEventPrefab.name;
        editorTabEvent.transform.SetParent(tabEventRoot);
        editorTabEvent.transform.localScale = Vector3.one;
        editorTabEvent.gameObject.SetActive(false);

        return editorTabEvent;
    }

    private TabMeasureLine InstantiateAndSetupMeasureLine()
    {
        TabMeasureLine measureLine = Instantiate(measureLinePrefab);
        measureLine.name = measureLinePrefab.name;
        measureLine.transform.SetParent(measureLineRoot);
        measureLine.transform.localScale = Vector3.one;
        measureLine.gameObject.SetActive(false);
        // Starts with no part marker text, the same state the reuse path restores.
        measureLine.PartMarkerText = null;

        return measureLine;
    }

    private TabGridLine InstantiateAndSetupGridLine()
    {
        TabGridLine gridLine = Instantiate(gridLinePrefab);
        gridLine.name = gridLinePrefab.name;
        gridLine.transform.SetParent(gridLineRoot);
        gridLine.transform.localScale = Vector3.one;
        gridLine.gameObject.SetActive(false);

        return gridLine;
    }

    private EditorTabEvent GetInActiveEditorTabEventFromPool()
    {
        for (int i = 0; i < editorTabEventPool.Count; i++)
        {
            // Uses activeInHierarchy, so an instance also reads as free whenever its root is
            // inactive.
            if (!editorTabEventPool[i].gameObject.activeInHierarchy)
            {
                EditorTabEvent editorTabEvent = editorTabEventPool[i];

                // Undoes what a previous user may have changed: the Image colour, the scale and
                // the three colour fields are copied back from the prefab, and the parent link is
                // cleared before activation.
                editorTabEvent.GetComponent<Image>().color = editorTabEventPrefab.GetComponent<Image>().color;
                editorTabEvent.transform.localScale = Vector3.one;

                // Refresh direct references
                editorTabEvent.normalColor = editorTabEventPrefab.normalColor;
                editorTabEvent.selectedNormalColor = editorTabEventPrefab.selectedNormalColor;
                editorTabEvent.outOfBoundsColor = editorTabEventPrefab.outOfBoundsColor;

                editorTabEvent.parentTabEvent = null;

                editorTabEvent.gameObject.SetActive(true);

                return editorTabEvent;
            }
        }

        return null;
    }

    private TabGridLine GetInActiveGridLineFromPool()
    {
        for (int i = 0; i < gridLinePool.Count; i++)
        {
            if (!gridLinePool[i].gameObject.activeInHierarchy)
            {
                TabGridLine gridLine = gridLinePool[i];

                // Grid lines need only their Image colour and scale restored before reuse.
                gridLine.GetComponent<Image>().color = gridLinePrefab.GetComponent<Image>().color;
                gridLine.transform.localScale = Vector3.one;

                gridLine.gameObject.SetActive(true);

                return gridLine;
            }
        }

        return null;
    }

    private TabMeasureLine GetInActiveMeasureLineFromPool()
    {
        // Copies a prefab marker's visibility, colour and anchored position onto the matching
        // marker of a reused line.
        Action<Image, Image> adjustMarker = (prefabMarker, clonedMarker) =>
        {
            clonedMarker.gameObject.SetActive(prefabMarker.gameObject.activeInHierarchy);
            clonedMarker.color = prefabMarker.color;
            clonedMarker.rectTransform.anchoredPosition = prefabMarker.rectTransform.anchoredPosition;
        };

        for (int i = 0; i < measureLinePool.Count; i++)
        {
            if (!measureLinePool[i].gameObject.activeInHierarchy)
            {
                TabMeasureLine measureLine = measureLinePool[i];

                measureLine.transform.localScale = Vector3.one;
                measureLine.GetComponent<Image>().color = measureLinePrefab.GetComponent<Image>().color;
                measureLine.BackgroundStripe.color = measureLinePrefab.BackgroundStripe.color;
                // The stripe's RectTransform size is copied from the prefab along with its colour.
                measureLine.BackgroundStripe.GetComponent<RectTransform>().sizeDelta = 
                    measureLinePrefab.BackgroundStripe.GetComponent<RectTransform>().sizeDelta;

                // markers
                adjustMarker(measureLinePrefab.ExerciseRangeMarker1, measureLine.ExerciseRangeMarker1);
                adjustMarker(measureLinePrefab.ExerciseRangeMarker2, measureLine.ExerciseRangeMarker2);

                // Reset exercise range part marker text
                measureLine.PartMarkerText = null;
                // Also turns part marker edit mode off for the next user.
                measureLine.SetParkerMarkerEditMode(false);

                measureLine.gameObject.SetActive(true);

                return measureLine;
            }
        }

        return null;
    }

    #endregion
}

/*
 * Keeps a row of carousel dot indicators in step with a page count. SetSize creates or destroys
 * dots only at the end of the list, so each dot's Index equals its position, and SetCurrent marks
 * the dot for the current page. Clicking a dot passes its Index to the callback that was given
 * when that dot was created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Dots
{
    private GameObject root;
    private CarouselDot dotPrefab;
    private List<CarouselDot> dotList = new List<CarouselDot>();

    public Dots(GameObject root, CarouselDot dotPrefab)
    {
        this.root = root;
        this.dotPrefab = dotPrefab;
    }

    public void SetSize(int count, Action<int> onDotClicked)
    {
        while (this.dotList.Count < count)
            this.AddDot(onDotClicked);

        while (count < this.dotList.Count)
            this.RemoveLastDot();
    }

    private void AddDot(Action<int> onDotClicked)
    {
        CarouselDot dot = this.root.InstantiateAndPrepare<CarouselDot>(this.dotPrefab, false);
        dot.Index = this.dotList.Count;
        dot.onClick.AddListener(() => onDotClicked(dot.Index));
        this.dotList.Add(dot);
    }

    private void RemoveLastDot()
    {
        UnityEngine.Object.Destroy(this.dotList[this.dotList.Count - 1].gameObject);
        this.dotList.RemoveAt(this.dotList.Count - 1);
    }

    public void SetCurrent(int currentIndex)
    {
        for (int i = 0; i < this.dotList.Count; i++)
        {
            this.dotList[i].SetCurrent(currentIndex == i);
            // Every dot is hidden when there is only one.
            this.dotList[i].gameObject.SetActive(this.dotList.Count > 1);
        }
    }
}

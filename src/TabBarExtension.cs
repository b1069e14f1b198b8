/*
 * Shows or hides the bottom bar's search button; this needs MenuBar.Instance to exist and does
 * nothing when that button is null.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public static class TabBarExtension
{
    public static void AddSearchIconToTabBar()
    {
        Button searchButton = MenuBar.Instance.BottomButtonManager.SearchButton;
        if (searchButton != null)
        {
            searchButton.gameObject.SetActive(true);
        }
    }

    public static void RemoveSearchIconToTabBar()
    {
        Button searchButton = MenuBar.Instance.BottomButtonManager.SearchButton;
        if (searchButton != null)
        {
            searchButton.gameObject.SetActive(false);
        }
    }
}

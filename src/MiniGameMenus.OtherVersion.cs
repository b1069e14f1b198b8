/*
 * Builds the mini-game menus and keeps static flags for which of them is up. Awake creates the
 * present and end menu prefabs under root, and setting either IsPresentMenu or IsEndMenu
 * recomputes IsAnyMenuActive as their OR.
 */
using UnityEngine;

using Zenject;

public class MiniGameMenus : MonoBehaviour
{
    public Transform root;
    public GameObject presentGO;
    public GameObject endGO;


    private static bool isEndMenu = false;
    private static bool isPresentMenu = false;


    public static bool IsAnyMenuActive { get; private set; }

    public static bool IsPresentMenu
    {
        get { return MiniGameMenus.isPresentMenu; }
        set
        {
            MiniGameMenus.isPresentMenu = value;
            if (isPresentMenu || isEndMenu)
            {
                IsAnyMenuActive = true;
            }
            else
            {
                IsAnyMenuActive = false;
            }
        }
    }

    public static bool IsEndMenu
    {
        get { return MiniGameMenus.isEndMenu; }
        set
        {
            MiniGameMenus.isEndMenu = value;
            if (isPresentMenu || isEndMenu)
            {
                IsAnyMenuActive = true;
            }
            else
            {
                IsAnyMenuActive = false;
            }
        }
    }

    /// <summary>
    /// Resets the backing fields directly, so IsAnyMenuActive keeps its old value until a setter
    /// runs. Each prefab is placed at the root's origin with unit scale.
    /// </summary>
    private void Awake()
    {
        isEndMenu = false;
        isPresentMenu = false;
        GameObject go = null;

        go = Instantiate(presentGO) as GameObject;
        go.transform.parent = root;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        go = Instantiate(endGO) as GameObject;
        go.transform.parent = root;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Uses the setters so IsAnyMenuActive is cleared along with both flags.
    /// </summary>
    private void OnDestroy()
    {
        IsEndMenu = false;
        IsPresentMenu = false;
    }
}

/*
 * Scene singleton holding four task badge sprites. It registers on Awake and unregisters on
 * destroy.
 */
using UnityEngine;

public class MenuSpriteMap : SingletonBehaviour<MenuSpriteMap>
{
    public Sprite TaskUnlockedBadge;
    public Sprite TaskSilverBadge;
    public Sprite TaskGoldBadge;
    public Sprite TaskDoneBadge;

    private void Awake()
    {
        RegisterSingleton();
    }

    private void OnDestroy()
    {
        UnregisterSingleton();
    }
}

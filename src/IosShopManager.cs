/*
 * Declares an empty singleton behaviour with no members of its own.
 */
using UnityEngine;

public class IosShopManager : SingletonBehaviour<IosShopManager>
{


}

/*
 * Closes the generic ShopMenuPage over itself as a concrete page with no added behavior.
 */
using UnityEngine;

public class ShopMenuPage : ShopMenuPage<ShopMenuPage>
{
}

/*
 * Declares a menu page type with no members of its own, relying entirely on
 * MenuPage<NativeVideoPlayer>.
 */
using UnityEngine;
using UniRx;

public class NativeVideoPlayer : MenuPage<NativeVideoPlayer>
{
}

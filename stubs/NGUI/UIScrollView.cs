// Stand-in for NGUI's UIScrollView: a scrollable panel; nothing scrolls here.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public void ResetPosition() { }
}

/*
 * `Show` creates the page instance, opens it and stores the callback. Closing the page runs the
 * base close and then that callback.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class CertificateSentMenuPage : AnimatedMenuPage<CertificateSentMenuPage>
{
    public static void Show(Action callback = null)
    {
        CreateInstance(null);
        Instance.ShowInstance(callback);
    }

    void ShowInstance(Action callback)
    {
        Open();
        // The callback is read only in `Close`, so setting it after `Open` is enough.
        OnClick = callback;
    }

    protected override void Close()
    {
        base.Close();
        if (OnClick != null)
        {
            OnClick();
        }
    }

    Action OnClick;
}

using System;
using UnityEngine;

/**
 * Page to show after user receives their certificate from the server
 */
public class CertificateSentMenuPage : AnimatedMenuPage<CertificateSentMenuPage>
{
    /** Certificate confimed callback */
    private Action callback;

    /**
     * Shows the certificate sent page
     *
     * @param onDismissed callback when certificate is dismissed
     */
    public static void Show(Action onDismissed = null)
    {
        // The instance must exist before Instance is used.
        CreateInstance();
        Instance.ShowInstance(onDismissed);
    }

    /**
      * Shows the certificate sent page (non-static)
      *
      * @param onDismissed callback when certificate is dismissed
      */
    private void ShowInstance(Action onDismissed)
    {
        Open();

        callback = onDismissed;
    }

    /**
     * Closes this page with animation
     */
    protected override void Close()
    {
        base.Close();

        // The callback runs after the close animation has begun, on every Close. It is not cleared
        // afterwards.
        if (callback != null)
        {
            callback();
        }
    }
}

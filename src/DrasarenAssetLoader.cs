using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Tells the voice games when the voice engine (Drasaren) can be used: its assets count as loaded
/// once the DSP side has been initialized (LanleTor.Instance). Listeners added before that run
/// once, on the first frame it is ready. Written from its callers (the task launcher).
/// </summary>
public class DrasarenAssetLoader
{
    private static readonly DrasarenAssetLoader instance = new DrasarenAssetLoader();

    public static DrasarenAssetLoader Instance
    {
        get { return instance; }
    }

    public bool isLoadingComplete()
    {
        return LanleTor.Instance.Initialized;
    }

    public void AddLoadingCompleteListener(Action listener)
    {
        if (isLoadingComplete())
        {
            listener();
            return;
        }
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(WaitForLoading(listener));
    }

    private IEnumerator WaitForLoading(Action listener)
    {
        while (!isLoadingComplete())
        {
            yield return null;
        }
        listener();
    }
}

/*
 * Shows short timing texts from a ring of four pooled objects, filled from the prototype in Awake,
 * so both public methods need Awake to have run. Each ShowTimingText takes the next slot, sets its
 * text and position, activates it and restarts its fade. A fifth call therefore reuses the oldest
 * text, even if that text is still fading.
 */
using UnityEngine;

public class PianoTimingFeedbackRunner : MonoBehaviour
{

    public GameObject textPrototype;
    GameObject[] textsPool;
    const int PoolSize = 4;
    int nextTextId;

    void Awake()
    {
        Util.InitializeArray(ref textsPool, textPrototype, PoolSize);
    }

    public void SetFontSize(int fontSize) {
        for (int i = 0; i < textsPool.Length; i++) {
            PianoTimingText text = (PianoTimingText)textsPool[i].GetComponent(typeof(PianoTimingText));
            text.SetFontSize(fontSize);
        }
    }

    public void ShowTimingText(string txt, Vector3 localPosition) {
        GameObject textObject = textsPool[nextTextId];
        PianoTimingText text = (PianoTimingText)textObject.GetComponent(typeof(PianoTimingText));
        text.SetText(txt);
        textObject.transform.localPosition = localPosition;
        textObject.SetActive(true);
        text.RunFadeout();
        UpdateNextTextId();
    }

    void UpdateNextTextId() {
        nextTextId++;
        if (nextTextId >= PoolSize) {
            nextTextId = 0;
        }
    }

}

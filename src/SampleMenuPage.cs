/*
 * A placeholder page that logs an error and opens itself from Awake as soon as it is created.
 */
using UnityEngine;

public class SampleMenuPage : SimpleMenuPage<SampleMenuPage>
{
    protected override void Awake()
    {
        base.Awake();

        Debug.LogError("Error: SampleMenuPage has been used! Create your own menu page class for " + gameObject.name);

        Open();
    }
}

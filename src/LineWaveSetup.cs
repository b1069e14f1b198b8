/*
 * Gives every LineWave in lineWaves an updater at Start: one SequencedUpdater added to this object
 * and shared by all of them. SetupRareUpdate instead adds a separate RareUpdater per wave with the
 * given minimum interval.
 */
using UnityEngine;

public class LineWaveSetup : MonoBehaviour
{
    [SerializeField]
    private LineWave[] lineWaves;

    private void Start()
    {
        SetupSequencedUpdate();
    }

    private void SetupSequencedUpdate()
    {
        var sequencedUpdater = gameObject.AddComponent<SequencedUpdater>();
        foreach (var lineWave in lineWaves)
        {
            lineWave.SetUpdater(sequencedUpdater);
        }
    }
    // updater for rare updates
    private void SetupRareUpdate(float interval)
    {
        foreach (var lineWave in lineWaves)
        {
            RareUpdater newUpdater = gameObject.AddComponent<RareUpdater>();
            newUpdater.MinimumTimeBetweenUpdates = interval;
            lineWave.SetUpdater(newUpdater);
        }
    }
}

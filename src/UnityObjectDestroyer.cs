/*
 * Queues Unity objects to be destroyed after a given number of ManualUpdate calls. The lock lets
 * any thread queue an object, but ManualUpdate performs the actual Object.Destroy calls, and Unity
 * expects those on its main thread.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UnityObjectDestroyer
{
    private class ObjectWithFramesToWait
    {
        public Object ObjectToDestroy { get; set; }

        public int FramesToWait { get; set; }
    }

    private static readonly List<ObjectWithFramesToWait> WaitingObjects;

    static UnityObjectDestroyer()
    {
        WaitingObjects = new List<ObjectWithFramesToWait>();
    }

    public static void Destroy(Object objectToDestroy, int framesToWait = 0)
    {
        lock (WaitingObjects)
        {
            WaitingObjects.Add(new ObjectWithFramesToWait
            {
                ObjectToDestroy = objectToDestroy,
                FramesToWait = framesToWait
            });
        }
    }

    /// <summary>
    /// Each call destroys entries whose counter is zero or below and decrements the others. With
    /// framesToWait 2, the first two calls lower it to 1 and then 0, and the third call destroys
    /// the object. A negative value is destroyed on the next call.
    /// </summary>
    public static void ManualUpdate()
    {
        lock (WaitingObjects)
        {
            var i = 0;
            while (i < WaitingObjects.Count)
            {
                if (WaitingObjects[i].FramesToWait <= 0)
                {
                    Object.Destroy(WaitingObjects[i].ObjectToDestroy);
                    // After RemoveAt the next entry moves into index i, so i is advanced only when
                    // nothing was removed.
                    WaitingObjects.RemoveAt(i);
                }
                else
                {
                    WaitingObjects[i].FramesToWait--;
                    i++;
                }
            }
        }
    }
}

/*
 * Rotates a transform in discrete steps. Smoothed frame time builds up, and once it passes
 * timePerStep, one step is added to the local Euler angles.
 */
using UnityEngine;

public class TransformStepRotator : MonoBehaviour {

    public Transform rotationTransform;

    public Vector3 rotationStepEulerAngles;
    public float timePerStep;

    private float currentTime = 0;
	// Update is called once per frame
	void Update () {

        currentTime += Time.smoothDeltaTime;
        if(currentTime > timePerStep)
        {
            rotationTransform.localEulerAngles += rotationStepEulerAngles;
            // Subtracting keeps the leftover time; for example, with timePerStep 0.5 and a total
            // of 0.52, 0.02 carries over. At most one step happens per frame.
            currentTime -= timePerStep;
        }
	}
}

/*
 * Spins its object half a degree around Z every frame.
 */
using UnityEngine;


public class MiniGameLightLines : MonoBehaviour
{
    private void Update()
    {
        transform.eulerAngles = new Vector3(0.0f, 0.0f, transform.eulerAngles.z + 0.5f);
    }

}

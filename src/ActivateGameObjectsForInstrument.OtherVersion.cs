/*
 * Each time this component is enabled, it shows only the game objects paired with the profile's
 * current instrument and hides the objects of every other pair.
 */
using UnityEngine;

public class ActivateGameObjectsForInstrument : MonoBehaviour
{
    [System.Serializable]
    public class InstrumentGameObjectPair
    {
        public Instrument instrument;
        public GameObject[] gameObjects;
    }

    public InstrumentGameObjectPair[] gameObjectsForInstruments;

    private void OnEnable()
    {
        foreach (var pair in gameObjectsForInstruments)
        {
            foreach (var itemGameObject in pair.gameObjects)
            {
                // An object listed under several pairs ends up with the state set by the last pair
                // in the array that lists it.
                itemGameObject.SetActive(ProfileManager.CurrentInstrument == pair.instrument);
            }
        }
    }
}

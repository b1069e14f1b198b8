/*
 * Runs in the editor too. On each enable, it activates every listed object whose entry matches
 * ProfileManager.CurrentInstrument and deactivates the rest. If an object appears in several
 * entries, the last entry processed decides its state.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class ActivateGameObjectsForInstrument : MonoBehaviour
{
        [Serializable]
        public class InstrumentGameObjects
        {
                public Instrument instrument;
                public GameObject[] gameObjects;
        }

        public InstrumentGameObjects[] gameObjectsForInstruments;

        private void OnEnable()
        {
                foreach (InstrumentGameObjects instrumentSetup in gameObjectsForInstruments)
                {
                        foreach (GameObject gameObject in instrumentSetup.gameObjects)
                        {
                                gameObject.SetActive(ProfileManager.CurrentInstrument == instrumentSetup.instrument);
                        }
                }
        }
}

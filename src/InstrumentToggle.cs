/*
 * MonoBehaviour that only holds an Instrument value set per instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstrumentToggle : MonoBehaviour
{
    public Instrument Value;
}

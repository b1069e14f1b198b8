/*
 * A round toggle carrying an Instrument value, adding no behavior of its own.
 */
using UnityEngine;

public class InstrumentToggle : RoundToggle<Instrument>
{
}

/*
 * Declares an empty subclass of MeterTrackerTesting that adds no members.
 */
using DSP;
using DSP.Wwise;
using MusicRepresentations;
using NUnit.Framework;
using PJSUA;
using UniRx;
using UnityEngine;
using UnityEngine.TestTools;

public class MeterTrackerTestingWrapper : MeterTrackerTesting
{
    
}

/*
 * Holds a per-event snapshot of evaluated string levels. UpdateFrom fills it from an evaluator
 * event, and CloneTo copies it into another instance's existing arrays without allocating.
 */
namespace Drasaren.WelEvaluator
{
using System;
using UnityEngine;

public class EvaluatedStringLevels : IAllocationFreeCloneable<EvaluatedStringLevels>
{
    public static readonly EvaluatedStringLevels PreventDefaultCtorFromBeingStripped =
        new EvaluatedStringLevels();

    /// <summary>
    /// Fixed at six entries. UpdateFrom and CloneTo both copy exactly this many, so the source
    /// normalizedStringLevels must hold at least six values.
    /// </summary>
    public readonly float[] Levels = new float[6];

    public EvaluatedStringLevels() { }

    /**
     * \brief match response related to evaluation results with matched event.
     */
    public int EventId { get; private set; }

    public float TotalLevel { get; private set; }

    public int? SingleStringIndex { get; private set; }

    internal void UpdateFrom(int evaluatedEventId, EvaluatorEvent evaluatedEvent)
    {
        EventId = evaluatedEventId;
        TotalLevel = evaluatedEvent.totalLevel;

        // SingleStringIndex is set only for single-string events. Otherwise it is cleared
        // to null.
        if(evaluatedEvent.pitchedStringCount == 1)
        {
            SingleStringIndex = 
                evaluatedEvent.FretsAndActions.GetFirstPitchedStringIndex();
        }
        else
        {
            SingleStringIndex = null;
        }

        Array.Copy(evaluatedEvent.normalizedStringLevels, Levels, Levels.Length);
    }

    public void CloneTo(EvaluatedStringLevels target)
    {
        target.EventId = EventId;
        target.TotalLevel = TotalLevel;
        target.SingleStringIndex = SingleStringIndex;
        // Copies into the target's own Levels array instead of replacing it, because the field is
        // readonly and the array is reused.
        Array.Copy(Levels, target.Levels, Levels.Length);
    }
}
}
